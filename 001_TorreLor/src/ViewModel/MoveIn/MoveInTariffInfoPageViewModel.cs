/*
 * Holds the loading and bottled-gas flags for the move-in tariff page, plus a back-button command
 * assigned from outside.
 */
using Xamarin.Forms;

using TorreLor.Extensions;
using TorreLor.Model;

namespace TorreLor.ViewModel.MoveIn
{
    class MoveInTariffInfoPageViewModel : BaseNavigationPageViewModel
    {
        private bool isLoading;
        private bool isBottledGas;
        private Command page_OnBackClicked;

        /// <summary>
        /// Unlike the back command, this property and IsBottledGas notify on every assignment, even
        /// when the value is unchanged.
        /// </summary>
        public bool IsLoading
        {
            get => isLoading;
            set
            {
                isLoading = value;
                NotifyPropertyChanged(nameof(IsLoading));
            }
        }

        public bool IsBottledGas
        {
            get => isBottledGas;
            set
            {
                isBottledGas = value;
                NotifyPropertyChanged(nameof(IsBottledGas));
            }
        }

        /// <summary>
        /// Set by whoever shows the page; this class only stores and announces it and never runs
        /// it.
        /// </summary>
        public Command Page_OnBackClicked
        {
            get => page_OnBackClicked;
            set
            {
                if (page_OnBackClicked != value)
                {
                    page_OnBackClicked = value;
                    NotifyPropertyChanged(nameof(Page_OnBackClicked));
                }
            }
        }
        public MoveInTariffInfoPageViewModel(BindableObject page) : base(page)
        {
        }
    }
}
