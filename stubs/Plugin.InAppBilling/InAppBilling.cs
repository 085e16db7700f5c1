// Stand-in for the Plugin.InAppBilling package (not served here): only the members the app calls.
// A store that always answers "not purchased": it connects, knows every product it is asked about (with no
// price), holds no purchases, and a purchase comes back as cancelled (null). Only a test's own call,
// InAppBillingImplementation.ApprovePurchases (internal, visible to TorreLor.Tests alone), makes it
// approve purchases; the app can reach no setting that does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

[assembly: InternalsVisibleTo("TorreLor.Tests")]

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        public static InAppBillingImplementation Current { get; } = new InAppBillingImplementation();
    }

    public sealed class InAppBillingImplementation
    {
        readonly object gate = new object();
        readonly List<InAppBillingPurchase> purchases = new List<InAppBillingPurchase>();
        bool approvePurchases;

        internal InAppBillingImplementation()
        {
        }

        /// <summary>
        /// For tests only: when true, PurchaseAsync records and returns a purchased item that stays
        /// owned until it is consumed; when false (the start), every purchase comes back cancelled.
        /// </summary>
        internal void ApprovePurchases(bool approve)
        {
            lock (gate)
            {
                approvePurchases = approve;
                if (!approve)
                    purchases.Clear();
            }
        }

        public Task<bool> ConnectAsync() => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            IEnumerable<InAppBillingProduct> products = (productIds ?? new string[0])
                .Where(id => !string.IsNullOrEmpty(id))
                .Distinct()
                .Select(id => new InAppBillingProduct { ProductId = id })
                .ToList();
            return Task.FromResult(products);
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            lock (gate)
            {
                IEnumerable<InAppBillingPurchase> owned = purchases.ToList();
                return Task.FromResult(owned);
            }
        }

        /// <summary>Null (the person cancelled) unless a test approved purchases.</summary>
        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType)
        {
            lock (gate)
            {
                if (!approvePurchases || string.IsNullOrEmpty(productId))
                    return Task.FromResult<InAppBillingPurchase>(null);

                var purchase = new InAppBillingPurchase
                {
                    ProductId = productId,
                    TransactionIdentifier = Guid.NewGuid().ToString("N"),
                    State = PurchaseState.Purchased
                };
                purchases.Add(purchase);
                return Task.FromResult(purchase);
            }
        }

        /// <summary>Removes the owned purchase; false when there is no such purchase.</summary>
        public Task<bool> ConsumePurchaseAsync(string productId, string transactionIdentifier)
        {
            lock (gate)
            {
                int removed = purchases.RemoveAll(p => p.ProductId == productId && p.TransactionIdentifier == transactionIdentifier);
                return Task.FromResult(removed > 0);
            }
        }
    }

    public enum ItemType
    {
        InAppPurchase
    }

    public enum PurchaseState
    {
        Purchased
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }

        public string TransactionIdentifier { get; set; }

        public PurchaseState State { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(string message) : base(message)
        {
        }
    }
}
