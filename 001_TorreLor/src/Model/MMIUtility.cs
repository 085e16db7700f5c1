/*
 * Defines the MMI codes: billing periods, gas distribution zones, identity documents, inspection
 * and key arrangements, life-support equipment, occupancy, request and property states, Australian
 * states, titles and Medicare card details. Most enums reserve 0 for an Empty member, which is
 * then also the default value. Several carry [Display] names that give a readable label wherever
 * that attribute is read, since member names lack spaces and punctuation.
 */
using System.ComponentModel.DataAnnotations;

namespace TorreLor.Model
{
    /// <summary>
    /// Monthly is 0 and Quarterly 1, and the shifts give Semiannually 1 &lt;&lt; 1 = 2 and Annually
    /// 1 &lt;&lt; 2 = 4, so 3 and any value above 4 name no period.
    /// </summary>
    public enum MMIEstimationDuration
    {
        Monthly = 0,
        Quarterly = 1,
        Semiannually = 1 << 1,
        Annually = 1 << 2,
    }

    /// <summary>
    /// Empty is -1 rather than 0, so a default MMIGasDistZone is the member valued 0, not Empty.
    /// Values are explicit, so declaration order does not set them: Queanbeyan is 42 though
    /// declared before EnvestraSA at 41, and no member has the value 24. Some Display labels carry
    /// text the member name drops, such as parentheses and ampersands.
    /// </summary>
    public enum MMIGasDistZone
    {
        [Display(Name = "Empty")]
        Empty = -1,
        [Display(Name = "Australian Gas Networks North")]
        AustralianGasNetworksNorth = 0,
        [Display(Name = "Australian Gas Networks Central 1")]
        AustralianGasNetworksCentral1 = 1,
        [Display(Name = "Multinet Main 1")]
        MultinetMain1 = 2,
        [Display(Name = "Australian Gas Networks Cardinia")]
        AustralianGasNetworksCardinia = 3,
        [Display(Name = "Australian Gas Networks Murray (VIC)")]
        AustralianGasNetworksMurray = 4,
        [Display(Name = "Australian Gas Networks Mildura")]
        AustralianGasNetworksMildura = 5,
        [Display(Name = "Ausnet Services Central 2")]
        AusnetServicesCentral2 = 6,
        [Display(Name = "Australian Gas Networks Central 2")]
        AustralianGasNetworksCentral2 = 7,
        [Display(Name = "Ausnet Services West T3")]
        AusnetServicesWestT3 = 8,
        [Display(Name = "Ausnet Services Central 1")]
        AusnetServicesCentral1 = 9,
        [Display(Name = "Multinet Main 2")]
        MultinetMain2 = 10,
        [Display(Name = "Australian Gas Networks Bairnsdale")]
        AustralianGasNetworksBairnsdale = 11,
        [Display(Name = "Multinet Yarra Valley R7 Zone 13")]
        MultinetYarraValleyR7Zone13 = 12,
        [Display(Name = "Ausnet Services Adjoining Central")]
        AusnetServicesAdjoiningCentral = 13,
        [Display(Name = "Ausnet Services Adjoining West")]
        AusnetServicesAdjoiningWest = 14,
        [Display(Name = "Adelaide")]
        Adelaide = 15,
        [Display(Name = "Mt Gambier")]
        MtGambier = 16,
        [Display(Name = "Port Pirie")]
        PortPirie = 17,
        [Display(Name = "Riverland")]
        Riverland = 18,
        [Display(Name = "Whyalla")]
        Whyalla = 19,
        [Display(Name = "Australian Gas Networks Brisbane")]
        AustralianGasNetworksBrisbane = 20,
        [Display(Name = "APT Allgas")]
        APTAllgas = 21,
        [Display(Name = "ActewAGL")]
        ActewAGL = 22,
        [Display(Name = "Jemena")]
        Jemena = 23,
        [Display(Name = "Australian Gas Networks Albury")]
        AustralianGasNetworksAlbury = 25,
        [Display(Name = "Australian Gas Networks Murray Valley (NSW)")]
        AustralianGasNetworksMurrayValley = 26,
        [Display(Name = "Australian Gas Networks Wagga Wagga & Uranquinty")]
        AustralianGasNetworksWaggaWaggaUranquinty = 27,
        [Display(Name = "Australian Gas Networks Tumut & Gundagai")]
        AustralianGasNetworksTumutGundagai = 28,
        [Display(Name = "Australian Gas Networks Temora, Culcairn, Henty, Holbrook & Walla Walla")]
        AustralianGasNetworksTemoraCulcairnHentyHolbrookWallaWalla = 29,
        [Display(Name = "Australian Gas Networks Cooma & Bombala")]
        AustralianGasNetworksCoomaBombala = 30,
        [Display(Name = "Central Ranges Pipeline (Tamworth)")]
        CentralRangesPipelineTamworth = 31,
        [Display(Name = "ActewAGL Riverena")]
        ActewAGLRiverena = 32,
        [Display(Name = "SP AusNet Wimmera")]
        AusnetWimmera = 33,
        [Display(Name = "Envestra Central 2")]
        EnvestraCentral2 = 34,
        [Display(Name = "Envestra Central 1")]
        EnvestraCentral1 = 35,
        [Display(Name = "Envestra North")]
        EnvestraNorth = 36,
        [Display(Name = "Multinet Yarra Valley R8 Zone 14")]
        MultinetYarraValleyR8Zone14 = 37,
        [Display(Name = "Multinet Yarra Valley R9 Zone 15")]
        MultinetYarraValleyR9Zone15 = 38,
        [Display(Name = "Ausnet Services Central T5")]
        AusnetServicesCentralT5 = 39,
        [Display(Name = "Ausnet Services West T6")]
        AusnetServicesWestT6 = 40,
        [Display(Name = "Queanbeyan")]
        Queanbeyan = 42,
        [Display(Name = "EnvestraSA")]
        EnvestraSA = 41,
        [Display(Name = "Multinet Yarra Valley")]
        MultinetYarraValley = 43,
        [Display(Name = "Envestra Wagga")]
        EnvestraWagga = 44,
    }

