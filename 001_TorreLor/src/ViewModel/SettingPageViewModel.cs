/*
 * Backs a settings page with two toggles, adding events to the calendar and signing in with
 * biometrics, whose values live in PreferencesService rather than in this object. Properties read
 * through to the preferences and raise change notifications so bound controls refresh.
 * LoadDataAsync has to run before the biometrics toggle can become enabled: guests never get it,
 * and signed-in users get it only when the fingerprint plugin reports it available. Both commands
 * share one isNavigating flag, so a tap on either toggle is ignored while the other command is
 * still running.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Forms;

namespace TorreLor.ViewModel
{
    class SettingPageViewModel : BaseNavigationPageViewModel
    {
        /// <summary>
        /// Shared re-entry guard for both commands; it is cleared in each command's finally block,
        /// so it resets even when the command throws.
        /// </summary>
        private bool isNavigating;
        private bool isUseBiometricsEnabled;

        public TriState AddToCalendar
        {
            get
            {
                return PreferencesService.AddToCalendar;
            }
            set
            {
                PreferencesService.AddToCalendar = value;
                NotifyPropertyChanged("AddToCalendar");
            }
        }

        public Command CalendarSettingCommand { get; }

        public TriState UseBiometrics
        {
            get
            {
                // Maps the stored bool to a TriState: true gives Yes, false gives No. There is no
                // setter, so changes go through UseBiometricsCommand.
                if (!PreferencesService.UseBiometrics)
                    return TriState.No;
                return TriState.Yes;
            }
        }

        public Command UseBiometricsCommand { get; }

        public bool IsUseBiometricsEnabled
        {
            get
            {
                return isUseBiometricsEnabled;
            }
            private set
            {
                if (isUseBiometricsEnabled == value)
                    return;
                isUseBiometricsEnabled = value;
                NotifyPropertyChanged("IsUseBiometricsEnabled");
            }
        }

        public SettingPageViewModel(BindableObject page)
            : base(page)
        {
            CalendarSettingCommand = new Command(new Action(ExecuteCalendarSettingCommand));
            UseBiometricsCommand = new Command(new Action(ExecuteUseBiometricsCommand));
        }

        public async Task LoadDataAsync()
        {
            try
            {
                // The && style check means the fingerprint hardware is queried only for non-guest
                // users; guests end with false.
                var isUseBiometricsEnabled = App.User.IsNotGuestUser();
                if (isUseBiometricsEnabled)
                    isUseBiometricsEnabled = await GetBiometricsAvailability();
                IsUseBiometricsEnabled = isUseBiometricsEnabled;
            }
            catch (Exception ex)
            {
                // On failure IsUseBiometricsEnabled keeps its previous value, which is false on
                // first load.
                LoggerService.TrackError(ex);
            }
        }

        private async void ExecuteCalendarSettingCommand()
        {
            if (isNavigating)
                return;
            isNavigating = true;
            try
            {
                var enabled = await App.CalendarService.ChangeCalendarSetting();
                // Any result other than true becomes No, so the toggle shows Yes only on an
                // explicit true.
                AddToCalendar = enabled == true ? TriState.Yes : TriState.No;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                isNavigating = false;
            }
        }

        private void ExecuteUseBiometricsCommand()
        {
            if (isNavigating)
                return;
            isNavigating = true;
            try
            {
                // Flips the stored preference in place. The later NotifyPropertyChanged is
                // required because UseBiometrics has no setter to raise it.
                PreferencesService.UseBiometrics = !PreferencesService.UseBiometrics;
                LoggerService.TrackEventUseBiometrics();
                NotifyPropertyChanged("UseBiometrics");
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                isNavigating = false;
            }
        }

        private async Task<bool> GetBiometricsAvailability()
        {
            // Passes false for the plugin's allow-alternative-authentication flag. Only the
            // Available state counts; every other availability result gives false.
            return await CrossFingerprint.Current.GetAvailabilityAsync(false) == FingerprintAvailability.Available;
        }
    }
}
