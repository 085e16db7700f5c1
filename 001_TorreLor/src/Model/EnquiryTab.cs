/*
 * Two tabs: Detail is zero and History follows as one.
 */
namespace TorreLor.Model
{
    public enum EnquiryTab
    {
        Detail = 0,
        History
    }
}
