using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreLor.Model
{
    /// <summary>
    /// Contains details of an individual property
    /// </summary>
    public class PropertyModel
    {
        /// <summary>
        /// Contains the ID of the property
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Stores the type of property, apartment etc
        /// </summary>
        public PropertyType Type { get; set; }

        /// <summary>
        /// Contains the street number which can also be null
        /// </summary>
        public string StreetNo { get; set; }

        /// <summary>
        /// Contains the street only
        /// </summary>
        public string Street { get; set; }

        /// <summary>
        /// Contains the area the property is located in
        /// </summary>
        public string Suburb { get; set; }

        /// <summary>
        /// Contains the StreetNo + Street + Suburb
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Contains the postcode for the area of the prop
        /// </summary>
        public string PostCode { get; set; }

        /// <summary>
        /// Contains which country the property is located in
        /// </summary>
        public string Country { get; set; }

        private string mainImageURL;
        /// <summary>
        /// Contains the URL of the image to display for the property, returns a placeholder image if none uploaded
        /// </summary>
        public string MainImageURL
        {
            get
            {
                // A null or empty URL falls back to the bundled placeholder image name.
                if (string.IsNullOrEmpty(mainImageURL))
                {
                    return "no_property_image.png";
                }
                else
                {
                    return mainImageURL;
                }
            }
            set
            {
                mainImageURL = value;
            }
        }

        /// <summary>
        /// Stores a URL to the floor plan file
        /// </summary>
        public string Floorplan { get; set; }

        /// <summary>
        /// Stores a Thumbnail image url for the image.
        /// </summary>
        public string MainImageThumbnailURL
        {
            get
            {
                if(string.IsNullOrEmpty(MainImageURL))
                {
                    return "no_property_image.png";
                }
                else {
                    // Built from MainImageURL, which never returns empty, so the placeholder
                    // branch above cannot be reached; the placeholder passes through Replace
                    // unchanged. E.g. ".../normal/a.jpg" gives ".../small/a.jpg".
                    return MainImageURL.Replace("/normal/", "/small/");//returns a thumbnail version of the url
                }
            }
        }

        /// <summary>
        /// Contains the index of the image to display on property viewer
        /// </summary>
        public int ImageIndex { get; set; }

        /// <summary>
        /// Contains when the property is going to be available for move in, this can be empty
        /// </summary>
        public string DisplayAvailableDate { get; set; }

        /// <summary>
        /// Contains the number of bedrooms of the property
        /// </summary>
        public int Beds { get; set; }

        public int Baths { get; set; }

        public int Cars { get; set; }

        /// <summary>
        /// Stores the numeric price of the property
        /// </summary>
        public double Price { get; set; }

        /// <summary>
        /// Stores the text representation of the price
        /// </summary>
        public string DisplayPrice { get; set; }

        /// <summary>
        /// Stores if it is furnished or not
        /// </summary>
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

        /// <summary>
        /// Contains what we want to highlight about the listing
        /// </summary>
        public string Headline { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Stores whether this property is available, soon to be liste, leased etc
        /// </summary>
        public PropertyStatus Status { get; set; }

        public string Category { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>
        /// Stores the Agency Details for the listing
        /// </summary>
        public AgencyModel Agent { get; set; } = new AgencyModel();

        /// <summary>
        /// If the user has requested to be on the waiting list, this will be filled with their response
        /// </summary>
        public bool OnList { get; set; }

        public bool HasChanged { get; set; }

        /// <summary>
        /// Contains the Agent ID that has listed the property, should be same as Agent.ID
        /// </summary>
        public int ListingAgentID { get; set; }

        /// <summary>
        /// Contains the Listing agent name if the user wants to know who it came from. This is the authorised profile name (Staff member, mgr) etc
        /// </summary>
        public string ListingAgentName { get; set; }

        /// <summary>
        /// Contains a URL of the agents profile URL
        /// </summary>
        public string ListingAgentProfileImageURL { get; set; }

        /// <summary>
        /// This stores the Apply Link, which could be to 2Apply, TA or 3rd party URL
        /// </summary>
        public string ApplyLink { get; set; }

        /// <summary>
        /// This stores the type of link it is so we can sent different requests to the server
        /// </summary>
        public ApplicationLink LinkType { get; set; }

        /// <summary>
        /// Stores whether the user has liked the property or not
        /// </summary>
        public LikeState LikeState { get; set; }

        /// <summary>
        /// Stores a note about the property
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// Stores the count of inspections that are available for booking
        /// </summary>
        public int InspectionsAvailable { get; set; }


        public bool Deleted { get; set; }

        public DateTime DateListedUTC { get; set; }

        public DateTime AvailableDateUTC { get; set; }

        public DateTime VacateDateUTC { get; set; }

        /// <summary>
        /// True while a vacate date is set and still ahead; with no vacate date, true when the
        /// available date is unset (epoch) or still ahead.
        /// </summary>
        public bool RestrictedAccess
        {
            get
            {
                // A set vacate date takes precedence over the available date.
                if (VacateDateUTC != Globals.Epoch)
                    return VacateDateUTC > DateTime.UtcNow;
                else
                {
                    if (AvailableDateUTC == Globals.Epoch || AvailableDateUTC > DateTime.UtcNow)
                        return true;
                    else
                        return false;
                }
            }
        }

        /// <summary>
        /// Used to show the property matched on the user's suburb watchlist preference
        /// </summary>
        public bool SuburbMatch { get; set; }

        /// <summary>
        /// Whether the mobile user opts in to receive updates about more details on MoveMeIn. If they have opted in, then it will be not null
        /// </summary>
        public MoveMeInToken MMIToken { get; set; }

        /// <summary>
        /// Setting from back end that tells us whether we should show a prop as applicable over TA
        /// </summary>
        public bool ApplyWithTA { get; set; }

        /// <summary>
        /// Setting from back end that tells us whether we should show a prop as applicable over 2A
        /// </summary>
        public bool ApplyWith2Apply { get; set; }

        public ApplyBeforeInspSetting ApplyBeforeInspectionSetting { get; set; }

        /// <summary>
        /// Setting from back end that stores whether someone CAN apply with ApplyWith2Apply or ApplyWithTA
        /// </summary>
        public bool ApplyBeforeInspection { get; set; }

        /// <summary>
        /// Stores whether they are allowed to apply before inspection and they applied through a 2A/TA URL
        /// </summary>
        public bool AllowToApplyBeforeInsp { get; set; } = false;

        /// <summary>
        /// 2Apply wins when both apply flags are set; empty string when neither is set.
        /// </summary>
        public string ApplicationProviderIcon
        {
            get
            {
                if (ApplyWith2Apply)
                {
                    return "twoapply_icon.png";
                }
                else if (ApplyWithTA)
                {
                    return "activity_icon_filled";
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Follows the same precedence as ApplicationProviderIcon so the icon and text always
        /// match.
        /// </summary>
        public string ApplicationProviderText
        {
            get
            {
                if (ApplyWith2Apply)
                {
                    return "Apply with 2Apply";
                }
                else if (ApplyWithTA)
                {
                    return "Apply with TenantApp";
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Stores the JSON of the inspection times that will be available for booking. If null, there is no booking
        /// </summary>
        public string Inspections { get; set; }

        public string VideoTourLink { get; set; }

        public VideoTourLinkType VideoTourLinkType { get; set; }

        public string VideoTourLinkPhrase { get; set; }

        /// <summary>
        /// Strips the "{VideoTourLink}" merge field so the phrase can be shown without the link,
        /// e.g. "Watch {VideoTourLink} now" gives "Watch  now". Null or empty passes through
        /// unchanged.
        /// </summary>
        public string VideoTourLinkPhraseNoMergeField
        {
            get
            {
                if (!string.IsNullOrEmpty(VideoTourLinkPhrase) && VideoTourLinkPhrase.Contains("{VideoTourLink}"))
                {
                    return VideoTourLinkPhrase.Replace("{VideoTourLink}", "");
                }
                else
                {
                    return VideoTourLinkPhrase;
                }
            }
        }

        /// <summary>
        /// Whether this listing has preapproval by an agency
        /// </summary>
        public bool EnableAppPreApproval { get; set; }

        public bool EarlyBirdListed { get; set; }
        public Guid PropertyGUID { get; set; }
        public bool InsightsInspectedVisible { get; set; }
        public bool InsightsAppliedVisible { get; set; }
        public string InsightsInspected { get; set; }
        public string InsightsApplied { get; set; }

        /// <summary>
        /// Initialised empty so callers can enumerate without a null check, unless a deserialiser
        /// sets null.
        /// </summary>
        public List<string> Images { get; set; } = new List<string>();
        public List<PropertyQuestionResult> Questions { get; set; } = new List<PropertyQuestionResult>();
    }

    /// <summary>
    /// Contains propertyID and UserID for this Mobile User so we can opt them into our shadow MoveMeIn API calls later on
    /// </summary>
    public class MoveMeInToken
    {
        /// <summary>
        /// Unique guid that tracks the originating Property Token on the agents site.  We use the LandlordID in the database.
        /// </summary>
        public Guid AgentToken { get; set; }

        /// <summary>
        /// Unique property token on the agent site
        /// </summary>
        public string SourcePropertyToken { get; set; }

        /// <summary>
        /// Whether this user is available in MoveMeIn shadow database
        /// </summary>
        public int ProspectID { get; set; }

        public bool MMIExcludedAgent { get; set; }

        /// <summary>
        /// Zero when no connector log is set.
        /// </summary>
        public int ConnectorLogID { get; set; } = 0;
    }

}
