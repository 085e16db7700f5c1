/*
 * Inspection and enquiry status codes with explicit values, grouped by hundreds. Enquiry codes sit
 * below 100, booking conditions in the 100s, and no-times cases in the 200s. Interested codes run
 * from 300 to 480, inspected codes from 500 to 620, and alerts and listing changes from 800 to
 * 960. Request, Confirmed and Cancelled take 970 to 990, and cancellation and closing codes run
 * from 1000 to 1050. Every value is written out, so reordering members or adding new ones leaves
 * existing numbers unchanged.
 */
namespace TorreLor
{
    public enum InspectionStatus
    {
        /// <summary>
        /// None is zero, the default; the enquiry codes 10 to 50 sit below the first hundred block.
        /// </summary>
        None = 0,
        NewEnquiry = 10,
        ReadviseTimes = 20,
        PropertyNotListedPendingAgentConfirmation = 30,
        AdHoc = 40,
        CopiedEnquiry = 50,

        // Booking state conditions 100
        PropertyNotValid = 110,
        PropertyNotListed = 120,
        /// <summary>
        /// Codes ending in 5, such as 125, 205 and 235, pair with the code five below them and stay
        /// inside its hundred.
        /// </summary>
        PropertyNotListedButton = 125,
        PropertyNoAvailDate = 130,
        PropertyNoROL = 140,
        TipAlertOnly = 150,
        TenantNoResults = 160,

        /// <summary>
        /// The 200s hold the no-times conditions, running from plain NoTimes up to
        /// internal-times-only at 250.
        /// </summary>
        NoTimes = 200,
        NoTimesButton = 205,
        NoTimesBeforeVacateAvailDate = 210,
        NoTimesAfterVacateAvailDate = 220,
        NoTimesAppOfferReceived = 230,
        NoTimesAppOfferReceivedButton = 235,
        NoTimesWeekendBlackout = 240,
        NoTimesInternalTimesOnly = 250,

        // Interested 300
        NewInspection = 300,
        TimesAdvised = 310,
        TimesReadvised = 320,
        CancelledInterested = 330,
        /// <summary>
        /// Interested codes continue into the 400s, up to ConfirmationRequired at 480.
        /// </summary>
        ViewedTimes = 420,
        TimesNotSuitable = 425,
        ConfirmedWeb = 428,
        Registered = 430,
        RemindedSMSReply = 434,
        ConfirmedSMSReply = 436,
        QuickReg = 438,
        ChangedProspect = 440,
        ChangedAgent = 450,
        QuickRegistered = 470,
        ConfirmationRequired = 480,

        // Inspected
        InspectionOwnerQR = 500,
        InspectionAgentOwner = 505,
        InspectionNoShow = 510,
        InspectedProperty = 520,
        InspectedWelcome = 525,
        InspectedApplyInterestedUnknown = 530,
        InspectedNotApplyingInterested = 540,
        InspectedApplyingInterested = 550,
        InspectedAlreadyAppliedMaybeInterested = 560,
        OwnerUpdate = 610,
        Open = 620,

        // Alert 800
        AlertRunningLate = 800,
        AlertSold = 810,
        AlertNextOFI = 820,
        AlertContract = 830,
        AlertBackOnMarket = 840,
        AlertSimilarProperties = 850,
        PriceReduction = 860,
        /// <summary>
        /// Listing changes take 910 to 960, which places them between the alerts and the 970 bound.
        /// </summary>
        OffListLeasedSold = 910,
        OffListWithdrawn = 920,
        OnList = 930,
        NotifyProspectsOnList = 960,

        // Bounds the callers compare with: a status at or above any of these counts as cancelled.
        Request = 970,
        Confirmed = 980,
        Cancelled = 990,

        CancelInspection = 1000,
        /// <summary>
        /// Cancellation variants step by one inside a ten: 1001–1005 follow 1000, and 1014–1017
        /// follow 1010.
        /// </summary>
        CancelledInterestedAgentInit = 1001,
        CancelledInterestedCounterInit = 1002,
        CancelledInterestedAgentSelfInit = 1003,
        CancelledInterestedCounterSelfInit = 1004,
        CancelledInterestedTimedOut = 1005,
        CancelledProspect = 1010,
        CancelledSMSReply = 1012,
        CancelledProspectAgentInit = 1014,
        CancelledProspectCounterInit = 1015,
        CancelledProspectAgentSelfInit = 1016,
        CancelledProspectCounterSelfInit = 1017,
        CancelledAgent = 1020,
        CancelledAgentLeasedSold = 1022,
        CancelledAgentWithdrawn = 1024,
        AdvisedWaitingLeasedSold = 1026,
        AdvisedWaitingWithdrawn = 1028,
        EnquiryExpired = 1030,
        Inactive = 1040,
        Unsubscribed = 1050
    }
}
