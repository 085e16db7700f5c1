/*
 * Holds the data behind a property detail page: the listing fetched from the server, the enquiry,
 * inspection, rating and comment objects that callers assign, and the commands the page binds to.
 * PopulateProperty loads the listing by ID and deserializes it off the calling thread. Several
 * derived flags and GetEnableTenantAppSharing read from Property, so they need it loaded first.
 * IsLoading is shared between the load and the upgrade command, which ignores taps while either is
 * running. The upgrade command sends the user either to the subscription page or to a tip's
 * redirect URL opened in the external browser.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TorreLor.Model;
using Xamarin.Forms;
using Xamarin.Essentials;
using TorreLor.Services;
using TorreLor.View;
using FFImageLoading.Forms;
using TorreLor.Extensions;

namespace TorreLor.ViewModel.Property
{
    public class PropertyPageViewModel : BaseViewModel
    {
        #region Variable
        private bool isLoading;
        private PropertyModel property;
        private EnquiryModel enquiry;
        private InspectionModel inspection;
        private PropertyQuestionResult rating;
        private PropertyQuestionResult comment;
        private Xamarin.Forms.Command onEnquiryAddedCommand;
        private Xamarin.Forms.Command openVideoTourCommand;
        private string pageTemplate_Title;
        private Command pageTemplate_OnBackClicked;
        private Command pageTemplate_OnMoreClicked;
        /// <summary>
        /// Backing field for VideoPreview; it is public, so writing it directly skips the change
        /// notification that the property raises.
        /// </summary>
        public ImageSource videoPreview;
        #endregion
        #region Property
        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                isLoading = value;
                NotifyPropertyChanged(nameof(IsLoading));
            }
        }
        public PropertyModel Property
        {
            get
            {
                return property;
            }
            set
            {
                property = value;
                NotifyPropertyChanged(nameof(Property));
            }
        }
        public EnquiryModel Enquiry
        {
            get { return enquiry; }
            set
            {
                enquiry = value;
                NotifyPropertyChanged(nameof(Enquiry));
            }
        }
        public InspectionModel Inspection
        {
            get { return inspection; }
            set
            {
                inspection = value;
                NotifyPropertyChanged(nameof(Inspection));
            }
        }
        public PropertyQuestionResult Rating
        {
            get { return rating; }
            set
            {
                rating = value;
                NotifyPropertyChanged(nameof(Rating));
            }
        }
        public PropertyQuestionResult Comment
        {
            get { return comment; }
            set
            {
                comment = value;
                NotifyPropertyChanged(nameof(Comment));
            }
        }
        /// <summary>
        /// This setter and the other command and title setters below notify only when the reference
        /// changes, so assigning the same instance again does not raise PropertyChanged.
        /// </summary>
        public Xamarin.Forms.Command OnEnquiryAddedCommand
        {
            get { return onEnquiryAddedCommand; }
            set
            {
                if (onEnquiryAddedCommand != value)
                {
                    onEnquiryAddedCommand = value;
                    NotifyPropertyChanged(nameof(OnEnquiryAddedCommand));
                }
            }
        }
        public Xamarin.Forms.Command OpenVideoTourCommand
        {
            get { return openVideoTourCommand; }
            set
            {
                if (openVideoTourCommand != value)
                {
                    openVideoTourCommand = value;
                    NotifyPropertyChanged(nameof(OpenVideoTourCommand));
                }
            }
        }
        public string PageTemplate_Title
        {
            get { return pageTemplate_Title; }
            set
            {
                if (pageTemplate_Title != value)
                {
                    pageTemplate_Title = value;
                    NotifyPropertyChanged(nameof(PageTemplate_Title));
                }
            }
        }
        /// <summary>
        /// Computed on each read from Property, with no notification of its own; it is true if any
        /// of the four amenity flags is set, e.g. a pet-friendly, unfurnished listing with no
        /// bathtub or pool gives true.
        /// </summary>
        public bool HasFeature
        {
            get
            {
                return Property.Furnished || Property.PetFriendly || Property.HasBathtub || Property.HasPool;
            }
        }
        public Command PageTemplate_OnBackClicked
        {
            get { return pageTemplate_OnBackClicked; }
            set
            {
                if (pageTemplate_OnBackClicked != value)
                {
                    pageTemplate_OnBackClicked = value;
                    NotifyPropertyChanged(nameof(PageTemplate_OnBackClicked));
                }
            }
        }
        public Command PageTemplate_OnMoreClicked
        {
            get { return pageTemplate_OnMoreClicked; }
            set
            {
                if (pageTemplate_OnMoreClicked != value)
                {
                    pageTemplate_OnMoreClicked = value;
                    NotifyPropertyChanged(nameof(PageTemplate_OnMoreClicked));
                }
            }
        }

        public ImageSource VideoPreview
        {
            get
            {
                return videoPreview;
            }
            set
            {
                videoPreview = value;
                NotifyPropertyChanged(nameof(VideoPreview));
            }
        }

        /// <summary>
        /// True when the listing has a floor plan or a video tour link; when both are null or empty
        /// it gives false.
        /// </summary>
        public bool ShowStackVideoAndFloorPlan
        {
            get
            {
                return !string.IsNullOrEmpty(Property.Floorplan) || !string.IsNullOrEmpty(Property.VideoTourLink);
            }
        }

        public bool IsGuestUser
        {
            // Reads App.User on every access instead of caching the result.
            get => App.User.IsGuestUser();
        }

        /// <summary>
        /// Created once in the constructor and never replaced, so it has no notifying setter.
        /// </summary>
        public Command UpgradeInsightsCommand { get; }
        #endregion

        public PropertyPageViewModel()
        {
            UpgradeInsightsCommand = new Command(ExecuteUpgradeInsightsCommand);
        }

        #region Method

        /// <summary>
        /// IsLoading is set for the whole fetch; a null response, an error flag or an empty body
        /// leaves Property unchanged.
        /// </summary>
        public async Task PopulateProperty(int propertyID)
        {
            IsLoading = true;
            HttpResponse response = await RemoteDataService.Instance.HttpGet("api/Property/" + propertyID, false);

            if (response != null && !response.Error)
            {
                if (string.IsNullOrEmpty(response.Value))
                {
                    IsLoading = false;
                    return;
                }
                // Deserialization runs on the thread pool so parsing a large JSON body does not
                // block the caller; the result is assigned after the await, which raises the
                // Property notification.
                this.Property = await Task.Run(() =>
                {
                    var prop = Newtonsoft.Json.JsonConvert.DeserializeObject<PropertyModel>(response.Value);
                    return prop;
                });


            }
            // Reached on every non-throwing path, including a null or failed response.
            IsLoading = false;
        }

        /// <summary>
        /// Dereferences property.Agent, so a Property with an agent must already be set, for
        /// example by PopulateProperty.
        /// </summary>
        public async Task<bool> GetEnableTenantAppSharing()
        {
            return await App.PropertyService.GetEnableTenantAppSharing(this.property.Agent.ID);
        }

        /// <summary>
        /// Declared async void because it is a Command handler, so exceptions are caught here since
        /// nothing awaits it. The IsLoading check drops repeat taps, and it also drops taps made
        /// while PopulateProperty is loading.
        /// </summary>
        private async void ExecuteUpgradeInsightsCommand()
        {
            if (IsLoading)
            {
                return;
            }

            IsLoading = true;

            try
            {
                // ShowSubscriptionTypesPage comes from the base view model; when it is true, the
                // subscription page opens with a source tag naming this screen, and the tip lookup
                // is skipped.
                if (ShowSubscriptionTypesPage)
                {
                    await NavigationService.NavigateTo(new SubscriptionTypesPage("src=app-activity-property-details"), true);
                    return;
                }

                var tip = await App.TipService.GetTip(TipType.FENLATIARewardsAd);

                // Without a tip there is nothing to open; finally still clears IsLoading.
                if (tip == null)
                {
                    return;
                }

                // Rewrites the tip's source tag, e.g. ...?src=app-search&x=1 becomes
                // ...?src=app-activity-property-details&x=1; a URL without that tag is opened
                // unchanged.
                string upgradeURL = tip.RedirectURL.Replace("src=app-search", "src=app-activity-property-details");
                await OpenBrowser(upgradeURL);

            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Returns early when uri.IsEmpty() reports empty; otherwise it logs the URI as an
        /// OpenBrowser event before launching the system browser, and any launch error is logged
        /// instead of thrown.
        /// </summary>
        public async Task OpenBrowser(string uri)
        {
            try
            {
                if (uri.IsEmpty())
                {
                    return;
                }
                LoggerService.TrackEvent("OpenBrowser", new Dictionary<string, string>
                {
                    { "uri", uri }
                });
                await Browser.OpenAsync(uri, BrowserLaunchMode.External);
            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }
        }
        #endregion
    }


}
