// Stands in for the app's back end (the tenant API), which cannot be had here.
// The JSON shapes the app reads and sends, copied from its model classes (001_TorreLor/src/Model and the
// enums beside it): the same property names and types, enums as their numbers. Only the members that the
// app's Newtonsoft.Json can set are here; read-only members it computes itself are left out.
using System.Text.Json.Nodes;

namespace TorreLor.Api
{
    public static class Epoch
    {
        public static readonly DateTime Value = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    }

    // ---- enums (numbers as in the app) ----
    public enum IdentityProviderType { Facebook = 1, Apple = 2 }
    public enum RatingActivated { Auto = 1, Manual = 2 }
    public enum RatingResponse { Closed = 1, SentFeedback = 2, Rated = 3, DontShowAgain = 4 }
    public enum InitializedState { None = 0, Started = 1, Completed = 2 }
    public enum MoveInBy { Now, BeforeDate, AfterDate, NoDate }
    public enum MoveInWith { Single, Couple, Friends, Family, None = -1 }
    public enum TenantStatus { JustBrowsing = 1, ActivelyLooking = 2, NeedSomethingSoon = 3, NeedSomethingNow = 4, NoLongerLooking = 5 }
    public enum PropertyCategory { House = 1, Townhouse = 2, Unit = 3, Other = 4 }
    public enum PropertyFeature { Furnished = 1, PetsAllowed = 2, Pool = 3, BathTub = 4, Cooling = 5, Heating = 6, Ensuite = 7, Alarm = 8, SolarPanels = 9, Dishwasher = 10, FloorArea = 11 }
    public enum PropertyType { All = -1, Rental = 0, Sale, BDM, Appraisal }
    public enum PropertyStatus { New = 1, Updated = 2, Other = 3 }
    public enum ApplicationLink { ApplyLink = 0, OneForm = 1, TRA = 2 }
    public enum LikeState { Neutral = 0, Liked, Disliked }
    public enum VideoTourLinkType { Video = 0, WebpageLink, YouTubeVideo, VimeoVideo, FacebookVideo }
    public enum ApplyBeforeInspSetting { OfficeOff = 0, PerPropertyDefaultOff = 1, PerPropertyDefaultOn = 2, OfficeOn = 3 }
    public enum QuestionType { StarRating = 1, Comment = 2, SmileRating = 3, PriceSlider = 4, Buttons = 5, Picker = 6, Slider = 7, Switch }
    public enum TipType { Text, Tip, MoveMeInAd, Video, EarlyBirdAd, BackgroundCheckAd, GenericAd, FENLATIARewardsAd }
    public enum TenantAppPlatform { Android, iOS, Web }
    public enum MobileCodeRequestResponse { Denied, NotAuthenticated, UpdateRequired, CodeSent }
    public enum FENLATIAProfileSubscriptionType { Free = 0, Rewards = 10, Plus = 20, Pro = 40, Ultimate = 50 }
    public enum ApplicationExternalStatus { Unknown = 0, Received, Processing, Approved, Accepted, Withdrawn, Declined }
    public enum AppStatusGroup { Received = 1, Processing = 2, Paid = 3, Unsuccessful = 4, Withdrawn = 5 }
    public enum ApplicationCategory { ApplicationFile = 11 }
    public enum PropertyActivityItemType
    {
        NewProperty = 1, Shortlisted, ROLEvent, PendingRating, ApplicationUpdate, PropertyRemoved, MoveIn,
        EnquiryInactivated, EnquiryUnsubscribed, AgentContacted, ApplicationAck, ApplicationReceived, ApplicationStatusUpdate
    }

    [Flags]
    public enum FENLATIAProfileSubscriptionInclusions
    {
        FindMe = 1 << 0, EarlyBirdAlerts = 1 << 1, MoveMeIn = 1 << 2, PropertyTracker = 1 << 3,
        PersonalisedEmailAddress = 1 << 4, PropertyHits = 1 << 5, PeopleInspected = 1 << 6, ApplicationCount = 1 << 7,
        ThreeMonthDiscount = 1 << 8, TwelveMonthDiscount = 1 << 9, IDVerification = 1 << 10, BackgroundCheck = 1 << 11,
        AdFreeExperience = 1 << 12, SortByPopularity = 1 << 13
    }

