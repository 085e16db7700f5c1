/*
 * Checks and requests runtime permissions through the Permissions plugin, returning a single
 * PermissionStatus. CheckRequestPermission handles one permission, first showing an explanatory
 * alert on Android when the plugin says a rationale should be shown; CheckRequestPermissions
 * requests only the ungranted members of a list in one call; CheckPermissions only checks and
 * never prompts. Every method logs exceptions and reports Denied.
 */
using TorreLor.Extensions;
using TorreLor.Services;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorreLor.Helpers.Permissions
{
    public class PermissionChecker
    {
        public static async Task<PermissionStatus> CheckRequestPermission(Permission permission)
        {
            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
                if (status != PermissionStatus.Granted)
                {
                    if (DeviceInfoService.IsAndroid)
                    {
                        // The alert is awaited, so the system prompt below appears only after the
                        // user dismisses it.
                        if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(permission))
                        {
                            await DialogService.DisplayAlert("Need " + permission.ToString() + " Access",
                                "TenantApp requires access to your " + permission.ToString() + " to proceed.You can enable this permission in your settings", "OK");
                        }
                    }

                    var results = await CrossPermissions.Current.RequestPermissionsAsync(permission);

                    // If the result map lacks the permission, the status from the initial check is
                    // returned unchanged.
                    if (results.ContainsKey(permission))
                    {
                        status = results[permission];
                    }
                }

                return status;
            }
            catch (Exception ex)
            {
                Logger.LogError("PermissionChecher", "CheckRequestPermission", ex);
                return PermissionStatus.Denied;
            }
        }

        public static async Task<PermissionStatus> CheckRequestPermissions(List<Permission> permissions)
        {
            try
            {
                var status = PermissionStatus.Denied;
                var needPermissions = new List<Permission>();

                foreach (var permission in permissions)
                {
                    // Each pass overwrites status, so after the loop it holds the last
                    // permission's check result.
                    status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
                    if (status != PermissionStatus.Granted)
                    {
                        needPermissions.Add(permission);
                    }
                }

                if (needPermissions.Count > 0)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(needPermissions.ToArray());
                    if (results != null)
                    {
                        foreach (var pmt in needPermissions)
                        {
                            // Any requested permission that comes back non-granted returns Denied
                            // at once, while one missing from the results counts as granted, e.g.
                            // requesting Camera and Location with results {Camera: Granted} gives
                            // Granted.
                            if (results.ContainsKey(pmt) && results[pmt] != PermissionStatus.Granted)
                                return PermissionStatus.Denied;

                            status = PermissionStatus.Granted;
                        }
                    }
                }
                else
                {
                    // An empty list also lands here, so no permissions means Granted.
                    return PermissionStatus.Granted;
                }

                // If results was null, status is still the last check result from the first loop.
                return status;
            }
            catch (Exception ex)
            {
                Logger.LogError("PermissionChecher", "CheckRequestPermissions", ex);
                return PermissionStatus.Denied;
            }
        }

        public static async Task<PermissionStatus> CheckPermissions(List<Permission> permissions)
        {
            try
            {
                var status = PermissionStatus.Denied;
                var needPermissions = new List<Permission>();

                foreach (var permission in permissions)
                {
                    status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
                    if (status != PermissionStatus.Granted)
                    {
                        return PermissionStatus.Denied;
                    }
                    else
                    {
                        status = PermissionStatus.Granted;
                    }
                }

                // Granted only when every permission was granted; an empty list skips the loop and
                // returns Denied, unlike CheckRequestPermissions, which returns Granted.
                return status;
            }
            catch (Exception ex)
            {
                Logger.LogError("PermissionChecher", "CheckPermissions", ex);
                return PermissionStatus.Denied;
            }
        }
    }
}
