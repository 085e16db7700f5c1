/*
 * Holds the state for editing one suburb's search radius and turns raw radius values into display
 * text, in miles when Globals.APILocation is UK and in kilometres otherwise.
 */
using TorreLor.Model;
using System;
using System.Collections.Generic;
using TorreLor.View.Profile;
using TorreLor.Services;
using Xamarin.Forms;

namespace TorreLor.ViewModel.Profile
{
    class EditSuburbPageViewModel : BaseNavigationPageViewModel 
    {
        private bool isSaving;
        public bool IsSaving
        {
            get => isSaving;
            set
            {
                if (isSaving != value)
                {
                    isSaving = value;
                    NotifyPropertyChanged("IsSaving");
                }
            }
        }

        private SuburbModel suburb;


        public SuburbModel Suburb
        {
            get
            {
                return suburb;
            }
            set
            {
                suburb = value;
                NotifyPropertyChanged("Suburb");
            }
        }

        private double radius;
        public double Radius
        {
            get
            {
                return radius;
            }
            set
            {
                if (radius != value)
                {
                    // Only RadiusCulture and RadiusString are re-announced; both read Radius
                    // through RadiusInKm or RadiusInMiles.
                    radius = value;
                    NotifyPropertyChanged("Radius");
                    NotifyPropertyChanged("RadiusCulture");
                    NotifyPropertyChanged("RadiusString");
                }
            }
        }

        public double RadiusInKm => Math.Round(Radius / 1000, 1);

        /// <summary>
        /// 0.62137 converts kilometres to miles after the same division by 1000. A Radius of 3000
        /// gives 1864.11 / 1000 = 1.86411, shown as 1.9, while RadiusInKm gives 3.
        /// </summary>
        public double RadiusInMiles => Math.Round((Radius * 0.62137) / 1000, 1);


        public double RadiusCulture
        {
            get { return (Globals.APILocation == APILocation.UK) ? RadiusInMiles : RadiusInKm ; }
        }

        public string RadiusString
        {
            // double.ToString follows the current culture, so 1.9 may appear as "1,9 mi" on some
            // devices.
            get { return RadiusCulture.ToString() + " " + (Globals.APILocation == APILocation.UK ? "mi" : "km"); }
        }

        private double rawRadius;
        public double RawRadius
        {
            get
            {
                return rawRadius;
            }

            set
            {
                // There is no equality check, so every set raises NewRadiusString even when the
                // value is unchanged.
                this.rawRadius = value;
                this.NotifyPropertyChanged("NewRadiusString");
            }
        }

        /// <summary>
        /// Uses the same conversion as RadiusCulture but on RawRadius, with the unit text taken
        /// from Culture.Radius instead of a fixed "mi" or "km".
        /// </summary>
        public string NewRadiusString => (Globals.APILocation == APILocation.UK ? Math.Round((RawRadius * 0.62137)/1000, 1) : Math.Round(RawRadius / 1000, 1)).ToString() + " " + Culture.Radius;

        public string LocationName
        {
            get
            {
                // Falls back to the postcode when the name is null or empty, and to an empty
                // string when no suburb is set.
                if (Suburb != null)
                {
                    if (!string.IsNullOrEmpty(Suburb.SuburbName))
                        return Suburb.SuburbName;
                    return Suburb.Postcode;
                }
                return "";
            }
        }

        public bool SliderActivated { get; set; } 

        public bool SkipAddPage { get; set; } = false;

        public List<SuburbModel> CurrentSuburbs { get; set; }

        public EditSuburbPageViewModel(BindableObject page) : base(page)
        {
            SliderActivated = false;
        }
    }
}