    // ---- account ----
    public class ChallengeModel
    {
        public string Challenge { get; set; }
    }

    public class MobileCodeRequestModel
    {
        public string Mobile { get; set; }
        public TenantAppPlatform Platform { get; set; }
        public string Token { get; set; }
        public string Signature { get; set; }
    }

    public class TenantAppLoginRequest
    {
        public string EncryptedData { get; set; }
    }

    public class UserModel
    {
        public int ID { get; set; }
        public Guid UserID { get; set; } = Guid.Empty;
        public Guid Token { get; set; } = Guid.Empty;
        public DateTime TokenExpiryUTC { get; set; } = DateTime.UtcNow;
        public DateTime DataExpiryUTC { get; set; } = DateTime.UtcNow;
        public string FirstName { get; set; } = string.Empty;
        public string LastName { get; set; } = string.Empty;
        public string Mobile { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string ProfileImageURL { get; set; } = "user_profile.png";
        public IdentityProviderType IdentityProviderType { get; set; }
        public bool ConfirmOnHideProperty { get; set; } = true;
        public string DevicePlatform { get; set; } = string.Empty;
        public bool AppEnabled { get; set; }
        public bool ConfirmOnHideTip { get; set; } = true;
        public string ProviderUserID { get; set; } = string.Empty;
        public string PushToken { get; set; } = string.Empty;
        public RatingActivated RatingActivated { get; set; }
        public RatingResponse RatingResponse { get; set; }
        public DateTime LastRatingActivatedUTC { get; set; } = Epoch.Value;
        public int BuildNumber { get; set; }
        public int LeaseID { get; set; }
        public int PropertyID { get; set; }
        public int ProspectID { get; set; }
        public string TimeZone { get; set; } = string.Empty;
        public Guid InspectionGUID { get; set; } = Guid.Empty;
        public UserPreferencesModel Preferences { get; set; } = new UserPreferencesModel();
        public FENLATIAProfileSubscriptionInclusions FENLATIAProfileSubscriptionInclusions { get; set; }
        public FENLATIAProfileSubscriptionType FENLATIAProfileSubscriptionType { get; set; }
        public DateTime FENLATIAProfileSubscriptionStartDateUTC { get; set; } = Epoch.Value;
        public DateTime FENLATIAProfileSubscriptionEndDateUTC { get; set; } = Epoch.Value;
    }

    public class UserPreferencesModel
    {
        public InitializedState Initialized { get; set; }
        public int ID { get; set; }
        public int MinBeds { get; set; }
        public int MaxBeds { get; set; }
        public int MinBaths { get; set; }
        public int MaxBaths { get; set; }
        public int MinCars { get; set; }
        public int MaxCars { get; set; }
        public int MinPrice { get; set; }
        public int MaxPrice { get; set; }
        public MoveInBy MoveInBy { get; set; }
        public MoveInWith MoveInWith { get; set; }
        public DateTime MoveInDateUTC { get; set; } = Epoch.Value;
        public List<PropertyCategory> PropertySearchTypes { get; set; } = new List<PropertyCategory>();
        public List<PropertyFeature> PropertyFeatureList { get; set; } = new List<PropertyFeature>();
        public List<SuburbModel> Suburbs { get; set; } = new List<SuburbModel>();
        public TenantStatus Status { get; set; } = TenantStatus.JustBrowsing;
        public string Keywords { get; set; }
        public DateTime EarlyBirdUnsubDateUTC { get; set; } = Epoch.Value;
    }

    public class SuburbModel
    {
        public int ID { get; set; }
        public string SuburbName { get; set; }
        public string Postcode { get; set; }
        public string State { get; set; }
        public string CountryCode { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double MinLatitude { get; set; }
        public double MaxLatitude { get; set; }
        public double MinLongitude { get; set; }
        public double MaxLongitude { get; set; }
        public double Radius { get; set; }
        public double RecentEnquiryLatitude { get; set; }
        public double RecentEnquiryLongitude { get; set; }
        public string PredictionAddress { get; set; }
        public string FullAddress { get; set; }
        public string StreetNo { get; set; }
        public string UnitNo { get; set; }
        public string Street { get; set; }
        public string Suburb { get; set; }
        public string Country { get; set; }
        public string PlaceID { get; set; }
        public string PlaceName { get; set; }
        public bool IsPartial { get; set; }
    }

