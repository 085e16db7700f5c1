/*
 * Shows a move-in's connections page, binding it to a view model that receives the page itself,
 * and keeps the move-in data so that Cancel can disable the log for that application and then
 * return to the root page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TorreLor.Model;
using TorreLor.Services;

namespace TorreLor.View.MoveIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveInServiceListPage : ContentPage
    {
        ViewModel.MoveIn.MoveInServiceListPageViewModel vm;

        MoveInData moveInData;
        public MoveInServiceListPage(MoveInData moveInData)
        {
            Title = "Connections";

            vm = new ViewModel.MoveIn.MoveInServiceListPageViewModel(this);
            BindingContext = vm;

            // Kept for the cancel handler, which reads ApplicationID from it, so a null argument
            // leads to an exception on Cancel.
            this.moveInData = moveInData;

            InitializeComponent();
        }

        async void btnCancel_Clicked(object sender, System.EventArgs e)
        {
            // The log is disabled and awaited before navigating, so the root page appears only
            // after that call completes.
            await App.MoveInPlanService.DisableLog(moveInData.ApplicationID);
            await  NavigationService.NavigateToRoot();
        }
    }
}
