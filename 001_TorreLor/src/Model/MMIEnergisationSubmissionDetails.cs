/*
 * Answers gathered for energising the supply: inspection attendance, key location,
 * distributor-specific inspection window and time choices, flags for the main switch, renovations
 * and recent disconnection, and the consumer's energisation status.
 */
namespace TorreLor.Model
{
    public class MMIEnergisationSubmissionDetails
    {
        public MMIInspectionAttendance InspectionAttendance { get; set; }
        public MMIKeyLocation KeyLocation { get; set; }

        public MMIEnergexInspectionWindow EnergexInspectionWindow { get; set; }
        public bool MainSwitchOff { get; set; }
        public bool Renovations { get; set; }
        public bool ElectricityDisconnect12Months { get; set; }
        public MMIAusgridInspectionTime AusgridInspectionTime { get; set; }

        public MMIConsumerEnergisationStatus ConsumerEnergisationStatus { get; set; }

    }
}