    // ---- search ----
    public class PropertySearchData
    {
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public double? Radius { get; set; }
        public UserModel User { get; set; }
    }

    public class AgencyModel
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Mobile { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string Website { get; set; }
        public string Address { get; set; }
        public string LogoURL { get; set; }
        public string LogoBackgroundColor { get; set; }
    }

    public class MoveMeInToken
    {
        public Guid AgentToken { get; set; }
        public string SourcePropertyToken { get; set; }
        public int ProspectID { get; set; }
        public bool MMIExcludedAgent { get; set; }
        public int ConnectorLogID { get; set; }
    }

    public class PropertyQuestionResult
    {
        public int AnswerID { get; set; }
        public int QuestionID { get; set; }
        public int SortOrder { get; set; }
        public Guid UserID { get; set; }
        public int PropertyID { get; set; }
        public DateTime LastUpdatedUTC { get; set; } = Epoch.Value;
        public QuestionType QuestionType { get; set; }
        public string QuestionTitle { get; set; }
        public string Options { get; set; }
        public string Answer { get; set; } = string.Empty;
        public string DefaultOption { get; set; }
    }

    public class PropertyModel
    {
        public int ID { get; set; }
        public PropertyType Type { get; set; }
        public string StreetNo { get; set; }
        public string Street { get; set; }
        public string Suburb { get; set; }
        public string Address { get; set; }
        public string PostCode { get; set; }
        public string Country { get; set; }
        public string MainImageURL { get; set; }
        public string Floorplan { get; set; }
        public int ImageIndex { get; set; }
        public string DisplayAvailableDate { get; set; }
        public int Beds { get; set; }
        public int Baths { get; set; }
        public int Cars { get; set; }
        public double Price { get; set; }
        public string DisplayPrice { get; set; }
        public bool Furnished { get; set; }
        public bool PetFriendly { get; set; }
        public bool HasPool { get; set; }
        public bool HasBathtub { get; set; }
        public bool Alarm { get; set; }
        public bool SolarPanels { get; set; }
        public bool SolarHotWater { get; set; }
        public bool WaterTank { get; set; }
        public bool GreyWaterSystem { get; set; }
        public bool Dishwasher { get; set; }
        public double FloorArea { get; set; }
        public string Heating { get; set; }
        public bool HasHeating { get; set; }
        public string Cooling { get; set; }
        public bool HasCooling { get; set; }
        public int Ensuite { get; set; }
        public string Headline { get; set; }
        public string Description { get; set; }
        public PropertyStatus Status { get; set; }
        public string Category { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public AgencyModel Agent { get; set; } = new AgencyModel();
        public bool OnList { get; set; }
        public bool HasChanged { get; set; }
        public int ListingAgentID { get; set; }
        public string ListingAgentName { get; set; }
        public string ListingAgentProfileImageURL { get; set; }
        public string ApplyLink { get; set; }
        public ApplicationLink LinkType { get; set; }
        public LikeState LikeState { get; set; }
        public string Note { get; set; }
        public int InspectionsAvailable { get; set; }
        public bool Deleted { get; set; }
        public DateTime DateListedUTC { get; set; }
        public DateTime AvailableDateUTC { get; set; }
        public DateTime VacateDateUTC { get; set; } = Epoch.Value;
        public bool SuburbMatch { get; set; }
        public MoveMeInToken MMIToken { get; set; }
        public bool ApplyWithTA { get; set; }
        public bool ApplyWith2Apply { get; set; }
        public ApplyBeforeInspSetting ApplyBeforeInspectionSetting { get; set; }
        public bool ApplyBeforeInspection { get; set; }
        public bool AllowToApplyBeforeInsp { get; set; }
        public string Inspections { get; set; }
        public string VideoTourLink { get; set; }
        public VideoTourLinkType VideoTourLinkType { get; set; }
        public string VideoTourLinkPhrase { get; set; }
        public bool EnableAppPreApproval { get; set; }
        public bool EarlyBirdListed { get; set; }
        public Guid PropertyGUID { get; set; }
        public bool InsightsInspectedVisible { get; set; }
        public bool InsightsAppliedVisible { get; set; }
        public string InsightsInspected { get; set; }
        public string InsightsApplied { get; set; }
        public List<string> Images { get; set; } = new List<string>();
        public List<PropertyQuestionResult> Questions { get; set; } = new List<PropertyQuestionResult>();
    }

