/*
 * Menu entry data: a title, an icon name, a count and a target Type.
 */
using System;

namespace TorreLor.Model
{
    public class NavMenuItem
    {
        public string Title { get; set; }

        public string Icon { get; set; }

        public int Count { get; set; }

        public Type TargetType { get; set; }
    }
}
