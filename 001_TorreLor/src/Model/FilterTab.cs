/*
 * Two tabs: Filter is zero, the default, and Preferences is one.
 */
namespace TorreLor.Model
{
    public enum FilterTab
    {
        Filter = 0,
        Preferences = 1
    }
}
