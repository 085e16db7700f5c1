/*
 * Renders one shortlisted property activity as a card. When the bindable PropertyActivity is set
 * to a non-null value, the change callback rebuilds the labels, image, group badge and footer from
 * the item and its property detail. The footer button is wired to one of two handlers, chosen by
 * whether any inspection days are available, and each handler raises its own event with the
 * property detail as sender. A shared isLoading flag makes either handler ignore a click that
 * arrives while an event is still being raised. Errors are logged, not rethrown.
 */
using System;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.ViewModel;
using TorreLor.View;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews.PropertyActivity
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShortlistedActivityView : ContentView
    {
        /// <summary>
        /// Shared by both footer handlers. It is set just before an event is raised and cleared
        /// right after, so it only blocks a click that re-enters during that synchronous call.
        /// </summary>
        private Boolean isLoading = false;

        /// <summary>
        /// Any change to this property goes through OnPropertyActivityChanged, which rebuilds the
        /// whole card.
        /// </summary>
        public static readonly BindableProperty PropertyActivityProperty =
            BindableProperty.Create(nameof(PropertyActivity), typeof(Model.PropertyActivityItemModel), typeof(ShortlistedActivityView), defaultValue: null, propertyChanged: OnPropertyActivityChanged, defaultBindingMode: BindingMode.TwoWay);
        public Model.PropertyActivityItemModel PropertyActivity
        {
            get => (Model.PropertyActivityItemModel)GetValue(PropertyActivityProperty);
            set => SetValue(PropertyActivityProperty, value);
        }

        /// <summary>
        /// Raised with the item's PropDetail as sender and null event args, so subscribers must
        /// cast the sender rather than expect this view.
        /// </summary>
        public event EventHandler RequestTimes;
        public event EventHandler ShowBookingView;

        public ShortlistedActivityView()
        {
            InitializeComponent();

            // The parking icon and the car count are hidden together, so neither shows without the
            // other.
            if (!Culture.ShowParking)
            {
                imgParking.IsVisible = lblCars.IsVisible = false;
            }
        }

        private void BuildView()
        {
            try
            {
                // Returns without touching any control, so the card keeps whatever an earlier
                // build displayed.
                if (this.PropertyActivity == null || this.PropertyActivity.PropDetail == null)
                {
                    return;
                }

                this.lblStatus.Text = this.PropertyActivity.StatusName;
                this.lblDateAdded.Text = this.PropertyActivity.TimeSinceDate;
                this.lblMoveIn.Text = "Move in: " + this.PropertyActivity.PropDetail.DisplayAvailableDate;
                this.lblPrice.Text = this.PropertyActivity.PropDetail.DisplayPrice;
                this.lblAddress.Text = this.PropertyActivity.PropDetail.Address;
                this.lblBeds.Text = this.PropertyActivity.PropDetail.Beds.ToString();
                this.lblBaths.Text = this.PropertyActivity.PropDetail.Baths.ToString();
                this.lblCars.Text = this.PropertyActivity.PropDetail.Cars.ToString();
                this.imgRestrictedAccess.IsVisible = this.PropertyActivity.PropDetail.RestrictedAccess;
				this.imgProperty.Source = this.PropertyActivity.PropDetail.MainImageThumbnailURL;

                // Hidden when the activity belongs to the signed-in user or group sharing is off.
                // An empty UserID never counts as the user's own, so for it visibility depends
                // only on IsGroupEnabled.
                Boolean shouldGroupBeHidden = (this.PropertyActivity.UserID != Guid.Empty && this.PropertyActivity.UserID == App.User.UserID) || !Services.ShareGroupService.Instance.IsGroupEnabled;

                this.slGroup.IsVisible = !shouldGroupBeHidden;

                // With the group shown and a GroupCount of 3 or more, the badge is left blank. In
                // every other case it shows the item's initials, or blank when there are none.
                if (!shouldGroupBeHidden && this.PropertyActivity.GroupCount > 2)
                {
                    this.lblMyActivity.Text = string.Empty;
                }
                else
                {
                    if (this.PropertyActivity?.Initials != null)
                    {
                        this.lblMyActivity.Text = this.PropertyActivity.Initials;
                    }
                    else
                    {
                        this.lblMyActivity.Text = string.Empty;
                    }
                }

                int inspectionsAvailable = this.PropertyActivity.PropDetail.InspectionsAvailable;

                // Both handlers are removed before one is added because BuildView runs on every
                // property change. Without this, repeated builds would stack handlers and a single
                // click would raise several events.
                this.btnFooter.Clicked -= BtnFooter_ClickedRequest;
                this.btnFooter.Clicked -= BtnFooter_ClickedBooking;

                // Only exactly zero takes this branch. Any other count goes to booking: 1 gives "1
                // day with times available", and 3 gives "3 days with times available".
                if (inspectionsAvailable == 0)
                {
                    this.lblFooter.Text = "No times available";
                    this.lblFooter.TextColor = Colors.DarkGrey;
                    this.lblFooter.FontSize = 14;
                    this.frFooter.BackgroundColor = Color.White;
                    this.frFooter.GestureRecognizers.Clear();
                    this.btnFooter.Clicked += BtnFooter_ClickedRequest;
                    this.lblFooterFrame.Text = "Request Times";
                    this.lblFooterFrame.TextColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor");
                    // The icon variant follows the frame colour: the standard icon on the white
                    // frame, and the white icon on the coloured frame below.
                    this.imgRestrictedAccess.Source = "restricted_access_icon.png";
                }
                else
                {
                    var fs = new FormattedString();

                    fs.Spans.Add(new Span { Text = inspectionsAvailable.ToString(), ForegroundColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor"), FontSize = 14, FontAttributes = FontAttributes.Bold });
                    fs.Spans.Add(new Span { Text = (inspectionsAvailable > 1 ? " days" : " day") + " with times available", ForegroundColor = Colors.DarkGrey, FontSize = 14 });

                    this.lblFooter.FontSize = 14;
                    this.lblFooter.FormattedText = fs;
                    this.frFooter.BackgroundColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor");
                    this.frFooter.GestureRecognizers.Clear();
                    this.btnFooter.Clicked += BtnFooter_ClickedBooking;
                    this.lblFooterFrame.Text = "Book " + Culture.Inspection.ToLower();
                    this.lblFooterFrame.TextColor = Color.White;
                    this.imgRestrictedAccess.Source = "restricted_access_icon_white.png";
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged. Controls already set before the failure keep their
                // new values.
                Logger.LogError(nameof(ShortlistedActivityView), nameof(BuildView), ex.Message);
                return;
            }
        }

        private void BtnFooter_ClickedRequest(object sender, EventArgs e)
        {
            try
            {
                if (isLoading)
                {
                    return;
                }

                isLoading = true;

                // The property detail, not this view, is passed as the sender.
                this.RequestTimes?.Invoke(this.PropertyActivity.PropDetail, null);

                isLoading = false;
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(ShortlistedActivityView), nameof(BtnFooter_ClickedRequest), ex.Message);
                return;
            }
        }

        private void BtnFooter_ClickedBooking(object sender, EventArgs e)
        {
            try
            {
                if (isLoading)
                {
                    return;
                }

                isLoading = true;

                this.ShowBookingView?.Invoke(this.PropertyActivity.PropDetail, null);

                isLoading = false;
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(ShortlistedActivityView), nameof(BtnFooter_ClickedBooking), ex.Message);
                return;
            }
        }

        /// <summary>
        /// A null new value is ignored, so clearing the binding leaves the previous content on
        /// screen.
        /// </summary>
        static void OnPropertyActivityChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                if (newValue != null)
                {
                    ((ShortlistedActivityView)bindable).BuildView();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(ShortlistedActivityView), nameof(OnPropertyActivityChanged), ex.Message);
                return;
            }
        }
    }
}
