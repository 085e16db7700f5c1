/*
 * Builds the activity list screen: the constructor creates a view model whose commands call back
 * into this page, registers a row template selector in application resources, loads the XAML, and
 * then starts loading activity and booking events. Changing tabs filters the current data and
 * rebuilds the list header and footer. Pull-to-refresh reloads the data. Each row template
 * attaches context actions that suit its activity type, such as withdrawing an application,
 * reviewing, hiding or undoing a shortlist. The back button never leaves the page. It only closes
 * whichever popup is open.
 */
using TorreLor.Model;
using TorreLor.ViewModel.MyActivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorreLor.View.ContentViews;
using TorreLor.Selectors;
using TorreLor.Extensions;

namespace TorreLor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityListPage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and also used as the BindingContext. The command lambdas
        /// read this field when they run, not when they are created, so they see the assigned
        /// instance.
        /// </summary>
        private ActivityListPageViewModel vm;
        /// <summary>
        /// Cleared each time the page appears.
        /// </summary>
        private bool isNavigating = false;

        public ActivityListPage()
        {
            // The page passes itself to the view model, and the commands are set in the object
            // initializer, so they exist before XAML bindings attach.
            vm = new ActivityListPageViewModel(this)
            {
                UpdateSelectedTab = new Command<ActivityTab>((ActivityTab tab) =>
                {
                    // Selecting the tab that is already active does nothing. For example, tapping
                    // the current tab skips filtering and the header and footer rebuild.
                    if (vm.SelectedTab != tab)
                    {
                        // While a load is in progress, the tap is dropped and SelectedTab keeps
                        // its old value, so the user has to tap again after loading ends.
                        if (vm.IsLoading)
                        {
                            return;
                        }
                        // SelectedTab is assigned before FilterActivity and
                        // BuildListViewHeaderFooter run, and neither of them receives the tab as
                        // an argument.
                        vm.SelectedTab = tab;
                        vm.FilterActivity();
                        BuildListViewHeaderFooter();
                    }
                }),
                RefreshActivity = new Command(async () =>
                {
                    // This refresh goes through the page's own PopulatePropertyActivityAsync with
                    // forceRefresh false. RefreshAllActivities below calls the view model's method
                    // directly instead.
                    await PopulatePropertyActivityAsync(forceRefresh: false);
                    // Called only after the load has been awaited, so the list's refresh indicator
                    // stays visible until the data is back.
                    ActivityListView.EndRefresh();
                }),
                RefreshAllActivities = new Command(async () =>
                {
                    await vm.PopulatePropertyActivityAsync();
                    ActivityListView.EndRefresh();
                }),
            };
            // Set before InitializeComponent, so the bindings in the XAML resolve against this
            // view model as they are created.
            BindingContext = vm;

            // Must run before InitializeComponent, so the selector is already in application
            // resources when the XAML is parsed.
            BuildPropertyActivityTemplates();
            InitializeComponent();

            // lblInspected exists only after InitializeComponent, so this label text cannot be set
            // any earlier.
            lblInspected.Text = Culture.Inspected;

            // Loading starts from the constructor, so it begins before the page first appears.
            PopulatePropertyActivity();
            AddBookingEvents();
            App.FacebookLogEvent("ActivityListPage");
        }

        /// <summary>
        /// Resets the navigation flag every time the page becomes visible again, including on
        /// return from a pushed page.
        /// </summary>
        protected override void OnAppearing()
        {
            isNavigating = false;

            base.OnAppearing();
        }

        /// <summary>
        /// Always returns true, so the system back button never pops this page. If both popups are
        /// visible, the booking popup is checked first and only it closes. In either case
        /// App.DialogBack is set to record that back closed a dialog.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (cvBookingView.IsVisible)
            {
                cvBookingView.CloseBookingPopUp();
                App.DialogBack = true;
            }
            else if (cvNoteOnPropertyView.IsVisible)
            {
                cvNoteOnPropertyView.CloseNoteOnPropertyPopUp();
                App.DialogBack = true;
            }

            return true;
        }

        /// <summary>
        /// Builds one DataTemplate per activity kind on a fresh selector. Each template creates a
        /// ViewCell, any context menu actions, and a grid from BuildPropertyActivityGrid for the
        /// matching item type.
        /// </summary>
        private void BuildPropertyActivityTemplates()
        {
            try
            {
                PropertyActivityTemplateSelector templateSelector = new PropertyActivityTemplateSelector();

                // Application rows get a destructive Withdraw action.
                templateSelector.ApplicationTemplate = new DataTemplate(() =>
                {
                    var cell = new ViewCell();

                    var miWithdraw = new MenuItem
                    {
                        Text = "Withdraw",
                        IsDestructive = true
                    };
                    // Binding to "." makes the command parameter the row's own bound item, a
                    // PropertyActivityItemModel.
                    miWithdraw.SetBinding(MenuItem.CommandParameterProperty, ".");
                    miWithdraw.Command = new Command<PropertyActivityItemModel>(async (paItem) =>
                    {
                        try
                        {
                            // Fetches current data for the application; a null result ends the
                            // action without any message.
                            var appData = await App.ApplicationService.GetApplicationData(paItem.ActivityID);
                            if (appData == null) { return; }
                            // Withdrawal is refused only when the status is not current and is not
                            // Approved. For example, a non-current Declined application shows
                            // "unsuccessful". A non-current Approved application, or any
                            // application with current status, goes on to the confirmation.
                            if (!appData.AppDetail.IsCurrentStatus &&
                                  appData.AppDetail.ExternalStatus != ApplicationExternalStatus.Approved)
                            {
                                string s;
                                switch (appData.AppDetail.ExternalStatus)
                                {
                                    case ApplicationExternalStatus.Accepted:
                                        s = "You cannot withdraw a paid application";
                                        break;
                                    case ApplicationExternalStatus.Withdrawn:
                                        s = "You cannot withdraw an already withdrawn application";
                                        break;
                                    case ApplicationExternalStatus.Declined:
                                        s = "You cannot withdraw an unsuccessful application";
                                        break;
                                    default:
                                        s = "You cannot withdraw an inactive application";
                                        break;
                                }
                                await DisplayAlert("Cannot withdraw", s, "OK");
                                return;
                            }

                            // Records the withdraw attempt with the user's mobile number, using an
                            // empty string when there is none.
                            Services.LoggerService.TrackEvent("ActivityListPage.BuildPropertyActivityTemplates.WithdrawCommand",
                            new System.Collections.Generic.Dictionary<string, string> { { "Mobile", App.User.Mobile ?? string.Empty } });

                            // Nothing is withdrawn or reloaded unless the user answers Yes.
                            if (await DisplayAlert("Please confirm", "Are you sure you wish to withdraw your application?", "Yes", "No"))
                            {
                                if (appData != null)
                                {
                                    await App.ApplicationService.WithdrawApplication(appData);
                                }
                                else
                                {
                                    Services.DialogService.ShowToast("Sorry we couldn't withdraw your application. Please try again");
                                }

                                // Reloads the list after the confirmed attempt so the row reflects
                                // the new status.
                                await PopulatePropertyActivityAsync(forceRefresh: false);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // Any failure in the fetch, dialogs or withdrawal is logged and
                            // swallowed, so the menu action never throws.
                            Logger.LogError(nameof(ActivityListPage), nameof(BuildPropertyActivityTemplates) + " - WithdrawCommand", ex);
                        }
                    });
                    cell.ContextActions.Add(miWithdraw);

                    cell.View = BuildPropertyActivityGrid(PropertyActivityItemType.ApplicationUpdate);
                    return cell;
                });

                // Pre-approved rows repeat the same withdraw flow as application rows, but their
                // grid is built with the Shortlisted item type.
                templateSelector.PreApprovedTemplate = new DataTemplate(() =>
                {
                    var cell = new ViewCell();

                    var miWithdraw = new MenuItem
                    {
                        Text = "Withdraw",
                        IsDestructive = true
                    };
                    miWithdraw.SetBinding(MenuItem.CommandParameterProperty, ".");
                    miWithdraw.Command = new Command<PropertyActivityItemModel>(async (paItem) =>
                    {
                        try
                        {
                            var appData = await App.ApplicationService.GetApplicationData(paItem.ActivityID);
                            if (appData == null) { return; }
                            if (!appData.AppDetail.IsCurrentStatus &&
                                  appData.AppDetail.ExternalStatus != ApplicationExternalStatus.Approved)
                            {
                                string s;
                                switch (appData.AppDetail.ExternalStatus)
                                {
                                    case ApplicationExternalStatus.Accepted:
                                        s = "You cannot withdraw a paid application";
                                        break;
                                    case ApplicationExternalStatus.Withdrawn:
                                        s = "You cannot withdraw an already withdrawn application";
                                        break;
                                    case ApplicationExternalStatus.Declined:
                                        s = "You cannot withdraw an unsuccessful application";
                                        break;
                                    default:
                                        s = "You cannot withdraw an inactive application";
                                        break;
                                }
                                await DisplayAlert("Cannot withdraw", s, "OK");
                                return;
                            }

                            Services.LoggerService.TrackEvent("ActivityListPage.BuildPropertyActivityTemplates.WithdrawCommand",
                            new System.Collections.Generic.Dictionary<string, string> { { "Mobile", App.User.Mobile ?? string.Empty } });

                            if (await DisplayAlert("Please confirm", "Are you sure you wish to withdraw your application?", "Yes", "No"))
                            {
                                if (appData != null)
                                {
                                    await App.ApplicationService.WithdrawApplication(appData);
                                }
                                else
                                {
                                    Services.DialogService.ShowToast("Sorry we couldn't withdraw your application. Please try again");
                                }

                                await PopulatePropertyActivityAsync(forceRefresh: false);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Logger.LogError(nameof(ActivityListPage), nameof(BuildPropertyActivityTemplates) + " - WithdrawCommand", ex);
                        }
                    });
                    cell.ContextActions.Add(miWithdraw);

                    cell.View = BuildPropertyActivityGrid(PropertyActivityItemType.Shortlisted);
                    return cell;
                });

                // Inactivated enquiry rows are display-only, with no context actions.
                templateSelector.EnquiryInactivatedTemplate = new DataTemplate(() =>
                {
                    var cell = new ViewCell();
                    cell.View = BuildPropertyActivityGrid(PropertyActivityItemType.EnquiryInactivated);
                    return cell;
                });

                // Move-in rows are display-only.
                templateSelector.MoveInTemplate = new DataTemplate(() =>
                {
                    var cell = new ViewCell();

                    cell.View = BuildPropertyActivityGrid(PropertyActivityItemType.MoveIn);
                    return cell;
                });

                // Pending-rating rows offer Review and a destructive Hide, and each passes the
                // bound item to its handler.
                templateSelector.PendingRatingTemplate = new DataTemplate(() =>
                {
                    var cell = new ViewCell();

                    var miReview = new MenuItem
                    {
                        Text = "Review"
                    };
                    miReview.SetBinding(MenuItem.CommandParameterProperty, ".");
                    miReview.Command = new Command<PropertyActivityItemModel>(ReviewCommand);
                    cell.ContextActions.Add(miReview);

                    var miHide = new MenuItem
                    {
                        Text = "Hide",
                        IsDestructive = true
                    };
                    miHide.SetBinding(MenuItem.CommandParameterProperty, ".");
                    miHide.Command = new Command<PropertyActivityItemModel>(HideCommand);
                    cell.ContextActions.Add(miHide);

                    cell.View = BuildPropertyActivityGrid(PropertyActivityItemType.PendingRating);
                    return cell;
                });

                // Removed-property rows offer Hide, and tapping the row runs
                // ExecutePropertyRemovedCommand.
                templateSelector.PropertyRemovedTemplate = new DataTemplate(() =>
                {
                    var cell = new ViewCell();

                    var miHide = new MenuItem
                    {
                        Text = "Hide",
                        IsDestructive = true
                    };
                    miHide.SetBinding(MenuItem.CommandParameterProperty, ".");
                    miHide.Command = new Command<PropertyActivityItemModel>(HideCommand);
                    cell.ContextActions.Add(miHide);

                    var viewGrid = BuildPropertyActivityGrid(PropertyActivityItemType.PropertyRemoved);
                    // The tap parameter is the ViewCell itself, not its bound item, so the handler
                    // receives the cell.
                    viewGrid.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(ExecutePropertyRemovedCommand),
                        CommandParameter = cell
                    });

                    cell.View = viewGrid;
                    return cell;
                });

                // ROL event rows have no actions.
                templateSelector.ROLEventTemplate = new DataTemplate(() =>
                {
                    var cell = new ViewCell();
                    cell.View = BuildPropertyActivityGrid(PropertyActivityItemType.ROLEvent);
                    return cell;
                });

                // Shortlisted rows offer a destructive Undo Shortlisting action, which passes the
                // bound item to UndoShortListCommand.
                templateSelector.ShortlistTemplate = new DataTemplate(() =>
                {
                    var cell = new ViewCell();

                    var miUndoShortlist = new MenuItem
                    {
                        Text = "Undo Shortlisting",
                        IsDestructive = true
                    };
                    miUndoShortlist.SetBinding(MenuItem.CommandParameterProperty, ".");
                    miUndoShortlist.Command = new Command<PropertyActivityItemModel>(UndoShortListCommand);
                    cell.ContextActions.Add(miUndoShortlist);

                    cell.View = BuildPropertyActivityGrid(PropertyActivityItemType.Shortlisted);

                    return cell;
                });

                // Agent-contacted rows are display-only.
                templateSelector.AgentContactedTemplate = new DataTemplate(() =>
                {
                    var cell = new ViewCell();

                    cell.View = BuildPropertyActivityGrid(PropertyActivityItemType.AgentContacted);
                    return cell;
                });

                // Stored app-wide under a fixed key, so each new page instance replaces the
                // selector left by the previous one. The key must match the name the XAML uses.
                Application.Current.Resources["PropertyActivityTemplateSelector"] = templateSelector;
            }
            catch (System.Exception ex)
            {
                // Failures are logged and not rethrown, so the constructor still reaches
                // InitializeComponent even if the selector was never stored.
                Logger.LogError(nameof(ActivityListPage), nameof(BuildPropertyActivityTemplates), ex);
            }
        }
    }
}
