/*
 * Gathers the user's other active enquiries, upcoming inspections and current applications, then
 * records a move-in on the server together with those lists. The page must set MoveInData first.
 * PopulateUserActivity filters each fetched list to drop entries for MoveInData's own property.
 * MoveInTenant then attaches the filtered application and enquiry lists to MoveInData before
 * sending it. After the PUT, a "Move In" activity item is posted when the property ID is positive.
 * The remaining async methods pass MoveInData's tokens to App.MoveInPlanService and return its
 * answers unchanged.
 */
using TorreLor.Model;
using TorreLor.Services;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorreLor.ViewModel.MoveIn
{
    public class MoveInActivityPageViewModel : BaseNavigationPageViewModel
    {
        private bool isLoading;
        public bool IsLoading
        {
            get
            {
                return isLoading;
            }
            set
            {
                // Raises change notification only when the value actually differs, so setting the
                // same flag twice does not refresh bindings.
                if (isLoading != value)
                {
                    isLoading = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        private MoveInListView selectedList;
        public MoveInListView SelectedList
        {
            get
            {
                return selectedList;
            }
            set
            {
                if (selectedList != value)
                {
                    selectedList = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Must be set before PopulateUserActivity, MoveInTenant or any plan-service call, because
        /// each reads its properties. The setter notifies on every assignment, even when the same
        /// instance is assigned again.
        /// </summary>
        private MoveInData moveInData;
        public MoveInData MoveInData
        {
            get
            {
                return moveInData;
            }
            set
            {
                moveInData = value;
                this.NotifyPropertyChanged();
            }
        }

        private List<InspectionData> inspectionList;
        public List<InspectionData> InspectionList
        {
            get
            {
                return inspectionList;
            }
            set
            {
                inspectionList = value;
                this.NotifyPropertyChanged();
            }
        }

        private List<EnquiryData> enquiryList;
        public List<EnquiryData> EnquiryList
        {
            get
            {
                return enquiryList;
            }
            set
            {
                enquiryList = value;
                this.NotifyPropertyChanged();
            }
        }

        private List<ApplicationData> applicationList;
        public List<ApplicationData> ApplicationList
        {
            get
            {
                return applicationList;
            }
            set
            {
                applicationList = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Recomputed from the global API location on each read. It raises no notification, so a
        /// binding shows the value read when it binds.
        /// </summary>
        public bool IsApplicationVisible
        {
            get
            {
                return Globals.APILocation != APILocation.UK;
            }
        }

        public MoveInActivityPageViewModel(BindableObject page) : base(page)
        {
            // The lists start empty rather than null, so bindings and MoveInTenant still have a
            // list when PopulateUserActivity never runs, throws, or gets null back from a service.
            this.InspectionList = new List<InspectionData>();
            this.EnquiryList = new List<EnquiryData>();
            this.ApplicationList = new List<ApplicationData>();
        }

        public async Task PopulateUserActivity()
        {
            // An exception from the enquiry fetch skips both later fetches. Exceptions from either
            // try end here and are not passed to the caller, so each list keeps whatever was last
            // assigned.
            try
            {
                var enqList = await App.EnquiryService.GetEnquiries(true);
                if (enqList != null)
                {
                    // Keeps only active enquiries that have details and whose property differs
                    // from the move-in property. For example, with MoveInData.PropertyID 42, an
                    // active enquiry on 42 is dropped and one on 17 is kept.
                    this.EnquiryList = enqList.Where<EnquiryData>(e => e.EnqDetail != null && e.EnqDetail.PropertyID != this.MoveInData.PropertyID && e.EnqDetail.ActiveState == ActiveState.Active).ToList<EnquiryData>();
                }
                // With this inner try, a failure fetching inspections or applications leaves the
                // enquiry list already assigned in place.
                try
                {
                    var inspList = await App.InspectionService.GetInspections(false);
                    if (inspList != null)
                    {
                        // Keeps only upcoming inspections, comparing start time with now in UTC,
                        // so one that started a minute ago is dropped. Cancelled inspections and
                        // those for the move-in property are also removed.
                        this.InspectionList = inspList.Where<InspectionData>(i => i.InspDetail != null && i.InspDetail.StartDayTimeUTC > DateTime.UtcNow && i.InspDetail.IsCancelled == false && i.InspDetail.PropertyID != this.MoveInData.PropertyID).ToList<InspectionData>();
                    }
                    // Runs only if the inspection fetch did not throw, because both fetches share
                    // the inner try.
                    var appList = await App.ApplicationService.GetApplications(false);
                    if (appList != null)
                    {
                        // Requires both application and property details and a current status, and
                        // also excludes the move-in property.
                        this.ApplicationList = appList.Where<ApplicationData>(a => a.AppDetail != null && a.PropDetail != null && a.AppDetail.IsCurrentStatus == true && a.AppDetail.PropertyID != this.MoveInData.PropertyID).ToList<ApplicationData>();
                    }
                }
                catch
                {

                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Marks the user as no longer looking, then records the move-in; any failure, including a
        /// failed save, is passed on to the caller.
        /// </summary>
        public async Task MoveInTenant()
        {
            try
            {
                // The status is changed and saved before anything is sent. If SaveUser throws,
                // suggestions are not cleared and no move-in is sent, but the in-memory status
                // already reads NoLongerLooking.
                App.User.Preferences.Status = TenantStatus.NoLongerLooking;
                await App.UserService.SaveUser();
                SuburbService.Instance.ClearSuggestions();
            
                // These are the filtered lists from PopulateUserActivity. If it has not run, they
                // are the empty lists from the constructor.
                this.MoveInData.AppList = this.ApplicationList;
                this.MoveInData.EnqList = this.EnquiryList;
                await SaveMoveInDataOnServer();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// PUTs the whole MoveInData as JSON. Only for a positive PropertyID whose property lookup
        /// returns non-null does it then post an activity item. An exception from the PUT stops
        /// before any activity item is posted.
        /// </summary>
        private async Task SaveMoveInDataOnServer()
        {
            var json = JsonConvert.SerializeObject(this.MoveInData);
            await RemoteDataService.Instance.HttpPut("api/MoveIn", json);


            if (this.MoveInData.PropertyID > 0)
            {
                var propertyObj = await App.PropertyService.GetProperty(this.MoveInData.PropertyID);

                if (propertyObj != null)
                {
                    PropertyActivityItemModel objPropActivityItemModel = new PropertyActivityItemModel();
                    objPropActivityItemModel.StatusName = "Move In";
                    objPropActivityItemModel.PropertyID = propertyObj.ID;
                    objPropActivityItemModel.PropDetail = propertyObj;
                    objPropActivityItemModel.DateAddedUTC = DateTime.UtcNow;
                    objPropActivityItemModel.ActivityType = PropertyActivityItemType.MoveIn;
                    objPropActivityItemModel.EmailBody = "";
                    objPropActivityItemModel.EmailSubject = "";
                    objPropActivityItemModel.StatusID = 0;
                    // Serialized only after every other field is set, so the posted JSON carries
                    // them. The string is kept on the model and then sent as the request body.
                    objPropActivityItemModel.PropertyActivityItemJSON = JsonConvert.SerializeObject(objPropActivityItemModel);

                    await RemoteDataService.Instance.HttpPost("api/Activity/Item/Create", objPropActivityItemModel.PropertyActivityItemJSON);
                }
            }
        }

        #region MFC 1.0.10 Related

        /// <summary>
        /// Returns the service's answer as is. A null MoveInData throws here, as it does in each of
        /// the calls below.
        /// </summary>
        public async Task<bool> DoesPlanExist()
        {
            return await App.MoveInPlanService.DoesPlanExist(this.MoveInData.AgentToken, this.MoveInData.SourcePropertyToken); 
        }

        public async Task<bool> IsMMIOn()
        {
            return await App.MoveInPlanService.IsMMIOn(); 
        }

        public async Task<MMIRequestReady> GetMMIRequestReady()
        {
            // Reads the backing field, which holds the same object as the MoveInData property.
            return await App.MoveInPlanService.GetMMIRequestReady(this.moveInData.SecretToken, this.moveInData.ProspectID);
        }


        public async Task<MMIRequestReadyStatus> GetMMIReadyStatus()
        {
            return await App.MoveInPlanService.GetMMIReadyStatus(this.moveInData.SecretToken);
        }

        public async Task<MMIRequestReadyStatus> GetIsMMIOnPlanExistReadyStatus()
        {
            // Sends the agent token, the source property token and the third token from MoveInData
            // in one call.
            return await App.MoveInPlanService.GetIsMMIOnPlanExistReadyStatus(this.MoveInData.AgentToken, this.MoveInData.SourcePropertyToken, this.moveInData.SecretToken); 
        }
        #endregion


    }
}
