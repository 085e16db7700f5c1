/*
 * Checks and requests the post-notifications permission, each asynchronously returning a
 * Xamarin.Essentials PermissionStatus.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace TorreLor.DependencyServices
{
    public interface IPermissionsService
    {
        Task<PermissionStatus> CheckPostNotificationsPermissions();

        Task<PermissionStatus> RequestPostNotificationsPermissions();
    }
}
