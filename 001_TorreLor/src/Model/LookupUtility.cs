/*
 * Defines lookup codes for listing tips and ads, property sort orders, feedback questions,
 * inspection requests, property types and features, profile tabs and rating prompts. Enums without
 * explicit values number from 0 in declaration order.
 */
using System.ComponentModel.DataAnnotations;

namespace TorreLor.Model
{
    /// <summary>
    /// Members take implicit values 0 to 7, so a default TipType is Text.
    /// </summary>
    public enum TipType
    {
        Text,
        Tip,
        MoveMeInAd,
        Video,
        EarlyBirdAd,
        BackgroundCheckAd,
        GenericAd,
        FENLATIARewardsAd,
    }

    public enum PropertySortBy
    {
        Street,
        Suburb,
        Price,
        DateListed,
        MoveInDate,
        AvailableInspections
    }

    public enum QuestionType
    {
        StarRating = 1,
        Comment = 2,
        SmileRating = 3,
        PriceSlider = 4,
        Buttons = 5,
        Picker = 6,
        Slider = 7,
        /// <summary>
        /// Switch has no explicit value, so it takes the previous value plus one: 8.
        /// </summary>
        Switch
    }

    public enum QuestionWidth
    {
        Small = 25,
        Medium = 50,
        Large = 100
    }

    public enum PropertyQuestionID
    {
        PropertyRating = 1,
        PropertyComment = 2,
        PropertyPresentation = 3,
        IdealPrice = 4,
        ApplyingStatus = 5
    }

    /// <summary>
    /// Grouped codes: 1x changes to an inspection registration, 2x responses given without
    /// registering, 3x changes to an enquiry.
    /// </summary>
    public enum RequestType
    {
        None = 0,
        Register = 10,
        Change = 11,
        Cancel = 12,
        NotSuitable = 21,
        AdviseWhenTimes = 22,
        ChangeEnquiry = 31,
        CancelEnquiry = 32,
    }

    /// <summary>
    /// No member is 0, so the default PropertyCategory value names no category; the same holds for
    /// PropertyFeature and PropertyStatus.
    /// </summary>
    public enum PropertyCategory
    {
        House = 1,
        Townhouse = 2,
        Unit = 3,
        Other = 4
    }

    public enum PropertyFeature
    {
        Furnished = 1,
        PetsAllowed = 2,
        Pool = 3,
        BathTub = 4,
        Cooling = 5,
        Heating = 6,
        Ensuite = 7,
        Alarm = 8,
        SolarPanels = 9,
        Dishwasher = 10,
        FloorArea = 11
    }

    public enum PropertyStatus
    {
        New = 1,
        Updated = 2,
        Other = 3,
    }

    public enum ProfileTab
    {
        Detail,
        Preferences
    }

    public enum RatingResponse
    {
        Closed = 1,
        SentFeedback = 2,
        Rated = 3,
        DontShowAgain = 4,
        /// <summary>
        /// ThreeStar is an alias sharing the value 3 with Rated, so a stored or received 3 cannot
        /// tell the two apart.
        /// </summary>
        ThreeStar = Rated
    }

    public enum RatingActivated
    {
        Auto = 1,
        Manual = 2
    }
}
