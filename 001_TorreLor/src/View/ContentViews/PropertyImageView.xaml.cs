/*
 * Shows one property as a card with an image carousel and like, hide/show and video-tour controls,
 * and keeps display state in a view model it creates and binds to its root layout. The property
 * comes in through the Property bindable value. It is copied into the view model either when the
 * binding context changes or, if UseOnPropertyChanged is set, in that value's change callback.
 * Liking, hiding and showing change the model, persist it through App.PropertyService and raise
 * OnPropertyUpdated so the host can refresh or drop the card. Carousel drag changes are reported
 * as swipe and pull-to-refresh notifications.
 */
using System;
using System.ComponentModel;
using PropertyChangingEventArgs = Xamarin.Forms.PropertyChangingEventArgs;
using PropertyChangingEventHandler = Xamarin.Forms.PropertyChangingEventHandler;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FFImageLoading.Helpers.Gif;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel.ContentViews;
using Newtonsoft.Json;
using Plugin.Permissions;
using Xamanimation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static FFImageLoading.Forms.CachedImage;


namespace TorreLor.View.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PropertyImageView : ContentView
    {
        public delegate void CanPullRefreshChangedEventHandler(object sender, bool canPull);

        /// <summary>
        /// For OnPropertySelected the index is the carousel position at the moment of the tap.
        /// </summary>
        public delegate void PropertyImageChangingEventHandler(object sender, int index);
        /// <summary>
        /// removeProperty is true only from the hide path; liking and showing pass false.
        /// </summary>
        public delegate void PropertyUpdateChangingEventHandler(object sender, bool removeProperty);

        /// <summary>
        /// Created before InitializeComponent and used by every bindable callback and CLR wrapper
        /// below, so they all depend on the constructor having run.
        /// </summary>
        PropertyImageViewViewModel vm;
        CancellationTokenSource cancelToken;
        /// <summary>
        /// Read by the like command's can-execute check; UpdateLikeState clears it while it updates
        /// the model and animates.
        /// </summary>
        bool canExecuteUpdateLikeState { get; set; }
        bool canExecuteOpenVideoCommand { get; set; }
        /// <summary>
        /// Read by the hide/show command's can-execute check and cleared while either path is
        /// running.
        /// </summary>
        bool canExecuteUpdateHideProperty { get; set; }

        #region Events

        public event PropertyImageChangingEventHandler OnPropertySelected;
        public event PropertyUpdateChangingEventHandler OnPropertyUpdated;
        public event PropertyChangingEventHandler OnImageSwiping;
        public event PropertyImageChangingEventHandler OnImageSwiped;
        public event CanPullRefreshChangedEventHandler CanPullRefreshChanged;

        /// <summary>
        /// Starts true and is rewritten on every IsDragging change of the carousel, then reported
        /// through CanPullRefreshChanged.
        /// </summary>
        public static readonly BindableProperty CanPullRefreshProperty = BindableProperty.Create(nameof(CanPullRefresh), typeof(bool), typeof(PropertyImageView), true, BindingMode.OneWay);
        public bool CanPullRefresh
        {
            get => (bool)GetValue(CanPullRefreshProperty);
            set => SetValue(CanPullRefreshProperty, value);
        }
        #endregion

        #region Bindable Properties
        /// <summary>
        /// Each change callback here copies the new value into the matching view model property.
        /// </summary>
        public static readonly BindableProperty IsStatusVisibleProperty = BindableProperty.Create(nameof(IsStatusVisible), typeof(bool), typeof(PropertyImageView), true, BindingMode.OneWay, propertyChanged: StatusVisibilityChanged);
        public static readonly BindableProperty IsLikeVisibleProperty = BindableProperty.Create(nameof(IsLikeVisible), typeof(bool), typeof(PropertyImageView), true, BindingMode.OneWay, propertyChanged: LikeVisibilityChanged);
        public static readonly BindableProperty IsHideVisibleProperty = BindableProperty.Create(nameof(IsHideVisible), typeof(bool), typeof(PropertyImageView), true, BindingMode.OneWay, propertyChanged: HideVisibilityChanged);
        public static readonly BindableProperty AnimationEnabledProperty = BindableProperty.Create(nameof(AnimationEnabled), typeof(bool), typeof(PropertyImageView), true, BindingMode.OneWay, propertyChanged: AnimationEnabledPropertyChanged);

        static void StatusVisibilityChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((PropertyImageView)bindable).vm.IsStatusVisible = (bool)newValue;
        }
        static void LikeVisibilityChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((PropertyImageView)bindable).vm.IsLikeVisible = (bool)newValue;
        }
        /// <summary>
        /// The CLR wrapper reads and writes the view model directly, so setting it from code
        /// bypasses IsLikeVisibleProperty; only bindings and SetValue go through the bindable
        /// property and its callback.
        /// </summary>
        public bool IsLikeVisible
        {
            get => vm.IsLikeVisible;
            set => vm.IsLikeVisible = value;
        }
        public bool IsStatusVisible
        {
            get => vm.IsStatusVisible;
            set => vm.IsStatusVisible = value;
        }
        static void HideVisibilityChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((PropertyImageView)bindable).vm.IsHideVisible = (bool)newValue;
        }
        public bool IsHideVisible
        {
            get => vm.IsHideVisible;
            set => vm.IsHideVisible = value;
        }
        static void AnimationEnabledPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((PropertyImageView)bindable).vm.AnimationEnabled = (bool)newValue;
        }
        public bool AnimationEnabled
        {
            get => vm.AnimationEnabled;
            set => vm.AnimationEnabled = value;
        }
        #endregion

        /// <summary>
        /// The change callback acts only when UseOnPropertyChanged is true; otherwise
        /// OnBindingContextChanged reads this value.
        /// </summary>
        public static BindableProperty PropertyProperty = BindableProperty.Create("Property", typeof(PropertyModel), typeof(PropertyImageView), new PropertyModel(), BindingMode.OneWay, null, OnPropertyChanged);
        public PropertyModel Property
        {
            get { return (PropertyModel)GetValue(PropertyProperty); }
            set { SetValue(PropertyProperty, value); }
        }

        /// <summary>
        /// Non-null changes are copied to the view model. The label below is handled the same way.
        /// </summary>
        public static BindableProperty StatusBackgroundColorProperty = BindableProperty.Create("StatusBackgroundColor", typeof(Color), typeof(PropertyImageView), Colors.Grey, BindingMode.OneWay, null, OnStatusBackgroundColorChanged);
        public Color StatusBackgroundColor
        {
            get { return (Color)GetValue(StatusBackgroundColorProperty); }
            set { SetValue(StatusBackgroundColorProperty, value); }
        }

        public static BindableProperty StatusLabelProperty = BindableProperty.Create("StatusLabel", typeof(string), typeof(PropertyImageView), "", BindingMode.OneWay, null, OnStatusLabelChanged);
        public string StatusLabel
        {
            get { return (string)GetValue(StatusLabelProperty); }
            set { SetValue(StatusLabelProperty, value); }
        }

        public static BindableProperty UpdateIndexProperty = BindableProperty.Create("UpdateIndex", typeof(bool), typeof(PropertyImageView), false, BindingMode.OneWay);
        public bool UpdateIndex
        {
            get { return (bool)GetValue(UpdateIndexProperty); }
            set { SetValue(UpdateIndexProperty, value); }
        }

        /// <summary>
        /// Chooses which path loads Property into the view model: false uses
        /// OnBindingContextChanged, true uses the property's change callback.
        /// </summary>
        public static BindableProperty UseOnPropertyChangedProperty = BindableProperty.Create("UseOnPropertyChanged", typeof(bool), typeof(PropertyImageView), false, BindingMode.OneWay);
        public bool UseOnPropertyChanged
        {
            get { return (bool)GetValue(UseOnPropertyChangedProperty); }
            set { SetValue(UseOnPropertyChangedProperty, value); }
        }

        public PropertyImageView()
        {
            try
            {
                // The whole constructor sits in a try block, so any failure is only logged and the
                // view can be left partly built.
                cancelToken = new CancellationTokenSource();

                vm = new PropertyImageViewViewModel();

                // Commands are attached to the view model before InitializeComponent, so they
                // already exist when the XAML bindings resolve.
                vm.UpdateLikeStateCommand = SetUpdateLikeStateCommand();
                vm.OpenVideoTourCommand = OpenVideoTourCommandExcute();

                canExecuteUpdateHideProperty = true;
                // A single command toggles visibility: a deleted property is restored, any other
                // is hidden.
                vm.UpdateHidePropertyCommand = new Command(async () =>
                {
                    if (vm.Property.Deleted)
                        await ShowPropertyCommandAsync();
                    else
                        await HidePropertyCommandAsync();
                }, () => canExecuteUpdateHideProperty);

                // Sends the property as sender and the carousel's current position as the index.
                vm.PropertyImageClick = new Command(() =>
                {
                    OnPropertySelected?.Invoke(vm.Property, PropertyCarousel.Position);
                });

                InitializeComponent();

                canExecuteUpdateLikeState = true;
                canExecuteOpenVideoCommand = true;

                // The view model is bound to the inner layout, not to the view, so the view's own
                // BindingContext stays with whatever the host sets.
                slPropertyImageView.BindingContext = vm;

            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(PropertyImageView), nameof(PropertyImageView), ex);
            }
        }

        private Command OpenVideoTourCommandExcute()
        {
            return new Command(async () =>
            {
                await OpenBrowser(vm.Property.VideoTourLink);
            });
        }


        /// <summary>
        /// Clears the video flag during the browser call and restores it afterwards, even when
        /// opening fails and the error is logged.
        /// </summary>
        public async Task OpenBrowser(string uri)
        {
            try
            {
                canExecuteOpenVideoCommand = false;
                await Xamarin.Essentials.Browser.OpenAsync(uri);
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(PropertyImageView), nameof(OpenBrowser), ex);
            }
            canExecuteOpenVideoCommand = true;
        }

        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();

                // With no binding context there is no property to load, so the carousel is left
                // unchanged.
                if (this.BindingContext == null)
                    return;

                // Each new context starts the carousel at the first image, even when
                // UseOnPropertyChanged then skips the rest.
                ResetCarouselPosition();

                if (UseOnPropertyChanged)
                    return;

                var property = this.Property;

                vm.Property = property;

                // The view model's like state mirrors the model so the like command's switch
                // starts from the stored state.
                vm.PropertyLikeState = property.LikeState;

                // A disliked (hidden) property gets a like icon that ignores taps; any other state
                // makes it tappable again.
                if (property.LikeState == LikeState.Disliked)
                    DisableLikeStateTap();
                else
                    imgLikeState.InputTransparent = false;
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(PropertyImageView), nameof(OnBindingContextChanged), ex);
            }
        }

        void ResetCarouselPosition()
        {
            if (PropertyCarousel is null)
                return;

            // Animation and visibility are switched off before moving to position 0, so the
            // carousel jumps without a visible scroll. Both always end up true, even if they were
            // false before.
            PropertyCarousel.IsScrollAnimated = PropertyCarousel.IsVisible = false;

            PropertyCarousel.Position = 0;
            PropertyCarousel.IsScrollAnimated = PropertyCarousel.IsVisible = true;
        }

        Command SetUpdateLikeStateCommand()
        {
            return new Command(async () =>
            {
                // A guest is sent to account creation instead and the icon is put back to Neutral,
                // so no like is stored.
                if (App.User.IsGuestUser())
                {
                    await UserService.Instance.CreateAccount(true);
                    vm.PropertyLikeState = LikeState.Neutral;
                    return;
                }

                // Neutral goes to Liked and Liked goes back to Neutral. Disliked is left alone
                // because hidden properties cannot be liked from here.
                switch (vm.PropertyLikeState)
                {
                    case LikeState.Neutral:
                        {
                            vm.PropertyLikeState = LikeState.Liked;
                            await UpdateLikeState(LikeState.Liked);
                            break;
                        }
                    case LikeState.Disliked:
                        {
                            break;
                        }
                    case LikeState.Liked:
                        {
                            vm.PropertyLikeState = LikeState.Neutral;
                            await UpdateLikeState(LikeState.Neutral);
                            break;
                        }
                }
            }, () => canExecuteUpdateLikeState);
        }

        /// <summary>
        /// Returns at once when the requested state equals the model's state, so repeated taps with
        /// no change do not save or notify again.
        /// </summary>
        async Task UpdateLikeState(LikeState likeState)
        {
            if (likeState == vm.Property.LikeState)
                return;

            canExecuteUpdateLikeState = false;

            // The model is updated before the copy below, so the saved copy carries the new state.
            vm.Property.LikeState = likeState;

            // The toast goes to the top when animation is off and to the bottom otherwise; only a
            // like shows one.
            ToastPosition toastPosition = ToastPosition.Bottom;

            if (!vm.AnimationEnabled)
                toastPosition = ToastPosition.Top;

            if (likeState == LikeState.Liked)
                DialogService.ShowToast("Added property to Activity 'Shortlisted'", 2000, position: toastPosition);

            // A JSON round trip builds a separate PropertyModel, so the saves below work on a
            // snapshot rather than the bound instance.
            var property = JsonConvert.DeserializeObject<PropertyModel>(JsonConvert.SerializeObject(vm.Property));

            // With animation on, OnPropertyUpdated is raised when the heart animation finishes and
            // before saving. With animation off it is raised after the save.
            if (vm.AnimationEnabled)
                await imgLikeState.Animate(new HeartAnimation()).ContinueWith(o =>
                {
                    OnPropertyUpdated?.Invoke(vm.Property, false);
                });

            // The like command is re-enabled before the save finishes, so another tap can begin
            // while persistence is still running.
            canExecuteUpdateLikeState = true;

            await App.PropertyService.SaveAndUpdateProperty(property);

            if (!vm.AnimationEnabled)
                OnPropertyUpdated?.Invoke(vm.Property, false);


            // A like also adds an activity item. Returning to Neutral saves the copy only when no
            // enquiry exists for its ID.
            if (likeState == LikeState.Liked)
                await App.PropertyService.AddPropertyActivityItemAsync(property);

            // Making sure user didn't enquire on property
            else
            {
                var enquiryExist = await App.EnquiryService.GetEnquiryOnProperty(property.ID);

                if (enquiryExist is null)
                    await App.PropertyService.SaveProperty(property);
            }
        }

        /// <summary>
        /// Restores a hidden property: not deleted, Neutral and tappable. It notifies the host with
        /// removeProperty false and saves the bound instance rather than a copy.
        /// </summary>
        async Task ShowPropertyCommandAsync()
        {
            if (vm.Property is null)
                return;

            canExecuteUpdateHideProperty = false;

            vm.Property.Deleted = false;
            vm.Property.LikeState = LikeState.Neutral;
            imgLikeState.InputTransparent = false;
            OnPropertyUpdated?.Invoke(vm.Property, false);
            await App.PropertyService.SaveAndUpdateProperty(vm.Property);

            canExecuteUpdateHideProperty = true;

        }

        /// <summary>
        /// Reloads the user first so the guest check and the confirm-on-hide setting use current
        /// values.
        /// </summary>
        async Task HidePropertyCommandAsync()
        {
            if (vm.Property is null)
                return;

            await UserService.Instance.ReloadUser();

            if (App.User.IsGuestUser())
            {
                await UserService.Instance.CreateAccount(true);
                vm.PropertyLikeState = LikeState.Neutral;
                return;
            }

            // The confirmation appears once. Confirming clears ConfirmOnHideProperty and saves the
            // user, so later hides skip the dialog, and cancelling re-enables the command and
            // changes nothing.
            if (App.User.ConfirmOnHideProperty)
            {
                canExecuteUpdateHideProperty = false;

                var confirm = await DialogService.DisplayConfirm("Are you sure?", "If you hide this property, it won't show up in your search results", "I'm sure", "Cancel");

                if (!confirm)
                {
                    canExecuteUpdateHideProperty = true;
                    return;
                }

                App.User.ConfirmOnHideProperty = false;
                await UserService.Instance.SaveUser();
            }

            // Hiding always sets the dislike state as well, which keeps the like icon untappable
            // for this property.
            vm.Property.Deleted = true;
            vm.Property.LikeState = LikeState.Disliked;

            ToastPosition toastPosition = ToastPosition.Bottom;

            if (!vm.AnimationEnabled)
                toastPosition = ToastPosition.Top;

            DialogService.ShowToast("Property Moved to Hidden", 2000, position: toastPosition);

            var property = JsonConvert.DeserializeObject<PropertyModel>(JsonConvert.SerializeObject(vm.Property));

            // The host is told to remove the card (true) before the snapshot is saved.
            OnPropertyUpdated?.Invoke(vm.Property, true);

            await App.PropertyService.SaveAndUpdateProperty(property);

            canExecuteUpdateHideProperty = true;
        }

        void DisableLikeStateTap()
        {
            imgLikeState.InputTransparent = true;
        }


        /// <summary>
        /// Mirrors the loading step in OnBindingContextChanged but runs only when
        /// UseOnPropertyChanged is true and the new value is non-null; it does not reset the
        /// carousel.
        /// </summary>
        static void OnPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (PropertyImageView)bindable;

            if (!control.UseOnPropertyChanged)
                return;

            if (newValue == null)
                return;

            var property = (PropertyModel)newValue;

            control.vm.Property = property;

            control.vm.PropertyLikeState = property.LikeState;

            if (property.LikeState == LikeState.Disliked)
                control.DisableLikeStateTap();
            else
                control.imgLikeState.InputTransparent = false;
        }

        static void OnStatusBackgroundColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue == null)
                return;

            ((PropertyImageView)bindable).vm.StatusBackgroundColor = (Color)newValue;
        }

        static void OnStatusLabelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue == null)
                return;

            ((PropertyImageView)bindable).vm.StatusLabel = (string)newValue;
        }

        void PropertyCarousel_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            try
            {
                // IsDragging still holds its old value here, so the new value is its inverse.
                // CanPullRefresh is set to the inverse of the new value and reported through
                // CanPullRefreshChanged. OnImageSwiping fires only when dragging starts.
                if (e.PropertyName == "IsDragging")
                {
                    // Start of a drag: old value false gives true, so OnImageSwiping fires and
                    // CanPullRefresh becomes false. End of a drag: old value true gives false, and
                    // CanPullRefresh becomes true again.
                    var isDragging = !PropertyCarousel.IsDragging;

                    if (isDragging)
                        OnImageSwiping?.Invoke(vm.Property, null);

                    CanPullRefresh = !isDragging;
                    CanPullRefreshChanged?.Invoke(vm.Property, CanPullRefresh);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(PropertyImageView), nameof(PropertyCarousel_PropertyChanging), ex);
            }
        }
    }
}
