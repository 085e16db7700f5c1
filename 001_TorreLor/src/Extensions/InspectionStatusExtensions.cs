namespace TorreLor.Extensions
{
    /// <summary>
    /// Groups an inspection status by the ranges of the InspectionStatus enum: enquired (below
    /// the 300s), invited (the interested codes before a booking), booked (ConfirmedWeb up to the
    /// inspected codes), attended (the inspected codes except a no-show) and missed (a no-show).
    /// Alerts, listing changes and the cancelled codes belong to none of them.
    /// </summary>
    public static class InspectionStatusExtensions
    {
        public static bool IsEnquired(this InspectionStatus status)
        {
            return status > InspectionStatus.None && status < InspectionStatus.NewInspection;
        }

        public static bool IsInvited(this InspectionStatus status)
        {
            return status >= InspectionStatus.NewInspection && status < InspectionStatus.ConfirmedWeb
                && status != InspectionStatus.CancelledInterested;
        }

        public static bool IsBooked(this InspectionStatus status)
        {
            return status >= InspectionStatus.ConfirmedWeb && status < InspectionStatus.InspectionOwnerQR;
        }

        public static bool IsAttended(this InspectionStatus status)
        {
            return status >= InspectionStatus.InspectionOwnerQR && status < InspectionStatus.AlertRunningLate
                && status != InspectionStatus.InspectionNoShow;
        }

        public static bool IsMissed(this InspectionStatus status)
        {
            return status == InspectionStatus.InspectionNoShow;
        }
    }
}
