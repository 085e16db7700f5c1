/*
 * Defines the fixed value sets for an energisation record: status, customer type, inspection
 * window, country and electricity distributor. Every member is pinned to an explicit integer, so
 * moving a member in the source does not change its number, but renumbering one changes what every
 * stored or sent integer means. Each enum has an Empty member as its "nothing chosen" value. That
 * member is -1 in the status and distributor enums and 0 in the others, which changes what an
 * unassigned field holds. The country and distributor members carry DataAnnotations Display
 * attributes whose Name is the readable label, while the member name is a short code. Reading a
 * label means reflecting over the enum field.
 */
using Xamarin.Forms;


using System.ComponentModel.DataAnnotations;

namespace TorreLor.Model
{
    #region ENUMERATIONS
    /// <summary>
    /// Because default(MMIEnergisationStatus) is 0, a field that was never assigned reads as
    /// Deactive, not Empty. Code that must tell "not set" apart from "switched off" has to assign
    /// Empty explicitly.
    /// </summary>
    public enum MMIEnergisationStatus
    {
        /// <summary>
        /// Empty sits below zero. Signed comparisons give Empty &lt; Deactive &lt; Active.
        /// Enum.GetValues orders members by unsigned magnitude, though, so -1 (0xFFFFFFFF) comes
        /// last and the list is Deactive, Active, Empty.
        /// </summary>
        Empty = -1,

        /// <summary>
        /// Deactive and Active are 0 and 1, so a 0/1 integer casts straight across; for example,
        /// (MMIEnergisationStatus)1 is Active. Any other integer such as 2 also casts without
        /// error, but it matches no member.
        /// </summary>
        Deactive = 0,

        Active = 1,
    }

    /// <summary>
    /// Here Empty is 0, so the default value of the type is Empty. None of these members has a
    /// Display attribute, so a DisplayAttribute lookup returns null and the member name is the only
    /// text available.
    /// </summary>
    public enum MMICustomerType
    {
        Empty = 0,
        Residential = 1,
        Business = 2
    }
    /// <summary>
    /// The number in each member name is not its value; for example, From8 is 1 and From1 is 6.
    /// Integer comparison keeps the listed order, so From1 sorts after From12. Turning a window
    /// into a clock time needs an explicit mapping per member rather than the integer.
    /// </summary>
    public enum MMIEnergexInspectionWindow
    {
        /// <summary>
        /// Empty is 0, which is also default(MMIEnergexInspectionWindow), so a record with no
        /// window chosen holds Empty without any assignment.
        /// </summary>
        Empty = 0,
        From8 = 1,
        From9 = 2,
        From10 = 3,
        From11 = 4,
        From12 = 5,
        /// <summary>
        /// From1 holds the highest value, 6. A new window needs its own explicit number, and
        /// reusing or shifting 1 to 6 would change the meaning of values already held as integers.
        /// </summary>
        From1 = 6
    }
    /// <summary>
    /// Member names are ISO 3166-1 alpha-3 codes. The numbers are only positions in this list, 1 to
    /// 249, not ISO numeric codes; for example, AFG is 2 here. The list is not strictly
    /// alphabetical by label: ALA (Åland Islands) comes before AFG, and CPV (Cabo Verde) follows
    /// CAN. Sorted output by label therefore needs an explicit sort.
    /// </summary>
    public enum MMICountry
    {
        /// <summary>
        /// Empty carries the label "Empty", so any list built from every member's Display name
        /// includes that word unless Empty is filtered out first.
        /// </summary>
        [Display(Name = "Empty")]
        Empty = 0,

        /// <summary>
        /// Several labels hold non-ASCII letters (Å here, and ô, ç and é further down), so the
        /// source encoding must keep them intact. An ordinal string sort puts "Åland Islands" after
        /// "Zimbabwe", because 'Å' (U+00C5) is greater than 'Z' (U+005A); a culture-aware sort is
        /// needed to place it near the start.
        /// </summary>
        [Display(Name = "Åland Islands")]
        ALA = 1,

