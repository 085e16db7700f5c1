/*
 * Lets the user switch individual enquiry filter options on and off, then hands the edited filter
 * back through a command supplied by the caller. The constructor wraps the given filter and
 * callback in a view model, binds the page to it, builds the XAML elements and then attaches a tap
 * handler to each option frame. Each tap flips one boolean on the view model's filter and raises a
 * change notification for Filter so the bound controls redraw. The Done button passes that same
 * filter to the caller's command.
 */
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.ViewModel.Inspections;
using System;
using Xamarin.Forms;

namespace TorreLor.View.Inspections
{
    public partial class EnquiryFilterPage : ContentPage
    {
        /// <summary>
        /// View model shared by the constructor, every tap handler and the Done handler; all of
        /// them read and change the same Filter through it.
        /// </summary>
        EnquiryFilterPageViewModel vm;
        public EnquiryFilterPage(EnquiryFilterModel filter, Command<EnquiryFilterModel> onFilterSaved)
        {
            vm = new EnquiryFilterPageViewModel(this);
            vm.Filter = filter;
            vm.OnFilterSavedCommand = onFilterSaved;
            // The binding context is set before InitializeComponent, so the bindings the XAML
            // creates already have the view model as their source.
            BindingContext = vm;

            // Creates the named elements such as lblInspectionTime and the option frames, so the
            // label text and AddGestures must come after this call.
            InitializeComponent();
            lblInspectionTime.Text = "I have booked a future " + Culture.Inspection.ToLower() + " time";
            AddGestures();
        }

        /// <summary>
        /// Adds one tap recognizer to each of the eight option frames, with each tap toggling
        /// exactly one filter flag.
        /// </summary>
        private void AddGestures()
        {
            try
            {
                #region Updated Gesture recognizer
                frShowUpdated.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        try
                        {
                            // Flips the flag in place, so a second tap restores the previous
                            // value.
                            vm.Filter.ShowUpdated = !vm.Filter.ShowUpdated;
                            // Announces the whole Filter as changed, so every binding that reads
                            // through Filter is refreshed, not only the flag that flipped.
                            vm.NotifyPropertyChanged("Filter");
                        }
                        catch (Exception ex)
                        {
                            // A failure is logged with the page type and the frame's name and goes
                            // no further, so a failed tap leaves the page open and usable.
                            Logger.LogError(GetType().Name, "frShowUpdated.GestureRecognizers Command", ex);
                        }
                    })
                });
                #endregion

                #region Current Gesture recognizer
                frShowCurrent.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        try
                        {
                            vm.Filter.ShowCurrent = !vm.Filter.ShowCurrent;
                            vm.NotifyPropertyChanged("Filter");
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(GetType().Name, "frShowCurrent.GestureRecognizers Command", ex);
                        }
                    })
                });
                #endregion

                #region Inactive Gesture recognizer
                frShowInactive.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        try
                        {
                            vm.Filter.ShowInactive = !vm.Filter.ShowInactive;
                            vm.NotifyPropertyChanged("Filter");
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(GetType().Name, "frShowInactive.GestureRecognizers Command", ex);
                        }
                    })
                });
                #endregion

                #region frWaiting Gesture recognizer
                frWaiting.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        try
                        {
                            // The frWaiting frame drives ShowNoTimesAvailable.
                            vm.Filter.ShowNoTimesAvailable = !vm.Filter.ShowNoTimesAvailable;
                            vm.NotifyPropertyChanged("Filter");
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(GetType().Name, "frWaiting.GestureRecognizers Command", ex);
                        }
                    })
                });
                #endregion

                #region frTimesAvailable Gesture recognizer
                frTimesAvailable.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        try
                        {
                            // ShowTimesAvailable is toggled on its own, independently of
                            // ShowNoTimesAvailable, so both, one or neither can be set.
                            vm.Filter.ShowTimesAvailable = !vm.Filter.ShowTimesAvailable;
                            vm.NotifyPropertyChanged("Filter");
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(GetType().Name, "frTimesAvailable.GestureRecognizers Command", ex);
                        }
                    })
                });
                #endregion

                #region Future Gesture recognizer
                frShowFuture.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        try
                        {
                            // The three booking flags (future, past, cancelled) are likewise
                            // independent toggles.
                            vm.Filter.ShowFutureBooking = !vm.Filter.ShowFutureBooking;
                            vm.NotifyPropertyChanged("Filter");
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(GetType().Name, "frShowFuture.GestureRecognizers Command", ex);
                        }
                    })
                });
                #endregion

                #region Past Gesture recognizer
                frShowPast.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        try
                        {
                            vm.Filter.ShowPastBooking = !vm.Filter.ShowPastBooking;
                            vm.NotifyPropertyChanged("Filter");
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(GetType().Name, "frShowPast.GestureRecognizers Command", ex);
                        }
                    })
                });
                #endregion

                #region Cancelled Gesture recognizer
                frShowCancelled.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        try
                        {
                            vm.Filter.ShowCancelledBooking = !vm.Filter.ShowCancelledBooking;
                            vm.NotifyPropertyChanged("Filter");
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(GetType().Name, "frShowCancelled.GestureRecognizers Command", ex);
                        }
                    })
                });
                #endregion
            }
            catch (Exception ex)
            {
                // If anything in the setup throws, such as a frame that is null, the recognizers
                // already added stay attached and the remaining frames get none.
                Logger.LogError(GetType().Name, "AddGestures", ex);
            }
        }

        /// <summary>
        /// Does not close the page itself; whatever happens after saving is left to the caller's
        /// command.
        /// </summary>
        protected void btnDone_Clicked(object sender, EventArgs e)
        {
            try
            {
                // If the command refuses the filter, the tap does nothing. A null command throws
                // here and is caught and logged below.
                if (vm.OnFilterSavedCommand.CanExecute(vm.Filter))
                {
                    vm.OnFilterSavedCommand.Execute(vm.Filter);
                }
            }
            catch (Exception ex)
            {
                // Errors from the caller's command also end up here, so the user sees nothing when
                // saving fails.
                Logger.LogError(GetType().Name, "btnDone_Clicked", ex);
            }
        }
    }
}
