// Stand-in for the Plugin.Fingerprint package (not served here): only the members the app calls.
// This machine has no fingerprint sensor: availability is NoSensor and an authentication request is
// answered as not authenticated (NotAvailable).
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static FingerprintImplementation Current { get; } = new FingerprintImplementation();
    }

    public sealed class FingerprintImplementation
    {
        internal FingerprintImplementation()
        {
        }

        /// <summary>
        /// The argument is ignored; the real plugin checks the device's sensor instead of giving a
        /// fixed answer.
        /// </summary>
        public Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication) =>
            Task.FromResult(FingerprintAvailability.NoSensor);

        /// <summary>
        /// Shows no dialog and ignores the configuration, unlike the real plugin, which prompts the
        /// person.
        /// </summary>
        public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig) =>
            Task.FromResult(new FingerprintAuthenticationResult
            {
                Authenticated = false,
                Status = FingerprintAuthenticationResultStatus.NotAvailable
            });
    }
}

namespace Plugin.Fingerprint.Abstractions
{
    public enum FingerprintAvailability
    {
        Available,
        NoSensor
    }

    public enum FingerprintAuthenticationResultStatus
    {
        NotAvailable,
        TooManyAttempts
    }

    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }

        public string Reason { get; }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated { get; set; }

        public FingerprintAuthenticationResultStatus Status { get; set; }
    }
}
