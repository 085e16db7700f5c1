/*
 * Holds the property and booking data for a booking summary view. GetAvailableTimesFromServer
 * fetches available times for the property and stores them, while Processing is a flag for the
 * view to bind to.
 */
using System;
using System.Threading.Tasks;
using TorreLor.Model;
using TorreLor.Services;

namespace TorreLor.ViewModel.ContentViews
{
    public class SummaryBookingViewViewModel : BaseViewModel
    {
        private bool processing = false;
        private PropertyModel property;
        private BookingResponse bookingResponse;

        public bool Processing
        {
            get { return processing; }
            set
            {
                processing = value;
                NotifyPropertyChanged("Processing");
            }
        }

        public PropertyModel Property
        {
            get { return property; }
            set
            {
                property = value;
                NotifyPropertyChanged("Property");
            }
        }

        public BookingResponse BookingResponse
        {
            get { return bookingResponse; }
            set
            {
                bookingResponse = value;
                NotifyPropertyChanged("BookingResponse");
            }
        }

        public SummaryBookingViewViewModel()
            : base()
        {
            // BookingResponse starts as an empty instance so bindings never read null before the
            // server answers.
            BookingResponse = new BookingResponse();
        }

        /// <summary>
        /// Property must be set first, because its ID is dereferenced. A null response returns
        /// false and keeps the previous BookingResponse, while any other response replaces it and
        /// returns true.
        /// </summary>
        public async Task<bool> GetAvailableTimesFromServer()
        {
            var response = await App.BookingService.GetTimes(Property.ID);

            if (response == null)
                return false;

            BookingResponse = response;
            return true;
        }
    }
}
