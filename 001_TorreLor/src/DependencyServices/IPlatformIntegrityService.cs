/*
 * Asynchronously obtains a platform integrity token string for the given challenge.
 */
using System.Threading.Tasks;

namespace TorreLor.DependencyServices
{
    public interface IPlatformIntegrityService
    {
        Task<string> GetPlatformIntegrityToken(string challenge);
    }
}
