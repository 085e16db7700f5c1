/*
 * ChooseSuburb is zero, the default; CustomiseSuburb follows as one.
 */
namespace TorreLor.Model
{
    public enum LocationTab
    {
        ChooseSuburb = 0,
        CustomiseSuburb
    }
}
