/*
 * Holds a new user's editable search preferences and converts them between a UserPreferencesModel
 * and bindable picker values. The constructor builds the min and max count option lists and the
 * move-in choices. SetPreferences then copies a model into the properties, and GetPreferences
 * writes the edited values back into that same model object and returns it. Both directions
 * replace a zero or inverted maximum with the last count option, which the max picker labels Any.
 * Both also force the car range to the full span when Culture.ShowParking is false.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.View;
using TorreLor.CustomRenderers;
using System.Runtime.CompilerServices;
using System.Linq;

namespace TorreLor.ViewModel.NewUser
{
    /// <summary>
    /// Displays the user preferences that are used to search results.
    /// </summary>
    public class NewUserPreferencesPageViewModel : BaseNavigationPageViewModel
    {
        /// <summary>
        /// Backing model shared by SetPreferences and GetPreferences. GetPreferences changes this
        /// instance instead of creating a new one, so SetPreferences must assign it first.
        /// </summary>
        UserPreferencesModel preferences;
        public UserPreferencesModel NewPreferences
        {
            get { return preferences; }
            set
            {
                preferences = value;
                NotifyPropertyChanged();
            }
        }

        bool isLoading;
        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                isLoading = value;
                NotifyPropertyChanged();
            }
        }


        /// <summary>
        /// Filled once by the constructor and not reassigned in this class, so it needs no change
        /// notification; UpdateMoveInWith searches it.
        /// </summary>
        public List<ViewWrapper<MoveInWith>> MoveInWithList { get; set; }
        ViewWrapper<MoveInWith> currentMoveInWith;
        public ViewWrapper<MoveInWith> CurrentMoveInWith
        {
            get { return currentMoveInWith; }
            set
            {
                currentMoveInWith = value;
                NotifyPropertyChanged();
            }
        }

        int minBeds;
        public int MinBeds
        {
            get { return minBeds; }
            set
            {
                // The equality check skips the notification when a picker writes back the same
                // value; the other min and max count setters do the same.
                if (minBeds != value)
                {
                    minBeds = value;
                    NotifyPropertyChanged();
                }
            }
        }

        int maxBeds;
        public int MaxBeds
        {
            get { return maxBeds; }
            set
            {
                if (maxBeds != value)
                {
                    maxBeds = value;
                    NotifyPropertyChanged();
                }
            }

        }

        int minBaths;
        public int MinBaths
        {
            get { return minBaths; }
            set
            {
                if (minBaths != value)
                {
                    minBaths = value;
                    NotifyPropertyChanged();
                }
            }
        }

        int maxBaths;
        public int MaxBaths
        {
            get { return maxBaths; }
            set
            {
                if (maxBaths != value)
                {
                    maxBaths = value;
                    NotifyPropertyChanged();
                }
            }
        }

        int minCars;
        public int MinCars
        {
            get { return minCars; }
            set
            {
                if (minCars != value)
                {
                    minCars = value;
                    NotifyPropertyChanged();
                }
            }
        }

        int maxCars;
        public int MaxCars
        {
            get { return maxCars; }
            set
            {
                if (maxCars != value)
                {
                    maxCars = value;
                    NotifyPropertyChanged();
                }
            }
        }

        string keywords;
        public string Keywords
        {
            get { return keywords; }
            set
            {
                keywords = value;
                NotifyPropertyChanged();
            }
        }

        string propertyFeaturesPhrase;
        public string PropertyFeaturesPhrase
        {
            get { return propertyFeaturesPhrase; }
            set
            {
                propertyFeaturesPhrase = value;
                NotifyPropertyChanged();
            }
        }

        List<PropertyFeature> propertyFeatures;
        public List<PropertyFeature> PropertyFeatures
        {
            get { return propertyFeatures; }
            set
            {
                propertyFeatures = value;
                NotifyPropertyChanged();
            }

        }

        List<PropertyCategory> propertySearchTypes;
        public List<PropertyCategory> PropertySearchTypes
        {
            get { return propertySearchTypes; }
            set
            {
                propertySearchTypes = value;
                NotifyPropertyChanged();
            }
        }

        List<string> minCountOptions;
        public List<string> MinCountOptions
        {
            get { return minCountOptions; }
            set
            {
                minCountOptions = value;
                NotifyPropertyChanged();
            }
        }

        List<string> maxCountOptions;
        public List<string> MaxCountOptions
        {
            get { return maxCountOptions; }
            set
            {
                maxCountOptions = value;
                NotifyPropertyChanged();
            }
        }

        Command<CustomPicker> focusPickerCommand;
        public Command<CustomPicker> FocusPickerCommand
        {
            get { return focusPickerCommand; }
            set
            {
                focusPickerCommand = value;
                NotifyPropertyChanged();
            }
        }

        public NewUserPreferencesPageViewModel(BindableObject page) : base(page)
        {
            // Both lists must exist before SetPreferences runs, because UpdateMoveInWith looks up
            // the current selection in MoveInWithList.
            PopulateCountOptionLists();
            PopulateMoveInWithList();
        }

        public void SetPreferences(UserPreferencesModel prefs)
        {
            // Assigns the field directly, so no NewPreferences change is raised; the object is
            // kept for GetPreferences to write into.
            preferences = prefs;
            PropertySearchTypes = prefs.PropertySearchTypes;
            PropertyFeatures = prefs.PropertyFeatureList;

            var maxCountOption = Globals.CountOptions.Last();

            MinBeds = prefs.MinBeds;
            // A maximum of zero or below the minimum becomes the last count option, which the max
            // picker shows as Any. Example: MinBeds 3 with MaxBeds 2 sets MaxBeds to the last
            // CountOptions value.
            MaxBeds = (prefs.MaxBeds == 0 || prefs.MaxBeds < MinBeds) ? maxCountOption : prefs.MaxBeds;
            MinBaths = prefs.MinBaths;
            MaxBaths = (prefs.MaxBaths == 0 || prefs.MaxBaths < MinBaths) ? maxCountOption : prefs.MaxBaths;

            // When parking is hidden, the stored car range is ignored and reset to the full span,
            // 0 up to the last count option.
            if (Culture.ShowParking)
            {
                MinCars = prefs.MinCars;
                MaxCars = (prefs.MaxCars == 0 || prefs.MaxCars < MinCars) ? maxCountOption : prefs.MaxCars;
            }
            else
            {
                MinCars = 0;
                MaxCars = maxCountOption;
            }

            Keywords = prefs.Keywords;

            UpdateMoveInWith();           
        }

        private void UpdateMoveInWith()
        {
            // Picks the wrapper whose Obj equals the model's value. With no match, or with a null
            // model through the null-conditional access, this yields null.
            CurrentMoveInWith = MoveInWithList.Where(moveInWithWrapper => moveInWithWrapper.Obj == preferences?.MoveInWith).FirstOrDefault();
        }

        /// <summary>
        /// Precondition: SetPreferences has been called and CurrentMoveInWith is non-null, because
        /// both preferences and CurrentMoveInWith.Obj are dereferenced here.
        /// </summary>
        public UserPreferencesModel GetPreferences()
        {
            preferences.PropertySearchTypes = PropertySearchTypes;

            var maxCountOption = Globals.CountOptions.Last();

            preferences.MinBeds = MinBeds;
            // Same normalisation as SetPreferences, applied again because the pickers may have
            // left a maximum below a newly raised minimum.
            preferences.MaxBeds = (MaxBeds == 0 || MaxBeds < MinBeds) ? maxCountOption : MaxBeds;
            preferences.MinBaths = MinBaths;
            preferences.MaxBaths = (MaxBaths == 0 || MaxBaths < MinBaths) ? maxCountOption : MaxBaths;

            if (Culture.ShowParking)
            {
                preferences.MinCars = MinCars;
                preferences.MaxCars = (MaxCars == 0 || MaxCars < MinCars) ? maxCountOption : MaxCars;
            }
            else
            {
                preferences.MinCars = 0;
                preferences.MaxCars = maxCountOption;
            }
            preferences.MoveInWith = CurrentMoveInWith.Obj;
            preferences.PropertyFeatureList = PropertyFeatures;
            preferences.Keywords = Keywords;

            return preferences;
        }

        void PopulateCountOptionLists()
        {
            var minCountOptionList = new List<string>();
            // The min list takes every entry but the last and shows the first as Any. The max list
            // takes every entry but the first and shows the last as Any, so each holds Length - 1
            // items. Example with a five-element array {0,1,2,3,4}: min is Any,1,2,3 and max is
            // 1,2,3,Any.
            for (var i = 0; i < Globals.CountOptions.Length - 1; i++)
            {
                var countOption = Globals.CountOptions[i];
                if (i == 0) minCountOptionList.Add("Any");
                else minCountOptionList.Add(countOption.ToString());
            }
            MinCountOptions = minCountOptionList;

            var maxCountOptionList = new List<string>();
            for (var i = 1; i < Globals.CountOptions.Length; i++)
            {
                if (i == (Globals.CountOptions.Length - 1)) maxCountOptionList.Add("Any");
                else maxCountOptionList.Add(Globals.CountOptions[i].ToString());
            }
            MaxCountOptions = maxCountOptionList;
        }

        void PopulateMoveInWithList()
        {
            // The order here sets the order in which the choices are shown; each display text
            // comes from GetDisplayString for that value.
            MoveInWithList = new List<ViewWrapper<MoveInWith>>
            {
                new ViewWrapper<MoveInWith>(obj: MoveInWith.Single, display: MoveInWith.Single.GetDisplayString()),
                new ViewWrapper<MoveInWith>(obj: MoveInWith.Couple, display: MoveInWith.Couple.GetDisplayString()),
                new ViewWrapper<MoveInWith>(obj: MoveInWith.Friends, display: MoveInWith.Friends.GetDisplayString()),
                new ViewWrapper<MoveInWith>(obj: MoveInWith.Family, display: MoveInWith.Family.GetDisplayString()),
            };
        }
    }
}
