/*
 * Extends a booking request with the staff and prospect IDs of a routine inspection.
 */
namespace TorreLor.Model
{
    public class RoutineInspectionRequest : BookingRequest
    {
        public int StaffID { get; set; }

        public int ProspectID { get; set; }
    }
}
