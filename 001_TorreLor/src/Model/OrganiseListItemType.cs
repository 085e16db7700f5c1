/*
 * Defines the kinds of rows in an organise list; EmptyList is 0, the default.
 */
using System.ComponentModel.DataAnnotations;

namespace TorreLor.Model
{
    public enum OrganiseListItemType
    {
        EmptyList = 0,
        PropertyMatchDivider = 1,
        Inspection = 2,
        DisabledInspection = 3,
        TempInspection = 4
    }
}