        [Display(Name = "Afghanistan")]
        AFG = 2,

        [Display(Name = "Albania")]
        ALB = 3,

        [Display(Name = "Algeria")]
        DZA = 4,

        [Display(Name = "American Samoa")]
        ASM = 5,

        [Display(Name = "Andorra")]
        AND = 6,

        [Display(Name = "Angola")]
        AGO = 7,

        [Display(Name = "Anguilla")]
        AIA = 8,

        [Display(Name = "Antarctica")]
        ATA = 9,

        [Display(Name = "Antigua and Barbuda")]
        ATG = 10,

        [Display(Name = "Argentina")]
        ARG = 11,

        [Display(Name = "Armenia")]
        ARM = 12,

        [Display(Name = "Aruba")]
        ABW = 13,

        [Display(Name = "Australia")]
        AUS = 14,

        [Display(Name = "Austria")]
        AUT = 15,

        [Display(Name = "Azerbaijan")]
        AZE = 16,

        [Display(Name = "Bahamas")]
        BHS = 17,

        [Display(Name = "Bahrain")]
        BHR = 18,

        [Display(Name = "Bangladesh")]
        BGD = 19,

        [Display(Name = "Barbados")]
        BRB = 20,

        [Display(Name = "Belarus")]
        BLR = 21,

        [Display(Name = "Belgium")]
        BEL = 22,

        [Display(Name = "Belize")]
        BLZ = 23,

        [Display(Name = "Benin")]
        BEN = 24,

        [Display(Name = "Bermuda")]
        BMU = 25,

        [Display(Name = "Bhutan")]
        BTN = 26,

        /// <summary>
        /// Labels with a comma, such as "Bolivia, Plurinational State of", keep the official
        /// long-form word order. Splitting labels on commas, for example when writing CSV, breaks
        /// them into pieces.
        /// </summary>
        [Display(Name = "Bolivia, Plurinational State of")]
        BOL = 27,

        [Display(Name = "Bonaire, Sint Eustatius and Saba")]
        BES = 28,

        [Display(Name = "Bosnia and Herzegovina")]
        BIH = 29,

        [Display(Name = "Botswana")]
        BWA = 30,

        [Display(Name = "Bouvet Island")]
        BVT = 31,

        [Display(Name = "Brazil")]
        BRA = 32,

        [Display(Name = "British Indian Ocean Territory")]
        IOT = 33,

        [Display(Name = "Brunei Darussalam")]
        BRN = 34,

        [Display(Name = "Bulgaria")]
        BGR = 35,

        [Display(Name = "Burkina Faso")]
        BFA = 36,

        [Display(Name = "Burundi")]
        BDI = 37,

        [Display(Name = "Cambodia")]
        KHM = 38,

        [Display(Name = "Cameroon")]
        CMR = 39,

        [Display(Name = "Canada")]
        CAN = 40,

        [Display(Name = "Cabo Verde")]
        CPV = 41,

        [Display(Name = "Cayman Islands")]
        CYM = 42,

        [Display(Name = "Central African Republic")]
        CAF = 43,

        [Display(Name = "Chad")]
        TCD = 44,

        [Display(Name = "Chile")]
        CHL = 45,

        [Display(Name = "China")]
        CHN = 46,

        [Display(Name = "Christmas Island")]
        CXR = 47,

        [Display(Name = "Cocos (Keeling) Islands")]
        CCK = 48,

        [Display(Name = "Colombia")]
        COL = 49,

        [Display(Name = "Comoros")]
        COM = 50,

        [Display(Name = "Congo")]
        COG = 51,

        [Display(Name = "Congo, the Democratic Republic of the")]
        COD = 52,

        [Display(Name = "Cook Islands")]
        COK = 53,

        [Display(Name = "Costa Rica")]
        CRI = 54,

        /// <summary>
        /// This label has both an apostrophe and a non-ASCII letter, so it must be escaped if it is
        /// embedded in quoted text or markup.
        /// </summary>
        [Display(Name = "Côte d'Ivoire")]
        CIV = 55,

