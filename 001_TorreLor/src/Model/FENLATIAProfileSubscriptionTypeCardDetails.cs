/*
 * Pairs one subscription's details with the list of its inclusion entries, so both can be passed
 * around as a single card value.
 */
using System.Collections.Generic;

namespace TorreLor.Model
{
    public class FENLATIAProfileSubscriptionTypeCardDetails
    {
        public FENLATIAProfileSubscriptionDetails SubscriptionDetails { get; set; }
        public List<FENLATIAProfileSubscriptionInclusionDetails> InclusionsDetails { get; set; }

        /// <summary>
        /// Stores both arguments by reference, without null checks or copying.
        /// </summary>
        public FENLATIAProfileSubscriptionTypeCardDetails(FENLATIAProfileSubscriptionDetails subscriptionDetails, List<FENLATIAProfileSubscriptionInclusionDetails> inclusionsDetails)
        {
            SubscriptionDetails = subscriptionDetails;
            InclusionsDetails = inclusionsDetails;
        }
    }
}
