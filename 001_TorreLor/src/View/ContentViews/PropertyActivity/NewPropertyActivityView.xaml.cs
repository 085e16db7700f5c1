/*
 * A Xamarin.Forms card that shows one property activity item: status, age, move-in date, price,
 * address, room counts, a restricted-access icon, a thumbnail, and a footer that either requests
 * inspection times or opens a booking. Assigning the bindable PropertyActivity runs
 * OnPropertyActivityChanged, which calls BuildView to fill the controls from PropDetail. The
 * footer raises RequestTimes or ShowBookingView with PropDetail as the sender and null event args,
 * so subscribers handle the navigation. Whether parking is shown is set once, in the constructor.
 */
using System;
using FFImageLoading.Forms;
using TorreLor.CustomRenderers;
using TorreLor.Extensions;
using TorreLor.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews.PropertyActivity
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewPropertyActivityView : ContentView
    {
        /// <summary>
        /// Stops BtnFooter_Clicked from running again while ShowBookingView handlers are still
        /// running. It is cleared right after the invoke returns, so it only blocks clicks that
        /// arrive during that call.
        /// </summary>
        private bool isNavigating;

        public PropertyActivityItemModel PropertyActivity
        {
            get { return (PropertyActivityItemModel)GetValue(PropertyActivityProperty); }
            set { SetValue(PropertyActivityProperty, value); }
        }

        /// <summary>
        /// The change callback rebuilds the card each time a new non-null value is assigned.
        /// </summary>
        public static readonly BindableProperty PropertyActivityProperty =
            BindableProperty.Create("PropertyActivity", typeof(PropertyActivityItemModel), typeof(NewPropertyActivityView),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnPropertyActivityChanged);

        public NewPropertyActivityView()
        {
            InitializeComponent();

            // Hides the parking icon and the car count together. BuildView still writes
            // lblCars.Text, but the label stays hidden.
            if (!Culture.ShowParking)
            {
                imgParking.IsVisible = lblCars.IsVisible = false;
            }
        }

        private void BuildView()
        {
            try
            {
                // Returns early and leaves any earlier content on screen when there is no detail
                // to show.
                if (PropertyActivity == null ||
                    PropertyActivity.PropDetail == null)
                {
                    return;
                }

                lblStatus.Text = PropertyActivity.StatusName;
                lblDateAdded.Text = PropertyActivity.TimeSinceDate;

                lblMoveIn.Text = $"Move in: {PropertyActivity.PropDetail.DisplayAvailableDate}";
                lblPrice.Text = PropertyActivity.PropDetail.DisplayPrice;
                lblAddress.Text = PropertyActivity.PropDetail.Address;

                lblBeds.Text = PropertyActivity.PropDetail.Beds.ToString();
                lblBaths.Text = PropertyActivity.PropDetail.Baths.ToString();
                lblCars.Text = PropertyActivity.PropDetail.Cars.ToString();

                imgRestrictedAccess.IsVisible = PropertyActivity.PropDetail.RestrictedAccess;
                imgProperty.Source = PropertyActivity.PropDetail.MainImageThumbnailURL;

                var inspectionsAvailable = PropertyActivity.PropDetail.InspectionsAvailable;

                // With zero days the footer shows a grey, centred message, and tapping the frame
                // raises RequestTimes. The recognizers are cleared first so that repeated builds
                // don't stack several tap handlers.
                if (inspectionsAvailable == 0)
                {
                    lblFooter.Text = "No times available";

                    lblFooter.TextColor = Colors.DarkGrey;
                    lblFooter.FontSize = 14;
                    lblFooter.VerticalOptions = LayoutOptions.Center;

                    frFooter.GestureRecognizers.Clear();
                    frFooter.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = new Command(() =>
                        {
                            //Request times
                            RequestTimes?.Invoke(PropertyActivity.PropDetail, null);
                        })
                    });

                    lblFooterFrame.Text = "Request Times";
                }
                else
                {
                    // Builds a two-part label. For 3 it shows a bold "3" in the secondary colour,
                    // then " days with times available". For 1 it shows " day" instead.
                    var order = new FormattedString();
                    var span = new Span();

                    span.Text = inspectionsAvailable.ToString();
                    span.ForegroundColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor");
                    span.FontSize = 14;
                    span.FontAttributes = FontAttributes.Bold;
                    order.Spans.Add(span);

                    span = new Span();
                    span.Text = $"{(inspectionsAvailable > 1 ? " days" : " day")} with times available";
                    span.ForegroundColor = Colors.DarkGrey;
                    span.FontSize = 14;
                    order.Spans.Add(span);

                    lblFooter.FormattedText = order;

                    frFooter.BorderColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor");
                    // Removes any request-times tap left from an earlier build that had zero days,
                    // so only the button responds.
                    frFooter.GestureRecognizers.Clear();

                    // Unsubscribing before subscribing means repeated BuildView calls attach the
                    // handler only once.
                    btnFooter.Clicked -= BtnFooter_Clicked;
                    btnFooter.Clicked += BtnFooter_Clicked;

                    lblFooterFrame.Text = $"Book {Culture.Inspection.ToLower()}";
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the card can be left partly filled.
                Logger.LogError(nameof(NewPropertyActivityView), nameof(BuildView), ex);
            }
        }

        private void BtnFooter_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (isNavigating)
                {
                    return;
                }

                isNavigating = true;

                // The sender is PropDetail rather than this view.
                ShowBookingView?.Invoke(PropertyActivity.PropDetail, null);

                isNavigating = false;
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(NewPropertyActivityView), nameof(BtnFooter_Clicked), ex);
            }
        }

        public event EventHandler RequestTimes;
        public event EventHandler ShowBookingView;

        private static void OnPropertyActivityChanged(BindableObject bindable, Object oldValue, object newValue)
        {
            try
            {
                // A null value returns without clearing anything, so the previous item's content
                // stays visible.
                if (newValue == null)
                {
                    return;
                }

                ((NewPropertyActivityView)bindable).BuildView();
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(NewPropertyActivityView), nameof(OnPropertyActivityChanged), ex);
            }
        }
    }
}
