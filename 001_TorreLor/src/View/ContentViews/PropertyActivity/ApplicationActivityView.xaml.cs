/*
 * Renders one property application card in Xamarin.Forms, filling the XAML labels and images from
 * its bindable properties and a PropertyModel through BuildView. Only Initials, UserID, Property
 * and GroupCount trigger a rebuild through OnPropertyChanged. The status, date and time-since
 * values are read only during a rebuild, so they need to be set before one of those four changes,
 * or their new values will not appear. Any error during a rebuild is caught and logged rather than
 * thrown.
 */
using System;
using System.Globalization;
using FFImageLoading.Forms;
using TorreLor.Converters;
using TorreLor.CustomRenderers;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews.PropertyActivity
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicationActivityView : ContentView
    {
        #region Bindable properties

        /// <summary>
        /// Shown as the activity label unless group info is visible and GroupCount is above 2.
        /// </summary>
        public static readonly BindableProperty InitialsProperty = BindableProperty.Create(
            nameof(Initials), typeof(string), typeof(ApplicationActivityView), "",
            BindingMode.OneWay,
            propertyChanged: OnPropertyChanged);

        /// <summary>
        /// Compared with the signed-in user's ID to decide whether group info is shown; Guid.Empty
        /// never counts as the current user.
        /// </summary>
        public static readonly BindableProperty UserIDProperty = BindableProperty.Create(
            nameof(UserID), typeof(Guid), typeof(ApplicationActivityView), Guid.Empty,
            BindingMode.OneWay,
            propertyChanged: OnPropertyChanged);

        /// <summary>
        /// Has no change callback; BuildView maps it to the status background colour through
        /// AppStatusBGColorConverter.
        /// </summary>
        public static readonly BindableProperty StatusIDProperty = BindableProperty.Create(
            nameof(StatusID),
            typeof(int),
            typeof(ApplicationActivityView),
            0,
            BindingMode.OneWay);

        public static readonly BindableProperty StatusNameProperty = BindableProperty.Create(
            nameof(StatusName),
            typeof(string),
            typeof(ApplicationActivityView),
            null,
            BindingMode.OneWay);

        /// <summary>
        /// Defaults to Globals.Epoch and is used only for the footer date.
        /// </summary>
        public static readonly BindableProperty DateAddedUTCProperty = BindableProperty.Create(
            nameof(DateAddedUTC),
            typeof(DateTime),
            typeof(ApplicationActivityView),
            Globals.Epoch,
            BindingMode.OneWay);

        /// <summary>
        /// Displayed exactly as given; no formatting happens here.
        /// </summary>
        public static readonly BindableProperty TimeSinceProperty = BindableProperty.Create(
            nameof(TimeSince),
            typeof(string),
            typeof(ApplicationActivityView),
            null,
            BindingMode.OneWay);

        /// <summary>
        /// BuildView returns early while this is null, so nothing on the card is filled in until a
        /// property is assigned.
        /// </summary>
        public static readonly BindableProperty PropertyProperty = BindableProperty.Create(
            nameof(Property),
            typeof(PropertyModel),
            typeof(ApplicationActivityView),
            null,
            BindingMode.OneWay,
            propertyChanged: OnPropertyChanged);

        /// <summary>
        /// Above 2, it blanks the initials whenever the group panel is visible.
        /// </summary>
        public static readonly BindableProperty GroupCountProperty = BindableProperty.Create(
            nameof(GroupCount), typeof(int), typeof(ApplicationActivityView), 0,
            BindingMode.OneWay,
            propertyChanged: OnPropertyChanged);
        
        #endregion

        #region Properties

        public int GroupCount
        {
            get { return (int)GetValue(GroupCountProperty); }
            set { SetValue(GroupCountProperty, value); }
        }

        public string Initials
        {
            get { return (string) GetValue(InitialsProperty); }
            set { SetValue(InitialsProperty, value); }
        }

        public Guid UserID
        {
            get { return (Guid)GetValue(UserIDProperty); }
            set { SetValue(UserIDProperty, value); }
        }

        public int StatusID
        {
            get => (int)GetValue(StatusIDProperty);
            set => SetValue(StatusIDProperty, value);
        }

        public string StatusName
        {
            get => (string)GetValue(StatusNameProperty);
            set => SetValue(StatusNameProperty, value);
        }

        public DateTime DateAddedUTC
        {
            get => (DateTime)GetValue(DateAddedUTCProperty);
            set
            {
                SetValue(DateAddedUTCProperty, value);
            }
        }

        public string TimeSince
        {
            get => (string)GetValue(TimeSinceProperty);
            set => SetValue(TimeSinceProperty, value);
        }

        public PropertyModel Property
        {
            get => (PropertyModel)GetValue(PropertyProperty);
            set => SetValue(PropertyProperty, value);
        }

        #endregion

        #region Constructor


        /// <summary>
        /// Parking visibility is decided once here from Culture.ShowParking; BuildView still sets
        /// the car count text, but the label stays hidden.
        /// </summary>
        public ApplicationActivityView()
        {
            InitializeComponent();
            if (!Culture.ShowParking)
            {
                imgParking.IsVisible = lblCars.IsVisible = false;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Copies every bound value onto the named XAML elements, overwriting whatever was shown
        /// before, so repeated calls from several property changes are harmless.
        /// </summary>
        private void BuildView()
        {
            if (Property == null)
                return;

            var statusBGConverter = new AppStatusBGColorConverter();
            // The converter yields a hex colour string, which is passed straight to Color.FromHex
            // below.
            string statusBGColor = (string)statusBGConverter.Convert(StatusID, typeof(string), null, null);

            if (Property == null)
                return;

            slStatus.BackgroundColor = Xamarin.Forms.Color.FromHex(statusBGColor);
            lblStatus.Text = StatusName;

            lblDateAdded.Text = TimeSince;

            lblMoveIn.Text = $"Move in: {Property.DisplayAvailableDate}";

            //if this is mine or groups are disabled, hide the group info
            var invisible = (UserID != Guid.Empty && UserID == App.User.UserID) || !ShareGroupService.Instance.IsGroupEnabled;
            // For example, if UserID equals App.User.UserID, the group panel is hidden and
            // Initials is shown regardless of GroupCount.
            slGroup.IsVisible = !invisible;

            //if we have multiple others on group share, then hide initials
            if (!invisible && GroupCount > 2)
            {
                // For example, with another user's ID, groups enabled and GroupCount 3, the panel
                // shows and the label is emptied.
                lblMyActivity.Text = "";
            }
            else
            {
                lblMyActivity.Text = Initials;
            }

            lblPrice.Text = Property.DisplayPrice;

            lblAddress.Text = Property.Address;

            lblBeds.Text = Property.Beds.ToString();
            lblBaths.Text = Property.Baths.ToString();
            lblCars.Text = Property.Cars.ToString();

            imgProperty.Source = Property.MainImageThumbnailURL;

            // Converts to local time and formats with the invariant culture, giving text such as
            // "Last application update 5 Mar".
            lblFooter.Text = $"Last application update {DateAddedUTC.ToLocalTime().ToString("d MMM", CultureInfo.InvariantCulture)}";
        }

        /// <summary>
        /// A null new value skips the rebuild, so clearing Property leaves the old content on
        /// screen. Int and Guid values are boxed and are never null, so those properties always
        /// rebuild. Only the exception message is logged.
        /// </summary>
        private static void OnPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                if (newValue != null)
                {
                    var userPropertyView = (bindable as ApplicationActivityView);
                    userPropertyView?.BuildView();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(ApplicationActivityView), nameof(OnPropertyChanged),
                    ex.Message);
            }

        }

        #endregion
    }
}
