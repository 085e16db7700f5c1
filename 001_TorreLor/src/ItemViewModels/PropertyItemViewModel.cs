/*
 * Wraps one PropertyModel as a bindable search-list item: most members read straight through to
 * the model, and six AsyncCommands act on it. Navigation, booking and list refresh are handed to
 * the callbacks passed to the constructor, while likes, hides and saves go through
 * App.PropertyService and App.User. Every Execute method shares the IsBusy flag, so a tap on any
 * command while another is running returns at once, and each method catches and logs its own
 * exceptions. ReloadProperty swaps in a newer copy of the same property and raises change
 * notifications so bindings re-read it.
 */
using Acr.UserDialogs;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using MvvmHelpers.Commands;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TorreLor.ItemViewModels
{
    public class PropertyItemViewModel : SearchItemViewModel
    {
        /// <summary>
        /// These are supplied by whoever builds the item. showBooking is awaited by BookingCommand,
        /// updateProperty is invoked after a like or hide has been saved, and openProperty is
        /// awaited by TapCommand.
        /// </summary>
        private readonly Func<PropertyModel, Task> showBooking;
        private readonly Action<PropertyModel> updateProperty;
        private readonly Func<PropertyModel, Task> openProperty;

        public PropertyModel Property { get; private set; }
        public int ID => Property.ID;
        public double Price => Property.Price;
        public List<string> Images => Property.Images;

        /// <summary>
        /// Writes go to the model. Setting the value it already holds returns early, so no
        /// PropertyChanged is raised.
        /// </summary>
        public LikeState LikeState { 
            get => Property.LikeState; 
            set
            {
                if (Property.LikeState == value) return;
                Property.LikeState = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Follows the same pattern as LikeState: it writes to the model and notifies only on
        /// change.
        /// </summary>
        public bool Deleted
        {
            get => Property.Deleted; 
            set
            {
                if (Property.Deleted == value) return;
                Property.Deleted = value;
                OnPropertyChanged();
            }
        }

        public bool IsVideoVisible => Property.VideoTourLink.IsNotEmpty();

        /// <summary>
        /// True only when the stored country preference is Australia and the listing has
        /// ApplyWith2Apply set. ExecuteApplyCommand itself does not check either condition.
        /// </summary>
        public bool IsApplyVisible => PreferencesService.Country == Country.Australia && Property.ApplyWith2Apply;

        public int Beds => Property.Beds;
        public int Baths => Property.Baths;
        public int Cars => Property.Cars;
        public string DisplayPrice => Property.DisplayPrice;
        public string VideoTourLink => Property.VideoTourLink;
        public string Address => Property.Address;
        public string Street => Property.Street;
        public string StreetNo => Property.StreetNo;
        public string Suburb => Property.Suburb;
        public string DisplayAvailableDate => Property.DisplayAvailableDate;
        public string BookInspection => Culture.BookInspection;
        public int InspectionsAvailable => Property.InspectionsAvailable;
        public bool RestrictedAccess => Property.RestrictedAccess;
        public bool EarlyBirdListed => Property.EarlyBirdListed;
        public bool ApplyWith2Apply => Property.ApplyWith2Apply;
        public DateTime DateListedUTC => Property.DateListedUTC;
        public DateTime AvailableDateUTC => Property.AvailableDateUTC;
        public PropertyStatus Status => Property.Status;

        public bool InsightsInspectedVisible => Property.InsightsInspectedVisible;
        public bool InsightsAppliedVisible => Property.InsightsAppliedVisible;
        public bool PropertyInsightsVisible => Property.PropertyInsightsVisible();
        public string InsightsInspected => Property.InsightsInspected;
        public string InsightsApplied => Property.InsightsApplied;

        /// <summary>
        /// Uses the non-short-circuit &amp;, so Property.UpgradeInsightsVisible() is evaluated even
        /// when the flag is off. The result is true only when both sides are true.
        /// </summary>
        public bool UpgradeInsightsVisible => IsUpgradeInsightsEnabled 
            & Property.UpgradeInsightsVisible();

        /// <summary>
        /// Fixed at construction from the caller's flag.
        /// </summary>
        public bool IsUpgradeInsightsEnabled { get; }

        public AsyncCommand TapCommand { get; }
        public AsyncCommand VideoCommand { get; }
        public AsyncCommand LikeCommand { get; }
        public AsyncCommand HideCommand { get; }
        public AsyncCommand ApplyCommand { get; }
        public AsyncCommand BookingCommand { get; }
        public ICommand UpgradeInsightsCommand { get; }

        public PropertyItemViewModel(
            SearchItemType type,
            PropertyModel property,
            Func<PropertyModel, Task> showBooking,
            Action<PropertyModel> updateProperty,
            Func<PropertyModel, Task> openProperty,
            bool isUpgradeInsightsEnabled,
            ICommand upgradeInsightsCommand
        ) : base()
        {
            Type = type;
            SearchItem = Property = property;
            this.showBooking = showBooking;
            this.updateProperty = updateProperty;
            this.openProperty = openProperty;

            // All six AsyncCommands share the base CanExecuteCommand predicate.
            // UpgradeInsightsCommand is taken as given rather than built here.
            TapCommand = new AsyncCommand(ExecuteTapCommand, CanExecuteCommand);
            VideoCommand = new AsyncCommand(ExecuteVideoCommand, CanExecuteCommand);
            LikeCommand = new AsyncCommand(ExecuteLikeCommand, CanExecuteCommand);
            HideCommand = new AsyncCommand(ExecuteHideCommand, CanExecuteCommand);
            ApplyCommand = new AsyncCommand(ExecuteApplyCommand, CanExecuteCommand);
            BookingCommand = new AsyncCommand(ExecuteBookingCommand, CanExecuteCommand);

            IsUpgradeInsightsEnabled = isUpgradeInsightsEnabled;
            UpgradeInsightsCommand = upgradeInsightsCommand;
        }

        /// <summary>
        /// Opens the property through the openProperty callback. Unlike Like, Hide and Booking, it
        /// does not check App.User.
        /// </summary>
        async Task ExecuteTapCommand()
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                await openProperty?.Invoke(Property);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Opens VideoTourLink in the platform's preferred browser mode. IsVideoVisible reports
        /// whether the link is non-empty, but this method opens it without checking.
        /// </summary>
        async Task ExecuteVideoCommand()
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                await Xamarin.Essentials.Browser.OpenAsync(VideoTourLink, Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Toggles the shortlist state. A missing user is logged as ArgumentNullException, and a
        /// guest is sent to account creation; in both cases the like is left unchanged.
        /// </summary>
        async Task ExecuteLikeCommand()
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                if (App.User == null)
                {
                    LoggerService.TrackError(new ArgumentNullException(nameof(App.User)));
                    return;
                }

                if (App.User.IsGuestUser())
                {
                    await UserService.Instance.CreateAccount();
                    return;
                }

                // Liked becomes Neutral and any other state becomes Liked, so Disliked also goes
                // to Liked. For example, two taps go Neutral → Liked → Neutral.
                LikeState = LikeState == LikeState.Liked ? LikeState.Neutral : LikeState.Liked;
                // The property is saved before the owner callback and the follow-up work, so
                // updateProperty already sees the new state.
                await App.PropertyService.SaveAndUpdateProperty(Property);
                UpdateProperty();

                // Liking shows a two-second toast and records an activity item. Unliking saves the
                // property again only when GetEnquiryOnProperty finds no enquiry for this ID.
                if (LikeState == LikeState.Liked)
                {
                    DialogService.ShowToast("Added property to Activity 'Shortlisted'", 2000, null, ToastPosition.Top);
                    await App.PropertyService.AddPropertyActivityItemAsync(Property);
                }
                else
                {
                    var enquiry = await App.EnquiryService.GetEnquiryOnProperty(Property.ID);
                    if (enquiry == null)
                        await App.PropertyService.SaveProperty(Property);
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Toggles the hidden state. A property already Deleted is restored through ShowProperty;
        /// otherwise HideProperty asks for confirmation and hides it. It runs the same null-user
        /// and guest checks as the like command.
        /// </summary>
        async Task ExecuteHideCommand()
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                if (App.User == null)
                {
                    LoggerService.TrackError(new ArgumentNullException(nameof(App.User)));
                    return;
                }

                if (App.User.IsGuestUser())
                {
                    await UserService.Instance.CreateAccount();
                    return;
                }

                if (Deleted)
                {
                    await ShowProperty();
                    return;
                }

                await HideProperty();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Restores a hidden property by clearing Deleted, resetting the like to Neutral and
        /// saving. Unlike HideProperty, it calls neither updateProperty nor the toast.
        /// </summary>
        async Task ShowProperty()
        {
            try
            {
                Deleted = false;

                LikeState = LikeState.Neutral;
                await App.PropertyService.SaveAndUpdateProperty(Property);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Marks the property Deleted and Disliked, saves it, tells the owner through
        /// updateProperty, then shows a toast. Errors are logged here, so ExecuteHideCommand's
        /// catch does not see them.
        /// </summary>
        async Task HideProperty()
        {
            try
            {
                // ConfirmHideProperty returns false on Cancel, which stops the hide below.
                if (!await ConfirmHideProperty()) return;

                Deleted = true;
                LikeState = LikeState.Disliked;
                await App.PropertyService.SaveAndUpdateProperty(Property);
                UpdateProperty(); 
                DialogService.ShowToast("Property Moved to Hidden", 2000, null, ToastPosition.Top);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Reloads the user first so ConfirmOnHideProperty is current. If the flag is off it
        /// returns true without a dialog. If the user confirms, the flag is cleared and saved so
        /// later hides skip the dialog. Any exception returns true, which lets the hide go ahead.
        /// </summary>
        async Task<bool> ConfirmHideProperty()
        {
            try
            {
                await UserService.Instance.ReloadUser();
                if (!App.User.ConfirmOnHideProperty) return true;

                var proceed = await DialogService.DisplayConfirm(
                    "Are you sure?", 
                    "If you hide this property, it won't show up in your search results", 
                    "I'm sure", 
                    "Cancel");

                if (!proceed) return false;

                App.User.ConfirmOnHideProperty = false;
                await UserService.Instance.SaveUser();
                return true;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
                return true;
            }
        }

        /// <summary>
        /// Passes the current model to the owner's updateProperty callback, logging any error it
        /// throws rather than rethrowing it.
        /// </summary>
        void UpdateProperty()
        {
            try
            {
                updateProperty?.Invoke(Property);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Runs the same null-user and guest checks as the like command, then awaits the booking
        /// callback through ShowBooking.
        /// </summary>
        async Task ExecuteBookingCommand()
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                if (App.User == null)
                {
                    LoggerService.TrackError(new ArgumentNullException(nameof(App.User)));
                    return;
                }

                if (App.User.IsGuestUser())
                {
                    await UserService.Instance.CreateAccount();
                    return;
                }

                await ShowBooking();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task ShowBooking()
        {
            try
            {
                await showBooking?.Invoke(Property);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Opens the apply link for this property's ID through TwoApplyService, with no user or
        /// visibility check.
        /// </summary>
        async Task ExecuteApplyCommand()
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                await TwoApplyService.OpenTwoApplyCustomLink(Property.ID);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Ignores a null model and, when a model is already held, any model with a different ID.
        /// For example, holding ID 42 and receiving ID 43 changes nothing. Otherwise both Property
        /// and SearchItem point at the new model.
        /// </summary>
        public void ReloadProperty(PropertyModel property)
        {
            if (property == null || (Property != null && Property.ID != property.ID)) return;
            SearchItem = Property = property;

            // Derived members read from Property on every get, so raising their names is enough
            // for bindings to pick up the new model's values.
            OnPropertyChanged(nameof(Images));
            OnPropertyChanged(nameof(LikeState));
            OnPropertyChanged(nameof(Deleted));
            OnPropertyChanged(nameof(IsVideoVisible));
            OnPropertyChanged(nameof(IsApplyVisible));
            OnPropertyChanged(nameof(Beds));
            OnPropertyChanged(nameof(Baths));
            OnPropertyChanged(nameof(Cars));
            OnPropertyChanged(nameof(DisplayPrice));
            OnPropertyChanged(nameof(VideoTourLink));
            OnPropertyChanged(nameof(Address));
            OnPropertyChanged(nameof(DisplayAvailableDate));
            OnPropertyChanged(nameof(BookInspection));
            OnPropertyChanged(nameof(InspectionsAvailable));
            OnPropertyChanged(nameof(RestrictedAccess));
            OnPropertyChanged(nameof(EarlyBirdListed));
            OnPropertyChanged(nameof(Status));

            OnPropertyChanged(nameof(InsightsInspectedVisible));
            OnPropertyChanged(nameof(InsightsAppliedVisible));
            OnPropertyChanged(nameof(PropertyInsightsVisible));
            OnPropertyChanged(nameof(InsightsInspected));
            OnPropertyChanged(nameof(InsightsApplied));


            OnPropertyChanged(nameof(IsUpgradeInsightsEnabled));
            OnPropertyChanged(nameof(UpgradeInsightsVisible));
        }
    }
}
