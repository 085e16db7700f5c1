/*
 * Billing and marketing choices for a submission, with flags for joint responsibility, email
 * billing, marketing and the neutral option, plus an optional alternate billing address held as an
 * MMIAddress.
 */
namespace TorreLor.Model
{
    public class MMIBillingMarketingSubmissionDetails
    {
        public bool JointFinancialResponsibility { get; set; }

        public bool UseEmailBilling { get; set; }

        public bool UseAlternateBillingAddress { get; set; }

        public MMIAddress AlternateAddressDTO { get; set; }

        public bool EmailMarketing { get; set; }

        public bool GoNeutral { get; set; }

    }
}
