/*
 * Summarises a request for display: the applicant's name, email, mobile and address, plus the
 * plans chosen.
 */
using System;
using System.Collections.Generic;

namespace TorreLor.Model
{
    public class MMIRequestSummary
    {
        public String FullName { get; set; }
        public String Email { get; set; }
        public String Mobile { get; set; }
        public String Address { get; set; }
        public List<MMISelectedPlan> SelectedPlans { get; set; }
    }
}
