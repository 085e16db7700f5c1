/*
 * A Xamarin.Forms card for a property activity entry marked as removed. All four bindable
 * properties share one change callback, which rebuilds every label and the image from the current
 * values through BuildView. So the order in which bindings arrive does not matter. The card fills
 * only once PropertyActivity and its PropDetail are both set, and any exception while filling is
 * logged instead of thrown.
 */
using System;
using TorreLor.CustomRenderers;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews.PropertyActivity
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PropertyRemovedActivityView : ContentView
    {
        /// <summary>
        /// Each of the four registrations passes the same callback, so a change to any one of them
        /// re-runs BuildView with the latest values of all four.
        /// </summary>
        public static readonly BindableProperty InitialsProperty = BindableProperty.Create(nameof(Initials), typeof(string), typeof(PropertyRemovedActivityView), "",propertyChanged: OnPropertyActivityChanged);
        public static readonly BindableProperty GroupCountProperty = BindableProperty.Create(nameof(GroupCount), typeof(int), typeof(PropertyRemovedActivityView), 0, propertyChanged: OnPropertyActivityChanged);
        public static readonly BindableProperty UserIDProperty = BindableProperty.Create(nameof(UserID), typeof(Guid), typeof(PropertyRemovedActivityView), Guid.Empty, propertyChanged: OnPropertyActivityChanged);
        public static readonly BindableProperty PropertyActivityProperty = BindableProperty.Create(nameof(PropertyActivity), typeof(PropertyActivityItemModel),typeof(PropertyRemovedActivityView), null, propertyChanged: OnPropertyActivityChanged);

        public PropertyActivityItemModel PropertyActivity
        {
            get => (PropertyActivityItemModel)GetValue(PropertyActivityProperty);
            set => SetValue(PropertyActivityProperty, value);
        }

        public int GroupCount
        {
            get => (int)GetValue(GroupCountProperty);
            set => SetValue(GroupCountProperty, value);
        }

        public string Initials
        {
            get => (string)GetValue(InitialsProperty);
            set
            {
                SetValue(InitialsProperty, value);
            }
        }

        public Guid UserID
        {
            get => (Guid)GetValue(UserIDProperty);
            set
            {
                SetValue(UserIDProperty, value);
            }
        }

        public PropertyRemovedActivityView()
        {
            InitializeComponent();

            // The parking icon and car count are hidden only here, at construction; BuildView
            // still writes lblCars.Text but never touches its visibility.
            if (!Culture.ShowParking)
            {
                imgParking.IsVisible = lblCars.IsVisible = false;
            }
        }

        private void BuildView()
        {
            try
            {
                // Until both objects are set, bindings that arrive earlier leave the labels as
                // they are.
                if (PropertyActivity == null || PropertyActivity.PropDetail == null) return;

                // isMe is true when the activity's user is the signed-in user, or whenever group
                // sharing is off; the group panel shows only when isMe is false. For example, with
                // sharing on, another user and GroupCount 3, initials are blanked; with GroupCount
                // 2 they show.
                var isMe = (UserID != Guid.Empty && UserID == App.User.UserID) || !Services.ShareGroupService.Instance.IsGroupEnabled;
                slGroup.IsVisible = !isMe;
                if (!isMe && GroupCount > 2) lblMyActivity.Text = ""; else lblMyActivity.Text = Initials;

                lblDateAdded.Text = PropertyActivity.TimeSinceDate;
                lblMoveIn.Text = "Move in: " + PropertyActivity.PropDetail.DisplayAvailableDate;
                lblPrice.Text = PropertyActivity.PropDetail.DisplayPrice;
                lblAddress.Text = PropertyActivity.PropDetail.Address;
                lblBeds.Text = PropertyActivity.PropDetail.Beds.ToString();
                lblBaths.Text = PropertyActivity.PropDetail.Baths.ToString();
                lblCars.Text = PropertyActivity.PropDetail.Cars.ToString();
                imgProperty.Source = PropertyActivity.PropDetail.MainImageThumbnailURL;
                // The UTC timestamp is converted to local time first, then shown as day without a
                // leading zero plus abbreviated month.
                lblFooter.Text = "Removed on " + PropertyActivity.DateAddedUTC.ToLocalTime().ToString("d MMM");
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(PropertyRemovedActivityView), nameof(BuildView), ex.Message);
            }
        }

        private static void OnPropertyActivityChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                // GroupCount and UserID are value types, so their new values are never null and
                // always trigger a rebuild; a null Initials or PropertyActivity skips it and keeps
                // the old content.
                if (newValue != null)
                {
                    var view = (PropertyRemovedActivityView)bindable;
                    view.BuildView();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(PropertyRemovedActivityView), nameof(OnPropertyActivityChanged), ex.Message);
            }
        }
    }
}