    /// <summary>
    /// The Empty member's Display name is a single space, so a label lookup on Empty yields
    /// blank-looking text rather than the word Empty; MedicareCardColour does the same.
    /// </summary>
    public enum MMIIdentificationType
    {
        [Display(Name = " ")]
        Empty = 0,
        [Display(Name = "Drivers Licence")]
        Licence = 1,
        [Display(Name = "Passport")]
        Passport = 2,
        [Display(Name = "Medicare")]
        Medicare = 3
    }

    /// <summary>
    /// Empty (0), the default, is neither Attend nor LeaveKeys; MMIKeyLocation uses the same
    /// pattern.
    /// </summary>
    public enum MMIInspectionAttendance
    {
        Empty = 0,
        Attend = 1,
        LeaveKeys = 2
    }

    public enum MMIKeyLocation
    {
        Empty = 0,
        MeterBox = 1,
        LetterBox = 2
    }

    /// <summary>
    /// Each device member carries a Display label with spaces, such as PAP Device for PAPDevice.
    /// </summary>
    public enum MMILifeSupportType
    {
        [Display(Name = "")]
        Empty = 0,
        [Display(Name = "PAP Device")]
        PAPDevice = 1,
        [Display(Name = "External Feeding Pump")]
        ExternalFeedingPump = 2,
        [Display(Name = "Phototherapy")]
        Phototherapy = 3,
        [Display(Name = "Home Dialysis")]
        HomeDialysis = 4,
        [Display(Name = "Respirator")]
        Respirator = 5,
        [Display(Name = "Oxygen")]
        Oxygen = 6,
        [Display(Name = "Concentrator")]
        Concentrator = 7,
        [Display(Name = "Other")]
        Other = 8
    }

    public enum MMIOccupancyType
    {
        Empty = 0,
        Renter = 1,
        Owner = 2
    }

    /// <summary>
    /// Both cancellation states are negative (-6 and -3) while every other state is 0 or above, so
    /// a test for a value below zero picks out exactly the cancelled ones. Values are not
    /// contiguous: 2, -1, -2, -4 and -5 name no state.
    /// </summary>
    public enum MMIPropertyStatus
    {
        CancelledByAgent = -6,
        CancelledByMMI = -3,
        Empty = 0,
        Incomplete = 1,
        Error = 3,
        Complete = 4
    }

    /// <summary>
    /// ReadyNoEnergy takes 5, after Fatal, so it is not adjacent to Ready (2), and code that treats
    /// both as ready has to test the two values separately.
    /// </summary>
    public enum MMIRequestReadyStatus
    {
        Empty = 0,
        Processing = 1,
        Ready = 2,
        Completed = 3,
        Fatal = 4,
        ReadyNoEnergy = 5
    }

    /// <summary>
    /// Values 1 to 7 run in declaration order from Received to Cancelled; the Display names add the
    /// spaces the member names lack.
    /// </summary>
    public enum MMIRequestStatus
    {
        [Display(Name = "Empty")]
        Empty = 0,
        [Display(Name = "Received")]
        Received = 1,
        [Display(Name = "Invitation Sent")]
        InvitationSent = 2,
        [Display(Name = "Tenant Applied")]
        TenantApplied = 3,
        [Display(Name = "Confirmed")]
        Confirmed = 4,
        [Display(Name = "Completed")]
        Completed = 5,
        [Display(Name = "Rejected")]
        Rejected = 6,
        [Display(Name = "Cancelled")]
        Cancelled = 7
    }

    /// <summary>
    /// QLD to TAS take 1 to 8 in declaration order; Empty (0) names no state.
    /// </summary>
    public enum MMIState
    {
        Empty = 0,
        QLD = 1,
        NSW = 2,
        VIC = 3,
        SA = 4,
        WA = 5,
        NT = 6,
        ACT = 7,
        TAS = 8
    }

    public enum MMITitle
    {
        Empty = 0,
        Mr = 1,
        Mrs = 2,
        Ms = 3,
        Miss = 4,
        Dr = 5
    }

    public enum MedicareCardColour
    {
        [Display(Name = " ")]
        Empty = 0,
        [Display(Name = "Green")]
        Green = 1,
        [Display(Name = "Blue")]
        Blue = 2,
        [Display(Name = "Yellow")]
        Yellow = 3
    }

    /// <summary>
    /// Values start at 1, so the default MedicareType value 0 names no type, unlike the Empty-at-0
    /// enums above.
    /// </summary>
    public enum MedicareType
    {
        Standard = 1,
        Interim = 2,
        Reciprocal = 3
    }
}
