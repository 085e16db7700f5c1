/*
 * Supplies the shell menu's visibility flags and two count labels. The flags come from the stored
 * country (Australia or Scotland) and from whether the user is a guest. With neither country, all
 * four country-specific items are hidden. Refresh is started from OnAppearing and loads the
 * future-inspection count first, then the unviewed-activity count. IsRefreshing keeps a second
 * refresh from overlapping a running one, and any error is logged rather than thrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using Xamarin.Essentials;

namespace TorreLor.ViewModel
{
    public class AppShellViewModel : BaseViewModel
    {
        #region Property(s)

        /// <summary>
        /// Backed by the base property bag, so it notifies only when the value actually changes.
        /// </summary>
        public bool IsRefreshing
        {
            get => this.GetValue<bool>();
            private set => this.SetValue(value);
        }

        public bool IsAustralia =>
            PreferencesService.Country == Country.Australia;

        public bool IsScotland =>
            PreferencesService.Country == Country.Scotland;

        public bool IsGuestUser =>
            App.User.IsGuestUser();

        public bool IsActivityVisible =>
            !IsGuestUser;

        public bool IsApplicationsVisible =>
            IsAustralia;

        public bool IsMoveMeInVisible =>
            IsAustralia;

        public bool IsMoveInVisible =>
            IsScotland;

        public bool IsPreferencesVisible =>
            IsScotland;

        public bool IsSignInRequiredVisible =>
            IsGuestUser;

        /// <summary>
        /// Holds the unviewed-activity count as text, or empty when there is none or the user is a
        /// guest.
        /// </summary>
        public string ActivityListCount
        {
            get => this.GetValue<string>();
            private set => this.SetValue(value);
        }

        public string InspectionListCount
        {
            get => this.GetValue<string>();
            private set => this.SetValue(value);
        }

        #endregion

        #region Constructor(s)

        public AppShellViewModel() 
            : base()
        {
            
        }

        #endregion

        #region Public Method(s)

        /// <summary>
        /// This is async void so the caller does not wait; Refresh catches its own errors, so none
        /// escape here.
        /// </summary>
        public async void OnAppearing()
        {
            await Refresh();
        }

        #endregion

        #region Private Method(s)

        private async Task Refresh()
        {
            // Returns at once if a refresh is already running, so repeated appearances never run
            // loads in parallel.
            if (IsRefreshing)
                return;
            IsRefreshing = true;

            try
            {
                // Both loads share one try, so a failure while counting inspections skips the
                // activity count; that label keeps its previous text.
                await LoadInspectionListCount();
                await LoadActivityListCount();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                // Cleared even after an error, so the next appearance can refresh again.
                IsRefreshing = false;
            }
        }

        private async Task LoadInspectionListCount()
        {
            InspectionListCount = await GetInspectionListCount();
        }

        private async Task<string> GetInspectionListCount()
        {
            // Guests get an empty label without any service call.
            if (IsGuestUser)
                return string.Empty;

            int inspectionCount =
               await InspectionService.Instance.GetFutureInspectionCount();

            // A count of 0 becomes an empty string rather than "0"; a count of 4 gives "4".
            return inspectionCount > 0 ? inspectionCount.ToString() : string.Empty;
        }

        private async Task LoadActivityListCount()
        {
            ActivityListCount = await GetNewActivityListCount();
        }

        private async Task<string> GetNewActivityListCount()
        {
            if (IsGuestUser)
                return string.Empty;
            
            // Counts only items that are not of the NewProperty type and are not yet viewed; for
            // example, three unviewed items of which one is NewProperty give "2".
            var newActivityCount =
                (await ActivityService.Instance.GetAll(false))
                .Where(paItem =>
                    paItem.ActivityType != PropertyActivityItemType.NewProperty &&
                    paItem.Viewed == false)
                .Count();

            return newActivityCount > 0 ? newActivityCount.ToString() : string.Empty;
        }

        #endregion
    }
}
