/*
 * Backs a search-preferences form: bed and price ranges held as indices into Globals.CountOptions
 * and Globals.PriceOptions, four property-type toggles and a list of locations. LoadData reloads
 * the user through UserService and copies the stored preferences into these properties, mapping
 * each stored value to its option index. Each index setter raises a change for the matching range
 * text, which GetBedsRange or GetPriceRange rebuilds on read, treating the first and last index as
 * "Any". Commands toggle types, append a location and navigate to the property list or login page,
 * logging any exception through LoggerService instead of throwing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TorreLor.Model;
using TorreLor.Services;
using MvvmHelpers;
using MvvmHelpers.Commands;
using Xamarin.Essentials;

namespace TorreLor.ViewModels
{
    public class PreferencesViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts empty and is not filled by LoadData; entries come only from AddLocationCommand.
        /// </summary>
        public ObservableRangeCollection<string> Locations { get; set; } = new ObservableRangeCollection<string>();
        private int minBedsIndex;
        public int MinBedsIndex
        {
            // SetProperty raises PropertyChanged and runs the onChanged callback only when the
            // value differs, so BedsRange is re-announced only on a real index change.
            set => SetProperty(ref minBedsIndex, value, onChanged: RaiseBedsRangeChanged);
            get => minBedsIndex;
        }

        private int maxBedsIndex;
        public int MaxBedsIndex
        {
            set => SetProperty(ref maxBedsIndex, value, onChanged: RaiseBedsRangeChanged);
            get => maxBedsIndex;
        }

        /// <summary>
        /// Highest valid index, not a count: with six options this is 5, the index GetBedsRange
        /// treats as an open upper bound.
        /// </summary>
        public int CountOptionsCount => Globals.CountOptions.Count() - 1;
        /// <summary>
        /// Computed on every read; bindings learn of a change only through RaiseBedsRangeChanged.
        /// </summary>
        public string BedsRange => GetBedsRange();

        private int minPriceIndex;
        public int MinPriceIndex
        {
            set => SetProperty(ref minPriceIndex, value, onChanged: RaisePriceRangeChanged);
            get => minPriceIndex;
        }

        private int maxPriceIndex;
        public int MaxPriceIndex
        {
            set => SetProperty(ref maxPriceIndex, value, onChanged: RaisePriceRangeChanged);
            get => maxPriceIndex;
        }

        /// <summary>
        /// Last index of Globals.PriceOptions, used as the open upper bound for prices and as the
        /// fallback when a stored maximum price is not among the options.
        /// </summary>
        public int PriceOptionsCount => Globals.PriceOptions.Count() - 1;
        public string PriceRange => GetPriceRange();

        private bool isHouseSelected;
        public bool IsHouseSelected
        {
            set => SetProperty(ref isHouseSelected, value);
            get => isHouseSelected;
        }

        private bool isTownhouseSelected;
        public bool IsTownhouseSelected
        {
            set => SetProperty(ref isTownhouseSelected, value);
            get => isTownhouseSelected;
        }

        private bool isUnitSelected;
        public bool IsUnitSelected
        {
            set => SetProperty(ref isUnitSelected, value);
            get => isUnitSelected;
        }

        private bool isOtherSelected;
        public bool IsOtherSelected
        {
            set => SetProperty(ref isOtherSelected, value);
            get => isOtherSelected;
        }

        public AsyncCommand SearchCommand { get; }
        public Command AddLocationCommand { get; }
        public AsyncCommand LoginCommand { get; }
        public Command<PropertyCategory> SelectPropertyCategoryCommand { get; }

        public PreferencesViewModel()
        {
            SearchCommand = new AsyncCommand(ExecuteSearchCommand);
            LoginCommand = new AsyncCommand(ExecuteLoginCommand);
            AddLocationCommand = new Command(ExecuteAddLocationCommand);
            SelectPropertyCategoryCommand = new Command<PropertyCategory>(ExecuteSelectPropertyCategoryCommand);
        }

        public async Task LoadData()
        {
            try
            {
                // App.User is read only after ReloadUser has completed.
                await UserService.Instance.ReloadUser();
                var user = App.User;
                // With no user or no preferences the method returns early and leaves every current
                // value untouched.
                if (user == null || user.Preferences == null)
                {
                    return;
                }

                // Each assignment raises its range text change through the setter; a stored value
                // missing from the options maps to the open end, so an unknown minimum becomes
                // index 0 and an unknown maximum the last index, both shown as "Any".
                MinBedsIndex = GetMinBedIndex(user.Preferences.MinBeds);
                MaxBedsIndex = GetMaxBedIndex(user.Preferences.MaxBeds);
                MinPriceIndex = GetMinPriceIndex(user.Preferences.MinPrice);
                MaxPriceIndex = GetMaxPriceIndex(user.Preferences.MaxPrice);

                // A null type list counts as nothing selected, because the null-conditional call
                // yields null and falls back to false.
                IsHouseSelected = user.Preferences.PropertySearchTypes?.Any(x => x == PropertyCategory.House) ?? false;
                IsTownhouseSelected = user.Preferences.PropertySearchTypes?.Any(x => x == PropertyCategory.Townhouse) ?? false;
                IsUnitSelected = user.Preferences.PropertySearchTypes?.Any(x => x == PropertyCategory.Unit) ?? false;
                IsOtherSelected = user.Preferences.PropertySearchTypes?.Any(x => x == PropertyCategory.Other) ?? false;
            }
            catch (Exception e)
            {
                // Any failure, including one from ReloadUser, is logged rather than thrown;
                // properties set before the failure keep their new values.
                LoggerService.TrackError(e);
            }
        }
        private int GetMinPriceIndex(int minPrice)
        {
            // Array.IndexOf returns the first matching position or -1; -1 is replaced by 0 so the
            // lower bound falls back to "Any".
            var indexToPick = Array.IndexOf(Globals.PriceOptions, minPrice);
            if (indexToPick == -1)
            {
                indexToPick = 0;
            }
            return indexToPick;
        }
        private int GetMaxPriceIndex(int maxPrice)
        {
            var indexToPick = Array.IndexOf(Globals.PriceOptions, maxPrice);
            if (indexToPick == -1)
            {
                indexToPick = PriceOptionsCount;
            }
            return indexToPick;
        }
        private int GetMinBedIndex(int minBed)
        {
            var indexToPick = Array.IndexOf(Globals.CountOptions, minBed);
            if (indexToPick == -1)
            {
                indexToPick = 0;
            }
            return indexToPick;
        }
        private int GetMaxBedIndex(int maxBed)
        {
            var indexToPick = Array.IndexOf(Globals.CountOptions, maxBed);
            if (indexToPick == -1)
            {
                indexToPick = CountOptionsCount;
            }
            return indexToPick;
        }
        private void RaiseBedsRangeChanged() => OnPropertyChanged(nameof(BedsRange));
        private string GetBedsRange()
        {
            // Worked case with six options, last index 5: indices 0 and 5 return "Any" alone; 2
            // and 5 return option 2 as text followed by " - Any"; 0 and 3 return "Any - " then
            // option 3. The end indices show "Any" whatever value is stored there.
            var anyLabel = "Any";

            if (minBedsIndex == 0 && maxBedsIndex == CountOptionsCount)
            {
                return anyLabel;
            }
            var minValue = minBedsIndex == 0
                ? anyLabel
                : Globals.CountOptions[MinBedsIndex].ToString();

            var maxValue = maxBedsIndex == CountOptionsCount
                ? anyLabel
                : Globals.CountOptions[MaxBedsIndex].ToString();

            var value = minValue + " - " + maxValue;
            return value;
        }

        private void RaisePriceRangeChanged() => OnPropertyChanged(nameof(PriceRange));
        private string GetPriceRange()
        {
            var anyLabel = "Any";

            // Same rule as the bed range, applied to Globals.PriceOptions; values use default
            // integer ToString formatting, with no currency symbol or grouping separators.
            if (minPriceIndex == 0 && maxPriceIndex == PriceOptionsCount)
            {
                return anyLabel;
            }
            var minValue = minPriceIndex == 0
                ? anyLabel
                : Globals.PriceOptions[MinPriceIndex].ToString();

            var maxValue = maxPriceIndex == PriceOptionsCount
                ? anyLabel
                : Globals.PriceOptions[MaxPriceIndex].ToString();

            var value = minValue + " - " + maxValue;
            return value;
        }
        private async Task ExecuteSearchCommand()
        {
            try
            {
                await NavigationService.NavigateToPropertyListPage();
            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }
        }
        private void ExecuteAddLocationCommand()
        {
            try
            {
                // Adds the same fixed text on every call, so repeated taps add identical entries.
                Locations.Add("New Location");
            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }
        }
        private void ExecuteSelectPropertyCategoryCommand(PropertyCategory propertyCategory)
        {
            try
            {
                SelectPropertyType(propertyCategory);
            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }
        }
        private void SelectPropertyType(PropertyCategory propertyCategory)
        {
            // Each case flips one flag, so the same command both selects and deselects; a category
            // outside the four cases is ignored.
            switch (propertyCategory)
            {
                case PropertyCategory.House:
                    IsHouseSelected = !IsHouseSelected;
                    break;
                case PropertyCategory.Townhouse:
                    IsTownhouseSelected = !IsTownhouseSelected;
                    break;
                case PropertyCategory.Unit:
                    IsUnitSelected = !IsUnitSelected;
                    break;
                case PropertyCategory.Other:
                    IsOtherSelected = !IsOtherSelected;
                    break;
            }
        }
        private async Task ExecuteLoginCommand()
        {
            try
            {
                await NavigationService.NavigateToLoginPage();
            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }
        }
    }
}
