/*
 * Enumerations used across the app for view modes, navigation sources, menu entries, filters and
 * document statuses. Members without explicit numbers take values from zero in declaration order,
 * so reordering or inserting members changes their integer values.
 */
namespace TorreLor.Utility.Constants
{
    public enum PropertyViewMode
    {
        Tenant ,
        TenantLandlord,
        Landlord,
        BothAtTheSameTime
    }

    public enum NavigatedFrom
    {
        Main,
        MakePayment,
        ReportIssue,
        GroupFeedItem,
        AddNote,
        GroupDetail,
        Notes,
        Messages,
        Poll
    }

    /// <summary>
    /// Each menu option has a fixed number from 0 to 16, so an integer cast maps to the same option
    /// however the members are ordered.
    /// </summary>
    public enum MobileMenuOption
    {
        MyProfile = 0,
        Messages = 1,
        Payments = 2,
        ReportAnIssue = 3,
        Directory = 4,
        ContactUs = 5,
        Giving = 6,
        Notes = 7,
        SignOut = 8,
        NiNotes = 9,
        TermsAndConditions = 10,
        DarkMode = 11,
        AboutAppLayout = 12,
        PrivacyPolicy = 13,
        HeNotes = 14,
        RequestProperty = 15,
        ESignDocuments =16
    }

    public enum SendReceiptAnswer
    {
        Yes,
        No,
        OnlyPositiveReplies
    }

    public enum PropertyFilter
    {
        MyProperties,
        PropertyRequests
    }

    public enum DirectoryFilter
    {
        All,
        NotConnected
    }

    public enum NotesFilter
    {
        All,
        Sticky,
        LastVisit
    }

    public enum AssignType
    {
        AssignSelf,
        PayForEveryone
    }

    /// <summary>
    /// Numbers are explicit, so ESigned is 3 even though ESignPending is listed first as 0.
    /// </summary>
    public enum LeasingStatus
    {
        ESignPending = 0,
        DocumentRequired = 1,
        Final = 2,
        ESigned = 3
    }
    public enum ESignDocStatus
    {
        OutForSignature,
        Completed
    }

}