        [Display(Name = "Croatia")]
        HRV = 56,

        [Display(Name = "Cuba")]
        CUB = 57,

        [Display(Name = "Curaçao")]
        CUW = 58,

        [Display(Name = "Cyprus")]
        CYP = 59,

        [Display(Name = "Czech Republic")]
        CZE = 60,

        [Display(Name = "Denmark")]
        DNK = 61,

        [Display(Name = "Djibouti")]
        DJI = 62,

        [Display(Name = "Dominica")]
        DMA = 63,

        [Display(Name = "Dominican Republic")]
        DOM = 64,

        [Display(Name = "Ecuador")]
        ECU = 65,

        [Display(Name = "Egypt")]
        EGY = 66,

        [Display(Name = "El Salvador")]
        SLV = 67,

        [Display(Name = "Equatorial Guinea")]
        GNQ = 68,

        [Display(Name = "Eritrea")]
        ERI = 69,

        [Display(Name = "Estonia")]
        EST = 70,

        [Display(Name = "Ethiopia")]
        ETH = 71,

        [Display(Name = "Falkland Islands (Malvinas)")]
        FLK = 72,

        [Display(Name = "Faroe Islands")]
        FRO = 73,

        [Display(Name = "Fiji")]
        FJI = 74,

        [Display(Name = "Finland")]
        FIN = 75,

        [Display(Name = "France")]
        FRA = 76,

        [Display(Name = "French Guiana")]
        GUF = 77,

        [Display(Name = "French Polynesia")]
        PYF = 78,

        [Display(Name = "French Southern Territories")]
        ATF = 79,

        [Display(Name = "Gabon")]
        GAB = 80,

        [Display(Name = "Gambia")]
        GMB = 81,

        [Display(Name = "Georgia")]
        GEO = 82,

        [Display(Name = "Germany")]
        DEU = 83,

        [Display(Name = "Ghana")]
        GHA = 84,

        [Display(Name = "Gibraltar")]
        GIB = 85,

        [Display(Name = "Greece")]
        GRC = 86,

        [Display(Name = "Greenland")]
        GRL = 87,

        [Display(Name = "Grenada")]
        GRD = 88,

        [Display(Name = "Guadeloupe")]
        GLP = 89,

        [Display(Name = "Guam")]
        GUM = 90,

        [Display(Name = "Guatemala")]
        GTM = 91,

        [Display(Name = "Guernsey")]
        GGY = 92,

        [Display(Name = "Guinea")]
        GIN = 93,

        [Display(Name = "Guinea-Bissau")]
        GNB = 94,

        [Display(Name = "Guyana")]
        GUY = 95,

        [Display(Name = "Haiti")]
        HTI = 96,

        [Display(Name = "Heard Island and McDonald Islands")]
        HMD = 97,

        [Display(Name = "Holy See (Vatican City State)")]
        VAT = 98,

        [Display(Name = "Honduras")]
        HND = 99,

        [Display(Name = "Hong Kong")]
        HKG = 100,

        [Display(Name = "Hungary")]
        HUN = 101,

        [Display(Name = "Iceland")]
        ISL = 102,

        [Display(Name = "India")]
        IND = 103,

        [Display(Name = "Indonesia")]
        IDN = 104,

        [Display(Name = "Iran, Islamic Republic of")]
        IRN = 105,

        [Display(Name = "Iraq")]
        IRQ = 106,

        [Display(Name = "Ireland")]
        IRL = 107,

        [Display(Name = "Isle of Man")]
        IMN = 108,

        [Display(Name = "Israel")]
        ISR = 109,

        [Display(Name = "Italy")]
        ITA = 110,

        [Display(Name = "Jamaica")]
        JAM = 111,

        [Display(Name = "Japan")]
        JPN = 112,

        [Display(Name = "Jersey")]
        JEY = 113,

        [Display(Name = "Jordan")]
        JOR = 114,

        [Display(Name = "Kazakhstan")]
        KAZ = 115,

        [Display(Name = "Kenya")]
        KEN = 116,

