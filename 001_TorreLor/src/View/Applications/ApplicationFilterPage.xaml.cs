/*
 * Lets the user toggle status flags on an application filter by tapping frames, then hands the
 * filter to a caller-supplied command when Done is clicked. The constructor stores the filter and
 * command on the view model and binds the page to it. Each tap flips one boolean on the view
 * model's Filter and raises a change for Filter as a whole. Done passes that same Filter object to
 * the command.
 */
using System;
using Xamarin.Forms;

using TorreLor.ViewModel.Applications;
using TorreLor.Model;

namespace TorreLor.View.Applications
{
    public partial class ApplicationFilterPage : ContentPage
    {
        /// <summary>
        /// Shared by the constructor, every tap handler and the Done handler, so each one reads and
        /// changes the same Filter.
        /// </summary>
        ApplicationFilterPageViewModel vm;

        public ApplicationFilterPage(ApplicationFilterModel filter, Command<ApplicationFilterModel> onFilterSaved)
        {
            // The command and filter are set before BindingContext, so the XAML bindings see a
            // complete view model from the start.
            vm = new ApplicationFilterPageViewModel(this);
            vm.OnFilterSavedCommand = onFilterSaved; 
            vm.Filter = filter;
            this.BindingContext = vm;

            InitializeComponent();

            // This must run after InitializeComponent, because that call creates the named frames;
            // before it they are null.
            AddGestures();
        }

        void AddGestures()
        {
            #region status

            frShowUpdated.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => {
                    vm.Filter.ShowUpdated = !vm.Filter.ShowUpdated;
                    // The change is raised for the whole Filter, so bindings on Filter read the
                    // flipped flag again.
                    vm.NotifyPropertyChanged(nameof(vm.Filter));
                })
            });

            frShowCurrent.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => {
                    vm.Filter.ShowCurrent = !vm.Filter.ShowCurrent;
                    vm.NotifyPropertyChanged(nameof(vm.Filter));
                })
            });

            frShowInactive.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => {
                    vm.Filter.ShowInactive = !vm.Filter.ShowInactive;
                    vm.NotifyPropertyChanged(nameof(vm.Filter));
                })
            });

            frReceived.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => {
                    vm.Filter.ShowReceivedStatus = !vm.Filter.ShowReceivedStatus;
                    vm.NotifyPropertyChanged(nameof(vm.Filter));
                })
            });

            frProcessing.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => {
                    vm.Filter.ShowProcessingStatus = !vm.Filter.ShowProcessingStatus;
                    vm.NotifyPropertyChanged(nameof(vm.Filter));
                })
            });

            frPaid.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => {
                    vm.Filter.ShowPaidStatus = !vm.Filter.ShowPaidStatus;
                    vm.NotifyPropertyChanged(nameof(vm.Filter));
                })
            });

            frUnsucessful.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => {
                    vm.Filter.ShowUnsuccessfulStatus = !vm.Filter.ShowUnsuccessfulStatus;
                    vm.NotifyPropertyChanged(nameof(vm.Filter));
                })
            });

            frWithdrawn.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => {
                    vm.Filter.ShowWithdrawnStatus = !vm.Filter.ShowWithdrawnStatus;
                    vm.NotifyPropertyChanged(nameof(vm.Filter));
                })
            });
	        #endregion status
        }

        protected void btnDone_Clicked(object sender, EventArgs e)
        {
            // When CanExecute returns false, the Done click does nothing and the filter is not
            // passed on.
            if (vm.OnFilterSavedCommand.CanExecute(vm.Filter))
            {
                vm.OnFilterSavedCommand.Execute(vm.Filter);
            }
        }
    }
}
