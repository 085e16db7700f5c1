/*
 * Plans on offer, grouped by connection type. Any list may be null, which the electricity plan's
 * NextPlan treats as empty.
 */
using System.Collections.Generic;

namespace TorreLor.Model
{
    public class MMIPlanList
    {
        public List<MMIElectricityPlan> Electricity { get; set; }
        public List<MMIGasPlan> Gas { get; set; }
        public List<MMIBottledGasPlan> BottledGas { get; set; }
    }
}
