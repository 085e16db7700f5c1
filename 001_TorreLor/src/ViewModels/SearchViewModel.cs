/*
 * Provides the page with a menu command and a logout command: the first awaits navigation to the
 * menu page, the second awaits navigation to the login page, both through NavigationService. A
 * thrown exception is caught in each handler and only its message is taken into a local, so
 * failures stay silent to callers.
 */
using System;
using System.Threading.Tasks;
using TorreLor.Services;
using MvvmHelpers;
using MvvmHelpers.Commands;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreLor.ViewModels
{
    public class SearchViewModel : BaseViewModel
    {
        public AsyncCommand MenuCommand { get; }
        public AsyncCommand LogoutCommand { get; }

        public SearchViewModel()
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
