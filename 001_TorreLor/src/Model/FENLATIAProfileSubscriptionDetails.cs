/*
 * Holds the display data for one subscription option: its type, title, list and reduced prices in
 * cents with their frequency text, its inclusions and its product name.
 */
namespace TorreLor.Model
{
	public class FENLATIAProfileSubscriptionDetails
	{
		public FENLATIAProfileSubscriptionType SubscriptionType { get; set; }
		public string Title { get; set; }
		public long PriceInCents { get; set; }
		public string PriceFrequency { get; set; }
        public bool PriceReduced { get; set; }
        public long ReducedPriceInCents { get; set; }
        public string ReducedPriceFrequency { get; set; }
        public FENLATIAProfileSubscriptionInclusions SubscriptionInclusions { get; set; }
        public string ProductName { get; set; }
	}
}
