/*
 * Lists the inspections booked for tomorrow and lets the user confirm or cancel each one.
 * LoadAsync fetches all inspections, keeps those that start tomorrow with a status in the booked
 * range, and replaces BookedInspections. Each command calls the inspection service, removes the
 * item on success and runs BuildHeaderCommand so the page can redraw its header. ProcessingConfirm
 * is a busy flag shared by both commands and checked by their can-execute predicates.
 * BuildHeaderCommand is assigned from outside and used without a null check, so it has to be set
 * before LoadAsync or either command runs.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using TorreLor.Model;
using TorreLor.Extensions;

namespace TorreLor.ViewModel.Inspections
{

    public class ConfirmBookedInspectionsViewModel : BaseNavigationPageViewModel
    {
        /// <summary>
        /// Busy flag that is set while a confirm or cancel is in flight; the can-execute predicates
        /// of both commands read it.
        /// </summary>
        private bool processingConfirm;

        #region Public Properties
        public bool ProcessingConfirm
        {
            get
            {
                return processingConfirm;
            }
            set
            {
                processingConfirm = value;
                NotifyPropertyChanged(nameof(ProcessingConfirm));
            }
        }

        private ObservableCollection<InspectionData> bookedInspections;

        public ObservableCollection<InspectionData> BookedInspections
        {
            get
            {
                return bookedInspections;
            }
            set
            {
                bookedInspections = value;
                NotifyPropertyChanged(nameof(BookedInspections));
            }
        }


        /// <summary>
        /// Midnight at the start of the next local day, whatever the time of the call; at 23:59 it
        /// still gives the following day at 00:00. LoadAsync filters on the same day.
        /// </summary>
        public DateTime TomorrowDate
        {
            get
            {
                var now = DateTime.Now;
                var today = now.Date;
                return today.AddDays(1);
            }
        }

        /// <summary>
        /// Each read of this property builds a new Command; its parameter is the inspection in the
        /// tapped row.
        /// </summary>
        public Command<InspectionData> ConfirmCommand
        {
            get
            {
                return new Command<InspectionData>(async inspData =>
                {
                    try
                    {
                        // Set before the service call, so the can-execute check refuses a second
                        // tap on this row or any other while the call runs.
                        ProcessingConfirm = true;

                        // The continuation runs on the page's thread. If the service call faults,
                        // the busy flag is cleared and the fault is rethrown, so the item stays.
                        await App.InspectionService.ConfirmInspection(inspData).ContinueWith(e =>
                        {
                            if (e.Status != TaskStatus.RanToCompletion)
                            {
                                ProcessingConfirm = false;
                                // Rethrows the fault, or a TaskCanceledException for a cancelled
                                // task, so Remove is skipped; the exception comes out through the
                                // await and the catch below logs it.
                                e.GetAwaiter().GetResult();
                            }

                            // Removing from the observable collection updates the bound list
                            // without replacing it.
                            BookedInspections.Remove(inspData);

                            ProcessingConfirm = false;

                            // The header is rebuilt after the item count has changed.
                            if (BuildHeaderCommand.CanExecute(null))
                            {
                                BuildHeaderCommand.Execute(null);
                            }
                        }, TaskScheduler.FromCurrentSynchronizationContext());

                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("ConfirmBookedInspectionsViewModel", "ConfirmCommand", ex);
                    }
                }, e => !ProcessingConfirm);
            }
        }

        public Command<InspectionData> CancelCommand
        {
            get
            {
                return new Command<InspectionData>(async inspData =>
                {
                    try
                    {
                        // Raised before the dialog opens, so both commands stay disabled while the
                        // question is on screen; answering No clears it again.
                        ProcessingConfirm = true;

                        var confirm = await Services.DialogService.DisplayConfirm("Please Confirm", "Are you sure you wish to cancel out of this " + Culture.Inspection.ToLower() + "?", "Yes", "No");
                        if (!confirm)
                        {
                            ProcessingConfirm = false;
                            return;
                        }

                        // Completion is handled the same way as in ConfirmCommand: a failed cancel
                        // leaves the item in the list and is logged.
                        await App.InspectionService.CancelInspection(inspData).ContinueWith(e =>
                        {
                            if (e.Status != TaskStatus.RanToCompletion)
                            {
                                ProcessingConfirm = false;
                                e.GetAwaiter().GetResult();
                            }

                            BookedInspections.Remove(inspData);

                            ProcessingConfirm = false;

                            if (BuildHeaderCommand.CanExecute(null))
                            {
                                BuildHeaderCommand.Execute(null);
                            }
                        }, TaskScheduler.FromCurrentSynchronizationContext());
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("ConfirmBookedInspectionsViewModel", "CancelCommand", ex);
                    }
                }, e => !ProcessingConfirm);
            }
        }

        private Command buildHeaderCommand;
        public Command BuildHeaderCommand
        {
            get => buildHeaderCommand;
            set
            {
                if (buildHeaderCommand != value)
                {
                    buildHeaderCommand = value;
                    NotifyPropertyChanged(nameof(BuildHeaderCommand));
                }
            }
        }

        #endregion

        public ConfirmBookedInspectionsViewModel(BindableObject page) : base(page)
        {
            // The collection exists before the page starts the background load, so bindings never
            // see null.
            BookedInspections = new ObservableCollection<InspectionData>();
        }

        /// <summary>
        /// Fetches inspections (GetInspections is passed false), keeps tomorrow's booked ones and
        /// rebuilds the header. If anything fails, the error is logged and the previous list stays
        /// in place.
        /// </summary>
        public async Task LoadAsync()
        {
            try
            {
                var inspections = await App.InspectionService.GetInspections(false);

                DateTime now = DateTime.Now;
                DateTime today = now.Date;
                var nextDay = today.AddDays(1);

                // Keeps an inspection when it starts on tomorrow's date and its status, compared
                // as an integer, is at least ConfirmedWeb and below Cancelled, with
                // ConfirmedSMSReply excluded. A status of Cancelled or higher is dropped, and so
                // is any status ordered before ConfirmedWeb.
                var u = (from item in inspections
                         select item
                         into i
                         where (i.InspDetail.StartDayTime.Date == nextDay) &&
                         ((int)i.InspDetail.EnquiryInspectionStatus >= (int)InspectionStatus.ConfirmedWeb && (int)i.InspDetail.EnquiryInspectionStatus < (int)InspectionStatus.Cancelled) &&
                         !(i.InspDetail.EnquiryInspectionStatus == InspectionStatus.ConfirmedSMSReply)
                         select i).ToList();

                if (u != null)
                {
                    // Replacing the whole collection raises the property change, so the list
                    // rebinds to the new set.
                    BookedInspections = new ObservableCollection<InspectionData>(u);
                }

                if (BuildHeaderCommand.CanExecute(null))
                {
                    BuildHeaderCommand.Execute(null);
                }

            }
            catch (Exception ex)
            {
                Logger.LogError("ConfirmBookedInspectionsViewModel", "LoadAsync", ex);
            }
        }
    }
}
