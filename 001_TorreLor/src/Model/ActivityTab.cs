/*
 * All is 0 and Unread is 1; Shortlist restarts at 3, so no member has 2, and Cancelled ends at 8.
 */
namespace TorreLor.Model
{
    public enum ActivityTab
    {
        All = 0,
        Unread, 
        Shortlist = 3,
        Waiting,
        Registered,
        Inspected,
        Applied,
        Cancelled
    }
}
