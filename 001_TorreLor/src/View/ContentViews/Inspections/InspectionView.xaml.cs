/*
 * Draws one inspection as a row of a three-column grid: the start time, an indicator and a
 * bordered card with the address, status, directions and ride share links. Assigning
 * InspectionData fires OnOrganiseListItemChanged, which calls BuildListItem. BuildListItem clears
 * the grid and picks one of six builders from InspectionType, the cancellation status, the end
 * time and whether this is today's earliest still-running inspection in OrganiseList. Each builder
 * adds BuildTimeLabel, a circle or image indicator and a CustomFrame filled by BuildFrameGrid.
 * InspectionType and OrganiseList are plain properties read only during that rebuild, so they must
 * be set before InspectionData. Directions taps open the device map through Xamarin.Essentials,
 * and ride share taps raise openRideShareDialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorreLor.CustomRenderers;
using System.Reflection;
using TorreLor.Model;
using System.Net;
using TorreLor.Extensions;

namespace TorreLor.View.ContentViews.Inspections
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InspectionView : ContentView
    {
        /// <summary>
        /// Re-entry guard for the Directions tap, so ButtonTap_Clicked skips a tap while the flag
        /// is set.
        /// </summary>
        private bool isNavigating = false;

        /// <summary>
        /// Public delegate field rather than an event, so any holder can assign or replace it.
        /// ButtonTap_Clicked_CallingTaxi invokes it with the property detail as sender and null
        /// event args, so a subscriber must cast sender to get the property.
        /// </summary>
        public EventHandler openRideShareDialog;
        /// <summary>
        /// Bindable wrapper. Setting it from code or from a binding both go through SetValue and
        /// trigger the rebuild callback registered below.
        /// </summary>
        public InspectionData InspectionData
        {
            get { return (InspectionData)GetValue(InspectionDataProperty); }
            set { SetValue(InspectionDataProperty, value); }
        }

        /// <summary>
        /// Registered with a null default, one-way binding and OnOrganiseListItemChanged as the
        /// property-changed callback. Setting the value to null runs the callback, but the callback
        /// ignores null, so the old row stays on screen.
        /// </summary>
        public static readonly BindableProperty InspectionDataProperty =
            BindableProperty.Create("InspectionData", typeof(InspectionData), typeof(InspectionView), null, BindingMode.OneWay,
                                    null, OnOrganiseListItemChanged);

        /// <summary>
        /// Not bindable. Changing it after InspectionData is set does nothing until InspectionData
        /// changes again, because it is read only inside BuildListItem.
        /// </summary>
        public OrganiseListItemType InspectionType { get; set; }
        /// <summary>
        /// Sibling rows used to find the next inspection of the day. When it is null, no row can be
        /// treated as next, and every upcoming inspection is drawn as a future one.
        /// </summary>
        public List<OrganiseListItemModel> OrganiseList { get; set; }
        
        public InspectionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the whole row. It chooses a builder from InspectionType and, for real
        /// inspections, from cancellation, end time and next-of-day status. Any other
        /// InspectionType value leaves the grid cleared and empty.
        /// </summary>
        private void BuildListItem()
        {
            try
            {
                // Returns before the grid is cleared, so missing property or inspection detail
                // keeps whatever the row showed before.
                if (InspectionData.PropDetail == null || InspectionData.InspDetail == null) return;
                gridInspectionView.Children.Clear();
                switch (InspectionType)
                {
                    case OrganiseListItemType.DisabledInspection:
                        BuildDisabledInspection();
                        break;
                    case OrganiseListItemType.TempInspection:
                        BuildTempInspection();
                        break;
                    case OrganiseListItemType.Inspection:
                        // Cancellation is tested before the end time, so an inspection that is
                        // both cancelled and over is shown as cancelled rather than inspected.
                        if (InspectionData.InspDetail.IsCancelled || InspectionData.InspDetail.EnquiryInspectionStatus == InspectionStatus.CancelledInterested)
                        {
                            BuildCancelledInspection();
                        }
                        else if (InspectionData.InspDetail.EndDayTimeUTC < DateTime.UtcNow)
                        {
                            // Reached only for uncancelled inspections whose UTC end time has
                            // already passed.
                            BuildPastInspection();
                        }
                        else
                        {
                            InspectionData nextInpection = null;
                            if (OrganiseList != null)
                            {
                                // Picks today's first uncancelled inspection that has not yet
                                // ended, with "today" taken as the UTC date. For example, at 10:30
                                // UTC with slots 09:00–10:00, 11:00–11:30 and 14:00–14:30 on the
                                // same UTC day, the first has ended, so 11:00 is chosen. Every
                                // Inspection-type item must hold InspectionData; otherwise the
                                // cast throws and the catch below logs it.
                                nextInpection = OrganiseList.Where(li => li.Type == OrganiseListItemType.Inspection)
                                                            .Select(li => (InspectionData)li.ListItem)
                                                            .Where(i => !i.InspDetail.IsCancelled && (i.InspDetail.StartDayTimeUTC.Date == DateTime.UtcNow.Date) &&
                                                                   (i.InspDetail.EndDayTimeUTC > DateTime.UtcNow))
                                                            .OrderBy(i => i.InspDetail.StartDayTimeUTC).FirstOrDefault();
                            }
                            // Rows are matched by inspection ID, not by reference, so this row is
                            // "next" even when OrganiseList holds a different InspectionData
                            // object for the same inspection.
                            if (nextInpection != null && nextInpection.InspDetail.ID == InspectionData.InspDetail.ID)
                            {
                                BuildNextInspection();
                            }
                            else 
                            {
                                BuildFutureInspection();
                            }
                        }
                        break;
                }
                
            }
            catch(Exception ex)
            {
                // Any failure is only logged, which can leave the grid partly built.
                Logger.LogError("InspectionView", MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Builds a disabled inspection item, in this case grey
        /// </summary>
        private void BuildDisabledInspection()
        {
            // Grey time, grey-bordered white circle and grey card with no directions or ride share
            // links.
            try
            {
                // add the time label
                gridInspectionView.Children.Add(BuildTimeLabel(Colors.Grey), 0, 0);

                // add the little white circle with grey border
                gridInspectionView.Children.Add(BuildCircleLineIcon(Color.White, Colors.Grey), 1, 0);

                // the grey frame with a whole bunch of crap in it
                var frameColor = Colors.Grey;
                // Passes grey text, no indicator dots and an empty icon name, so BuildFrameGrid
                // uses its four-row layout with no Directions link.
                var customFrame = new CustomFrame()
                {
                    HasShadow = false,
                    Padding = 0,
                    Margin = new Thickness(10, 15),
                    BorderColor = frameColor,
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Content = BuildFrameGrid(frameColor, "Existing Inspection", false, "")
                };
                // Column 2 is the card column; columns 0 and 1 take the time label and indicator.
                gridInspectionView.Children.Add(customFrame, 2, 0);
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionView", MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Buile a temporary inspection (possible failure during booking) in this case border color is Maroon and White interior
        /// </summary>
        private void BuildTempInspection()
        {
            // Pending booking: maroon time label and circle border, with the card border taken
            // from Colors.GetDynamicResource using Colors.Maroon and the PrimaryColor key.
            try
            {
                // Used directly for the text and circle, but passed through GetDynamicResource
                // only for the frame border.
                var frameColor = Colors.Maroon;

                // add the time label
                gridInspectionView.Children.Add(BuildTimeLabel(frameColor), 0, 0);
                // add the little white circle with maroon border
                gridInspectionView.Children.Add(BuildCircleLineIcon(Color.White, frameColor), 1, 0);

                // the maroon frame with a whole bunch of crap in it
                var customFrame = new CustomFrame()
                {
                    HasShadow = false,
                    Padding = 0,
                    Margin = new Thickness(10, 15),
                    BorderColor = Colors.GetDynamicResource(frameColor, "PrimaryColor"),
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Content = BuildFrameGrid(frameColor, "Pending confirmation", false, "")
                };
                gridInspectionView.Children.Add(customFrame, 2, 0);
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionView", MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Builds a cancelled inspection in this case gray and hollow circle, gray border and grey interior
        /// </summary>
        private void BuildCancelledInspection()
        {
            // Cancelled inspection: grey time, a cancelled icon image instead of a circle, and a
            // card whose message depends on who cancelled.
            try
            {
                // add the time label
                gridInspectionView.Children.Add(BuildTimeLabel(Colors.Grey), 0, 0);

                // add the cancel icon circle
                var circleIcon = new Image
                {
                    Source = ImageSource.FromFile("cancelled_inspection_indicator.png"),
                    HeightRequest = 22,
                    WidthRequest = 22,
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // The image sits in the indicator column, the same cell where the other builders
                // place their circle.
                gridInspectionView.Children.Add(circleIcon, 1, 0);


                // build the different types of cancelled messages from the enquiry inspection status
                var enquiryStatus = InspectionData.InspDetail.EnquiryInspectionStatus;
                // Default message, kept for any cancelled status not listed below, including
                // CancelledInterested and a plain IsCancelled flag.
                string cancelledPropertyMessage = "Do not attend - Cancelled";
                // Picks the message shown on the card from the enquiry inspection status.
                switch (enquiryStatus)
                {
                    case InspectionStatus.CancelledAgent:
                        // cancelled by agent, no additional info
                        cancelledPropertyMessage = "Do not attend - Cancelled by Agent";
                        break;
                    case InspectionStatus.CancelledAgentLeasedSold:
                        // the property has been leased or sold
                        cancelledPropertyMessage = "Do not attend - Cancelled - Property Leased";
                        break;
                    case InspectionStatus.CancelledAgentWithdrawn:
                        // the property has been withdrawn
                        cancelledPropertyMessage = "Do not attend - Cancelled - Property Withdrawn";
                        break;
                    // The two statuses fall through to one branch and share the "by you" message.
                    case InspectionStatus.CancelledProspect:
                    case InspectionStatus.CancelledSMSReply:
                        // cancelled by prospect
                        cancelledPropertyMessage = "Do not attend - Cancelled by you";
                        break;
                    // Any other status keeps the default message set above.
                    default:
                        break;
                }

                // Not "Booked" or "Confirmed", so the card gets the four-row layout with no status
                // icon and no ride share row.
                var customFrame = new CustomFrame()
                {
                    HasShadow = false,
                    Padding = 0,
                    Margin = new Thickness(10, 15),
                    BorderColor = Colors.Grey,
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Content = BuildFrameGrid(Colors.Grey, cancelledPropertyMessage, false, "")
                };
                // Adds the grey card to the card column.
                gridInspectionView.Children.Add(customFrame, 2, 0);
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionView", MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Builds an inspection that is in the past, gray circle, gray border and gray background with white interior
        /// </summary>
        private void BuildPastInspection()
        {
            // Past inspection: the card is inverted to a grey fill with white text.
            try
            {
                // add the time label
                gridInspectionView.Children.Add(BuildTimeLabel(Colors.Grey), 0, 0);

                // add the little white circle with grey border
                gridInspectionView.Children.Add(BuildCircleLineIcon(Color.White, Colors.Grey), 1, 0);
                
                // the grey frame, gray background with a whole bunch of crap in it
                var customFrame = new CustomFrame()
                {
                    HasShadow = false,
                    Padding = 0,
                    Margin = new Thickness(10, 15),
                    BorderColor = Colors.Grey,
                    BackgroundColor = Colors.Grey,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Content = BuildFrameGrid(Color.White, "Inspected", false, "")
                };
                // Because the font colour is white, any white-aware icon choice in BuildFrameGrid
                // would pick its white variant.
                gridInspectionView.Children.Add(customFrame, 2, 0);
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionView", MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Builds an inspection later on the same day, arrow indicator, maroon border and maroon background
        /// </summary>
        private void BuildNextInspection()
        {
            // Next inspection today: a right-arrow image replaces the circle, and the card uses
            // white text on the primary colour.
            try
            {
                // add the time label
                gridInspectionView.Children.Add(BuildTimeLabel(Colors.Maroon), 0, 0);

                // add the right facing arrow
                var rightArrowIndicator = new Image
                {
                    Source = ImageSource.FromFile("next_inspection_indicator.png"),
                    HeightRequest = 22,
                    WidthRequest = 22,
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // The arrow takes the indicator column, where the other states place a circle.
                gridInspectionView.Children.Add(rightArrowIndicator, 1, 0);

                // confirmed when confirmed by SMS reply, otherwise booked
                var status = InspectionData.InspDetail.EnquiryInspectionStatus == InspectionStatus.ConfirmedSMSReply ?
                    "Confirmed" : "Booked";

                // the maroon frame which is the next inspection in this case, maroon background with a whole bunch of crap in it
                var customFrame = new CustomFrame()
                {
                    HasShadow = false,
                    Padding = 0,
                    Margin = new Thickness(10, 15),
                    BorderColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor"),
                    BackgroundColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor"),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Content = BuildFrameGrid(Color.White, status, true, "arrow_direction_white.png")
                };
                // BuildFrameGrid receives white text, the indicator dots and the white direction
                // arrow. Its Color.White checks then switch the booked, group and ride share icons
                // to their white versions.
                gridInspectionView.Children.Add(customFrame, 2, 0);
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionView", MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Builds an inspection for a future date, maroon circle, maroon border and white interior
        /// </summary>
        private void BuildFutureInspection()
        {
            // Upcoming inspection that is not the next one today: a maroon-bordered circle and a
            // white card with maroon text.
            try
            {
                // add the time label
                gridInspectionView.Children.Add(BuildTimeLabel(Colors.Maroon), 0, 0);

                // add the little white circle with maroon border
                gridInspectionView.Children.Add(BuildCircleLineIcon(Color.White, Colors.Maroon), 1, 0);

                // confirmed when confirmed by SMS reply, otherwise booked
                var status = InspectionData.InspDetail.EnquiryInspectionStatus == InspectionStatus.ConfirmedSMSReply ?
                    "Confirmed" : "Booked";

                // the maroon frame with a whole bunch of crap in it
                var customFrame = new CustomFrame()
                {
                    HasShadow = false,
                    Padding = 0,
                    Margin = new Thickness(10, 15),
                    BorderColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor"),
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Content = BuildFrameGrid(Colors.Maroon, status, true, "arrow_direction_maroon.png")
                };
                // Adds a card with the six-row layout, since the status is always "Booked" or
                // "Confirmed" here, plus the maroon direction arrow.
                gridInspectionView.Children.Add(customFrame, 2, 0);
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionView", MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Builds a StackLayout with the time label in it
        /// </summary>
        /// <returns>The time label.</returns>
        /// <param name="fontColor">Font color.</param>
        private StackLayout BuildTimeLabel(Color fontColor)
        {
            // Returns a two-line time such as "2:05" over "PM", right-aligned against the
            // indicator column.
            try
            {
                // Globals.Epoch marks an inspection with no start time, and both labels are then
                // left blank. The check reads the UTC value, but the text is formatted from
                // StartDayTime.
                var hasValue = InspectionData.InspDetail.StartDayTimeUTC != Globals.Epoch;
                var timeStack = new StackLayout() 
                {
                    Spacing = 0,
                    Margin = new Thickness(0,0,5,0),
                    VerticalOptions = LayoutOptions.CenterAndExpand, 
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                };
                // add the time label
                var timeLabel = new Label {
                    Text = hasValue ? InspectionData.InspDetail.StartDayTime.ToString("h:mm") : "",
                    TextColor = fontColor, 
                    FontSize = 18,
                    FontAttributes= FontAttributes.Bold
                };
                timeStack.Children.Add(timeLabel);
                // "tt" gives the culture's AM/PM designator, shown smaller and centred under the
                // time.
                var amLabel = new Label
                {
                    Text = hasValue ? InspectionData.InspDetail.StartDayTime.ToString("tt") : "",
                    TextColor = fontColor,
                    FontSize = 12,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                };
                timeStack.Children.Add(amLabel);
                return timeStack;
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionView", MethodBase.GetCurrentMethod().Name, ex);
                // Returns an empty stack on failure, so the caller still has a child to add to
                // column 0.
                return new StackLayout();
            }
        }

        /// <summary>
        /// Builds a circle with the given fill and border colors using CustomBoxView 
        /// </summary>
        /// <returns>The cirle line icon.</returns>
        /// <param name="fillColor">Fill color.</param>
        /// <param name="borderColor">Border color.</param>
        private CustomBoxView BuildCircleLineIcon(Color fillColor, Color borderColor)
        {
            // A corner radius of 10 on a 20×20 box turns the box into a circle; the 2-pixel border
            // shows the ring colour.
            try
            {
                return new CustomBoxView
                {
                    Color = fillColor,
                    BorderColor = borderColor,
                    BorderThickness = 2,
                    HeightRequest = 20,
                    WidthRequest = 20,
                    CornerRadius = 10,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionView", MethodBase.GetCurrentMethod().Name, ex);
                // Returns a default box on failure, so the caller's Add call still succeeds.
                return new CustomBoxView();
            }
        }
        

        /// <summary>
        /// Build the frame grid based on the parameters sent in, called from each inspection build option (pending, disabled, next, future)
        /// </summary>
        /// <returns>The frame grid.</returns>
        /// <param name="fontColor">Font color.</param>
        /// <param name="status">Status.</param>
        /// <param name="showIndicator">If set to <c>true</c> show indicator.</param>
        /// <param name="directionIcon">Direction icon.</param>
        private Grid BuildFrameGrid(Color fontColor, string status, bool showIndicator, string directionIcon)
        {
            // Builds the card content grid. Row 0 holds the address, row 1 the countdown, row 2 a
            // 1-pixel divider and row 3 the status and Directions. Booked or confirmed cards add
            // row 4 as a second divider and row 5 for ride share. The columns are star, 80 and 15
            // wide.
            try
            {
                var frameGrid = new Grid();
                frameGrid.RowSpacing = 0;
                // The layout is chosen by comparing the status text. Only the exact strings
                // "Booked" and "Confirmed" get the six-row layout, and the same test is repeated
                // further down.
                if (status.Equals("Booked") || status.Equals("Confirmed"))
                {
                    frameGrid.RowDefinitions = new RowDefinitionCollection
                        {
                            new RowDefinition { Height = new GridLength(30) },
                            new RowDefinition { Height = new GridLength(30) },
                            new RowDefinition { Height = new GridLength(1) },
                            new RowDefinition { Height = new GridLength(30) },
                            new RowDefinition { Height = new GridLength(1) },
                            new RowDefinition { Height = new GridLength(30) }
                        };
                }
                else 
                {
                    frameGrid.RowDefinitions = new RowDefinitionCollection
                        {
                            new RowDefinition { Height = new GridLength(30) },
                            new RowDefinition { Height = new GridLength(30) },
                            new RowDefinition { Height = new GridLength(1) },
                            new RowDefinition { Height = new GridLength(30) },
                        };
                }

                // Column 0 stretches to fit the address, column 1 holds Directions, and column 2
                // holds the dots.
                frameGrid.ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(80) },
                        new ColumnDefinition { Width = new GridLength(15)}
                    };

                // Tail truncation keeps long addresses inside the card. The line count is set
                // below according to the room available.
                var addressLabel = new MultiLineLabel
                {
                    Text = InspectionData.PropDetail.Address,
                    TextColor = fontColor,
                    FontSize = 16,
                    Margin = new Thickness(10,0,0,0),
                    LineBreakMode = LineBreakMode.TailTruncation,
                };

                var timeUntilInspection = InspectionData.InspDetail.TimeUntilInspection;
                // With no countdown text, the address fills rows 0–1 as up to two centred lines.
                // Otherwise it is one line at the bottom of row 0, with the countdown in row 1.
                if (string.IsNullOrEmpty(timeUntilInspection))
                {
                    addressLabel.VerticalTextAlignment = TextAlignment.Center;
                    addressLabel.Lines = 2;
                    frameGrid.Children.Add(addressLabel, 0, 0);
                    Grid.SetRowSpan(addressLabel, 2);
                    Grid.SetColumnSpan(addressLabel, 2);
                }
                else
                {
                    addressLabel.VerticalOptions = LayoutOptions.End;
                    addressLabel.Lines = 1;
                    frameGrid.Children.Add(addressLabel, 0, 0);
                    Grid.SetColumnSpan(addressLabel, 2);
                    // time until the inspection
                    var timeUntilInspectionLabel = new Label
                    {
                        Text = timeUntilInspection,
                        TextColor = fontColor,
                        FontSize = 12,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        Margin = new Thickness(10, 0, 0, 0)
                    };
                    frameGrid.Children.Add(timeUntilInspectionLabel, 0, 1);
                    Grid.SetColumnSpan(timeUntilInspectionLabel, 2);
                }
                

                // add the three nuts
                if (showIndicator)
                {
                    // Three 6×6 dots with a corner radius of 3, stacked vertically in the narrow
                    // column 2 across rows 0–1. They are drawn only for next and future cards.
                    var threeNutsStack = new StackLayout() 
                    {
                        Spacing = 5,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    };
                    for (int i = 0; i < 3; i ++)
                    {
                        threeNutsStack.Children.Add( new CustomBoxView
                        {
                            Color = fontColor,
                            BorderColor = fontColor,
                            BorderThickness = 1,
                            HeightRequest = 6,
                            WidthRequest = 6,
                            CornerRadius = 3
                        });

                    }
                    frameGrid.Children.Add(threeNutsStack, 2, 0);
                    Grid.SetRowSpan(threeNutsStack, 2);
                }

                // add the under line
                var underlineBox = new BoxView
                {
                    HeightRequest = 1,
                    Color = fontColor
                };
                // The divider spans all three columns in row 2, which is 1 pixel high.
                frameGrid.Children.Add(underlineBox, 0, 2);
                Grid.SetColumnSpan(underlineBox, 3);

                // if booked add another "booked" bar
                if (status.Equals("Booked") || status.Equals("Confirmed"))
                {
                    // The second divider goes in row 4, which exists only in the six-row layout
                    // chosen for the same statuses.
                    var underlineBox2 = new BoxView
                    {
                        HeightRequest = 1,
                        Color = fontColor
                    };
                    frameGrid.Children.Add(underlineBox2, 0, 4);
                    Grid.SetColumnSpan(underlineBox2, 3);
                }

                // add the booked indicator
                var statusGrid = new StackLayout()
                {
                    Spacing = 0,
                    Orientation = StackOrientation.Horizontal
                };

                // The booked icon is shown only for booked or confirmed cards. A white font means
                // a coloured card fill, so the white-background icon variant is used.
                if (status.Equals("Booked") || status.Equals("Confirmed"))
                {
                    var bookedImageIcon = new Image();
                    if (fontColor == Color.White)
                    {
                        bookedImageIcon.Source = ImageSource.FromFile("inspections_icon_BGwhite.png");
                    }
                    else 
                    {
                        bookedImageIcon.Source = ImageSource.FromFile("inspections_icon_filled.png");
                    }
                    bookedImageIcon.WidthRequest = 15;
                    bookedImageIcon.HeightRequest = 15;
                    bookedImageIcon.VerticalOptions = LayoutOptions.Center;
                    bookedImageIcon.Margin = new Thickness(10, 0, 0, 0);
                    statusGrid.Children.Add(bookedImageIcon);
                }

                // The status label appears in every layout, next to the optional icon.
                var bookedLabel = new Label
                {
                    Text = status,
                    TextColor = fontColor,
                    FontSize = 12,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(10, 0, 0, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                statusGrid.Children.Add(bookedLabel);

                // Shows a group icon and the booker's initials when the inspection belongs to
                // another user. An empty UserID shows nothing.
                if(InspectionData.InspDetail.UserID != Guid.Empty && InspectionData.InspDetail.UserID != App.User.UserID)
                {
                    Image group_image = new Image()
                    {
                        Margin = new Thickness(10, 0, 2, 0),
                        Source = ImageSource.FromFile("group_icon.png"),
                    };
                    group_image.WidthRequest = 20;
                    group_image.HorizontalOptions = LayoutOptions.Center;
                    group_image.VerticalOptions = LayoutOptions.Center;

                    // A white font on a coloured fill switches to the white group icon.
                    if (fontColor == Color.White) group_image.Source = ImageSource.FromFile("group_icon_white.png");

                    Label group_label = new Label()
                    {
                        Text = InspectionData.InspDetail.Initials,
                        TextColor = fontColor,
                        VerticalOptions = LayoutOptions.Center,
                        FontSize = 12
                    };
                    statusGrid.Children.Add(group_image);
                    statusGrid.Children.Add(group_label);
                }

                // The status row goes in row 3, column 0. Its span is widened to three columns
                // below when there is no Directions link or no ride share row.
                frameGrid.Children.Add(statusGrid, 0, 3);

                // build the direction stack based on the passed in icon
                if (!string.IsNullOrEmpty(directionIcon))
                {
                    // Drawn only when an icon name is given, which the next and future builders
                    // do. The stack sits in row 3 across columns 1–2.
                    var directionStack = new StackLayout()
                    {
                        Spacing = 5,
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.End,
                        Padding = new Thickness(10, 3),
                        Margin = new Thickness(5, 3)
                    };
                    var directionIndicator = new Image();
                    directionIndicator.Source = ImageSource.FromFile(directionIcon);
                    directionIndicator.WidthRequest = 10;
                    directionIndicator.HeightRequest = 10;
                    directionIndicator.VerticalOptions = LayoutOptions.Center;
                    directionStack.Children.Add(directionIndicator);

                    var directionLabel = new Label
                    {
                        Text = "Directions",
                        TextColor = fontColor,
                        FontSize = 12,
                        VerticalOptions = LayoutOptions.Center
                    };
                    directionStack.Children.Add(directionLabel);
                    frameGrid.Children.Add(directionStack, 1, 3);
                    Grid.SetColumnSpan(directionStack, 2);

                    // A transparent button is added after the stack in the same cells, so it lies
                    // on top and takes the tap for the whole Directions area.
                    var tappable = new Button
                    {
                        BackgroundColor = Color.Transparent,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    frameGrid.Children.Add(tappable, 1, 3);
                    Grid.SetColumnSpan(tappable, 2);
                    tappable.Clicked += ButtonTap_Clicked;
                }
                else
                {
                    // With no Directions link, the status row takes all three columns.
                    Grid.SetColumnSpan(statusGrid, 3);
                }

                // future bookings, offer a ride share
                if (InspectionData.PropDetail != null)
                {
                    // Ride share is offered only for booked or confirmed cards, in row 5 across
                    // columns 0–1.
                    if (status.Equals("Booked") || status.Equals("Confirmed"))
                    {
                        var priceStack = new StackLayout()    
                        {
                            Spacing = 5,
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            Padding = new Thickness(5, 3),
                            Margin = new Thickness(5, 3)
                        };
                        var priceIcon = new Image();
                        // The car icon follows the same white-font rule as the other icons.
                        if (fontColor == Color.White)
                        {
                            priceIcon.Source = ImageSource.FromFile("rideShareCarWhite.png");
                        }
                        else
                        {
                            priceIcon.Source = ImageSource.FromFile("rideShareCar.png");
                        }
                        priceIcon.WidthRequest = 20;
                        priceIcon.HeightRequest = 20;
                        priceIcon.VerticalOptions = LayoutOptions.Start;
                        priceStack.Children.Add(priceIcon);

                        var priceLabel = new Label()
                        {
                            Text = "Book a ride share",
                            TextColor = fontColor,
                            FontSize = 12,
                            VerticalOptions = LayoutOptions.Start
                        };
                        priceStack.Children.Add(priceLabel);

                        frameGrid.Children.Add(priceStack, 0, 5);
                        Grid.SetColumnSpan(priceStack, 2);

                        // The transparent overlay button makes the whole ride share area tappable.
                        var tappable = new Button
                        {
                            BackgroundColor = Color.Transparent,
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        };
                        frameGrid.Children.Add(tappable, 0, 5);
                        Grid.SetColumnSpan(tappable, 2);
                        tappable.Clicked += ButtonTap_Clicked_CallingTaxi;
                    }
                    else
                    {
                        // A card that is not booked or confirmed gets no ride share row, so the
                        // status row spans all columns.
                        Grid.SetColumnSpan(statusGrid, 3);
                    }

                }
                else
                {
                    Grid.SetColumnSpan(statusGrid, 3);
                }

                // Returns the grid for the caller to use as the CustomFrame content.
                return frameGrid;

            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionView", MethodBase.GetCurrentMethod().Name, ex);
                // Returns an empty grid on failure, so the frame still gets content.
                return new Grid();
            }
        }
        /// <summary>
        /// Ride share tap handler. It passes the property detail, or null if InspectionData is
        /// null, as the sender of openRideShareDialog. Nothing happens when no handler is assigned.
        /// </summary>
        private void ButtonTap_Clicked_CallingTaxi(object sender, EventArgs e) {
            try
            {
                openRideShareDialog?.Invoke(InspectionData?.PropDetail, null);
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionView", MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Directions tap handler, guarded by isNavigating around the call that opens the map.
        /// </summary>
        private void ButtonTap_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (isNavigating)
                    return;

                isNavigating = true;
                OpenMapDirectionToAddress();
                isNavigating = false;
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionView", MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Opens the platform map at the property's coordinates, labelled with its address, in
        /// transit navigation mode. Missing data or a failed launch both end in the same alert.
        /// </summary>
        private async void OpenMapDirectionToAddress()
        {
            try
            {
                bool isSuccess = false;
                if (InspectionData != null && InspectionData.PropDetail != null)
                {
                    try
                    {
                        // The address is only the map label; the destination comes from Latitude
                        // and Longitude.
                        await Xamarin.Essentials.Map.OpenAsync(new Xamarin.Essentials.Location { Longitude = InspectionData.PropDetail.Longitude, Latitude = InspectionData.PropDetail.Latitude }, (new Xamarin.Essentials.MapLaunchOptions { Name = InspectionData.PropDetail.Address, NavigationMode = Xamarin.Essentials.NavigationMode.Transit }));
                        isSuccess = true;
                    }
                    catch (Exception ex)
                    {
                        // The address is appended directly to the method name in the log entry.
                        Logger.LogError("InspectionView", "OpenMapDirectionToAddress" + (InspectionData.PropDetail.Address), ex);
                        isSuccess = false;
                    }
                }
                if (!isSuccess)
                {
                   // Shown when InspectionData or PropDetail is missing as well as when the map
                   // launch throws.
                   await Services.DialogService.DisplayAlert("Load Directions", "Directions to this property couldn't be loaded. Please try again later", "OK");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionView", "OpenMapDirectionToAddress", ex);
            }
        }

        /// <summary>
        /// Builds a platform-specific map URI from the URL-encoded address and launches it. There
        /// is one URI scheme each for iOS, Android and UWP.
        /// </summary>
        private async void OpenOnDeviceMap()
        {
            var isSuccess = false;
            var encodedAddress = "";
            try
            {
                // UrlEncode turns spaces into '+', and a null address stays null, so the empty
                // check below skips URI building.
                var address = WebUtility.UrlEncode(InspectionData?.PropDetail?.Address);
                if (!string.IsNullOrEmpty(address))
                {
                    // Any other platform leaves encodedAddress empty, which leads to the failure
                    // alert.
                    switch (Xamarin.Forms.Device.RuntimePlatform)
                    {
                        case Device.iOS: encodedAddress = "http://maps.apple.com/?daddr=" + address; break;
                        case Device.Android: encodedAddress = "google.navigation:q=" + address; break;
                        case Device.UWP: encodedAddress = "bingmaps:?rtp=~adr." + address; break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionView", "Address encoding failed: " + InspectionData?.PropDetail?.Address, ex);
            }

            try
            {
                if (!string.IsNullOrEmpty(encodedAddress))
                {
                    Uri mapURI = null;
                    // If TryCreate fails, mapURI stays null, no launch is attempted, and isSuccess
                    // stays false.
                    Uri.TryCreate(encodedAddress, UriKind.Absolute, out mapURI);
                    if (mapURI != null)
                    {
                        try
                        {
                            await Xamarin.Essentials.Launcher.OpenAsync(mapURI);
                            isSuccess = true;
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError("InspectionView", "Device.OpenUri: " + mapURI?.ToString(), ex);
                            isSuccess = false;
                        }
                    }
                }
                // Reached when there is no address, the platform is unsupported, the URI is
                // invalid or the launch throws.
                if (!isSuccess)
                {
                    await Services.DialogService.DisplayAlert("Load Directions", "Directions to this property couldn't be loaded. Please try again later", "OK");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionView", "OpenOnDeviceMap", ex);
            }
        }
        #region Properties
        /// <summary>
        /// Static property-changed callback for InspectionDataProperty. It rebuilds the row only
        /// for a non-null value, so clearing InspectionData leaves the last row drawn.
        /// </summary>
        private static void OnOrganiseListItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                if (newValue != null)
                {
                    (bindable as InspectionView).BuildListItem();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionView", MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
