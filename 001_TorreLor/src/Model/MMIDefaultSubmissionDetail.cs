/*
 * Per-fuel submission details share a base class that holds the plan choice and an optional
 * disconnection record. Electricity and gas each add a consent flag and the id of the statement
 * displayed. Bottled gas instead adds its compliance plate text and a bottle count.
 */
namespace TorreLor.Model
{
    public abstract class MMIDefaultSubmissionDetails
    {
        public bool SelectedPlan { get; set; }

        public int SelectedPlanID { get; set; }

        public bool DisconnectionRequired { get; set; }

        public MMIDisconnection Disconnection { get; set; }
    }

    public class MMIElectricitySubmissionDetails: MMIDefaultSubmissionDetails
    {
        public bool Consented { get; set; }

        public int DisplayedStatementID { get; set; }
    }

    public class MMIGasSubmissionDetails: MMIDefaultSubmissionDetails
    {
        public bool Consented { get; set; }

        public int DisplayedStatementID { get; set; }

    }

    public class MMIBottledGasSubmissionDetails : MMIDefaultSubmissionDetails
    {
        public string CompliancePlate { get; set; }

        public int NoOfGasBottles { get; set; }

    }
}
