/*
 * Holds a user's ID, name, email and mobile as strings, alongside a constant subscription key.
 */
namespace TorreLor.Model {
    public class QRModel {
        public const string QRSubscriptionKey = "YOUR_QR_SUBSCRIPTION_KEY";
        public string userID { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string email { get; set; }
        public string mobile { get; set; }
    }
}
