/*
 * Renders a property enquiry card in an inactive style: a grey status strip and half opacity.
 * Bindable properties hold the input data. Changing Property, Initials, UserID or GroupCount to a
 * non-null value rebuilds every label from the current values. StatusName and TimeSince have no
 * change callback, so they only appear on screen at the next rebuild. Nothing is drawn until
 * Property is set.
 */
using System;
using FFImageLoading.Forms;
using TorreLor.CustomRenderers;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews.PropertyActivity
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InactiveEnquiryActivityView : ContentView
    {
        /// <summary>
        /// Has no change callback. A new value reaches lblStatus only when one of the four
        /// rebuilding properties changes afterwards.
        /// </summary>
        public static readonly BindableProperty StatusNameProperty = BindableProperty.Create(propertyName: nameof(StatusName), returnType: typeof(string), defaultBindingMode: BindingMode.OneWay, defaultValue: null, declaringType: typeof(InactiveEnquiryActivityView), validateValue: null);
        
        public static readonly BindableProperty TimeSinceProperty = BindableProperty.Create(propertyName: nameof(TimeSince), returnType: typeof(string), defaultBindingMode: BindingMode.OneWay, defaultValue: null, declaringType: typeof(InactiveEnquiryActivityView), validateValue: null);

        /// <summary>
        /// This property and the three below share OnPropertyChanged, so any of them can trigger a
        /// full rebuild.
        /// </summary>
        public static readonly BindableProperty PropertyProperty = BindableProperty.Create(propertyName: nameof(Property), returnType: typeof(PropertyModel), defaultBindingMode: BindingMode.OneWay, defaultValue: null, declaringType: typeof(InactiveEnquiryActivityView), validateValue: null, propertyChanged: OnPropertyChanged);
        public static readonly BindableProperty InitialsProperty = BindableProperty.Create(propertyName: nameof(Initials), returnType: typeof(string), defaultBindingMode: BindingMode.OneWay, defaultValue: "", declaringType: typeof(InactiveEnquiryActivityView), validateValue: null, propertyChanged: OnPropertyChanged);
        public static readonly BindableProperty UserIDProperty = BindableProperty.Create(propertyName: nameof(UserID), returnType: typeof(Guid), defaultBindingMode: BindingMode.OneWay, defaultValue: Guid.Empty, declaringType: typeof(InactiveEnquiryActivityView), validateValue: null, propertyChanged: OnPropertyChanged);
        public static readonly BindableProperty GroupCountProperty = BindableProperty.Create(propertyName: nameof(GroupCount), returnType: typeof(int), defaultBindingMode: BindingMode.OneWay, defaultValue: 0, declaringType: typeof(InactiveEnquiryActivityView), validateValue: null, propertyChanged: OnPropertyChanged);

        public int GroupCount
        {
            get => (int)GetValue(GroupCountProperty);
            set => SetValue(GroupCountProperty, value);
        }

        public string Initials
        {
            get => (string)GetValue(InitialsProperty);
            set => SetValue(InitialsProperty, value);
        }

        public Guid UserID
        {
            get => (Guid)GetValue(UserIDProperty);
            set => SetValue(UserIDProperty, value);
        }

        public string StatusName
        {
            get => (string)GetValue(StatusNameProperty);
            set => SetValue(StatusNameProperty, value);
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

        public InactiveEnquiryActivityView()
        {
            // Must run before the visibility change below, because the named controls are created
            // here.
            InitializeComponent();

            // When the culture hides parking, both the icon and its count are hidden for the life
            // of the view.
            if (!Culture.ShowParking)
            {
                imgParking.IsVisible = lblCars.IsVisible = false;
            }
        }

        /// <summary>
        /// Fills every label in one pass. Setting values in any order is therefore fine, as long as
        /// Property is eventually set.
        /// </summary>
        private void BuildView()
        {
            // Values bound before Property arrives are not lost. The rebuild triggered by Property
            // reads them all.
            if (Property == null)
            {
                return;
            }

            slStatus.BackgroundColor = Colors.Grey;
            lblStatus.Text = StatusName;
            lblDateAdded.Text = TimeSince;
            lblMoveIn.Text = "Move in: " + Property.DisplayAvailableDate;
            lblPrice.Text = Property.DisplayPrice;
            lblAddress.Text = Property.Address;
            lblBeds.Text = Property.Beds.ToString();
            lblBaths.Text = Property.Baths.ToString();
            lblCars.Text = Property.Cars.ToString();
            imgProperty.Source = Property.MainImageThumbnailURL;

            // The group section appears when the enquiry has no owner, or belongs to someone other
            // than the signed-in user, and the sharing service reports that groups are enabled.
            var isGroupEnabled = (UserID == Guid.Empty || UserID != App.User.UserID) && ShareGroupService.Instance.IsGroupEnabled;
            slGroup.IsVisible = isGroupEnabled;
            // Example: with the group section shown, GroupCount 3 leaves the initials blank, while
            // GroupCount 2 shows them. With the group section hidden, the initials always show.
            if (isGroupEnabled && GroupCount > 2)
            {
                lblMyActivity.Text = "";
            }
            else
            {
                lblMyActivity.Text = Initials;
            }
        }

        private static void OnPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                // UserID and GroupCount are value types, so their boxed new values are never null.
                // Only a null Property or Initials skips the rebuild.
                if (newValue != null)
                {
                    var enq = (InactiveEnquiryActivityView)bindable;
                    enq.BuildView();
                    // The opacity is set on every successful rebuild, which keeps the card dimmed.
                    enq.Opacity = 0.5;
                }
            }
            catch (Exception e)
            {
                // Any error during the rebuild is logged and swallowed, so a bad binding does not
                // crash the page.
                Logger.LogError("InactiveEnquiryActivityView", "OnPropertyChanged", e);
            }
        }

    }
}
