/*
 * Unsubscribes a property from move-in by sending the server the user's other enquiries and
 * applications. UnSubscribe gathers the active enquiries and current applications that belong to
 * other properties, serialises them as MoveInData and sends them with a PUT. On success it clears
 * the local activities and suburb suggestions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Newtonsoft.Json;

using TorreLor.Model;
using TorreLor.Extensions;
using TorreLor.Services;

namespace TorreLor.ViewModel.MoveIn
{
    class MoveInUnsubPageViewModel : BaseNavigationPageViewModel
    {
        private bool isLoading;

        public bool IsLoading
        {
            get => isLoading;
            set
            {
                if (isLoading != value)
                {
                    isLoading = value;
                    NotifyPropertyChanged(nameof(IsLoading));
                }
            }
        }

        /// <summary>
        /// The constructor also sets up the left navigation button.
        /// </summary>
        public MoveInUnsubPageViewModel(BindableObject page) : base(page) => SetUpLeftNavButton(true);

        /// <summary>
        /// Returns true only when the PUT succeeds and the local clean-up finishes. Any exception,
        /// whether from the services or the serialiser, is logged and gives false.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> UnSubscribe(int propertyID)
        {
            try
            {
                var enquiryList = new List<EnquiryData>();
                var applicationList = new List<ApplicationData>();

                // If either service returns null, its list is sent empty rather than null.
                var mmiEnquiries = await App.EnquiryService.GetEnquiries(false);
                if (mmiEnquiries != null)
                {
                    // An enquiry is kept only if its details are present, its state is active and
                    // its property is not propertyID.
                    enquiryList = mmiEnquiries.Where(e => e.EnqDetail != null &&
                                                          e.EnqDetail.PropertyID != propertyID &&
                                                          e.EnqDetail.ActiveState == ActiveState.Active).ToList();
                }

                var mmiApps = await App.ApplicationService.GetApplications(false);
                if (mmiApps != null)
                {
                    // An application is kept only if both detail objects are present, its
                    // current-status flag is set and its property is not propertyID.
                    applicationList = mmiApps.Where(a => a.AppDetail != null &&
                                                         a.PropDetail != null &&
                                                         a.AppDetail.IsCurrentStatus &&
                                                         a.AppDetail.PropertyID != propertyID).ToList();
                }

                var mmiData = new MoveInData
                {
                    AppList = applicationList,
                    EnqList = enquiryList
                };

                string json = JsonConvert.SerializeObject(mmiData);
                var response = await RemoteDataService.Instance.HttpPut("api/MoveIn/Unsubscribe", json);
                // A server error returns false before anything local is cleared.
                if (response.Error)
                {
                    return false;
                }

                // Local activity and suburb suggestions are cleared only after the server has
                // accepted the request.
                await ActivityService.Instance.RemoveAll(true);
                SuburbService.Instance.ClearSuggestions();

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError("MoveInUnsubPageViewModel", "UnSubscribe", ex);
            }
            return false;
        }
    }
}
