/*
 * Shape of a previous request returned to a tenant so on-boarding can resume. MMIRequestRetrieval
 * extends MMIBaseRequest with an app token, a connection date, agency branding, promotional lines
 * and ConnectionDetails, which holds one retrieval object per fuel plus an energy message. Each
 * per-fuel object inherits an OfferPlans flag and a map of disconnection providers keyed by
 * integer id, and adds its own plan list. Electricity also carries energisation status and
 * distributor, and bottled gas carries its confirmation, compliance plate and bottle count.
 */
using System;
using System.Collections.Generic;

/*
* This model is for tenants that are retrieving a previous request
* to continue on the on-boarding process.
*/

namespace TorreLor.Model
{
    public class MMIRequestRetrieval: MMIBaseRequest
    {
        //App Token
        public Guid AppToken { get; set; }

        //Connection Date
        public DateTime ConnectionDate { get; set; }

        //Agency Info
        public string AgencyName { get; set; }
        public string AgencyLogoURL { get; set; }
        public List<string> PromotionalText { get; set; }

        /*
         * Connection Details
        * Electricity
        * Gas
        * Bottled Gas
         */
        public MMIConnectionRetrievalDetails ConnectionDetails { get; set; }
    }

    public class MMIConnectionRetrievalDetails
    {
        public MMIElectricityRetrievalDetails ElectricityDetails { get; set; }
        public MMIGasRetrievalDetails GasDetails { get; set; }
        public MMIBottledGasRetrievalDetails BottledGasDetails { get; set; }
        public string EnergyMessage { get; set; }
    }

    public abstract class MMIDefaultRetrievalDetails
    {
        public bool OfferPlans { get; set; }

        /// <summary>
        /// Maps integer keys to text; nothing here fills it, so it stays null until set.
        /// </summary>
        public Dictionary<int, string> DisconnectionProviders { get; set; }
    }

    public class MMIElectricityRetrievalDetails : MMIDefaultRetrievalDetails
    {
        public List<MMIElectricityPlan> Plans { get; set; }

        public MMIEnergisationStatus EnergisationStatus { get; set; }
        public MMIElectricityDistributor Distributor { get; set; }
    }

    public class MMIGasRetrievalDetails : MMIDefaultRetrievalDetails
    {
        public List<MMIGasPlan> Plans { get; set; }

    }

    public class MMIBottledGasRetrievalDetails : MMIDefaultRetrievalDetails
    {
        public List<MMIBottledGasPlan> Plans { get; set; }

        public bool ConfirmedBottledGas { get; set; }
        public string CompliancePlate { get; set; }
        public int NoOfGasBottles { get; set; }
    }
}
