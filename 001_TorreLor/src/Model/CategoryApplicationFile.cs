/*
 * Describes one uploaded application document and its category, counting it as complete once it
 * has a file ID.
 */
using System;
using FENLATIA.Data.Portable.Models.Applications;

namespace TorreLor.Model
{
	public class CategoryApplicationFile
	{
		public string Title { get; set; }
		public string FileName { get; set; }
		public int CategoryPoints { get; set; }
		public ApplicationCategory Category { get; set; }
		public ApplicationDocumentType Type { get; set; }
		public int FileID { get; set; }
		/// <summary>
		/// A FileID of 0 or below means no file is attached yet.
		/// </summary>
		public bool IsCompleted { get { return FileID > 0;} }
		public DateTime LastUpdatedUTC { get; set; }
	}
}
