/*
 * Shows the inspection times picked for one day, lets the user drop single picks or all of them,
 * and books the rest after an optional prequalification popup. The constructor builds the view
 * model around two property lists that it shares by reference with the calling page and with
 * OrganiseSelectTimesPage. It then registers the list's template selector in app resources, loads
 * the XAML, draws a one-week calendar strip and fills the list on a background task. Cancelling
 * one pick moves its property back to the available list and recomputes which slots clash.
 * Confirming goes from the button through the popup's events to ConfirmInspections, which saves,
 * prunes the lists, reloads the inspection cache, broadcasts the day's new data and returns to the
 * root page. The isNavigating, isCancelling and confirmFailed flags keep taps and popup events
 * from overlapping.
 */
using Akavache;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Selectors;
using TorreLor.Services;
using TorreLor.View.Inspections;
using TorreLor.ViewModel.Inspections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.Inspections
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrganiseConfirmTimesPage : ContentPage
    {
        /// <summary>
        /// View model created in the constructor and used as BindingContext; its PropsAvailOnDay
        /// and PropsWithTimeSelected lists are the same objects the caller passed in, so edits here
        /// are seen there.
        /// </summary>
        private OrganiseConfirmTimesPageViewModel vm;

        /// <summary>
        /// Static, so this is read once, when the class is first used, from the main page width at
        /// that moment; e.g. a width of 360 gives dayWidth (360 - 6) / 7, about 50.57.
        /// </summary>
        private static double deviceWidth = Application.Current.MainPage.Width;
        private static double dayWidth = (deviceWidth - 6) / 7;

        /// <summary>
        /// Set when a page push or the booking popup starts, and cleared in OnAppearing, in
        /// DialogClosed or when the popup declines to open; while set, further taps are ignored.
        /// </summary>
        private bool isNavigating;
        /// <summary>
        /// Stops a second Cancel swipe from running while one is in progress; it is cleared by a
        /// one-second timer at the end of CancelInspection.
        /// </summary>
        private bool isCancelling;
        /// <summary>
        /// Set only by the catch in ConfirmInspections; the popup handlers read it to skip saving
        /// answers and navigating after a failed booking.
        /// </summary>
        private bool confirmFailed;

        /// <summary>
        /// Raised with PropsAvailOnDay as the sender when the last picked time is cancelled, just
        /// before the page navigates back.
        /// </summary>
        public event EventHandler ClearPropertySelection;

        /// <summary>
        /// Static, so it holds the date part of the clock when the class is first used, not when
        /// the page is built.
        /// </summary>
        private static DateTime now = DateTime.Now.Date;


        /// <summary>
        /// Order matters: the selector must be in app resources and BindingContext set before
        /// InitializeComponent loads the XAML, and the named controls used below exist only after
        /// it.
        /// </summary>
        public OrganiseConfirmTimesPage(DateTime selectedDate, 
                                            List<OrganisePropertyModel> propsAvailOnDay, List<OrganisePropertyModel> propsWithTimeSelected, 
                                        List<InspectionData> inspOnDay)
        {
            NavigationPage.SetHasNavigationBar(this, false);

            Title = $"Confirm your {Culture.Inspection.ToLower()}s";

            // Only InspectionsOnDay is copied, by ToList after sorting by UTC start; the two
            // property lists are kept as the same references that were passed in.
            vm = new OrganiseConfirmTimesPageViewModel(this)
            {
                SelectedDate = selectedDate,
                PropsWithTimeSelected = propsWithTimeSelected,
                PropsAvailOnDay = propsAvailOnDay,
                InspectionsOnDay = inspOnDay.OrderBy(i => i.InspDetail.StartDayTimeUTC).ToList()
            };

            BindingContext = vm;

            //Insert Template Selector
            PopulateTemplateSelector();

            InitializeComponent();

            btnConfirm.Text = $"Confirm {Culture.Inspection}s";
            lblInspectionConfirm.Text = $"Confirm your {Culture.Inspection.ToLower()}s";

            // AddGestures needs slCancel and BuildCalendar needs slCalendar and vm.SelectedDate,
            // so both run after InitializeComponent.
            AddGestures();
            BuildCalendar();
            BuildDisplayList();

            AddPrequalQuestionEvents();
        }


        protected override void OnAppearing()
        {
            isNavigating = false;
            base.OnAppearing();
        }

        private void PopulateTemplateSelector() //Should only have to do this one time
        {
            try
            {
                // Builds one template for each list row type; each template binds its view to the
                // row's ListItem property.
                InspectionTemplateSelector ots = new InspectionTemplateSelector();

                // Template for existing bookings; the view sits inside a StackLayout so that a tap
                // recognizer can be attached to it.
                ots.DisabledInspectionTemplate = new DataTemplate(() =>
                {
                    ViewCell cell = new ViewCell();

                    StackLayout stack = new StackLayout();
                    stack.Spacing = 0;

                    stack.GestureRecognizers.Add(new TapGestureRecognizer //Disable showing property details
                    {
                        Command = new Command(() => { return; }) 
                    });

                    ContentViews.Inspections.InspectionView inspView = new ContentViews.Inspections.InspectionView
                    {
                        InspectionType = OrganiseListItemType.DisabledInspection
                    };
                    inspView.SetBinding(ContentViews.Inspections.InspectionView.InspectionDataProperty, "ListItem");

                    stack.Children.Add(inspView);

                    cell.View = stack;

                    return cell;
                });

                // Template for picks not yet booked; it adds a destructive "Cancel" context action
                // whose parameter is bound to ListItem, so the command receives that row's
                // InspectionData.
                ots.TempInspectionTemplate = new DataTemplate( () =>
                    {
                        ViewCell cell = new ViewCell();

                        MenuItem menuItem = new MenuItem();
                        menuItem.Text = "Cancel";
                        menuItem.Command = new Command<InspectionData>(async (listItem) =>
                        {
                            await CancelInspection(listItem);
                        });
                        menuItem.IsDestructive = true;
                        menuItem.SetBinding(MenuItem.CommandParameterProperty, "ListItem");
                        cell.ContextActions.Add(menuItem);

                        ContentViews.Inspections.InspectionView inspView = new ContentViews.Inspections.InspectionView
                        {
                            InspectionType = OrganiseListItemType.TempInspection
                        };

                        inspView.SetBinding(ContentViews.Inspections.InspectionView.InspectionDataProperty, "ListItem");

                        cell.View = inspView;

                        return cell;
                    });

                // Divider rows carry a list of properties in ListItem; tapping one is handled in
                // DayListView_ItemTapped, which opens the time picker for that span.
                ots.PropertyMatchDividerTemplate = new DataTemplate(() =>
                    {
                        ViewCell cell = new ViewCell();

                        Xamarin.Forms.View dividerView = new ContentViews.Inspections.InspectionDividerView();
                        dividerView.SetBinding(ContentViews.Inspections.InspectionDividerView.OrganisePropertyListProperty, "ListItem");

                        cell.View = dividerView;

                        return cell;
                    });

                // Stored under a fixed key, so each new page replaces the selector left by the
                // previous one.
                Application.Current.Resources["OrganiseTemplateSelector"] = ots;
            }
            catch (Exception ex)
            {
                Logger.LogError("OrganiseConfirmTimesPage", "PopulateTemplateSelector", ex);
            }
        }

        /// <summary>
        /// Removes one pick from memory only, matching it by property ID; nothing is sent to the
        /// server until Confirm.
        /// </summary>
        private async Task CancelInspection(InspectionData listItem)
        {
            if (isCancelling)
            {
                return;
            }

            isCancelling = true;

            try
            { 
                //do not save this data, only hold in memory until they hit confirm.
                OrganisePropertyModel cancelledProp = vm.PropsWithTimeSelected.Where(p => p.PropDetail.ID == listItem.PropDetail.ID).FirstOrDefault();

                if (cancelledProp != null)
                {
                    vm.PropsWithTimeSelected.Remove(cancelledProp);

                    // The count bound on screen depends on PropsWithTimeSelected, which just
                    // shrank, so the change has to be raised by hand.
                    vm.NotifyPropertyChanged("CombinedInspectionsCount");

                    // The ID check keeps the property from appearing twice in the available list.
                    if (vm.PropsAvailOnDay.Where(p => p.PropDetail.ID == listItem.PropDetail.ID).FirstOrDefault() == null)
                    {
                        vm.PropsAvailOnDay.Add(cancelledProp);
                    }

                    // Availability has to be recomputed from the remaining picks before the
                    // display list is rebuilt from it.
                    RepopulateTimesOnCancel();

                    // With no picks left, the caller is told to clear its selection and the page
                    // closes; otherwise the list for the day is rebuilt.
                    if (vm.PropsWithTimeSelected.Count == 0)
                    {
                        ClearPropertySelection?.Invoke(vm.PropsAvailOnDay, null);
                        await NavigationService.NavigateBack();
                        return;
                    }
                    else
                    {
                        vm.BuildDisplayListForDay();
                    }    

                }
            }
            catch (Exception ex)
            {
                Logger.LogError("OrganiseConfirmTimesPage", "CancelInspection", ex);
            }

            // Returning false makes the timer fire once, so any swipe made within one second of a
            // cancel is ignored.
            Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
            {
                isCancelling = false;
                return false;
            });
        }

        private void AddGestures()
        {
            try
            {
                slCancel.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async () => {
                        try
                        {
                            // Only "Yes" resets the picks and returns to the root page; "No"
                            // leaves everything as it was.
                            if (await DisplayAlert("Please Confirm", "Are you sure you wish to cancel? All your selections will be removed.", "Yes", "No"))
                            {
                                ResetTimes();
                                await NavigationService.NavigateToRoot();
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError("OrganiseConfirmTimesPage", "slCancel.GestureRecognizers Command", ex);
                        }
                    })
                });
            }
            catch (Exception ex)
            {
                Logger.LogError("OrganiseConfirmTimesPage", "AddGestures", ex);
            }
        }

        /// <summary>
        /// Moves every pick back to the available list, replaces the picked list with an empty one,
        /// then marks each property and its times available and resets SelectedDateTime to
        /// Globals.Epoch.
        /// </summary>
        private void ResetTimes()
        {
            try
            { 
                foreach (OrganisePropertyModel prop in vm.PropsWithTimeSelected)
                {
                    vm.PropsAvailOnDay.Add(prop);
                }

                vm.PropsWithTimeSelected = new List<OrganisePropertyModel>();

                foreach(OrganisePropertyModel prop in vm.PropsAvailOnDay)
                {
                    prop.Available = true;
                    prop.SelectedDateTime = Globals.Epoch;

                    // The times come from the first entry of each property's AllInspectionTimes
                    // dictionary, not from the entry keyed by SelectedDate.
                    foreach(OrganiseInspectionTimeModel time in prop.AllInspectionTimes.FirstOrDefault().Value)
                    {
                        time.Available = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("OrganiseConfirmTimesPage", "ResetTimes", ex);
            }
        }

        /// <summary>
        /// Two passes: first every available property and its slots for the day are set back to
        /// available, then each remaining pick blocks its own slots and the clashing slots on the
        /// other properties.
        /// </summary>
        private void RepopulateTimesOnCancel()
        {
            try
            { 
                //first import the properties that can still be chosen to ensure we repopulate with the most accurate data possible
                if (vm.PropsAvailOnDay != null)
                {
                    foreach (OrganisePropertyModel prop in vm.PropsAvailOnDay)
                    {
                        //set all to default
                        prop.Available = true;
                        prop.SelectedDateTime = Globals.Epoch;

                        // Indexing by vm.SelectedDate throws KeyNotFoundException if a property
                        // has no times for that day; the catch below logs it and the rest of the
                        // pass is skipped.
                        foreach (OrganiseInspectionTimeModel time in prop.AllInspectionTimes[vm.SelectedDate])
                        {
                            time.Available = true;
                        }
                    }
                }

                if(vm.PropsWithTimeSelected != null)
                {
                    //import the data that the user has already chosen, so we can disable this time slot
                    //identify the properties with time that has already been chosen
                    foreach (OrganisePropertyModel prop in vm.PropsWithTimeSelected)
                    {
                        // Stays null if none of the day's slots matches the picked time.
                        OrganiseInspectionTimeModel selectedTime = null;

                        //mark the property as unavailable, because it already has a time selected
                        prop.Available = false;

                        foreach (OrganiseInspectionTimeModel time in prop.AllInspectionTimes[vm.SelectedDate])
                        {
                            time.Available = false;

                            //mark the existing date time as available on the existing prop
                            if (time.StartTime == prop.SelectedDateTime.ToString("h:mm tt"))
                            {
                                time.Available = true;
                                selectedTime = time;
                            }
                        }

                        //then mark the timeslot on the other properties that are still available on this day

                        foreach (OrganisePropertyModel otherProp in vm.PropsAvailOnDay)
                        {
                            // A property that is in both lists is only marked unavailable; it is
                            // not checked against its own pick.
                            if(otherProp.PropDetail.ID == prop.PropDetail.ID)
                            {
                                otherProp.Available = false;
                                continue;
                            }

                            // A buffer of 20 minutes is used when otherProp has no travel time
                            // entry for the picked property.
                            int travelTimePrep = 20;

                            for (int i = 0; i < otherProp.TravelTimes.Count; i++)
                            {
                                if (otherProp.TravelTimes[i].PropertyID == prop.PropDetail.ID)
                                {
                                    travelTimePrep = otherProp.TravelTimes[i].TimeToProperty;
                                    break;
                                }
                            }

                            // Both times are parsed on the same fixed date so that only the time
                            // of day counts; the window is widened by the travel time at each end.
                            // For example, a 10:00 AM to 10:30 AM pick with 15 minutes of travel
                            // blocks 9:45 AM to 10:45 AM.
                            DateTime unavailStartTime = DateTime.Parse($"1/1/2000 {selectedTime.StartTime}").AddMinutes(-1 * travelTimePrep);
                            DateTime unavailEndTime = DateTime.Parse($"1/1/2000 {selectedTime.EndTime}").AddMinutes(travelTimePrep);

                            //also mark the travel time 
                            for (int i = 0; i < otherProp.AllInspectionTimes[vm.SelectedDate].Count; i++)
                            {
                                OrganiseInspectionTimeModel timeUpdate = otherProp.AllInspectionTimes[vm.SelectedDate][i];

                                //mark as unavailable any time within the required inspection time
                                DateTime timeUpdateStart = DateTime.Parse($"1/1/2000 {timeUpdate.StartTime}");
                                DateTime timeUpdateEnd = DateTime.Parse($"1/1/2000 {timeUpdate.EndTime}");

                                //timeupdate start time greater than unavail start time && timeupdate start time less than unavail end time
                                if (timeUpdateStart >= unavailStartTime && timeUpdateStart <= unavailEndTime)
                                {
                                    // Slots are only ever set to unavailable here, so a slot
                                    // blocked by one pick stays blocked while later picks are
                                    // checked.
                                    timeUpdate.Available = false;
                                }

                                //unavail start time less than timeUpdate start && timeupdate start time less than unavail end time
                                else if (timeUpdateEnd >= unavailStartTime && timeUpdateEnd <= unavailEndTime)
                                {
                                    timeUpdate.Available = false;
                                }

                                //unavail start time less than timeUpdate start && unavailEndTime greater than timeUpdateEnd
                                else if (timeUpdateStart <= unavailStartTime && timeUpdateEnd >= unavailEndTime)
                                {
                                    timeUpdate.Available = false;
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("OrganiseConfirmTimesPage", "RepopulateTimesOnCancel", ex);
            }
        }

        /// <summary>
        /// Builds a grid with a row of weekday initials and a row for the dates of the week that
        /// holds SelectedDate, with one star column for each day.
        /// </summary>
        private void BuildCalendar()
        {
            try
            {
                Grid calendar = new Grid();
                calendar.RowSpacing = 0;
                calendar.BackgroundColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor");
                calendar.HorizontalOptions = LayoutOptions.FillAndExpand;

                calendar.RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) },
                        new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) },
                    };

                calendar.ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    };

                // The loop casts 0 to 6 to DayOfWeek, whose value 0 is Sunday, so the week is laid
                // out Sunday to Saturday.
                for (int i = 0; i < 7; i++)
                {
                    Label day = new Label
                    {
                        Text = ((DayOfWeek)i).ToString().Substring(0, 1).ToUpper(),
                        TextColor = Color.White,
                        FontSize = 10,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center
                    };

                    calendar.Children.Add(day, i, 0);
                }

                int currDayNum = (int)vm.SelectedDate.DayOfWeek;
                // For example, a Wednesday gives DayOfWeek 3, so diffDays is -3 and firstDay is
                // the Sunday before it.
                int diffDays = 0 - currDayNum;

                DateTime firstDay = vm.SelectedDate.AddDays(diffDays);

                //add the 7 days of the week - loop
                for (int i = 0; i < 7; i++)
                {
                    DateTime dateForDay = firstDay.AddDays(i);

                    //stick a circle on the selected day
                    if (vm.SelectedDate == dateForDay)
                    {
                        // The circle is added to the cell before the label, so the maroon date
                        // number is drawn on top of it.
                        CustomRenderers.CustomBoxView circle = new CustomRenderers.CustomBoxView
                        {
                            Color = Color.White,
                            WidthRequest = 26,
                            HeightRequest = 26,
                            CornerRadius = 13,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            Margin = new Thickness(0, 0, 0, 10)
                        };

                        calendar.Children.Add(circle, i, 1);
                    }

                    Label day = new Label
                    {
                        Text = dateForDay.ToString("%d"),
                        TextColor = (dateForDay == vm.SelectedDate) ? Colors.Maroon : Color.White,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Margin = new Thickness(0, 0, 0, 10)
                    };

                    calendar.Children.Add(day, i, 1);
                }

                // Any earlier strip is removed first, so the strip shows only this one calendar.
                slCalendar.Children.Clear();
                slCalendar.Children.Add(calendar);
            }
            catch (Exception ex)
            {
                Logger.LogError("OrganiseConfirmTimesPage", "BuildCalendar", ex);
            }
        }

        private void BuildDisplayList()
        {
            // Runs on a thread pool thread; Loading is set on either side so the activity
            // indicator covers the rebuild.
            Task.Run(() =>
            {
                //set the activity indicator running
                vm.Loading = true;
                vm.BuildDisplayListForDay();
                vm.Loading = false;
            });
        }

        /// <summary>
        /// Asks through DialogService, and only a "Yes" answer cancels the registration through the
        /// view model.
        /// </summary>
        private async void ShowConfirmCancelInspection(InspectionData insp)
        {
            try
            { 
                if (await DialogService.DisplayConfirm(message: $"Are you sure you wish to cancel your {Culture.Inspection.ToLower()}?", 
                                                       title: $"Cancel {Culture.Inspection}", 
                                                       okText: "Yes", 
                                                       cancelText: "No"))
                {
                    vm.CancelInspectionRegistration(insp);
                }
            }
            catch(Exception ex)
            {
                Logger.LogError("OrganiseConfirmTimesPage", "ShowConfirmCancelInspection", ex);
            }
        }

        private void DayListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The selection is cleared on every change, so no row stays highlighted.
            DayListView.SelectedItem = null; //deselect all
        }

        private async void DayListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                if (e == null)
                    return;

                // The cast expects each item to be an OrganiseListItemModel; any other type throws
                // and is logged by the catch.
                OrganiseListItemModel listItem = (OrganiseListItemModel)e.Item;

                //if we find an item that can be tapped, go and see what we can do with it
                if (listItem.Type == OrganiseListItemType.PropertyMatchDivider) //navigate to show time in search results
                {
                    // Only divider rows respond to taps; their ListItem holds the properties free
                    // in the span from TimeSpanStart to TimeSpanEnd.
                    await NavigateToOrganiseDay((List<OrganisePropertyModel>)listItem.ListItem, listItem.TimeSpanStart, listItem.TimeSpanEnd);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("OrganiseConfirmTimesPage", "DayListView_ItemTapped", ex);
            }
        }

        //When you click on the time segment, it will show the select times page
        private async Task NavigateToOrganiseDay(List<OrganisePropertyModel> propsAvailInTimeSpan,
                                                 DateTime spanStart, DateTime spanEnd)
        {
            try
            {
                if (isNavigating) return;

                isNavigating = true;

                await NavigationService.NavigateTo(new OrganiseSelectTimesPage(vm.SelectedDate, spanStart, spanEnd,  propsAvailInTimeSpan, 
                                                                                vm.PropsAvailOnDay, // ref
                                                                                vm.PropsWithTimeSelected, // ref
                                                                                vm.InspectionsOnDay));
            }
            catch (Exception ex)
            {
                Logger.LogError("OrganiseConfirmTimesPage", "NavigateToOrganiseDay", ex);
            }
        }

        private void btnConfirm_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The popup work is posted to the main thread.
                Device.BeginInvokeOnMainThread(async () => await ShowPrequalQuestions());
            }
            catch (Exception ex)
            {
                Logger.LogError("OrganiseConfirmTimesPage", "btnConfirm_Clicked", ex);
            }


        }

        /// <summary>
        /// Books the picks, then drops every property now booked on the day from both lists, tells
        /// the user about picks that could not be booked, and sends the cleaned data for the day
        /// back with the UpdateOrganiseDay message.
        /// </summary>
        private async Task ConfirmInspections()
        {
            try
            {
                vm.ConfirmingInspections = true;
                confirmFailed = false;

                // After the save, the loop below treats each property that has an entry in
                // vm.InspectionsOnDay as booked.
                await vm.SaveInspectionsToServerAsync();

                //dealing with properties that are no longer available.
                foreach (InspectionData inspection in vm.InspectionsOnDay)
                {
                    //then remove any properties that matched the ones that have just been saved from the date / time
                    vm.PropsAvailOnDay?.RemoveAll(p => p.PropDetail.ID == inspection.PropDetail.ID); // remove from every available list - 

                    vm.PropsWithTimeSelected?.RemoveAll(p => p.PropDetail.ID == inspection.PropDetail.ID);
                }

                if (vm.PropsWithTimeSelected != null && vm.PropsWithTimeSelected.Count > 0) //user still has properties with times selected, but they are no longer available
                {
                    int lostPropCount = vm.PropsWithTimeSelected.Count;

                    await DisplayAlert($"{Culture.Inspection}s Processed", $"Some of your selected times could not be confirmed as they were no longer available ({lostPropCount} {(lostPropCount > 1 ? $"{Culture.Inspection.ToLower()}s" : Culture.Inspection.ToLower())} affected)", "OK");

                    foreach (OrganisePropertyModel property in vm.PropsWithTimeSelected)
                    {
                        if (property.AllInspectionTimes.ContainsKey(vm.SelectedDate))
                        {
                            // The failed slot is removed from that property; for example, a
                            // property with three slots keeps two and goes back to the available
                            // list, while one with a single slot is left out.
                            property.AllInspectionTimes[vm.SelectedDate]?.RemoveAll(t => t.StartTime == property.SelectedDateTime.ToString("h:mm tt")); //remove selected time

                            if (property.AllInspectionTimes[vm.SelectedDate].Count > 0)
                            {
                                vm.PropsAvailOnDay.Add(property); //add back to list for repopulation. Not forgetting to remove the already confirmed / taken times that are no longer available
                            }
                        }
                    }
                }

                // Every slot still marked unavailable is removed, so the data sent for the day
                // holds only bookable times.
                foreach (OrganisePropertyModel prop in vm.PropsAvailOnDay)
                {
                    prop.AllInspectionTimes[vm.SelectedDate].RemoveAll(t => t.Available == false);
                }

                OrganiseDataModel orgDataForDay = new OrganiseDataModel();

                orgDataForDay.SelectedDate = vm.SelectedDate;
                orgDataForDay.Inspections = vm.InspectionsOnDay.OrderBy(i => i.InspDetail.StartDayTimeUTC).ToList();
                orgDataForDay.Properties = vm.PropsAvailOnDay;

                // The new bookings are not in the cache yet (UpdateInspections only touches cached
                // ones), so it is reloaded; the list would otherwise drop them when it reappears.
                await App.InspectionService.GetInspections(forceReload: true);
                // Properties that now have a booking on the day are removed through the property
                // service.
                await App.PropertyService.RemoveProperties(vm.InspectionsOnDay.Select(i => i.PropDetail).ToList());

                // Sent with ContentPage as the sender type and "UpdateOrganiseDay" as the message
                // name; subscribers must use the same pair to receive it.
                MessagingCenter.Send<ContentPage, OrganiseDataModel>(this, "UpdateOrganiseDay", orgDataForDay);

                await NavigationService.NavigateToRoot();
            }
            catch (Exception e)
            {
                // Any failure in the steps above is tracked, flagged in confirmFailed and shown as
                // an alert; the finally block always clears ConfirmingInspections.
                LoggerService.TrackError(e);
                confirmFailed = true;
                await DisplayAlert("Error", $"Your {Culture.Inspection.ToLower()}s could not be confirmed. Please try again.", "OK");
            }
            finally
            {
                vm.ConfirmingInspections = false;
            }
        }


        #region BuildingPopUp
        /// <summary>
        /// Passes the popup a map from property ID to agent GUID built by the view model; when the
        /// popup opens, isNavigating stays set until DialogClosed, and when it does not open the
        /// flag is cleared at once.
        /// </summary>
        public async Task ShowPrequalQuestions()
        {
            try
            {
                if (isNavigating) return;
                isNavigating = true;

                Dictionary<int, Guid> propertiesWithAgentID = vm.GetPropertyIDsWithAgentIDs();

                if (await cvBookingView.ShowPrequalQuestionPopup(propertiesWithAgentID))
                {
                    cvBookingView.IsVisible = true;
                }
                else
                {
                    isNavigating = false;
                }

            }
            catch (Exception e)
            {
                Logger.LogError("OrganiseConfirmTimesPage", "ShowPrequalQuestions", e);
            }

        }

        private void AddPrequalQuestionEvents()
        {

            // The view updates are posted to the main thread; the view model flags are cleared
            // right away.
            cvBookingView.DialogClosed += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    cvBookingView.IsVisible = false;
                    isNavigating = false;
                });

                vm.DimmingMenu = false;
                vm.Loading = false;
            };

            // Dims the page behind the popup and hides the loading indicator.
            cvBookingView.OnDimmingMenu += (sender, e) =>
            {
                vm.DimmingMenu = true;
                vm.Loading = false;
            };

            // The answers are saved, and the page navigates, only if ConfirmInspections left
            // confirmFailed false.
            cvBookingView.OnPrequalCompleted += async (sender, e) =>
            {
                vm.Loading = true;
                await ConfirmInspections().ContinueWith(async x => { if (!confirmFailed) await cvBookingView.SaveMultipleAnswers(); });
                cvBookingView.CloseBookingPopUp();
                if (!confirmFailed) await NavigationService.NavigateToRoot();
                vm.Loading = false;

            };

            // Raised when there are no questions to ask, so the popup is closed first and the
            // booking goes ahead directly.
            cvBookingView.EmptyQuestions += async (sender, e) =>
            {
                vm.Loading = true;
                cvBookingView.CloseBookingPopUp();
                await ConfirmInspections();
                if (!confirmFailed) await NavigationService.NavigateToRoot();
                vm.Loading = false;

            };
        }

        #endregion

    }
}
