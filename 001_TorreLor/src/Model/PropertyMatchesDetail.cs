/*
 * Pairs a list of matched properties with the UTC time that list was last updated.
 */
using System;
using System.Collections.Generic;

namespace TorreLor.Model
{
    public class PropertyMatchesDetail
    {
        public List<PropertyModel> Matches { get; set; }
        public DateTime LastUpdatedUTC { get; set; }
    }
}