    public class TipModel
    {
        public int ID { get; set; }
        public TipType Type { get; set; }
        public string IconURL { get; set; }
        public string Headline { get; set; }
        public string Description { get; set; }
        public string ImageURL { get; set; }
        public string VideoURL { get; set; }
        public bool Deleted { get; set; }
        public string RedirectURL { get; set; }
    }

    // ---- settings, membership tiers ----
    public class AppSettings
    {
        public bool UpdateRequired { get; set; }
        public bool AppReviews { get; set; }
        public bool IsSingleSignOnEnabled { get; set; }
        public bool IsShareGroupsEnabled { get; set; }
        public bool LiveChat { get; set; }
        public string LiveChatURL { get; set; }
        public string MoveMeInHeadline { get; set; }
        public bool AppPagesStatus { get; set; }
    }

    public class FENLATIAProfileSubscriptionDetails
    {
        public FENLATIAProfileSubscriptionType SubscriptionType { get; set; }
        public string Title { get; set; }
        public long PriceInCents { get; set; }
        public string PriceFrequency { get; set; }
        public bool PriceReduced { get; set; }
        public long ReducedPriceInCents { get; set; }
        public string ReducedPriceFrequency { get; set; }
        public FENLATIAProfileSubscriptionInclusions SubscriptionInclusions { get; set; }
        public string ProductName { get; set; }
    }

    public class FENLATIAProfileSubscriptionInclusionDetails
    {
        public string Description { get; set; }
        public string Name { get; set; }
    }

    public class FENLATIAProfileSubscriptionTypeCardDetails
    {
        public FENLATIAProfileSubscriptionDetails SubscriptionDetails { get; set; }
        public List<FENLATIAProfileSubscriptionInclusionDetails> InclusionsDetails { get; set; }
    }

    // ---- share groups (the account checks read them; their routes come later) ----
    public class ShareGroup
    {
        public int ID { get; set; }
        public string GroupName { get; set; }
        public DateTime DateAddedUTC { get; set; }
    }

    public class ShareGroupUser
    {
        public int ID { get; set; }
        public int GroupID { get; set; }
        public Guid UserID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }
        public DateTime DateAddedUTC { get; set; }
        public bool Accepted { get; set; }
        public bool Removed { get; set; }
    }

    public class ShareGroupUsers
    {
        public ShareGroup Group { get; set; }
        public List<ShareGroupUser> Users { get; set; }
    }

    public class AddGroupUserResponse
    {
        public bool Success { get; set; }
        public ShareGroupUser ReturnValue { get; set; }
        public string ErrorMessage { get; set; }
    }

    // ---- applications and activity ----
    public class ApplicationModel
    {
        public int ID { get; set; }
        public int PropertyID { get; set; }
        public int ApplicationID { get; set; }
        public string ApplicationIDPrefix { get; set; }
        public DateTime DateCreatedUTC { get; set; }
        public int StatusID { get; set; }
        public int StatusRequiredID { get; set; }
        public DateTime StatusDateUTC { get; set; }
        public string RentOnApp { get; set; }
        public string ApplicantList { get; set; }
        public bool IsCurrentStatus { get; set; }
        public bool HasChanged { get; set; }
        public string StatusMessage { get; set; }
        public ApplicationExternalStatus ExternalStatus { get; set; }
    }

    public class ApplicationData
    {
        public ApplicationModel AppDetail { get; set; }
        public PropertyModel PropDetail { get; set; }
    }

