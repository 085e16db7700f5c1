/*
 * Holds the property categories chosen on a screen, either tied to the user's saved preferences or
 * as a temporary selection the caller reads back. Only the preference-backed form saves.
 */
using TorreLor.Model;
using TorreLor.View;
using TorreLor.View.Profile;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorreLor.ViewModel.Profile
{
    class ChoosePropertyTypePageViewModel : BaseNavigationPageViewModel
    {
        private static PropertyCategory[] FullCategoryArray = (PropertyCategory[])Enum.GetValues(typeof(PropertyCategory));
        public List<PropertyCategory> SelectedPropertyCategoryList
        {
            get => selectedPropertyCategoryList;
            set
            {
                selectedPropertyCategoryList = value;
                NotifyPropertyChanged("SelectedPropertyCategoryList");
            }

        }

        /// <summary>
        /// True when the list came from the caller, in which case SavePropertyCategories writes
        /// nothing.
        /// </summary>
        private bool temporary;
        private List<PropertyCategory> selectedPropertyCategoryList;

       
        /// <summary>
        /// Leaves temporary false and the list null, so a later save stores whatever
        /// SelectedPropertyCategoryList holds at that time.
        /// </summary>
        public ChoosePropertyTypePageViewModel(BindableObject page) : base(page)
        {
          
        }
        public ChoosePropertyTypePageViewModel(UserModel currentUser, BindableObject page) : base(page)
        {
            temporary = false;
            // Takes the same List instance from preferences, not a copy, so in-place edits reach
            // App.User.Preferences before any save.
            this.SelectedPropertyCategoryList = App.User.Preferences.PropertySearchTypes;
        }

        public ChoosePropertyTypePageViewModel(List<PropertyCategory> propertyCategories, BindableObject page) : base(page)
        {
            temporary = true;
            this.SelectedPropertyCategoryList = propertyCategories;
        }

        public async Task SavePropertyCategories()
        {
            if (!temporary)
            {
                App.User.Preferences.PropertySearchTypes = this.SelectedPropertyCategoryList;
                await App.UserService.SaveUser();
            }
           
        }
        
      

    }

   
}
