/*
 * Move-in details for one property and applicant: ids, address, date, lease term, agent and secret
 * tokens, and lists of applications and enquiries.
 */
using System;
using System.Collections.Generic;

namespace TorreLor.Model
{
    public class MoveInData
    {
        /// <summary>
        /// Starts both lists empty so they are non-null after construction; the setters can still
        /// replace them with null.
        /// </summary>
        public MoveInData()
        {
            AppList = new List<ApplicationData>();
            EnqList = new List<EnquiryData>();
        }

        public int PropertyID { get; set; }

        public string Address { get; set; }

        public DateTime MoveInDate { get; set; }

        public string LeaseTerm { get; set; }

        public List<ApplicationData> AppList { get; set; }

        public List<EnquiryData> EnqList { get; set; }

        public bool IsApprovedApplicant { get; set; }

        public int ApplicationID { get; set; }

        public Guid AgentToken { get; set; }

        public string SourcePropertyToken { get; set; }

        public Guid SecretToken { get; set; }

        public int ProspectID { get; set; }
    }
}
