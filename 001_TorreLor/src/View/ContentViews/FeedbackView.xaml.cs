/*
 * Shows a rating and feedback popup that slides up over a dimmed background, then records how the
 * user answered. Tapping a label runs a handler that turns off vm.canClick while it works,
 * performs the action (opening the store, composing mail or turning off the automatic popup),
 * raises DialogClosed for the owner to handle, and then reloads, updates and saves App.User. Every
 * write to the user's rating state reloads the user first, so the change is applied to freshly
 * loaded data. ShowDisableButton is copied into the view model by its property-changed callback.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel.ContentViews;

namespace TorreLor.View.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FeedbackView : ContentView
	{
        /// <summary>
        /// Created before InitializeComponent and bound only to alFeedbackView; its canClick flag
        /// drives the can-execute checks of the rate, feedback and disable commands.
        /// </summary>
        FeedbackViewViewModel vm { get; set; }

        public event EventHandler OnDisableAutoPopup;
        public event EventHandler DialogClosed;
		public event EventHandler OnDimmingMenu;

		/// <summary>
		/// Defaults to true and binds TwoWay; each change is copied into vm by OnPropertyChanged.
		/// </summary>
		public static readonly BindableProperty ShowDisableButtonProperty =
            BindableProperty.Create("ShowDisableButton", typeof(bool),
            typeof(FeedbackView), true, propertyChanged: OnPropertyChanged, defaultBindingMode: BindingMode.TwoWay);

        public bool ShowDisableButton
        {
            get { return (bool)GetValue(ShowDisableButtonProperty); }
            set { SetValue(ShowDisableButtonProperty, value); }
        }
        public FeedbackView ()
		{
            vm = new FeedbackViewViewModel();
            // The commands are assigned before AddGestures runs, because AddGestures copies these
            // references into the tap recognizers.
            vm.RateCommand = new Command(async () => await RateApp(), () => vm.canClick);
            vm.FeedbackCommand = new Command(async () => await SendFeedback(), () => vm.canClick);
            vm.DisableAutoPopupCommand = new Command(async () => await DisableAutoPopup(), () => vm.canClick);
            InitializeComponent();

            // Must follow InitializeComponent, which creates the named labels this method adds
            // recognizers to.
            AddGestures();

            alFeedbackView.BindingContext = vm;
        }

        /// <summary>
        /// The animation starts before the user reload is awaited, so the popup appears without
        /// waiting on storage; the trigger and the UTC time are then saved.
        /// </summary>
        public async Task ShowFeedbackPopUp(RatingActivated ratingActivated)
        {
            ShowDialogAnimation(frPopUp, slBackground);
            await UserService.Instance.ReloadUser();
            App.User.RatingActivated = ratingActivated;
            App.User.LastRatingActivatedUTC = DateTime.UtcNow;
            await UserService.Instance.SaveUser();
        }

        public async Task CloseFeedbackPopUp()
        {
            HideDialog();
            await UserService.Instance.ReloadUser();

            // Only responses ordered below Rated in the enum are replaced, so a response at or
            // above Rated is kept.
            if (App.User.RatingResponse < RatingResponse.Rated)
            {
                App.User.RatingResponse = RatingResponse.Closed;
                await UserService.Instance.SaveUser();
            }
        }

        void AddGestures()
        {
            lblRate.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = vm.RateCommand
            });

            lblFeedback.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = vm.FeedbackCommand
            });

            // Unlike the other three labels, Close has no can-execute check and is not built on a
            // view model command.
            lblClose.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () => await CloseFeedbackPopUp())
            });

            lblDisableAutoPopup.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = vm.DisableAutoPopupCommand
            });
        }

        async Task RateApp()
        {
            // The matching CanClick(true) comes after the try/catch, so clicking is turned back on
            // even when an exception is caught and logged.
            vm.CanClick(false);

		    try
		    {
		        // On a platform that is neither Android nor iOS, no store page opens, but the
		        // response is still saved as Rated.
		        if (DeviceInfoService.IsAndroid)
		        {
		            Device.OpenUri(new Uri($"https://play.google.com/store/apps/details?id={Culture.PackageName}"));
		        }
		        else if (DeviceInfoService.IsIOS)
		        {
		            Device.OpenUri(new Uri($"itms-apps://itunes.apple.com/app/id{Culture.AppleID}?action=write-review"));
		        }

                HideDialog();
                await UserService.Instance.ReloadUser();
                // Set without any check, so it replaces any earlier response.
                App.User.RatingResponse = RatingResponse.Rated;
                await UserService.Instance.SaveUser();
            }
		    catch (Exception ex)
		    {
		        Logger.LogError(nameof(FeedbackView), nameof(RateApp), ex);
		    }

            vm.CanClick(true);
        }

        async Task SendFeedback()
        {
            vm.CanClick(false);

            try
            {
                // The subject carries the app name, the app version, the device model and the OS
                // version.
                string feedbackSubject = $"Feedback for {Culture.ApplicationName} v{VersionTracking.CurrentVersion} ({DeviceInfo.Model} {DeviceInfo.Version})";

                // The address is made from the lowercased application name followed by
                // Culture.CountryDomain.
                Device.OpenUri(new Uri($"mailto:feedback@{Culture.ApplicationName.ToLower()}{Culture.CountryDomain}?subject={feedbackSubject}"));
                HideDialog();
                await UserService.Instance.ReloadUser();

                // Same rule as closing: SentFeedback never replaces Rated or anything ordered
                // after it.
                if (App.User.RatingResponse < RatingResponse.Rated)
                {
                    App.User.RatingResponse = RatingResponse.SentFeedback;
                    await UserService.Instance.SaveUser();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(FeedbackView), nameof(SendFeedback), ex);
            }

            vm.CanClick(true);
        }

        async Task DisableAutoPopup()
        {
            vm.CanClick(false);

            try
            {
                // Subscribers are told before DialogClosed is raised and before the user is saved.
                OnDisableAutoPopup?.Invoke(this, null);

                HideDialog();
                await UserService.Instance.ReloadUser();
                // Set without any check, so it replaces Rated as well.
                App.User.RatingResponse = RatingResponse.DontShowAgain;
                await UserService.Instance.SaveUser();
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(FeedbackView), nameof(DisableAutoPopup), ex);
            }

            vm.CanClick(true);
        }

        void HideDialog()
        {
            DialogClosed?.Invoke(this, null);
        }

        void ShowDialogAnimation(VisualElement visibleElement, VisualElement backgroundElement)
        {
            // The popup starts one background height below its resting place; if layout has not
            // yet given the background a positive height, 500 is used instead.
            double yTranslation = backgroundElement.Height;
            if (yTranslation <= 0)
            {
                yTranslation = 500;
            }

            visibleElement.TranslationY = yTranslation;
            backgroundElement.IsVisible = true;
            visibleElement.IsVisible = true;

            OnDimmingMenu?.Invoke(this, null);

            // The background fades from 0 to 0.5 opacity while the popup slides from yTranslation
            // to 0. Both run over 200 ms in 16 ms steps, and their different names let them run at
            // the same time.
            Animation backgroundAnimation = OpacityAnimation(backgroundElement, 0, 0.5);
            Animation visibleElementAnimation = TranslateYAnimation(visibleElement, yTranslation, 0);

            this.Animate("ShowBackground", backgroundAnimation, 16, 200, Easing.Linear, (d, f) => { });
            this.Animate("ShowVisibleElement", visibleElementAnimation, 16, 200, Easing.Linear, (d, f) => { });
        }

        static Animation TranslateYAnimation(VisualElement element, double from, double to)
        {
            Animation animation =
                new Animation((d) => element.TranslationY = d, from, to);
            return animation;
        }

        static Animation OpacityAnimation(VisualElement element, double from, double to)
        {
            Animation animation =
                new Animation((d) => element.Opacity = d, from, to);
            return animation;
        }

        /// <summary>
        /// Forwards each new non-null value to the view model.
        /// </summary>
        static void OnPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue != null)
            {
                ((FeedbackView)bindable).vm.ShowDisableButton = (bool)newValue;
            }
        }
    }
}