        [Display(Name = "Kiribati")]
        KIR = 117,

        [Display(Name = "Korea, Democratic People's Republic of")]
        PRK = 118,

        [Display(Name = "Korea, Republic of")]
        KOR = 119,

        [Display(Name = "Kuwait")]
        KWT = 120,

        [Display(Name = "Kyrgyzstan")]
        KGZ = 121,

        [Display(Name = "Lao People's Democratic Republic")]
        LAO = 122,

        [Display(Name = "Latvia")]
        LVA = 123,

        [Display(Name = "Lebanon")]
        LBN = 124,

        [Display(Name = "Lesotho")]
        LSO = 125,

        [Display(Name = "Liberia")]
        LBR = 126,

        [Display(Name = "Libya")]
        LBY = 127,

        [Display(Name = "Liechtenstein")]
        LIE = 128,

        [Display(Name = "Lithuania")]
        LTU = 129,

        [Display(Name = "Luxembourg")]
        LUX = 130,

        [Display(Name = "Macao")]
        MAC = 131,

        [Display(Name = "Macedonia, the former Yugoslav Republic of")]
        MKD = 132,

        [Display(Name = "Madagascar")]
        MDG = 133,

        [Display(Name = "Malawi")]
        MWI = 134,

        [Display(Name = "Malaysia")]
        MYS = 135,

        [Display(Name = "Maldives")]
        MDV = 136,

        [Display(Name = "Mali")]
        MLI = 137,

        [Display(Name = "Malta")]
        MLT = 138,

        [Display(Name = "Marshall Islands")]
        MHL = 139,

        [Display(Name = "Martinique")]
        MTQ = 140,

        [Display(Name = "Mauritania")]
        MRT = 141,

        [Display(Name = "Mauritius")]
        MUS = 142,

        [Display(Name = "Mayotte")]
        MYT = 143,

        [Display(Name = "Mexico")]
        MEX = 144,

        [Display(Name = "Micronesia, Federated States of")]
        FSM = 145,

        [Display(Name = "Moldova, Republic of")]
        MDA = 146,

        [Display(Name = "Monaco")]
        MCO = 147,

        [Display(Name = "Mongolia")]
        MNG = 148,

        [Display(Name = "Montenegro")]
        MNE = 149,

        [Display(Name = "Montserrat")]
        MSR = 150,

        [Display(Name = "Morocco")]
        MAR = 151,

        [Display(Name = "Mozambique")]
        MOZ = 152,

        [Display(Name = "Myanmar")]
        MMR = 153,

        [Display(Name = "Namibia")]
        NAM = 154,

        [Display(Name = "Nauru")]
        NRU = 155,

        [Display(Name = "Nepal")]
        NPL = 156,

        [Display(Name = "Netherlands")]
        NLD = 157,

        [Display(Name = "New Caledonia")]
        NCL = 158,

        [Display(Name = "New Zealand")]
        NZL = 159,

        [Display(Name = "Nicaragua")]
        NIC = 160,

        [Display(Name = "Niger")]
        NER = 161,

        [Display(Name = "Nigeria")]
        NGA = 162,

        [Display(Name = "Niue")]
        NIU = 163,

        [Display(Name = "Norfolk Island")]
        NFK = 164,

        [Display(Name = "Northern Mariana Islands")]
        MNP = 165,

        [Display(Name = "Norway")]
        NOR = 166,

        [Display(Name = "Oman")]
        OMN = 167,

        [Display(Name = "Pakistan")]
        PAK = 168,

        [Display(Name = "Palau")]
        PLW = 169,

        [Display(Name = "Palestine, State of")]
        PSE = 170,

        [Display(Name = "Panama")]
        PAN = 171,

        [Display(Name = "Papua New Guinea")]
        PNG = 172,

        [Display(Name = "Paraguay")]
        PRY = 173,

        [Display(Name = "Peru")]
        PER = 174,

        [Display(Name = "Philippines")]
        PHL = 175,

        [Display(Name = "Pitcairn")]
        PCN = 176,

