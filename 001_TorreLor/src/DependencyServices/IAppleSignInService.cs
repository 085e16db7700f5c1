/*
 * Apple sign-in contract: an availability flag, a URL callback returning bool, a credential-state
 * lookup by user id, sign-in yielding a user model, and closing the browser.
 */
using System.Threading.Tasks;
using TorreLor.Model;

namespace TorreLor.DependencyServices
{
    public interface IAppleSignInService
    {
        bool IsAvailable { get; }

        bool Callback(string url);

        Task<AppleSignInCredentialState> GetCredentialStateAsync(string userId);

        Task<IdentityProviderUserModel> SignInAsync();

        void CloseBrowser();
    }
}
