/*
 * External application statuses; Unknown is zero, then Received through Declined as 1–6.
 */
namespace TorreLor
{
    public enum ApplicationExternalStatus
    {
        Unknown = 0,
        Received,
        Processing,
        Approved,
        Accepted,
        Withdrawn,
        Declined
    }
}
