/*
 * Property record for a request, with address parts, feature and fuel flags, status and
 * distributor enums, and timestamps. PostCode is text here, unlike the integer on MMIAddress.
 */
using System;

namespace TorreLor.Model
{
    public class MMIProperty
    {
        public string SourcePropertyToken { get; set; }


        public string StreetNo { get; set; }

        public string Street { get; set; }

        public string Suburb { get; set; }

        public MMIState State { get; set; }

        public string PostCode { get; set; }

        public bool Pool { get; set; }

        public bool Solar { get; set; }

        public bool Gas { get; set; }
        public bool BottledGas { get; set; }

        public MMIPropertyStatus Status { get; set; }

        public MMIEnergisationStatus EnergisationStatus { get; set; }

        public MMIElectricityDistributor ElectricityDistributor { get; set; }

        public MMIGasDistZone GasDistributor { get; set; }

        public DateTime DateAddedUTC { get; set; }

        public DateTime LastUpdatedUTC { get; set; }

        /// <summary>
        /// Joins the address parts with fixed separators whatever their values, so a null StreetNo
        /// leaves a leading space and empty parts leave bare commas.
        /// </summary>
        public override string ToString()
        {
            return
                $"{StreetNo} {Street}, {Suburb}, {State.ToString()}, {PostCode}";
        }
    }
}
