/*
 * Defines the organise-list tabs; no member is 0, the default value.
 */
namespace TorreLor.Model
{
    public enum OrganiseTab
    {
        All = 1,
        Recommended = 2
    }
}
