using System;

namespace TorreLor.Model
{
    /// <summary>
    /// Model that stores different advice to the mobile user
    /// </summary>
    public class TipModel
    {
        public int ID { get; set; }

        /// <summary>
        /// The tip type decides which of the media and link fields apply.
        /// </summary>
        public TipType Type { get; set; }

        public string IconURL { get; set; }

        public string Headline { get; set; }

        public string Description { get; set; }

        public string ImageURL { get; set; }

        public string VideoURL { get; set; }

        public bool Deleted { get; set; }

        public string RedirectURL { get; set; }
    }


}
