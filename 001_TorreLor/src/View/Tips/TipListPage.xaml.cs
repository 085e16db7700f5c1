/*
 * Code-behind for a tip list. The constructor starts a background load from App.TipService, keeps
 * only Tip-type entries, adjusts the inspection wording for Scotland and New Zealand, and hands
 * the result to the view model. Selecting an item pushes a TipPage for it. A flag set on selection
 * and cleared in OnAppearing stops repeated taps from pushing several pages.
 */
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.Tips
{
    public partial class TipListPage : ContentPage
    {
        #region Variables
        private ViewModel.Tips.TipListPageViewModel vm;
        /// <summary>
        /// Set when navigation starts and cleared only in OnAppearing, so a second selection made
        /// before this page reappears is ignored.
        /// </summary>
        bool isNavigating;
        #endregion

        #region Initialization
        public TipListPage()
        {
            vm = new ViewModel.Tips.TipListPageViewModel(this);
            BindingContext = vm;
            InitializeComponent();
            PopulateTipList();
        }
        protected override void OnAppearing()
        {
            isNavigating = false;
            base.OnAppearing();
        }
        private void PopulateTipList()
        {
            vm.IsLoading = true;
            Task.Run(async () =>
            {
                var fromDB = await App.TipService.GetTips(false);
                // Filters the fetched list in place; the null-conditional skips this when the
                // service returned null.
                fromDB?.RemoveAll(t => t.Type != TipType.Tip);
                if (fromDB != null)
                {
                    if (PreferencesService.Country == Country.Scotland || PreferencesService.Country == Country.NewZealand)
                    {
                        // "inspection" is replaced before "inspect" so that the longer word does
                        // not become the inspect term followed by a stray "ion".
                        fromDB.ForEach(h => h.Headline = h.Headline.Replace("inspection", Culture.Inspection.ToLower()).Replace("inspect", Culture.Inspect.ToLower()));
                        fromDB.ForEach(d => d.Description = d.Description.Replace("inspection", Culture.Inspection.ToLower()).Replace("inspect", Culture.Inspect.ToLower()));
                    }
                    vm.TipList = fromDB;
                    vm.IsLoading = false;
                }
                else
                {
                    vm.IsLoading = false;
                }
            });
        }
        #endregion

        #region UI Events
        private async void TipListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return;
            }
            if (isNavigating)
            {
                return;
            }
            isNavigating = true;
            await NavigationService.NavigateTo(new TipPage((TipModel)e.SelectedItem), true);
            // Clearing the selection lets the same tip be chosen again after coming back.
            TipListView.SelectedItem = null;
        }
        #endregion
    }
}
