/*
 * Describes one document attached to an application: identifiers, category and type, file name and
 * URL, and an encryption flag. FileByteArray, AddedBy, SizeInBytes and Title sit in the
 * calculated-fields region, and nothing in this class sets them.
 */
namespace TorreLor.Model
{
    using System;

    public class ApplicationFile
    {
        public int ID { get; set; }
        public Guid ProspectGUID { get; set; }

        public ApplicationCategory Category { get; set; }

        public ApplicationDocumentType Type { get; set; }

        public string FileName { get; set; }

        public string FileURL { get; set; }

        public bool IsEncrypted { get; set; }

        /// <summary>
        /// DateAddedUTC gets a fixed default, while LastUpdatedUTC is left at DateTime.MinValue.
        /// </summary>
        public DateTime DateAddedUTC { get; set; } = new DateTime(2000, 1, 1);

        public DateTime LastUpdatedUTC { get; set; }

        #region Calculated fields.

        public byte[] FileByteArray { get; set; }

        public string AddedBy { get; set; }

        public double SizeInBytes { get; set; }

        public string Title { get; set; }
        #endregion
    }
}
