/*
 * Application status groups numbered from 1, so the default value zero names no member.
 */
namespace TorreLor.Model
{
    public enum AppStatusGroup
    {
        Received = 1,
        Processing = 2,
        Paid = 3,
        Unsuccessful = 4,
        Withdrawn = 5
    }
}
