/*
 * Loads the user's enquiries and narrows them for display. GetEnquiries awaits EnquiryService,
 * replaces EnquiryList with a new collection, then calls FilterEnquiries. FilterEnquiries copies
 * EnquiryList, keeps only entries whose address matches FilterText, and then lets each Filter flag
 * that is off remove one group. The surviving entries become a new FilteredEnquiryList, assigned
 * through SetValue.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using Xamarin.Forms;

namespace TorreLor.ViewModel.ContentViews
{
    /// <summary>
    /// The user's enquiries, and the part of them that the search text and the filter leave.
    /// </summary>
    internal class EnquiryListViewViewModel : BaseViewModel
    {
        // Assigned by the view after its XAML has bound to it, so the change is raised.
        public Command RefreshEnquiriesCommand
        {
            get => GetValue<Command>();
            set => SetValue(value);
        }
        public Command<EnquiryData> UnsubEnquiryCommand { get; set; }

        public bool IsLoading
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public ObservableCollection<EnquiryData> EnquiryList { get; private set; } = new ObservableCollection<EnquiryData>();

        public ObservableCollection<EnquiryData> FilteredEnquiryList
        {
            get => GetValue<ObservableCollection<EnquiryData>>();
            set => SetValue(value);
        }

        public EnquiryFilterModel Filter { get; set; } = new EnquiryFilterModel();

        public string FilterText
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public async Task GetEnquiries(bool forceReload)
        {
            var enquiries = await EnquiryService.Instance.GetEnquiries(forceReload);
            // A null result from the service becomes an empty collection, so FilterEnquiries never
            // reads a null EnquiryList.
            EnquiryList = new ObservableCollection<EnquiryData>(enquiries ?? Enumerable.Empty<EnquiryData>());
            FilterEnquiries();
        }

        public void FilterEnquiries()
        {
            try
            {
                // Each step builds a new list from a copy, so EnquiryList itself is never reduced
                // by filtering.
                var result = EnquiryList.ToList();

                // The search text is matched case-insensitively against "StreetNo Street, Suburb",
                // so "12 high" matches number 12 on High St.
                if (FilterText.IsNotEmpty())
                    result = result.Where(x => (x.PropDetail?.StreetNo + " " + x.PropDetail?.Street + ", " + x.PropDetail?.Suburb)
                                                .ToLower().Contains(FilterText.ToLower())).ToList();

                // A null Filter falls back to a fresh EnquiryFilterModel, whose default flags
                // decide what is shown.
                var filter = Filter ?? new EnquiryFilterModel();
                // Flags that are on remove nothing, so an enquiry is kept only if it passes every
                // step for a flag that is off.
                if (!filter.ShowCurrent)
                    result = result.Where(x => x.EnqDetail?.ActiveState != ActiveState.Active).ToList();
                // An enquiry without EnqDetail has a null state, so this step drops it while the
                // ShowCurrent step keeps it.
                if (!filter.ShowInactive)
                    result = result.Where(x => x.EnqDetail?.ActiveState == ActiveState.Active).ToList();
                if (!filter.ShowUpdated)
                    result = result.Where(x => x.EnqDetail?.HasChanged != true).ToList();

                // An enquiry with no inspection is waiting for times or has times to pick from.
                if (!filter.ShowNoTimesAvailable)
                    result = result.Where(x => !IsWaitingForTimes(x)).ToList();
                // "Times available" means no inspection and not waiting for times, so only those
                // entries are removed here.
                if (!filter.ShowTimesAvailable)
                    result = result.Where(x => HasInspection(x) || IsWaitingForTimes(x)).ToList();
                // A future booking is an inspection that is not cancelled and starts at or after
                // the current UTC time; past bookings start before it.
                if (!filter.ShowFutureBooking)
                    result = result.Where(x => !HasInspection(x) || x.InspDetail.IsCancelled || x.InspDetail.StartDayTimeUTC < DateTime.UtcNow).ToList();
                if (!filter.ShowPastBooking)
                    result = result.Where(x => !HasInspection(x) || x.InspDetail.IsCancelled || x.InspDetail.StartDayTimeUTC >= DateTime.UtcNow).ToList();
                if (!filter.ShowCancelledBooking)
                    result = result.Where(x => !HasInspection(x) || !x.InspDetail.IsCancelled).ToList();

                FilteredEnquiryList = new ObservableCollection<EnquiryData>(result);
            }
            catch (Exception ex)
            {
                // On an error, FilteredEnquiryList keeps its previous contents.
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// An InspDetail with an ID of 0 or less counts as no inspection.
        /// </summary>
        static bool HasInspection(EnquiryData enquiry) => enquiry.InspDetail != null && enquiry.InspDetail.ID > 0;

        /// <summary>
        /// Waiting means no inspection and a status in the range from NoTimes up to, but not
        /// including, NewInspection, so this depends on the order of the enum values.
        /// </summary>
        static bool IsWaitingForTimes(EnquiryData enquiry) => !HasInspection(enquiry)
            && enquiry.EnqDetail != null && (int)enquiry.EnqDetail.InspectionStatusID >= (int)InspectionStatus.NoTimes
            && (int)enquiry.EnqDetail.InspectionStatusID < (int)InspectionStatus.NewInspection;
    }
}
