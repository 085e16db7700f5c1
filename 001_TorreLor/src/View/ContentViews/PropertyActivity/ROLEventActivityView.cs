/*
 * Fills in a card for one property activity (an enquiry or inspection) from its bindable
 * properties, and offers a button that raises ShowBookingView. Changes to Initials, GroupCount,
 * UserID or Property call BuildView through OnPropertyChanged. BuildView sets the status colour,
 * the property details, the group initials and a footer. The footer's state depends on StatusID,
 * EventDate and the property's InspectionsAvailable. Changes to DateAddedUTC, EventDate, StatusID,
 * StatusName or TimeSince do not rebuild, so they only show once one of the four rebuilding
 * properties changes later.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TorreLor.Services;
using TorreLor.Model;
using TorreLor.ViewModel;
using Xamarin.CommunityToolkit.Extensions;
using TorreLor.Extensions;
using TorreLor.CustomRenderers;
using Plugin.FacebookClient;
using TorreLor.Converters;

namespace TorreLor.View.ContentViews.PropertyActivity
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ROLEventActivityView : ContentView
	{
		/// <summary>
		/// Defaults to an empty string, and every change rebuilds the card.
		/// </summary>
		public static readonly BindableProperty InitialsProperty =
			BindableProperty.Create(nameof(Initials), typeof(string), typeof(ROLEventActivityView), "", BindingMode.TwoWay, propertyChanged: OnPropertyChanged);

		public static readonly BindableProperty GroupCountProperty =
			BindableProperty.Create(nameof(GroupCount), typeof(int), typeof(ROLEventActivityView), 0, BindingMode.TwoWay, propertyChanged: OnPropertyChanged);

		public static readonly BindableProperty UserIDProperty =
			BindableProperty.Create(nameof(UserID), typeof(Guid), typeof(ROLEventActivityView), Guid.Empty, BindingMode.TwoWay, propertyChanged: OnPropertyChanged);

		/// <summary>
		/// Compared with the other date fields, this one is read only for the "Enquired on" footer,
		/// and changing it does not rebuild the card.
		/// </summary>
		public static readonly BindableProperty DateAddedUTCProperty =
			BindableProperty.Create(nameof(DateAddedUTC), typeof(DateTime), typeof(ROLEventActivityView), Globals.Epoch, BindingMode.TwoWay);

		public static readonly BindableProperty EventDateProperty =
			BindableProperty.Create(nameof(EventDate), typeof(DateTime), typeof(ROLEventActivityView), Globals.Epoch, BindingMode.TwoWay);

		public static readonly BindableProperty StatusIDProperty =
			BindableProperty.Create(nameof(StatusID), typeof(int), typeof(ROLEventActivityView), 0, BindingMode.TwoWay);

		public static readonly BindableProperty StatusNameProperty =
			BindableProperty.Create(nameof(StatusName), typeof(string), typeof(ROLEventActivityView), default(string), BindingMode.TwoWay);

		public static readonly BindableProperty TimeSinceProperty =
			BindableProperty.Create(nameof(TimeSince), typeof(string), typeof(ROLEventActivityView), default(string), BindingMode.TwoWay);

		/// <summary>
		/// BuildView returns at once while this is null, so nothing is shown until a Property value
		/// arrives.
		/// </summary>
		public static readonly BindableProperty PropertyProperty =
			BindableProperty.Create(nameof(Property), typeof(PropertyModel), typeof(ROLEventActivityView), default(PropertyModel), BindingMode.TwoWay, propertyChanged: OnPropertyChanged);

		/// <summary>
		/// Set while BtnFooter_Clicked runs its handlers, so a repeated tap during that call is
		/// ignored.
		/// </summary>
		private Boolean isNavigating;

        /// <summary>
        /// Raised with the PropertyModel as the sender and null event args, not with this view.
        /// </summary>
        public event EventHandler ShowBookingView;

		public int GroupCount
		{
			get { return (int)GetValue(GroupCountProperty); }
			set { SetValue(GroupCountProperty, value); }
		}

		public string Initials
		{
			get { return (string)GetValue(InitialsProperty); }
			set { SetValue(InitialsProperty, value); }
		}

		public Guid UserID
		{
			get { return (Guid)GetValue(UserIDProperty); }
			set { SetValue(UserIDProperty, value); }
		}

		public DateTime DateAddedUTC
		{
			get { return (DateTime)GetValue(DateAddedUTCProperty); }
			set { SetValue(DateAddedUTCProperty, value); }
		}

		public DateTime EventDate
		{
			get { return (DateTime)GetValue(EventDateProperty); }
			set { SetValue(EventDateProperty, value); }
		}

		public int StatusID
		{
			get { return (int)GetValue(StatusIDProperty); }
			set { SetValue(StatusIDProperty, value); }
		}

		public string StatusName
		{
			get { return (string)GetValue(StatusNameProperty); }
			set { SetValue(StatusNameProperty, value); }
		}

		public string TimeSince
		{
			get { return (string)GetValue(TimeSinceProperty); }
			set { SetValue(TimeSinceProperty, value); }
		}

		public PropertyModel Property
		{
			get { return (PropertyModel)GetValue(PropertyProperty); }
			set { SetValue(PropertyProperty, value); }
		}

        /// <summary>
        /// Only the parking icon and car label are hidden here. BuildView still writes lblCars.Text
        /// but never changes its visibility again.
        /// </summary>
        public ROLEventActivityView()
		{
			InitializeComponent();

            if (!Culture.ShowParking)
            {
                imgParking.IsVisible = lblCars.IsVisible = false;
            }
        }

		private void BuildView()
		{
			try
			{
                if (Property == null)
                {
                    return;
                }

				// The converter turns StatusID into the status background colour, using the
				// inspection date converted to UTC.
				var converter = new EnquiryStatusColorConverter { InspectionDateUTC = EventDate.ToUniversalTime() };
                slStatus.BackgroundColor = (Color)converter.Convert(StatusID, typeof(Color), null, null);
				lblStatus.Text = StatusName;

                lblDateAdded.Text = TimeSince;
                lblMoveIn.Text = "Move in: " + Property.DisplayAvailableDate;
                lblPrice.Text = Property.DisplayPrice;
                lblAddress.Text = Property.Address;
                imgProperty.Source = Property.MainImageThumbnailURL;
                lblBeds.Text = Property.Beds.ToString();
                lblBaths.Text = Property.Baths.ToString();
                lblCars.Text = Property.Cars.ToString();
                imgRestrictedAccess.IsVisible = Property.RestrictedAccess;

				// True when the activity belongs to the signed-in user or sharing groups are off.
				// An empty UserID never counts as the user's own.
				var isUsers = (UserID != Guid.Empty && UserID == App.User.UserID) || !ShareGroupService.Instance.IsGroupEnabled;
                slGroup.IsVisible = !isUsers;

                // For group activity with more than two members the initials are blanked. For
                // example, GroupCount 3 gives "", while GroupCount 2 shows Initials.
                if (!isUsers && GroupCount > 2)
                {
                    lblMyActivity.Text = "";
                }
                else
                {
                    lblMyActivity.Text = Initials;
                }

                //Footer

                lblFooterFrame.Text = "Book " + Culture.Inspection;
                // The footer is reset on every rebuild; only BuildTimesAvailable makes it visible
                // again.
                frFooter.IsVisible = false;
                frFooter.GestureRecognizers.Clear();

                var inspCount = Property.InspectionsAvailable;
                // Status codes from 430 to 999, except 960, take the inspection branch. All other
                // codes fall through to the available-times or enquiry text.
                if (StatusID >= 430 && StatusID < 1000 && StatusID != 960)
                {
                    // EventDate is compared with local now as it is stored. A past date gives text
                    // such as "Tue, 5 Mar" after the Culture.Inspected word.
                    if (EventDate < DateTime.Now)
                    {
                        lblFooterFull.Text = Culture.Inspected + " on " + EventDate.ToString("ddd',' d MMM", System.Globalization.CultureInfo.InvariantCulture);

                        if (inspCount > 0)
                        {
                            // Moves grBook to row 3 and stretches the footer row so the
                            // times-available footer fits below the inspected text.
                            Grid.SetRow(grBook, 3);
                            rdFooter.Height = new GridLength(1, GridUnitType.Star);
                            BuildTimesAvailable(inspCount);
                        }
                    }
                    else
                    {
                        // The inspection is upcoming, so the times-available text is cleared and
                        // the time and date are shown instead.
                        lblFooterFull.Text = GetInspectionTimeString();
                        lblFooter.Text = "";
                    }
                }
                else if (inspCount > 0)
                {
                    // Outside the inspection codes, any available days fill the footer and the
                    // full-width text is emptied.
                    rdFooter.Height = new GridLength(1, GridUnitType.Star);
                    BuildTimesAvailable(inspCount);
                    lblFooterFull.Text = "";
                }
                else
                {
                    // DateAddedUTC is converted to local time before formatting, with the day and
                    // month names in the invariant culture.
                    lblFooterFull.Text = "Enquired on " + DateAddedUTC.ToLocalTime().ToString("ddd',' d MMM", System.Globalization.CultureInfo.InvariantCulture);
                }

                // Row heights, row placement and visibility may have changed above, so the layout
                // is recomputed.
                ForceLayout();
            }
            catch (Exception ex)
            {
                // Failures are only logged, which can leave the card partly filled.
                Logger.LogError(nameof(ROLEventActivityView), nameof(BuildView), ex.Message);
            }
        }

        /// <summary>
        /// Builds text such as "Inspection: 2:30 PM on Tue, 5 Mar" from local time. The hour format
        /// uses the current culture, while the date uses the invariant culture.
        /// </summary>
        string GetInspectionTimeString()
        {
            var localTime = EventDate.ToLocalTime();
            var time = localTime.ToString("h:mm tt");
            var date = localTime.ToString("ddd',' d MMM", System.Globalization.CultureInfo.InvariantCulture);

            return Culture.Inspection + ": " + time + " on " + date;
        }

        /// <summary>
        /// Builds the footer label from two spans: the count in bold in the secondary colour, then
        /// grey text. For example, 1 gives "1 day with times available" and 3 gives "3 days with
        /// times available".
        /// </summary>
        private void BuildTimesAvailable(int inspCount)
        {
            try
            {
                var formattedString = new FormattedString();

                var span = new Span()
                {
                    Text = inspCount.ToString(),
                    ForegroundColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor"),
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold
                };
                formattedString.Spans.Add(span);

                span = new Span()
                {
                    Text = (inspCount > 1 ? " days" : " day") + " with times available",
                    FontSize = 14,
                    ForegroundColor = Colors.DarkGrey
                };
                formattedString.Spans.Add(span);
                lblFooter.FormattedText = formattedString;

                frFooter.IsVisible = true;
                // Removing the handler before adding it keeps a single subscription however many
                // times BuildView runs.
                btnFooter.Clicked -= BtnFooter_Clicked;
                btnFooter.Clicked += BtnFooter_Clicked;
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(ROLEventActivityView), nameof(BuildTimesAvailable), ex.Message);
            }
        }

        void BtnFooter_Clicked(object sender, EventArgs e)
        {
            try
            {
                // A second tap is ignored while the flag is set. The flag is cleared only after
                // every ShowBookingView handler returns.
                if (isNavigating)
                {
                    return;
                }

                isNavigating = true;

                ShowBookingView?.Invoke(this.Property, null);

                isNavigating = false;
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(ROLEventActivityView), nameof(BtnFooter_Clicked), ex.Message);
            }
        }

		/// <summary>
		/// Shared by the four rebuilding properties. A null new value skips the rebuild, so setting
		/// Property to null leaves the previous content on screen.
		/// </summary>
		private static void OnPropertyChanged(BindableObject bindable, Object oldValue, Object newValue)
		{
			if (newValue == null)
			{
				return;
			}

			((ROLEventActivityView)bindable).BuildView();
		}
	}
}
