/*
 * Carries the data sent when consent is submitted: the secret token, move-in and connection dates,
 * occupants, life-support answers, energisation, connection and billing sections, and the IP
 * address. In the shown code SubmitConsent sets IPAddress just before sending. After a successful
 * send, PrimaryOccupant and SecretToken go on to the connection summary page.
 */
using System;

namespace TorreLor.Model
{
    public class MMIRequestSubmission
    {
        public Guid SecretToken { get; set; }
        public MMIConnectionSource ConnectionSource { get; set; }
        public DateTime MoveInDate { get; set; }
        public DateTime ConnectionDate { get; set; }
        public MMIOccupant PrimaryOccupant { get; set; }
        public Boolean HasSecondaryOccupant { get; set; }
        public MMIOccupant SecondaryOccupant { get; set; }
        public Boolean LifeSupport { get; set; }
        public MMILifeSupportType LifeSupportType { get; set; }
        public Boolean MS { get; set; }
        public MMIEnergisationSubmissionDetails EnergisationDetails { get; set; }
        public MMIConnectionSubmissionDetails ConnectionDetails { get; set; }
        public MMIBillingMarketingSubmissionDetails BillingMarketing { get; set; }
        public String IPAddress { get; set; }
    }
}
