/*
 * Holds a flat request submission. The second applicant's title, names, phone and birth date are
 * separate fields rather than an occupant object. Plan choices are keyed by connection type.
 * Disconnection, inspection, energisation and consent answers sit alongside billing options and
 * the IP address.
 */
using System;
using System.Collections.Generic;

namespace TorreLor.Model
{
    public class MMIRequestSubmissionOld
    {
        public DateTime ConnectionDate { get; set; }
        public Guid SecretToken { get; set; }
        public MMIOccupant PrimaryOccupant { get; set; }
        public Boolean HasSecondApplicant { get; set; }
        public MMITitle SecondApplicantTitle { get; set; }
        public string SecondApplicantFName { get; set; }
        public string SecondApplicantLName { get; set; }
        public string SecondApplicantPhone { get; set; }
        /// <summary>
        /// Nullable, so a birth date that is never set stays null rather than becoming
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? SecondaryApplicantDOB { get; set; }
        /// <summary>
        /// One int per connection type; dictionary keys are unique, so each connection type can
        /// carry only one selected plan.
        /// </summary>
        public Dictionary<MMIConnectionType, int> SelectedPlans { get; set; }
        /// <summary>
        /// Keyed the same way as SelectedPlans, holding one int per connection type.
        /// </summary>
        public Dictionary<MMIConnectionType, int> DisplayedStatementIDs { get; set; }
        public string ABN { get; set; }
        public Boolean UseEmailBilling { get; set; }
        public Boolean UseAlternateBillingAddress { get; set; }
        public MMIAddress AlternateAddressDTO { get; set; }
        public Boolean LifeSupport { get; set; }
        public MMILifeSupportType LifeSupportType { get; set; }
        public bool DisconnectionRequired { get; set; }
        /// <summary>
        /// Typed as an address object, unlike the individual disconnection address fields in
        /// Register.
        /// </summary>
        public MMIAddress DisconnectionAddress { get; set; }
        public List<MMIDisconnection> Disconnections { get; set; }
        public MMIInspectionAttendance InspectionAttendance { get; set; }
        public MMIKeyLocation KeyLocation { get; set; }
        public MMIAusgridInspectionTime AusgridInspectionTime { get; set; }
        public MMIEnergexInspectionWindow EnergexInspectionWindow { get; set; }
        public MMIEnergisationStatus EnergisationStatus { get; set; }
        public Boolean Renovations { get; set; }
        public Boolean MainSwitchOff { get; set; }
        public Boolean ConsentElec { get; set; }
        public Boolean ConsentGas { get; set; }
        public String IPAddress { get; set; }
    }
}
