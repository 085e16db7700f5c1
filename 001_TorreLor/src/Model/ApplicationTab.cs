/*
 * Two tabs: Detail is zero and History follows as one.
 */
namespace TorreLor.Model
{
    public enum ApplicationTab
    {
        Detail = 0,
        History
    }
}
