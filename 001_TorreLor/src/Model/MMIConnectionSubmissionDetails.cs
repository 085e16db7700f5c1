/*
 * Groups a submission's disconnection address with separate detail objects for electricity, gas
 * and bottled gas, any of which is null until assigned.
 */
namespace TorreLor.Model
{
    public class MMIConnectionSubmissionDetails
    {
        public MMIAddress DisconnectionAddress { get; set; }

        public MMIElectricitySubmissionDetails ElectricityDetails { get; set; }
        public MMIGasSubmissionDetails GasDetails { get; set; }
        public MMIBottledGasSubmissionDetails BottledGasDetails { get; set; }
    }
}
