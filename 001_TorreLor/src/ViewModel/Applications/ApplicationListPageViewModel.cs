/*
 * Drives the applications list screen: it loads the user's applications, narrows them by search
 * text and a filter model into an observable collection, and decides whether an app banner shows.
 * PopulateApplicationList runs the status check, the rating load and the list load in that order.
 * GetApplications then calls FilterApplications, which also reruns when the filter page returns a
 * new filter. The banner flag is recomputed whenever the list, the pages status or the rating
 * changes. IsNavigating is shared by the navigation commands, so a second tap is ignored while one
 * is in progress.
 */
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View.Applications;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreLor.ViewModel.Applications
{
    public partial class ApplicationListPageViewModel : BaseNavigationPageViewModel
    {
        /// <summary>
        /// Starts as a new model so FilterApplications can read its flags before any filter is
        /// chosen; ExecuteFilterCommand keeps it non-null by substituting a fresh model for null.
        /// </summary>
        private ApplicationFilterModel filter = new ApplicationFilterModel();
        /// <summary>
        /// Both lists start empty so the count and emptiness properties have something to read
        /// before the first load.
        /// </summary>
        private List<ApplicationData> applicationList = new List<ApplicationData>();
        private ObservableCollection<ApplicationData> filteredApplicationList = new ObservableCollection<ApplicationData>();
        private bool isLoading;
        private bool isLoadingPdf;
        private string userAppPercent;
        private string userAppStatus;
        private double completedPercent;
        private string userAppLastUpdated;
        private bool showLastUpdated;
        private bool noteVisible;
        private Color statusColor;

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
        public bool IsApplicationListEmpty
        {
            get => ApplicationList.IsEmpty();
        }

        /// <summary>
        /// True only when applications exist but the filters hide them all, which separates
        /// "nothing matches" from "no applications"; it is notified from both list setters because
        /// it reads both.
        /// </summary>
        public bool IsFilteredApplicationListEmpty
        {
            get => ApplicationList.IsNotEmpty() && FilteredApplicationList.IsEmpty();
        }

        public bool IsLoadingPdf
        {
            get => isLoadingPdf;
            set
            {
                if (isLoadingPdf != value)
                {
                    isLoadingPdf = value;
                    NotifyPropertyChanged(nameof(IsLoadingPdf));
                }
            }
        }


        public string UserAppPercent
        {
            get => userAppPercent;
            set
            {
                if (userAppPercent != value)
                {
                    userAppPercent = value;
                    NotifyPropertyChanged(nameof(UserAppPercent));
                }
            }
        }

        public string UserAppStatus
        {
            get => userAppStatus;
            set
            {
                if (userAppStatus != value)
                {
                    userAppStatus = value;
                    NotifyPropertyChanged(nameof(UserAppStatus));
                }
            }
        }

        public double CompletedPercent
        {
            get => completedPercent;
            set
            {
                completedPercent = value;
                NotifyPropertyChanged(nameof(CompletedPercent));
            }
        }

        public string UserAppLastUpdated
        {
            get => userAppLastUpdated;
            set
            {
                if (userAppLastUpdated != value)
                {
                    userAppLastUpdated = value;
                    NotifyPropertyChanged(nameof(UserAppLastUpdated));
                }
            }
        }

        public bool ShowLastUpdated
        {
            get => showLastUpdated;
            set
            {
                if (showLastUpdated != value)
                {
                    showLastUpdated = value;
                    NotifyPropertyChanged(nameof(ShowLastUpdated));
                }
            }
        }

        public Color StatusColor
        {
            get => statusColor;
            set
            {
                if (statusColor != value)
                {
                    statusColor = value;
                    NotifyPropertyChanged(nameof(StatusColor));
                }
            }
        }

        public ApplicationFilterModel Filter
        {
            get => filter;
            set
            {
                if (filter == value)
                    return;

                filter = value;
                NotifyPropertyChanged(nameof(Filter));
            }
        }

        public bool NoteVisible
        {
            get => noteVisible;
            set
            {
                noteVisible = value;
                NotifyPropertyChanged(nameof(NoteVisible));
            }
        }

        public bool AppBannerVisible
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        /// <summary>
        /// Count of all applications, not the filtered ones, as text; an empty list gives "0",
        /// three applications give "3".
        /// </summary>
        public string NumberOfApplicatList
        {
            get
            {
                if (!IsApplicationListEmpty)
                    return ApplicationList.Count.ToString();

                return "0";
            }
        }

        /// <summary>
        /// FilterApplications is passed to SetValue with the new text, in the same way
        /// AppPagesStatus and TwoApplyRating pass LoadAppBannerVisible.
        /// </summary>
        public string FilterText
        {
            get => GetValue<string>();
            set => SetValue(value, FilterApplications);
        }

        public List<ApplicationData> ApplicationList
        { 
            get =>  applicationList;
            set
            {
                // Reassigning the same list instance returns here, so changes made inside the
                // existing list raise no notifications.
                if (applicationList == value)
                    return;

                applicationList = value;
                NotifyPropertyChanged(nameof(ApplicationList));
                // The banner depends on IsApplicationListEmpty, so it is recomputed before the
                // derived properties are announced.
                LoadAppBannerVisible();
                NotifyPropertyChanged(nameof(NumberOfApplicatList));
                NotifyPropertyChanged(nameof(IsApplicationListEmpty));
                NotifyPropertyChanged(nameof(IsFilteredApplicationListEmpty));
            }
        }

        public ObservableCollection<ApplicationData> FilteredApplicationList
        {
            get => filteredApplicationList;
            set
            {
                if (filteredApplicationList == value)
                    return;

                filteredApplicationList = value;
                NotifyPropertyChanged(nameof(FilteredApplicationList));
                // Rechecks the banner and the filtered-empty flag, but not NumberOfApplicatList,
                // which counts the unfiltered list.
                LoadAppBannerVisible();
                NotifyPropertyChanged(nameof(IsFilteredApplicationListEmpty));
            }
        }

        public Command RefreshCommand { get; }

        public bool IsRefreshing
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public bool AppPagesStatus
        {
            get => GetValue<bool>();
            set => SetValue(value, LoadAppBannerVisible);
        }

        public double TwoApplyRating
        {
            get => GetValue<double>();
            set => SetValue(value, LoadAppBannerVisible);
        }

        /// <summary>
        /// Plain flag with no change notification, used only as a re-entry guard by the commands
        /// and cleared at the end of PopulateApplicationList.
        /// </summary>
        public bool IsNavigating{ get; set; }

        public Command Open2ApplyCommand { get; }
        public Command ApplicationAddCommand { get; }
        public Command<ApplicationFilterModel> FilterCommand { get; }
        public Command LoadFilterCommand { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="page">Page that binds to this viewmodel.</param>
        public ApplicationListPageViewModel(BindableObject page) : base(page)
        {
            ActiveFooterMenu = FooterMenuOption.Applications;
            IsMenuRightButtonVisible = true;
            MenuRightButtonImage = "chat_title_bar.png";
            MenuRightButtonCommand = LiveChatCommand;

            Open2ApplyCommand = new Command(ExecuteOpen2ApplyCommand);
            ApplicationAddCommand = new Command(ExecuteApplicationAddCommand);
            FilterCommand = new Command<ApplicationFilterModel>(ExecuteFilterCommand);
            LoadFilterCommand = new Command(ExecuteLoadFilterCommand);
            RefreshCommand = new Command(ExecuteRefreshCommand);
        }

		/// <summary>
		/// Status and rating are loaded before the list because assigning ApplicationList
		/// re-evaluates the banner, which reads AppPagesStatus and TwoApplyRating. The first two
		/// steps log their own errors, so in practice only a failing list load reaches the catch
		/// here. The finally clears both IsLoading and IsNavigating whatever happens.
		/// </summary>
		public async Task PopulateApplicationList()
		{
            IsLoading = true;
            try
            {
                await CheckAppPagesStatus();
                await GetUserAppDetail();
                await GetApplications();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsLoading = false;
                IsNavigating = false;
            }
        }
        #region Commands

        /// <summary>
        /// Pull-to-refresh forces a fresh fetch of applications only; the pages status and rating
        /// keep their earlier values.
        /// </summary>
        private async void ExecuteRefreshCommand()
        {
            IsRefreshing = true;
            try
            {
                await GetApplications(true);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        private async void ExecuteOpen2ApplyCommand()
        {
            // Ignored while another navigation is running; the flag is reset in finally so a
            // failed launch does not block later taps.
            if (IsNavigating)
                return;
            IsNavigating = true;
            try
            {
                await Browser.OpenAsync(Globals.GetApplyURL(), BrowserLaunchMode.External);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
            
        }

        private async void ExecuteApplicationAddCommand(object obj)
        {
            if (IsNavigating)
                return;
            IsNavigating = true;
            try
            {

                await NavigationService.NavigateTo(new ApplicationAddPage(false));

            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }
        #endregion

        #region Methods
        public async Task CheckAppPagesStatus()
        {
            try
            {
                // When the user's app flag is off it is refreshed through UserService before the
                // pages status is read; on any error AppPagesStatus keeps its old value.
                if(!App.User.AppEnabled)
                    await UserService.Instance.RefreshAppEnabled();
                AppPagesStatus = await App.SettingService.GetAppPagesStatus();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        public async Task GetApplications(bool forceRefresh = false)
        {
            // forceRefresh is passed through to the service; filtering runs straight after so
            // FilteredApplicationList matches the new list.
            ApplicationList = await App.ApplicationService.GetApplications(forceRefresh);
            FilterApplications();
        }

        public async Task GetUserAppDetail()
        {
            try
            {
                var result = await App.ApplicationService.GetTwoApplyRating();
                //Change NumberStar Scale to 5
                TwoApplyRating = result / 2;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        public void FilterApplications()
        {
            try
            {
                // With no applications this returns early and FilteredApplicationList keeps its
                // previous contents.
                if (ApplicationList.IsEmpty())
                    return;
                var result = ApplicationList.ToList();

                // The search text is matched case-insensitively against "StreetNo Street, Suburb",
                // so "high st, new" matches "12 High St, Newtown".
                if (FilterText.IsNotEmpty())
                    result = result.Where(x => (x.PropDetail.StreetNo + " "
                                               + x.PropDetail.Street + ", "
                                               + x.PropDetail.Suburb).ToLower().Contains(FilterText.ToLower())).ToList();

                // ShowCurrent and ShowInactive each remove one side of IsCurrentStatus; with both
                // unset no application remains.
                if (!Filter.ShowCurrent)
                    result = result.Where(x => !x.AppDetail.IsCurrentStatus).ToList();

                if (!Filter.ShowInactive)
                    result = result.Where(x => x.AppDetail.IsCurrentStatus).ToList();

                if (!Filter.ShowUpdated)
                    result = result.Where(x => !x.AppDetail.HasChanged).ToList();


                // Each status flag removes its own group independently; applications whose
                // StatusGroup is none of these five are not removed by these checks.
                if (!Filter.ShowReceivedStatus)
                    result = result.Where(x => x.AppDetail.StatusGroup != AppStatusGroup.Received).ToList();

                if (!Filter.ShowProcessingStatus)
                    result = result.Where(x => x.AppDetail.StatusGroup != AppStatusGroup.Processing).ToList();

                if (!Filter.ShowPaidStatus)
                    result = result.Where(x => x.AppDetail.StatusGroup != AppStatusGroup.Paid).ToList();

                if (!Filter.ShowUnsuccessfulStatus)
                    result = result.Where(x => x.AppDetail.StatusGroup != AppStatusGroup.Unsuccessful).ToList();

                if (!Filter.ShowWithdrawnStatus)
                    result = result.Where(x => x.AppDetail.StatusGroup != AppStatusGroup.Withdrawn).ToList();

                // A new collection is built each time, so the setter sees a new reference and
                // raises its notifications.
                FilteredApplicationList = new ObservableCollection<ApplicationData>(result);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }
        #endregion

        #region Functions

        private async void ExecuteLoadFilterCommand()
        {
            if (IsNavigating)
                return;
            IsNavigating = true;
            try
            {
                // The current Filter and FilterCommand are handed to the filter page, giving it a
                // way to send a chosen filter back into ExecuteFilterCommand.
                await NavigationService.NavigateTo(new ApplicationFilterPage(Filter, FilterCommand));
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        private async void ExecuteFilterCommand(ApplicationFilterModel filter)
        {
            if (IsNavigating)
                return;
            IsNavigating = true;
            try
            {

                // A null filter falls back to defaults, and filtering runs before navigating back
                // so the list is already updated when this page shows again.
                Filter = filter ?? new ApplicationFilterModel();
                FilterApplications();
                await NavigationService.NavigateBack();

            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }
        private void LoadAppBannerVisible()
        {
            try
            {
                // The banner shows only when the pages status is on, the user's app flag is on,
                // the rating is exactly 0 and there are no applications; one application or a
                // rating of 2.5 hides it. AppBannerVisible is assigned only when the result
                // differs.
                var result = AppPagesStatus && App.User.AppEnabled
                             && TwoApplyRating == 0 && IsApplicationListEmpty;
                if (AppBannerVisible != result)
                    AppBannerVisible = result;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }
        #endregion
    }
}
