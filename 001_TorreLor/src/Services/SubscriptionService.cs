/*
 * Keeps the membership tiers in memory. GetSubscriptionTypes loads them from the back end into
 * cardDetails, and GetSubscriptionCardDetails hands out that list without a network call. Callers
 * need to await GetSubscriptionTypes first. Before that, or when loading fails, the getter returns
 * the empty list or the last good result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorreLor.Model;

namespace TorreLor.Services
{
    /// <summary>
    /// Singleton holding the membership tiers, each with its inclusions, as the back end lists
    /// them through api/Subscription/GetSubscriptionTypes.
    /// </summary>
    public class SubscriptionService
    {
        private static SubscriptionService instance;
        /// <summary>
        /// Starts as an empty list, so the getter never yields null.
        /// </summary>
        private List<FENLATIAProfileSubscriptionTypeCardDetails> cardDetails = new List<FENLATIAProfileSubscriptionTypeCardDetails>();

        public static SubscriptionService Instance
        {
            get
            {
                return instance ?? (instance = new SubscriptionService());
            }
        }

        private SubscriptionService()
        {

        }

        public async Task GetSubscriptionTypes()
        {
            try
            {
                var result = await RemoteDataService.Instance.HttpGet<List<FENLATIAProfileSubscriptionTypeCardDetails>>("api/Subscription/GetSubscriptionTypes");
                // A null reply leaves the earlier list in place.
                if (result != null) cardDetails = result;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        public Task<IEnumerable<FENLATIAProfileSubscriptionTypeCardDetails>> GetSubscriptionCardDetails()
        {
            // AsEnumerable returns the same list typed as a sequence, so a later successful load
            // swaps in a new list without changing one already handed out.
            return Task.FromResult(cardDetails.AsEnumerable());
        }
    }
}
