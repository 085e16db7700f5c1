/*
 * Gives a page two commands that go through NavigationService: one opens the menu page, the other
 * returns to the login page as a logout. Each handler catches any navigation exception, so the
 * command completes without error and the caught message is kept only in a local.
 */
using System;
using System.Threading.Tasks;
using TorreLor.Services;
using MvvmHelpers;
using MvvmHelpers.Commands;
using Xamarin.Forms;

namespace TorreLor.ViewModels
{
    public class ActivityViewModel : BaseViewModel
    {
        public AsyncCommand MenuCommand { get; }
        public AsyncCommand LogoutCommand { get; }

        public ActivityViewModel()
        {
            MenuCommand = new AsyncCommand(ExecuteMenuCommand);
            LogoutCommand = new AsyncCommand(ExecuteLogoutCommand);
        }
        private async Task ExecuteMenuCommand()
        {
            try
            {
               await NavigationService.NavigateToMenuPage();
            }
            catch (Exception ex)
            {
                var message = ex.Message;
            }
        }
        private async Task ExecuteLogoutCommand()
        {
            try
            {
                await NavigationService.NavigateToLoginPage();
            }
            catch (Exception ex)
            {
                var message = ex.Message;
            }
        }
    }
}
