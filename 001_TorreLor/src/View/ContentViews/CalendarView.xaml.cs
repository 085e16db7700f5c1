/*
 * Draws a calendar into slCalendarContainer, a container the code uses but does not declare. It
 * shows either one week or a whole month, and each day that has an inspection gets a dot under its
 * number. Both layouts are built from the private selectedDate and showFullCalendar fields. The
 * navigation arrows, taps on a day and the expander bar each change one of those fields, raise
 * DateUpdated where the date changed, and then rebuild the whole grid from scratch. Assigning a
 * non-null Inspections list rebuilds in the current mode. Assigning SelectedDate only copies the
 * value into the field, so it appears at the next rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreLor.CustomRenderers;
using TorreLor.Extensions;
using TorreLor.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CalendarView : ContentView
    {
        /// <summary>
        /// One-way bindable list of inspections, defaulting to null. Its change callback is the
        /// only outside trigger that redraws the calendar.
        /// </summary>
        public static readonly BindableProperty InspectionsProperty = BindableProperty.Create(
            "Inspections",
            typeof(List<InspectionData>),
            typeof(CalendarView),
            default(List<InspectionData>),
            BindingMode.OneWay,
            propertyChanged: OnInspectionsChanged);

        public List<InspectionData> Inspections
        {
            get { return (List<InspectionData>)GetValue(InspectionsProperty); }
            set { SetValue(InspectionsProperty, value); }
        }

        /// <summary>
        /// Only a non-null list causes a rebuild. Setting Inspections back to null leaves the grid
        /// that was last drawn on screen, dots included.
        /// </summary>
        private static void OnInspectionsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue != null)
            {
                var calendarView = (CalendarView)bindable;
                // BuildCalendar keeps the current mode, so a new list redraws the week strip or
                // the month grid, whichever was showing.
                calendarView.BuildCalendar();
            }
        }

        /// <summary>
        /// The default is DateTime.MinValue, and defaults do not fire the callback. Until a value
        /// is bound, the constructor's choice of today stays in the field.
        /// </summary>
        public static readonly BindableProperty SelectedDateProperty = BindableProperty.Create(
            "SelectedDate",
            typeof(DateTime),
            typeof(CalendarView),
            default(DateTime),
            BindingMode.OneWay,
            propertyChanged: OnSelectedDateChanged);

        public DateTime SelectedDate
        {
            get { return (DateTime)GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }

        /// <summary>
        /// Copies the bound date into the field without redrawing. The days are compared by exact
        /// DateTime equality against midnight values, so a bound value with a time part never
        /// matches a day and nothing is highlighted.
        /// </summary>
        private static void OnSelectedDateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            CalendarView view = bindable as CalendarView;
            if (view != null && newValue is DateTime)
            {
                DateTime selectedDate = (DateTime)newValue;
                view.selectedDate = selectedDate;
            }
        }

        /// <summary>
        /// Raised after every change of selectedDate from a tap. The new DateTime is passed boxed
        /// as the sender and the EventArgs are null, so handlers must read the date from sender.
        /// </summary>
        public event EventHandler DateUpdated;

        /// <summary>
        /// True while the month grid is shown. Each builder sets it at its start, and the expander
        /// bar flips it.
        /// </summary>
        bool showFullCalendar;
        /// <summary>
        /// The date both layouts are built around. It is separate from the SelectedDate property:
        /// taps update this field, but reading SelectedDate does not show those taps.
        /// </summary>
        DateTime selectedDate;

        public CalendarView()
        {
            InitializeComponent();
            // Dropping the time part lets this value equal the midnight dates that the builders
            // generate.
            selectedDate = DateTime.Now.Date;
        }

        /// <summary>
        /// Routes to the builder for the current mode. Every rebuild, whatever triggers it, goes
        /// through here or directly to one of the two builders.
        /// </summary>
        void BuildCalendar()
        {
            if (showFullCalendar)
            {
                BuildCalendarMonth();
            }
            else
            {
                BuildCalendarWeek();
            }
        }

        /// <summary>
        /// Builds a 7-column grid with the columns in DayOfWeek order, Sunday in column 0. Row 0
        /// holds the navigation, row 1 the weekday initials, and rows 2 and later one week each.
        /// The finished grid replaces the container's contents only at the end, so if a step
        /// throws, the old calendar stays visible.
        /// </summary>
        void BuildCalendarMonth()
        {
            try
            {
                // Set first so that BuildExpanderBar, called at the end, draws the month-mode
                // handle.
                showFullCalendar = true;

                int month = selectedDate.Month;
                int year = selectedDate.Year;

                // Falls back to the Maroon dynamic resource. The cast below requires
                // "PrimaryColor" to be an OnPlatform<Color> with at least one platform entry;
                // otherwise it throws into the catch and nothing is redrawn.
                Color primaryColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor");
                if (Application.Current.Resources.TryGetValue("PrimaryColor", out object primaryResource))
                {
                    primaryColor = (Color)((OnPlatform<Color>)primaryResource).Platforms.FirstOrDefault().Value;
                }

                // Create Calendar Grid
                Grid grdCalendar = new Grid
                {
                    RowSpacing = 0,
                    BackgroundColor = primaryColor,
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = new GridLength(30) },
                        new RowDefinition { Height = new GridLength(20) },
                        new RowDefinition { Height = new GridLength(40) }
                    },
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    }
                };

                // Previous Month
                StackLayout lastMonthContainer = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        // AddMonths clamps the day to the target month's length, so 31 March goes
                        // back to 28 or 29 February. The event fires before the rebuild.
                        Command = new Command(() => {
                            selectedDate = selectedDate.AddMonths(-1);
                            DateUpdated?.Invoke(selectedDate, null);
                            BuildCalendarMonth();
                        })
                    }
                }
                };
                lastMonthContainer.Children.Add(new Label
                {
                    Text = "<",
                    TextColor = Color.White,
                    FontSize = 18,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                });
                // The back arrow takes column 0 of the header row, the title takes columns 1 to 5,
                // and the forward arrow takes column 6.
                grdCalendar.Children.Add(lastMonthContainer, 0, 0);

                // Month and Year
                Label lblMonthAndYear = new Label
                {
                    Text = selectedDate.ToString("MMMM yy"),
                    TextColor = Color.White,
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                grdCalendar.Children.Add(lblMonthAndYear, 1, 0);
                // Spanning five columns centres the title between the two arrow cells.
                Grid.SetColumnSpan(lblMonthAndYear, 5);

                // Next Month
                StackLayout nextMonthContainer = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        // Same flow as the back arrow, one month forward. For example, 31 January
                        // moves to the last day of February.
                        Command = new Command(() => {
                            selectedDate = selectedDate.AddMonths(1);
                            DateUpdated?.Invoke(selectedDate, null);
                            BuildCalendarMonth();
                        })
                    }
                }
                };
                nextMonthContainer.Children.Add(new Label
                {
                    Text = ">",
                    TextColor = Color.White,
                    FontSize = 18,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                });
                // Column 6 is the Saturday column, the rightmost cell of the header row.
                grdCalendar.Children.Add(nextMonthContainer, 6, 0);

                // Add Days of Week
                for (int i = 0; i < 7; i++)
                {
                    // Casting 0 to 6 to DayOfWeek gives Sunday to Saturday. The English enum names
                    // reduce to S M T W T F S whatever the device culture is.
                    Label lblDayOfWeek = new Label
                    {
                        Text = ((DayOfWeek)i).ToString().Substring(0, 1).ToUpper(),
                        TextColor = Color.White,
                        FontSize = 10,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center
                    };
                    // Row 1 has a fixed height of 20.
                    grdCalendar.Children.Add(lblDayOfWeek, i, 1);
                }

                // Add Date Numbers (Calendar)
                int currentRow = 2;
                // Walks every day of the selected month. A day's column is its DayOfWeek number,
                // and its row grows from 2.
                for (int i = 1; i <= DateTime.DaysInMonth(year, month); i++)
                {
                    // The time part is midnight, which is what the equality checks against
                    // selectedDate and today rely on.
                    DateTime date = new DateTime(year, month, i);
                    DayOfWeek dayOfWeek = date.DayOfWeek;

                    // Check to see if there are any inspections on this date
                    bool hasInspection = false;
                    if (Inspections != null)
                    {
                        // A day is marked when an inspection has details, its StartDayTimeUTC is
                        // not Globals.Epoch, and the date part of its StartDayTime equals this
                        // day. The whole list is scanned once for each day.
                        hasInspection = Inspections.Count(insp => insp.InspDetail != null && insp.InspDetail.StartDayTimeUTC != Globals.Epoch && insp.InspDetail.StartDayTime.Date == date) > 0;
                    }

                    // Make sure we're in the right row
                    if (i > 1 && dayOfWeek == DayOfWeek.Sunday)
                    {
                        // Starts a new 40-high row at each Sunday after the 1st. For example, if
                        // the 1st is a Wednesday it sits at row 2, column 3, and the 5th (a
                        // Sunday) begins row 3, column 0. A month can reach row 7.
                        currentRow += 1;
                        grdCalendar.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                    }

                    // Add outer circle behind selected Date 
                    if (selectedDate == date)
                    {
                        // Added before the day container so the container draws on top of it. The
                        // 10 bottom margin lifts the circle to the label's centre.
                        CustomBoxView gridCover = new CustomBoxView
                        {
                            Color = Color.White,
                            WidthRequest = 26,
                            HeightRequest = 26,
                            CornerRadius = 13,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            Margin = new Thickness(0, 0, 0, 10)
                        };
                        // Shares its cell with the day container added later in the same
                        // iteration.
                        grdCalendar.Children.Add(gridCover, (int)dayOfWeek, currentRow);
                    }
                    else if (date == DateTime.Now.Date)
                    {
                        // Today gets a 28-wide outline only when it is not the selected date. A
                        // selected today shows just the filled circle.
                        CustomBoxView currentDateOutline = new CustomBoxView
                        {
                            BorderColor = Color.White,
                            BorderThickness = 1,
                            WidthRequest = 28,
                            HeightRequest = 28,
                            CornerRadius = 14,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            Margin = new Thickness(0, 0, 0, 10)
                        };
                        // Like the circle, it is added before the day container so the number
                        // draws above it.
                        grdCalendar.Children.Add(currentDateOutline, (int)dayOfWeek, currentRow);
                    }

                    // Add date selection container
                    StackLayout dayContainer = new StackLayout
                    {
                        Spacing = 2,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        GestureRecognizers =
                    {
                        new TapGestureRecognizer
                        {
                            // Each iteration declares its own date, so every cell's command
                            // captures its own day.
                            Command = RebuildCalendar(date)
                        }
                    }
                    };

                    // Add date label
                    Label dayLabel = new Label
                    {
                        Text = date.ToString("%d"),
                        TextColor = (date == selectedDate ? Colors.Maroon : Color.White),
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Margin = new Thickness(0, 0, 0, hasInspection ? 0 : 10)
                    };
                    // The label's bottom margin is 10 without a dot and 0 with one. The dot's 8
                    // plus the spacing of 2 also make 10, so the number sits at the same height
                    // either way.
                    dayContainer.Children.Add(dayLabel);

                    // Add an indicator if there are any inspections on this date
                    if (hasInspection)
                    {
                        // An 8 by 8 dot with a corner radius of 4, stacked under the number.
                        CustomBoxView inspectionsIndicator = new CustomBoxView
                        {
                            Color = Color.White,
                            WidthRequest = 8,
                            HeightRequest = 8,
                            CornerRadius = 4,
                            HorizontalOptions = LayoutOptions.Center
                        };
                        dayContainer.Children.Add(inspectionsIndicator);
                    }

                    // Add the day container into the correct row and calendar
                    grdCalendar.Children.Add(dayContainer, (int)dayOfWeek, currentRow);
                }

                // Clear children
                slCalendarContainer.Children.Clear();

                // Add calendar then expander bar
                slCalendarContainer.Children.Add(grdCalendar);
                // The expander bar goes under the grid and switches between month and week mode.
                slCalendarContainer.Children.Add(BuildExpanderBar());
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed. Because Clear is one of the last steps,
                // the container keeps its previous calendar.
                Logger.LogError("CalendarView", "BuildCalendarMonth", ex);
            }
        }

        /// <summary>
        /// Builds the same 7-column header as the month view, followed by a single day row (row 2)
        /// for the Sunday-to-Saturday week that contains selectedDate. As in the month view, the
        /// container's contents are replaced only at the end.
        /// </summary>
        void BuildCalendarWeek()
        {
            try
            {
                // Cleared first so the expander bar drawn at the end shows the down arrow.
                showFullCalendar = false;

                // Same colour lookup and cast requirement as in the month builder. A failure here
                // ends in this method's catch.
                Color primaryColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor");
                if (Application.Current.Resources.TryGetValue("PrimaryColor", out object primaryResource))
                {
                    primaryColor = (Color)((OnPlatform<Color>)primaryResource).Platforms.FirstOrDefault().Value;
                }

                // Create Calendar Grid
                Grid grdCalendar = new Grid
                {
                    RowSpacing = 0,
                    BackgroundColor = primaryColor,
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = new GridLength(30) },
                        new RowDefinition { Height = new GridLength(20) },
                        new RowDefinition { Height = new GridLength(40) }
                    },
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    }
                };

                // Previous Week
                StackLayout lastMonthContainer = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        // Stepping by 7 days keeps the weekday, so the selection moves to the same
                        // day of the previous week.
                        Command = new Command(() => {
                            selectedDate = selectedDate.AddDays(-7);
                            DateUpdated?.Invoke(selectedDate, null);
                            BuildCalendarWeek();
                        })
                    }
                }
                };
                lastMonthContainer.Children.Add(new Label
                {
                    Text = "<",
                    TextColor = Color.White,
                    FontSize = 18,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                });
                // Same header cells as the month view: arrows in columns 0 and 6, title spanning
                // columns 1 to 5.
                grdCalendar.Children.Add(lastMonthContainer, 0, 0);

                // Month and Year
                Label lblMonthAndYear = new Label
                {
                    Text = selectedDate.ToString("MMMM yy"),
                    TextColor = Color.White,
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The title shows the month of selectedDate, even when the week shown crosses into
                // another month.
                grdCalendar.Children.Add(lblMonthAndYear, 1, 0);
                Grid.SetColumnSpan(lblMonthAndYear, 5);

                // Next Week
                StackLayout nextMonthContainer = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        // One week forward, keeping the weekday. For example, Friday 29 March
                        // moves to Friday 5 April.
                        Command = new Command(() => {
                            selectedDate = selectedDate.AddDays(7);
                            DateUpdated?.Invoke(selectedDate, null);
                            BuildCalendarWeek();
                        })
                    }
                }
                };
                nextMonthContainer.Children.Add(new Label
                {
                    Text = ">",
                    TextColor = Color.White,
                    FontSize = 18,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                });
                grdCalendar.Children.Add(nextMonthContainer, 6, 0);
                
                // Add Days of Week
                for (int i = 0; i < 7; i++)
                {
                    Label lblDayOfWeek = new Label
                    {
                        Text = ((DayOfWeek)i).ToString().Substring(0, 1).ToUpper(),
                        TextColor = Color.White,
                        FontSize = 10,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center
                    };
                    grdCalendar.Children.Add(lblDayOfWeek, i, 1);
                }

                // The start of the week should be where selectedDate is minus dayOfWeek value
                int dayDifference = ((int)DayOfWeek.Sunday) - (int)selectedDate.DayOfWeek;
                // Sunday is 0, so this subtracts the weekday number. For example, a Wednesday the
                // 10th gives 0 − 3 = −3, and the week starts on Sunday the 7th.
                DateTime weekStart = selectedDate.AddDays(dayDifference);

                // Unlike the month view, the inspection check in this loop does not exclude
                // Globals.Epoch start times. When Inspections is null the lifted comparison is
                // false, so no dot is drawn.
                for (int i = 0; i < 7; i++)
                {
                    // The date will continue to count upwards (e.g. weekStart + 1, weekStart + 2, weekStart + 3...) until the end of the week
                    DateTime date = weekStart.AddDays(i);

                    // Check to see if there are any inspections on this date
                    bool hasInspection = Inspections?.Count(insp => insp.InspDetail != null && insp.InspDetail.StartDayTime.Date == date) > 0;

                    //Tap gesture covering whole day area
                    BoxView dateTapArea = new BoxView
                    {
                        Color = Color.Transparent,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        GestureRecognizers =
                    {
                        new TapGestureRecognizer
                        {
                            // A transparent box filling the whole cell lets a tap anywhere in the
                            // cell select the day. It is added first, so it lies beneath
                            // everything else in the cell.
                            Command = RebuildCalendar(date)
                        }
                    }
                    };
                    // The week grid keeps its three original rows, so every day of the week goes
                    // in row 2.
                    grdCalendar.Children.Add(dateTapArea, i, 2);

                    // Add outer circle behind selected Date 
                    if (selectedDate == date)
                    {
                        // Same selected-date circle as in the month view, placed in column i.
                        CustomBoxView gridCover = new CustomBoxView
                        {
                            Color = Color.White,
                            WidthRequest = 26,
                            HeightRequest = 26,
                            CornerRadius = 13,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            Margin = new Thickness(0, 0, 0, 10)
                        };
                        grdCalendar.Children.Add(gridCover, i, 2);
                    }
                    else if (date == DateTime.Now.Date)
                    {
                        // Today's outline carries its own tap command, because it lies above the
                        // tap box and would otherwise catch taps on it.
                        CustomBoxView currentDateOutline = new CustomBoxView
                        {
                            BorderColor = Color.White,
                            BorderThickness = 1,
                            WidthRequest = 28,
                            HeightRequest = 28,
                            CornerRadius = 14,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            Margin = new Thickness(0, 0, 0, 10),
                            GestureRecognizers =
                        {
                            new TapGestureRecognizer
                            {
                                Command = RebuildCalendar(date)
                            }
                        }
                        };
                        grdCalendar.Children.Add(currentDateOutline, i, 2);
                    }

                    // Add date selection container
                    StackLayout dayContainer = new StackLayout
                    {
                        Spacing = 2,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        GestureRecognizers =
                    {
                        new TapGestureRecognizer
                        {
                            // The day container holds the number and the dot, and it also selects
                            // its day when tapped.
                            Command = RebuildCalendar(date)
                        }
                    }
                    };

                    // Add date label
                    Label dayLabel = new Label
                    {
                        Text = date.ToString("%d"),
                        TextColor = (date == selectedDate ? Colors.Maroon : Color.White),
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Margin = new Thickness(0, 0, 0, hasInspection ? 0 : 10)
                    };
                    // The 0 or 10 bottom margin keeps the number at the same height with or
                    // without the dot, as in the month view.
                    dayContainer.Children.Add(dayLabel);

                    // Add an indicator if there are any inspections on this date
                    if (hasInspection)
                    {
                        // Same 8 by 8 dot as in the month view.
                        CustomBoxView inspectionsIndicator = new CustomBoxView
                        {
                            Color = Color.White,
                            WidthRequest = 8,
                            HeightRequest = 8,
                            CornerRadius = 4,
                            HorizontalOptions = LayoutOptions.Center
                        };
                        dayContainer.Children.Add(inspectionsIndicator);
                    }


                    // Add the day container into the correct row and calendar
                    grdCalendar.Children.Add(dayContainer, i, 2);
                }

                // Clear children
                slCalendarContainer.Children.Clear();

                // Add calendar then expander bar
                slCalendarContainer.Children.Add(grdCalendar);
                // In week mode the expander bar shows the down arrow that expands the calendar to
                // the month grid.
                slCalendarContainer.Children.Add(BuildExpanderBar());
            }
            catch (Exception ex)
            {
                // Logged and swallowed, so the previous calendar stays visible.
                Logger.LogError("CalendarView", "BuildCalendarWeek", ex);
            }
        }

        /// <summary>
        /// Builds the tap command for one day cell. When tapped, it selects that date, raises
        /// DateUpdated and rebuilds in the mode that is current at tap time. In week mode, tapping
        /// a day of the shown week rebuilds the same week, because weekStart is derived from a date
        /// inside it.
        /// </summary>
        Command RebuildCalendar(DateTime date)
        {
            return new Command(() =>
            {
                try
                {
                    // Tapping the date that is already selected does nothing: no event is raised
                    // and nothing is rebuilt.
                    if (selectedDate == date)
                        return;

                    selectedDate = date;
                    DateUpdated?.Invoke(selectedDate, null);
                    // The mode flag is unchanged here, so the calendar stays in whichever view it
                    // was in.
                    BuildCalendar();
                }
                catch (Exception ex)
                {
                    Logger.LogError("CalendarView", "RebuildCalendar", ex);
                }
            });
        }

        /// <summary>
        /// Builds the strip under the grid. One tap handler is shared by the strip and each of its
        /// children, so a tap anywhere on it flips the mode and rebuilds. Month mode shows a small
        /// pill shape, and week mode shows a down arrow.
        /// </summary>
        StackLayout BuildExpanderBar()
        {
            try
            {
                TapGestureRecognizer tapHandler = new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        // Flipped before BuildCalendar reads it. The chosen builder then sets the
                        // flag again to the same value.
                        showFullCalendar = !showFullCalendar;
                        BuildCalendar();
                    })
                };

                // Same colour lookup as the builders. A cast failure lands in the catch below.
                Color primaryColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor");
                if (Application.Current.Resources.TryGetValue("PrimaryColor", out object primaryResource))
                {
                    primaryColor = (Color)((OnPlatform<Color>)primaryResource).Platforms.FirstOrDefault().Value;
                }

                StackLayout slExpanderBar = new StackLayout
                {
                    Spacing = 0,
                    BackgroundColor = primaryColor,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    GestureRecognizers = { tapHandler }
                };

                // A thin divider line, 1 high at 0.3 opacity, across the top of the bar.
                BoxView boxView = new BoxView
                {
                    Color = Color.White,
                    Opacity = 0.3,
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = 2,
                    GestureRecognizers = { tapHandler }
                };

                // Add the boxview first since we want the stuff below to draw on top
                slExpanderBar.Children.Add(boxView);

                // Reads the flag that the calling builder has already set for the view being
                // drawn.
                if (showFullCalendar)
                {
                    // Draw small bar
                    CustomBoxView box = new CustomBoxView
                    {
                        Color = Color.White,
                        Opacity = 0.3,
                        WidthRequest = 20,
                        HeightRequest = 6,
                        CornerRadius = 3,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Margin = new Thickness(0, 5),
                        GestureRecognizers = { tapHandler }
                    };

                    slExpanderBar.Children.Add(box);
                }
                else
                {
                    // Draw expander arrow
                    Image imgExpanderArrow = new Image
                    {
                        Source = "arrow_down_white.png",
                        Opacity = 0.4,
                        WidthRequest = 20,
                        HeightRequest = 13,
                        Aspect = Aspect.AspectFit,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Margin = new Thickness(0, 5),
                        GestureRecognizers = { tapHandler }
                    };

                    // The arrow is shown only in week mode, as the cue to expand.
                    slExpanderBar.Children.Add(imgExpanderArrow);
                }

                return slExpanderBar;
            }
            catch (Exception ex)
            {
                Logger.LogError("CalendarView", "BuildExpanderBar", ex);
                // On failure the method returns null instead of a bar, and the builders add that
                // result to the container.
                return null;
            }
        }
    }
}