        [Display(Name = "Poland")]
        POL = 177,

        [Display(Name = "Portugal")]
        PRT = 178,

        [Display(Name = "Puerto Rico")]
        PRI = 179,

        [Display(Name = "Qatar")]
        QAT = 180,

        [Display(Name = "Réunion")]
        REU = 181,

        [Display(Name = "Romania")]
        ROU = 182,

        [Display(Name = "Russian Federation")]
        RUS = 183,

        [Display(Name = "Rwanda")]
        RWA = 184,

        [Display(Name = "Saint Barthélemy")]
        BLM = 185,

        [Display(Name = "Saint Helena, Ascension and Tristan da Cunha")]
        SHN = 186,

        [Display(Name = "Saint Kitts and Nevis")]
        KNA = 187,

        [Display(Name = "Saint Lucia")]
        LCA = 188,

        [Display(Name = "Saint Martin (French part)")]
        MAF = 189,

        [Display(Name = "Saint Pierre and Miquelon")]
        SPM = 190,

        [Display(Name = "Saint Vincent and the Grenadines")]
        VCT = 191,

        [Display(Name = "Samoa")]
        WSM = 192,

        [Display(Name = "San Marino")]
        SMR = 193,

        [Display(Name = "Sao Tome and Principe")]
        STP = 194,

        [Display(Name = "Saudi Arabia")]
        SAU = 195,

        [Display(Name = "Senegal")]
        SEN = 196,

        [Display(Name = "Serbia")]
        SRB = 197,

        [Display(Name = "Seychelles")]
        SYC = 198,

        [Display(Name = "Sierra Leone")]
        SLE = 199,

        [Display(Name = "Singapore")]
        SGP = 200,

        [Display(Name = "Sint Maarten (Dutch part)")]
        SXM = 201,

        [Display(Name = "Slovakia")]
        SVK = 202,

        [Display(Name = "Slovenia")]
        SVN = 203,

        [Display(Name = "Solomon Islands")]
        SLB = 204,

        [Display(Name = "Somalia")]
        SOM = 205,

        [Display(Name = "South Africa")]
        ZAF = 206,

        [Display(Name = "South Georgia and the South Sandwich Islands")]
        SGS = 207,

        [Display(Name = "South Sudan")]
        SSD = 208,

        [Display(Name = "Spain")]
        ESP = 209,

        [Display(Name = "Sri Lanka")]
        LKA = 210,

        [Display(Name = "Sudan")]
        SDN = 211,

        [Display(Name = "Suriname")]
        SUR = 212,

        [Display(Name = "Svalbard and Jan Mayen")]
        SJM = 213,

        [Display(Name = "Swaziland")]
        SWZ = 214,

        [Display(Name = "Sweden")]
        SWE = 215,

        [Display(Name = "Switzerland")]
        CHE = 216,

        [Display(Name = "Syrian Arab Republic")]
        SYR = 217,

        /// <summary>
        /// To read a label, take typeof(MMICountry).GetField(value.ToString()) and call
        /// GetCustomAttribute&lt;DisplayAttribute&gt;()?.GetName(). No ResourceType is set, so
        /// GetName returns the Name literal unchanged. For an undefined value, ToString gives the
        /// digits, and GetField returns null.
        /// </summary>
        [Display(Name = "Taiwan")]
        TWN = 218,

        [Display(Name = "Tajikistan")]
        TJK = 219,

        [Display(Name = "Tanzania, United Republic of")]
        TZA = 220,

        [Display(Name = "Thailand")]
        THA = 221,

        [Display(Name = "Timor-Leste")]
        TLS = 222,

        [Display(Name = "Togo")]
        TGO = 223,

        [Display(Name = "Tokelau")]
        TKL = 224,

        [Display(Name = "Tonga")]
        TON = 225,

        [Display(Name = "Trinidad and Tobago")]
        TTO = 226,

        [Display(Name = "Tunisia")]
        TUN = 227,

        [Display(Name = "Turkey")]
        TUR = 228,

