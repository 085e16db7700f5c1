/*
 * Code-behind that builds its view model with a reference to the page and uses it as the binding
 * context. Each time the page appears, it runs the view model's refresh command.
 */
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.Search
{
    public partial class HiddenPropertyListPage : ContentPage
    {
        #region Variables
        private readonly ViewModel.Search.HiddenPropertyListPageViewModel vm;
        #endregion

        #region Initialization
        public HiddenPropertyListPage()
        {
            BindingContext = vm = new ViewModel.Search.HiddenPropertyListPageViewModel(this);
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This runs on every appearance, not just the first one.
            vm.RefreshCommand.Execute(null);
        }
        #endregion
    }
}
