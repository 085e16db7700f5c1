/*
 * Base for all view models. It provides PropertyChanged, a property bag keyed by name through
 * SetValue and GetValue, a live chat command, and connectivity state shared by the whole process.
 * The static constructor subscribes one handler to connectivity changes. Both that handler and
 * every instance constructor write the static IsConnected flag. The first instance created without
 * internet shows a toast once, guarded by StartToast. Live chat sends guests to account creation,
 * asks the setting service whether chat is available, then opens the chat URL with the user's
 * details as query parameters.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using Acr.UserDialogs;
using TorreLor.Extensions;
using TorreLor.Services;
using Newtonsoft.Json;
using Xamarin.Auth;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Timer = System.Timers.Timer;
using Xamarin.Forms.Internals;
using System.Linq;

namespace TorreLor.ViewModel
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public Command LiveChatCommand { get; set; }

        /// <summary>
        /// Static, so shared by every view model. The single shared handler flips it on each change
        /// of state.
        /// </summary>
        public static bool IsConnected;
        /// <summary>
        /// Set after the first no-internet toast from a constructor, so view models created later
        /// while offline do not repeat it.
        /// </summary>
        public static bool StartToast;

        private bool dimmingMenu;
        public bool DimmingMenu
        {
            get => dimmingMenu;
            set
            {
                dimmingMenu = value;
                NotifyPropertyChanged(nameof(DimmingMenu));
            }
        }

        private bool disableContent;
        public bool DisableContent
        {
            get => disableContent;
            set
            {
                disableContent = value;
                NotifyPropertyChanged(nameof(DisableContent));
            }
        }

        public bool IsBusy
        {
            get => this.GetValue<bool>();
            set => this.SetValue(value);
        }

        public bool ShowSubscriptionTypesPage = true;

        /// <summary>
        /// Storage for properties that use GetValue and SetValue, keyed by the calling property's
        /// name through CallerMemberName, with values boxed as object.
        /// </summary>
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        static BaseViewModel()
        {
            try
            {
                // One handler for the process; it holds no view model.
                Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            }
            catch (Exception ex)
            {
                Extensions.Logger.LogError(nameof(BaseViewModel), nameof(BaseViewModel), ex);
            }
        }

        public BaseViewModel()
        {
            try
            {
                LiveChatCommand = new Command(OpenLiveChat);

                // Each new view model samples network access again and overwrites the shared flag,
                // so the handler compares against the latest sample.
                IsConnected = Connectivity.NetworkAccess == NetworkAccess.Internet;

                if (!IsConnected && !StartToast)
                {
                    DialogService.ShowToast("No internet connection detected. Please check your internet connection and restart the app.", 5000, null, ToastPosition.Bottom);
                    StartToast = true;
                }
            }
            catch (Exception ex)
            {
                Extensions.Logger.LogError(nameof(BaseViewModel), nameof(BaseViewModel), ex);
            }
        }

        private static void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            try
            {
                Logger.LogDebug("Internet Connection", e.NetworkAccess.ToString());
                // Toasts only on a transition: losing internet while flagged connected, or
                // regaining it while flagged disconnected. An event that keeps the same state,
                // such as moving from Wi-Fi to cellular while online, shows nothing.
                if (e.NetworkAccess != NetworkAccess.Internet && IsConnected)
                {
                    DialogService.ShowToast("No internet connection detected. Please check your internet connection.", 5000, null, ToastPosition.Bottom);
                    IsConnected = false;
                }
                else if (e.NetworkAccess == NetworkAccess.Internet && !IsConnected)
                {
                    DialogService.ShowToast("Your internet connection is back.", 5000, null, ToastPosition.Bottom);
                    IsConnected = true;
                }
            }
            catch (Exception ex)
            {
                Extensions.Logger.LogError(nameof(BaseViewModel), nameof(Connectivity_ConnectivityChanged), ex);
            }
        }

        #region Public Event(s)

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so a setter can call this with no
        /// argument.
        /// </summary>
        public void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// Command target; it labels the tracked event as coming from the button.
        /// </summary>
        async void OpenLiveChat()
        {
            await OpenLiveChat("LiveChat from button");
        }

        public async Task OpenLiveChat(string name)
        {
            var appLink = "";
            try
            {
                // A guest is sent to account creation and chat is not opened.
                if (App.User.IsGuestUser())
                {
                    await UserService.Instance.CreateAccount(true);
                    return;
                }

                bool chatlive = await App.SettingService.GetLiveChat();

                if(!chatlive)
                {
                    await DialogService.DisplayAlert("Live Chat Offline", "Our agents are not available at the moment", "Ok");
                    return;
                }    

                appLink = await App.SettingService.GetLiveChatURL();

                // Each field is URL-encoded, so a first name "Ann Lee" becomes
                // "firstName=Ann+Lee".
                var path = "?firstName=" + WebUtility.UrlEncode(App.User.FirstName) + "&lastName=" + 
                           WebUtility.UrlEncode(App.User.LastName) + "&email=" + 
                           WebUtility.UrlEncode(App.User.Email) + "&mobile=" + 
                           WebUtility.UrlEncode(App.User.Mobile);

                appLink = appLink + path;
                Uri uri = new Uri(appLink);

                LoggerService.TrackEvent(name, new Dictionary<string, string> { { "Mobile", App.User.Mobile } });

                await Browser.OpenAsync(uri, new BrowserLaunchOptions
                {
                    LaunchMode = BrowserLaunchMode.SystemPreferred
                });
            }
            catch (Exception ex)
            {    
                // Records the link as far as it had been built; it is still an empty string if the
                // failure came before the URL was fetched.
                var errorProperties = new Dictionary<string, string>();
                errorProperties.TryAdd("appLink", appLink);
                LoggerService.TrackError(ex, errorProperties);
            }

        }

        #region Protected

        /// <summary>
        /// Sets the value for the property matching the name and raises
        /// PropertyChanged when the value differs from the current one.
        /// </summary>
        /// <typeparam name="T">The value for the given property</typeparam>
        /// <param name="propertyName">Name of the property you wish to set</param>
        protected void SetValue<T>(T value,
                                    Action onChanged = null,
                                    [CallerMemberName] string propertyName = null)
        {
            // Adds a default entry for a new name, so the read that follows finds the key.
            properties.TryAdd(propertyName, default(T));

            T currentValue = this.GetValue<T>(propertyName);

            // An equal value stores nothing and raises nothing; setting IsBusy to true twice
            // notifies only once.
            if (EqualityComparer<T>.Default.Equals(currentValue, value) == false)
            {
                properties[propertyName] = value;

                // The callback runs after the new value is stored and before PropertyChanged is
                // raised, so it already sees the new value.
                onChanged?.Invoke();

                NotifyPropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// Gets the value for the property matching the name.
        /// </summary>
        /// <typeparam name="T">The value for the given property</typeparam>
        /// <param name="propertyName">Name of the property you wish to set</param>
        /// <returns>The property value</returns>
        protected T GetValue<T>([CallerMemberName] string propertyName = null)
        {
            // A property never set reads as default(T), for example false for IsBusy.
            if (properties.ContainsKey(propertyName) == false)
                return default(T);

            // The stored object is cast to T, so reading a name with a different T than it was
            // stored with throws InvalidCastException.
            return (T)properties[propertyName];
        }
        #endregion
    }
}