        [Display(Name = "Turkmenistan")]
        TKM = 229,

        [Display(Name = "Turks and Caicos Islands")]
        TCA = 230,

        [Display(Name = "Tuvalu")]
        TUV = 231,

        [Display(Name = "Uganda")]
        UGA = 232,

        [Display(Name = "Ukraine")]
        UKR = 233,

        [Display(Name = "United Arab Emirates")]
        ARE = 234,

        [Display(Name = "United Kingdom")]
        GBR = 235,

        [Display(Name = "United States")]
        USA = 236,

        [Display(Name = "United States Minor Outlying Islands")]
        UMI = 237,

        [Display(Name = "Uruguay")]
        URY = 238,

        [Display(Name = "Uzbekistan")]
        UZB = 239,

        [Display(Name = "Vanuatu")]
        VUT = 240,

        [Display(Name = "Venezuela, Bolivarian Republic of")]
        VEN = 241,

        [Display(Name = "Vietnam")]
        VNM = 242,

        [Display(Name = "Virgin Islands, British")]
        VGB = 243,

        [Display(Name = "Virgin Islands, U.S.")]
        VIR = 244,

        [Display(Name = "Wallis and Futuna")]
        WLF = 245,

        [Display(Name = "Western Sahara")]
        ESH = 246,

        [Display(Name = "Yemen")]
        YEM = 247,

        [Display(Name = "Zambia")]
        ZMB = 248,

        /// <summary>
        /// ZWE holds the top value, 249. Casting any integer outside -1 to 249... more precisely
        /// outside 0 to 249, such as 250 or -1, to MMICountry does not throw; it yields an unnamed
        /// value with no Display attribute. Enum.IsDefined is how to tell a real member from such a
        /// value.
        /// </summary>
        [Display(Name = "Zimbabwe")]
        ZWE = 249
    }
    /// <summary>
    /// The member names are two-letter codes whose Display labels are the readable distributor
    /// names. Empty is -1, so default(MMIElectricityDistributor) is AC rather than Empty, and
    /// Enum.GetValues lists Empty last.
    /// </summary>
    public enum MMIElectricityDistributor
    {
        /// <summary>
        /// Empty's label is also "Empty", so a picker or list built from these labels shows it as a
        /// choice unless it is skipped.
        /// </summary>
        [Display(Name = "Empty")]
        Empty = -1,

        /// <summary>
        /// AC holds 0, the default for the type. A distributor field that was never assigned
        /// therefore reads as AC, labelled "ACT", and only an explicit Empty marks "no distributor
        /// chosen".
        /// </summary>
        [Display(Name = "ACT")]
        AC = 0,

        [Display(Name = "Essential Energy")]
        CE = 1,

        [Display(Name = "Ausgrid")]
        EA = 2,

        [Display(Name = "Endeavour Energy")]
        IE = 3,

        /// <summary>
        /// EX is the only distributor whose inspection windows are modelled here
        /// (MMIEnergexInspectionWindow); EA has inspection times (MMIAusgridInspectionTime). Changing
        /// EX's value or name affects any code that decides whether to ask for an inspection window.
        /// </summary>
        [Display(Name = "Energex")]
        EX = 4,

        /// <summary>
        /// The values run without gaps from -1 to 10. A range check of -1 to 10 on an incoming
        /// integer matches Enum.IsDefined for this enum, but only while the numbering stays
        /// contiguous.
        /// </summary>
        [Display(Name = "SA Power Networks")]
        SA = 5,

        [Display(Name = "Jemena")]
        AG = 6,

        [Display(Name = "CitiPower")]
        CI = 7,

        [Display(Name = "Powercor")]
        PO = 8,

        [Display(Name = "Ausnet")]
        TR = 9,

        /// <summary>
        /// UN holds the highest value, 10. A new distributor needs the next free number, and
        /// reusing or renumbering an existing value changes the meaning of every integer already
        /// stored or sent for that distributor.
        /// </summary>
        [Display(Name = "United")]
        UN = 10
    }
    #endregion
}