    public class ApplicationFile
    {
        public int ID { get; set; }
        public Guid ProspectGUID { get; set; }
        public ApplicationCategory Category { get; set; }
        public int Type { get; set; }
        public string FileName { get; set; }
        public string FileURL { get; set; }
        public bool IsEncrypted { get; set; }
        public DateTime DateAddedUTC { get; set; }
        public DateTime LastUpdatedUTC { get; set; }
        public byte[] FileByteArray { get; set; }
        public string AddedBy { get; set; }
        public double SizeInBytes { get; set; }
        public string Title { get; set; }
    }

    public class PropertyActivityItemModel
    {
        public int ID { get; set; }
        public Guid UserID { get; set; }
        public string Initials { get; set; }
        public int GroupCount { get; set; }
        public PropertyActivityItemType ActivityType { get; set; }
        public int ActivityID { get; set; }
        public int StatusID { get; set; }
        public int PropertyID { get; set; }
        public PropertyModel PropDetail { get; set; }
        public string StatusName { get; set; }
        public string EmailSubject { get; set; }
        public string EmailBody { get; set; }
        public DateTime EventDate { get; set; } = Epoch.Value;
        public DateTime DateAddedUTC { get; set; }
        public bool Viewed { get; set; }
        public string PropertyActivityItemJSON { get; set; }
        public bool IsPropertySetAsDeleted { get; set; }
    }

    // ---- inspections, bookings, enquiries, organise, pre-qualification (InspectionRoutes) ----
    // Times as the user's phone shows them ("local") are strings without a zone (yyyy-MM-ddTHH:mm:ss), as the app reads them.
    public enum RequestType { None = 0, Register = 10, Change = 11, Cancel = 12, NotSuitable = 21, AdviseWhenTimes = 22, ChangeEnquiry = 31, CancelEnquiry = 32 }
    public enum ResponseStatus { Ok = 1, TimeNoLongerAvailable = 11, AlreadyRegistered = 12, TimesNowAvailable = 13, ActiveEnquiry = 14, InvalidFirstLastName = 31, InvalidEmail = 32, InvalidMobile = 33, InvalidEnquiryID = 35, InvalidRequestData = 41, PropertyNotListed = 42 }
    public enum InspectionStatus { None = 0, NewEnquiry = 10, TimesNotSuitable = 425, ConfirmedWeb = 428, Registered = 430, RemindedSMSReply = 434, ConfirmedSMSReply = 436, ChangedProspect = 440, CancelInspection = 1000, CancelledProspect = 1010, Unsubscribed = 1050 }
    public enum PrequalQuestionType { Unknown = 0, TextSingleLine = 1, TextMultiline = 2, Dropdown = 3, Datepicker = 4, Checkbox = 5, CheckboxList = 6 }

    public class BookingRequest
    {
        public RequestType RequestType { get; set; }
        public int PropertyID { get; set; }
        public int EnquiryID { get; set; }
        public int InspectionID { get; set; }
        public string Message { get; set; }
        public DateTime InspectionDateTimeUTC { get; set; } = Epoch.Value;
    }

    public class InspectionTimeModel
    {
        public int InspectionID { get; set; }
        public int StaffID { get; set; }
        public int Duration { get; set; }
        public DateTime StartDayTimeUTC { get; set; }
        public string StartDayTime { get; set; }
        public bool Available { get; set; }
    }

    public class AvailableDayModel
    {
        public DateTime AvailableDayUTC { get; set; }
        public string AvailableDay { get; set; }
        public List<InspectionTimeModel> AvailableTimes { get; set; } = new List<InspectionTimeModel>();
    }

    public class BookingResponse
    {
        public ResponseStatus Status { get; set; }
        public int PropertyID { get; set; }
        public int EnquiryID { get; set; }
        public int InspectionID { get; set; }
        public InspectionStatus InspectionStatus { get; set; }
        public string InspectionDateTime { get; set; }
        public DateTime InspectionDateTimeUTC { get; set; } = Epoch.Value;
        public List<AvailableDayModel> AvailableDays { get; set; } = new List<AvailableDayModel>();
    }

    public class InspectionModel
    {
        public int ID { get; set; }
        public int PropertyID { get; set; }
        public int Duration { get; set; }
        public int EnquiryID { get; set; }
        public bool IsCancelled { get; set; }
        public InspectionStatus EnquiryInspectionStatus { get; set; }
        public DateTime StartDayTimeUTC { get; set; } = Epoch.Value;
        public string StartDayTime { get; set; }
        public Guid UserID { get; set; }
        public string Initials { get; set; }
        public string EnquirySource { get; set; }
    }

