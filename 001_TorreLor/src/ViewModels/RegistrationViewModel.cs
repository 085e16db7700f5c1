/*
 * Registration view model whose constructor sets up LoginCommand to navigate to the login page;
 * unlike the other view models here, a navigation exception is not caught and passes to the
 * command.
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
    public class RegistrationViewModel : BaseViewModel
    {
        public AsyncCommand LoginCommand { get; }
        public AsyncCommand RegistrationCommand { get; }

        public RegistrationViewModel()
        {
            LoginCommand = new AsyncCommand(ExecuteLoginCommand);
        }

        private async Task ExecuteLoginCommand()
        {
            await NavigationService.NavigateToLoginPage();
        }
    }
}
