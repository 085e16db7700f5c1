/*
 * Activity item kinds numbered from 1, with implicit members running up to 13. Inserting a member
 * shifts every later value by one.
 */
namespace TorreLor
{
    public enum PropertyActivityItemType
    {
        NewProperty = 1,
        Shortlisted,
        ROLEvent,
        PendingRating,
        ApplicationUpdate,
        PropertyRemoved,
        MoveIn,
        EnquiryInactivated,
        EnquiryUnsubscribed,
        AgentContacted,
        ApplicationAck,
        ApplicationReceived,
        ApplicationStatusUpdate
    }
}
