/*
 * Describes a connection service by its text, icon URL and sort position.
 */
using System;

namespace TorreLor.Model
{
    public class MMIConnectionService
    {
        public String Description { get; set; }
        public String IconURL { get; set; }
        public Int32 SortOrder { get; set; }
    }
}