    public class InspectionData
    {
        public InspectionModel InspDetail { get; set; } = new InspectionModel();
        public PropertyModel PropDetail { get; set; } = new PropertyModel();
    }

    public class EnquiryModel
    {
        public int ID { get; set; }
        public int ProspectID { get; set; }
        public int ActiveState { get; set; }
        public int PropertyID { get; set; }
        public int InspectionID { get; set; }
        public int InspectionStatusID { get; set; }
        public DateTime EnquiryDateUTC { get; set; }
        public string Message { get; set; }
        public DateTime RegisteredTimeUTC { get; set; } = Epoch.Value;
    }

    public class EnquiryData
    {
        public EnquiryModel EnqDetail { get; set; } = new EnquiryModel();
        public PropertyModel PropDetail { get; set; } = new PropertyModel();
        public InspectionModel InspDetail { get; set; } = new InspectionModel();
    }

    public class OrganiseInspectionTimeModel
    {
        public int InspectionID { get; set; }
        public int StaffID { get; set; }
        public int Duration { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public DateTime StartDayTimeUTC { get; set; }
        public bool Available { get; set; }
    }

    public class PropertyTravelTime
    {
        public int PropertyID { get; set; }
        public int TimeToProperty { get; set; }
    }

    /// <summary>AllInspectionTimes is keyed by the local date (yyyy-MM-ddT00:00:00).</summary>
    public class OrganisePropertyModel
    {
        public PropertyModel PropDetail { get; set; } = new PropertyModel();
        public Dictionary<string, List<OrganiseInspectionTimeModel>> AllInspectionTimes { get; set; } = new Dictionary<string, List<OrganiseInspectionTimeModel>>();
        public List<PropertyTravelTime> TravelTimes { get; set; } = new List<PropertyTravelTime>();
        public string SelectedDateTimeString { get; set; } = string.Empty;
        public InspectionStatus EnquiryInspectionStatusID { get; set; }
        public int EnquiryID { get; set; }
        public bool Available { get; set; }
        public DateTime SelectedDateTimeUTC { get; set; } = Epoch.Value;
    }

    public class OrganiseDataModel
    {
        public List<OrganisePropertyModel> Properties { get; set; } = new List<OrganisePropertyModel>();
        public List<InspectionData> Inspections { get; set; } = new List<InspectionData>();
    }

    public class PreQualificationQuestionSettings
    {
        public int QuestionID { get; set; }
        public int SettingType { get; set; } = 1;
        public Guid AgentID { get; set; }
        public int PageNumber { get; set; } = 1;
        public int SortOrder { get; set; }
        public bool IsMandatory { get; set; }
        public string RequiredAnswer { get; set; } = "";
        public bool IsEnabled { get; set; } = true;
    }

    public class PreQualificationAnswer
    {
        public Guid AgentID { get; set; }
        public int QuestionID { get; set; }
        public int ProspectID { get; set; }
        public string Answer { get; set; } = "";
        public DateTime LastUpdatedUTC { get; set; } = Epoch.Value;
    }

    /// <summary>Answer comes before QuestionType: the app reads Answer when QuestionType is set.</summary>
    public class PreQualificationQuestion
    {
        public int QuestionID { get; set; }
        public string DisplayText { get; set; } = "";
        public string QuestionOptions { get; set; } = "";
        public bool QuestionEnabled { get; set; } = true;
        public PreQualificationQuestionSettings QuestionSettings { get; set; }
        public PreQualificationAnswer Answer { get; set; }
        public PrequalQuestionType QuestionType { get; set; }
    }

    public class MultiplePreQualificationQuestion
    {
        public Guid AgentID { get; set; }
        public int ProspectID { get; set; }
        public List<PreQualificationQuestion> PreQualificationQuestions { get; set; } = new List<PreQualificationQuestion>();
    }

    public class FailedPrequalQuestion
    {
        public PropertyModel Property { get; set; }
        public List<PreQualificationQuestion> PreQualificationQuestions { get; set; }
    }

