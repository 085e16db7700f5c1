/*
 * Adds five booking and availability toggles to the base filter flags, and each starts true, so a
 * new filter shows all of these kinds.
 */
namespace TorreLor.Model
{
    public class EnquiryFilterModel : FilterModel
    {
        public bool ShowNoTimesAvailable { get; set; } = true;
        public bool ShowTimesAvailable { get; set; } = true;
        public bool ShowFutureBooking { get; set; } = true;
        public bool ShowPastBooking { get; set; } = true;
        public bool ShowCancelledBooking { get; set; } = true;
    }
}
