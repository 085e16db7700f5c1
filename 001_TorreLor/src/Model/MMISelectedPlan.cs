/*
 * One chosen plan: its connection type, provider name, logo URL and an optional connection date.
 */
using System;

namespace TorreLor.Model
{
    public class MMISelectedPlan
    {
        public MMIConnectionType ConnectionType { get; set; }
        public string ProviderName { get; set; }
        public DateTime? ConnectionDate { get; set; }
        public string LogoURL { get; set; }
    }
}