    /// <summary>A question an agency asks before a booking (seed.json, per agency).</summary>
    public class SeedPrequalQuestion
    {
        public int QuestionID { get; set; }
        public string DisplayText { get; set; }
        public PrequalQuestionType QuestionType { get; set; }
        public string QuestionOptions { get; set; } = "";
        public bool IsMandatory { get; set; }
        public string RequiredAnswer { get; set; } = "";
    }

    // ---- seed.json (the server's own shapes) ----
    public class Seed
    {
        public string About { get; set; }
        public SeedSettings Settings { get; set; }
        public SeedKeys Keys { get; set; }
        public List<SeedSuburb> Suburbs { get; set; }
        public List<SeedAgency> Agencies { get; set; }
        public List<SeedProperty> Properties { get; set; }
        public List<PropertyQuestionResult> ReviewQuestions { get; set; }
        public List<SeedTip> Tips { get; set; }
        public List<FENLATIAProfileSubscriptionTypeCardDetails> Subscriptions { get; set; }
        public List<JsonObject> EnergyPlans { get; set; }
        public SeedMoveIn MoveIn { get; set; } = new SeedMoveIn();
        public List<SeedApplication> Applications { get; set; } = new List<SeedApplication>();
    }

    /// <summary>An application made at an agent's with this mobile before the account existed; joined to the account that signs up with it.</summary>
    public class SeedApplication
    {
        public string Mobile { get; set; }
        public int PropertyID { get; set; }
        public string Applicants { get; set; }
        public List<SeedApplicationStatus> Statuses { get; set; } = new List<SeedApplicationStatus>();
    }

    public class SeedApplicationStatus
    {
        public ApplicationExternalStatus Status { get; set; }
        public double DaysAgo { get; set; }
    }

    public class SeedSettings
    {
        public int MinimumBuild { get; set; }
        public bool AppReviews { get; set; }
        public bool IsSingleSignOnEnabled { get; set; }
        public bool IsShareGroupsEnabled { get; set; }
        public bool LiveChat { get; set; }
        public string LiveChatURL { get; set; }
        public string MoveMeInHeadline { get; set; }
        public bool AppPagesStatus { get; set; }
        public string ClientID { get; set; }
        public int TokenLifetimeDays { get; set; } = 90;
        public int RefreshWithinDays { get; set; } = 7;
        public int CodeLifetimeMinutes { get; set; } = 10;
        public int CodeAttempts { get; set; } = 5;
        public int PriceNoLimit { get; set; }
        public int CountNoLimit { get; set; }
        public Dictionary<string, double> DefaultRadius { get; set; } = new Dictionary<string, double>();
    }

    public class SeedKeys
    {
        public Dictionary<string, string> GoogleMaps { get; set; }
        public List<string> Encryption { get; set; }
    }

    public class SeedSuburb
    {
        public string SuburbName { get; set; }
        public string Postcode { get; set; }
        public string State { get; set; }
        public string StateName { get; set; }
        public string City { get; set; }
        public string Council { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string TimeZone { get; set; }
        public double UtcOffsetHours { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string PlaceID { get; set; }
    }

    public class SeedStaff
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Photo { get; set; }
    }

    public class SeedAgency : AgencyModel
    {
        public string Key { get; set; }
        public bool EnableTenantAppSharing { get; set; }
        public List<SeedStaff> Staff { get; set; } = new List<SeedStaff>();
        public List<SeedPrequalQuestion> PrequalQuestions { get; set; } = new List<SeedPrequalQuestion>();
    }

    public class SeedInspectionTime
    {
        public int InDays { get; set; }
        public string At { get; set; }
        public int Minutes { get; set; } = 15;
    }

    public class SeedProperty : PropertyModel
    {
        public string AgencyKey { get; set; }
        public int ListedDaysAgo { get; set; }
        public int AvailableInDays { get; set; }
        public List<SeedInspectionTime> InspectionTimes { get; set; } = new List<SeedInspectionTime>();
    }

    public class SeedTip : TipModel
    {
        public List<string> Countries { get; set; } = new List<string>();
    }
}
