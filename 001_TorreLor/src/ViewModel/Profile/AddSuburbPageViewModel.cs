/*
 * Lets the user pick a suburb to add to a list the caller passes in, either from suggestions
 * loaded in the background for non-guest users or from address predictions fetched on search. Each
 * tapped item goes through ExecuteSuggestionCommand or ExecuteAddressCommand, which complete the
 * suburb's data through a service and hand it to AddSuburb. AddSuburb appends to the shared
 * currentSuburbs list and opens EditSuburbPage with the same list and callback. The loading and
 * refreshing flags, plus the two collections, decide whether the suggestions section is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorreLor.Extensions;
using TorreLor.ItemViewModels;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View.Profile;
using MvvmHelpers;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;

namespace TorreLor.ViewModel.Profile
{
    public class AddSuburbPageViewModel : BaseNavigationPageViewModel
    {
        private readonly Action callbackOnChanged;
        /// <summary>
        /// This is the caller's own list: AddSuburb appends to it, so the caller sees additions
        /// without a return value, and the same instance goes on to EditSuburbPage.
        /// </summary>
        private readonly List<SuburbModel> currentSuburbs;

        public bool IsNavigating
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public bool IsRefreshing
        {
            get => GetValue<bool>();
            set => SetValue(value, this.ReloadIsSuggestionsVisible);
        }

        public bool IsSuggestionsLoading
        {
            get => GetValue<bool>();
            set => SetValue(value, this.ReloadIsSuggestionsVisible);
        }

        public string AddressText
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        /// <summary>
        /// Recomputed on each read, but in this class it is re-announced only through
        /// ReloadIsSuggestionsVisible, which the IsRefreshing and IsSuggestionsLoading setters hand
        /// to SetValue. A search that returns results hides suggestions because Predictions is then
        /// non-empty.
        /// </summary>
        public bool IsSuggestionsVisible =>
            App.User.IsNotGuestUser() && Suggestions.IsNotEmpty() && Predictions.IsEmpty() && !IsSuggestionsLoading &&
            !IsRefreshing;

        public Command<SuburbItemViewModel> SuggestionCommand { get; }

        public ObservableRangeCollection<SuburbItemViewModel> Suggestions { get; } =
            new ObservableRangeCollection<SuburbItemViewModel>();

        public Command<SuburbItemViewModel> AddressCommand { get; }

        public Command SearchCommand { get; }

        public ObservableRangeCollection<SuburbItemViewModel> Predictions { get; } =
            new ObservableRangeCollection<SuburbItemViewModel>();

        public AddSuburbPageViewModel(BindableObject page, List<SuburbModel> currentSuburbs,
            Action callbackOnChanged = null) : base(page)
        {
            this.currentSuburbs = currentSuburbs;
            this.callbackOnChanged = callbackOnChanged;
            SuggestionCommand = new Command<SuburbItemViewModel>(ExecuteSuggestionCommand);
            AddressCommand = new Command<SuburbItemViewModel>(ExecuteAddressCommand);
            SearchCommand = new Command(ExecuteSearchCommand);
            // Started here and not awaited, so suggestions arrive after the page is built.
            LoadSuggestions();
        }

        private void LoadSuggestions()
        {
            // Guests get no suggestions, and IsSuggestionsLoading then stays false.
            if (App.User.IsGuestUser())
                return;

            Utils.SafeFireAndForget(LoadSuggestionsAsync(), ex =>
            {
                LoggerService.TrackError(ex);
            });
        }

        private async Task LoadSuggestionsAsync()
        {
            IsSuggestionsLoading = true;

            try
            {
                // A null result becomes an empty list, so ReplaceRange clears Suggestions rather
                // than throwing.
                var suggestions = await SuburbService.Instance.GetSuggestionsFromEnquiries(currentSuburbs) ?? new List<SuburbModel>();

                Suggestions.ReplaceRange(suggestions.Select(suburb => new SuburbItemViewModel(suburb, SuggestionCommand)).ToList());
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                // Reset only after ReplaceRange has run, so the IsSuggestionsVisible
                // re-announcement triggered here sees the new items.
                IsSuggestionsLoading = false;
            }
        }

        private async void ExecuteSearchCommand()
        {
            // This hides suggestions while the request runs; the finally resets it even when
            // GetPredictions throws.
            IsRefreshing = true;

            try
            {
                var predictions = await SuburbService.Instance.GetPredictions(AddressText) ?? new List<SuburbModel>();

                Predictions.ReplaceRange(predictions.Select(prediction => new SuburbItemViewModel(prediction, AddressCommand)).ToList());
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        private async void ExecuteSuggestionCommand(SuburbItemViewModel item)
        {
            // IsNavigating is shared with ExecuteAddressCommand, so a second tap on any item is
            // ignored while one is being added.
            if (IsNavigating)
                return;

            IsNavigating = true;

            try
            {
                // This return still runs the finally, so IsNavigating is cleared.
                if (item?.Suburb == null)
                    return;

                // Coordinates are filled in place on the same model before it reaches AddSuburb.
                await App.SuburbService.PopulateSuburbLatLong(item.Suburb);

                await AddSuburb(item.Suburb);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        private async void ExecuteAddressCommand(SuburbItemViewModel item)
        {
            if (IsNavigating)
                return;

            IsNavigating = true;

            try
            {
                if (item?.Suburb == null)
                    return;

                // The prediction is swapped for the suburb GetSuburb returns; if that is null,
                // AddSuburb does nothing.
                var suburb = await SuburbService.Instance.GetSuburb(item.Suburb);

                await AddSuburb(suburb);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                // The search text is cleared on success and failure alike.
                AddressText = string.Empty;
                IsNavigating = false;
            }
        }

        private async Task AddSuburb(SuburbModel suburb)
        {
            try
            {
                if (suburb == null)
                    return;

                // Zero counts as unset: it becomes 1600 when PreferencesService.Country is
                // Scotland and 3000 otherwise, while any other value is kept.
                if (suburb.Radius == 0)
                    suburb.Radius = PreferencesService.Country == Country.Scotland ? 1600 : 3000;

                // Added before navigating and without a duplicate check, so the edit page opens
                // with the suburb already in the list.
                currentSuburbs.Add(suburb);

                App.SuburbService.RemoveSuggestionFromEnquiries(suburb);

                await NavigationService.NavigateTo(new EditSuburbPage(suburb, currentSuburbs, true, callbackOnChanged), true);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        private void ReloadIsSuggestionsVisible()
            => NotifyPropertyChanged(nameof(IsSuggestionsVisible));
    }
}
