/*
 * Menu view model exposing a read-only BackCommand; its constructor performs no setup.
 */
using TorreLor.Services;
using MvvmHelpers;
using MvvmHelpers.Commands;

namespace TorreLor.ViewModels
{
    public class MenuViewModel : BaseViewModel
    {
        public AsyncCommand BackCommand { get; }
        public MenuViewModel()
        {
           
        }
    }
}
