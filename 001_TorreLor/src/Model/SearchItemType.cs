/*
 * Defines the kinds of rows in search results; members take 0 to 7.
 */
using System.ComponentModel.DataAnnotations;

namespace TorreLor.Model
{
    public enum SearchItemType
    {
        Property,
        Enquiry,
        Tip,
        Divider,
        SurroundingProperty,
        NoDirectMatches,
        AdMob,
        SmallDivider,
    }
}
