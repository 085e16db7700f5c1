/*
 * Footer menu entries; None is zero, and the others follow 1 through 7.
 */
namespace TorreLor.Model
{
    public enum FooterMenuOption
    {
        None = 0,
        Activity,
        Search,
        Inspections,
        Applications,
        MoveMeIn,
        MoveIn,
        Preferences
    }
}
