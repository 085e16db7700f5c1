/*
 * Loads the user's inspections once, in the background, for a summary page and exposes them for
 * binding. The constructor raises IsBusy and hands PopulateInspectionList to the thread pool
 * without awaiting it. That method fetches from App.InspectionService, keeps entries that start
 * today or later by UTC date and are not cancelled, sorts them by start time, and finally clears
 * IsBusy. Either IsListEmpty or a change notice for InspectionsList tells the view which outcome
 * to show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace TorreLor.ViewModel.Inspections
{
    using Model;
    using Services;

    public class InspectionSummaryPageViewModel : BaseNavigationPageViewModel
    {
        private List<InspectionData> inspectionsList;
        private bool isListEmpty;

        // UI paramters
        public string Inspection => Culture.Inspection;
        public bool IsListEmpty
        {
            get => this.isListEmpty;
            set
            {
                this.isListEmpty = value;
                this.NotifyPropertyChanged(nameof(IsListEmpty));
            }
        }

        // List of upcoming inspections
        public List<InspectionData> InspectionsList
        {
            get => this.inspectionsList;
            set
            {
                this.inspectionsList = value;
                this.NotifyPropertyChanged(nameof(InspectionsList));
            }
        }

        // Creates the view model and starts loading the inspections
        public InspectionSummaryPageViewModel(BindableObject page) : base(page)
        {
            IsBusy = true;
            // The task is discarded, so the constructor returns at once, and errors are caught and
            // logged inside PopulateInspectionList rather than surfacing here.
            _ = Task.Run(async () =>
            {
                await this.PopulateInspectionList().ConfigureAwait(false);
            });
        }

        private async Task PopulateInspectionList()
        {
            try
            {
                // On a missing service or a null result the method logs and returns without
                // setting IsListEmpty, so the view gets neither the list nor the empty message;
                // the finally block still clears IsBusy.
                if (App.InspectionService == null)
                {
                    LoggerService.TrackError(new ArgumentNullException(nameof(App.InspectionService)));
                    return;
                }

                var inspections = await App.InspectionService.GetInspections(false);

                if (inspections == null)
                {
                    LoggerService.TrackError(new ArgumentNullException(nameof(inspections)));
                    return;
                }

                //== Filter list to only contain upcoming inspections that are not cancelled
                this.inspectionsList = new List<InspectionData>();
                foreach (var item in inspections)
                {
                    // The comparison is on whole UTC dates, so an inspection earlier today, such
                    // as 8:00 UTC when it is now 14:00 UTC, still counts as upcoming.
                    if (item.InspDetail.StartDayTimeUTC.Date >= DateTime.UtcNow.Date)
                    {
                        if (item.InspDetail.IsCancelled == false)
                        {
                            this.inspectionsList.Add(item);
                        }
                    }
                }

                //== Show message if there isn't anything scheduled
                if (this.inspectionsList == null || this.inspectionsList.Count <= 0)
                {
                    // No InspectionsList notice is raised on this path, so the bound list keeps
                    // whatever it showed before.
                    IsListEmpty = true;
                    return;
                }

                // The list is filled and sorted on the backing field, and the view is told once it
                // is complete.
                this.inspectionsList.Sort((x, y) => x.InspDetail.StartDayTimeUTC.CompareTo(y.InspDetail.StartDayTimeUTC));
                this.NotifyPropertyChanged(nameof(InspectionsList));
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
