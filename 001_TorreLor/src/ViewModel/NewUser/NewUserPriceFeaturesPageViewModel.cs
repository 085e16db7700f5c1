/*
 * Holds the selected property features and the price range a new user picks, storing the range
 * both as prices and as indexes into Globals.PriceOptions. The features come either from
 * App.User.Preferences or from a list passed to the constructor. SetPrice must be called
 * separately to load the range. It snaps the user's stored prices to option values and writes the
 * snapped values back into App.User.Preferences.
 */
using System.Collections.Generic;
using System.Linq;

using TorreLor.Model;

namespace TorreLor.ViewModel.NewUser
{
    /// <summary>
    /// Displays the selected property features and the min and max price of a user's preferences.
    /// </summary>
    public class NewUserPriceFeaturesPageViewModel : BaseNavigationPageViewModel
    {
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

        List<PropertyFeature> selectedFeatureList;
        public List<PropertyFeature> SelectedFeatureList
        {
            get { return selectedFeatureList; }
            set
            {
                selectedFeatureList = value;
                NotifyPropertyChanged();
            }
        }

        int minPrice;
        public int MinPrice
        {
            get { return minPrice; }
            set
            {
                minPrice = value;
                NotifyPropertyChanged();
            }
        }

        int maxPrice;
        public int MaxPrice
        {
            get { return maxPrice; }
            set
            {
                maxPrice = value;
                NotifyPropertyChanged();
            }
        }

        int minPriceIndex;
        public int MinPriceIndex
        {
            get { return minPriceIndex; }
            set
            {
                minPriceIndex = value;
                NotifyPropertyChanged();
            }
        }

        int maxPriceIndex;
        public int MaxPriceIndex
        {
            get { return maxPriceIndex; }
            set
            {
                maxPriceIndex = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Index of the last price option, used by SetPrice as the default maximum index.
        /// </summary>
        public int PriceListCount
        {
            get { return Globals.PriceOptions.Length - 1; }
        }

        public string PriceFrequencyLong
        {
            get { return "Price range " + Culture.PriceFrequencyLong; }
        }

        public NewUserPriceFeaturesPageViewModel(Xamarin.Forms.BindableObject page) : base(page)
        {
            SelectedFeatureList = App.User.Preferences.PropertyFeatureList;
        }

        public NewUserPriceFeaturesPageViewModel(List<PropertyFeature> featureList, Xamarin.Forms.BindableObject page) : base(page)
        {
            SelectedFeatureList = featureList;
        }

        /// <summary>
        /// Starts from the full range, index 0 to the last index, and replaces an end only when its
        /// stored price is above zero.
        /// </summary>
        public void SetPrice()
        {
            MinPriceIndex = 0;
            MaxPriceIndex = PriceListCount;
            MinPrice = Globals.PriceOptions[MinPriceIndex];
            MaxPrice = Globals.PriceOptions[MaxPriceIndex];

            var priceMaxValue = Globals.PriceOptions.Last();
            if (App.User.Preferences.MinPrice > 0)
            {
                // Clamping to the last option guarantees that the loop below finds a match, at the
                // last index at the latest.
                if (App.User.Preferences.MinPrice > priceMaxValue)
                {
                    App.User.Preferences.MinPrice = priceMaxValue;
                }
                // Takes the first option not below the stored price. Example with options
                // {0,100,200,300}: a MinPrice of 150 gives index 2 and price 200, while 500 is
                // clamped to 300 and gives index 3.
                for (var i = 0; i < Globals.PriceOptions.Length; i++)
                {
                    if (App.User.Preferences.MinPrice <= Globals.PriceOptions[i])
                    {
                        MinPriceIndex = i;
                        MinPrice = Globals.PriceOptions[i];
                        // Writing the value back keeps the stored price equal to the option being
                        // displayed.
                        App.User.Preferences.MinPrice = Globals.PriceOptions[i];
                        break;
                    }
                }
            }

            // The maximum is snapped the same way, independently of the minimum.
            if (App.User.Preferences.MaxPrice > 0)
            {
                if (App.User.Preferences.MaxPrice > priceMaxValue)
                {
                    App.User.Preferences.MaxPrice = priceMaxValue;
                }
                for (var i = 0; i < Globals.PriceOptions.Length; i++)
                {
                    if (App.User.Preferences.MaxPrice <= Globals.PriceOptions[i])
                    {
                        MaxPriceIndex = i;
                        MaxPrice = Globals.PriceOptions[i];
                        App.User.Preferences.MaxPrice = Globals.PriceOptions[i];
                        break;
                    }
                }
            }
        }
    }
}
