/*
 * Answers whether a runtime permission is granted, and prompts for it only when it is not.
 */
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

[assembly: Xamarin.Forms.Dependency(typeof(RalreRel.Services.PermissionManager))]
namespace RalreRel.Services
{
    /// <summary>
    /// Checks or asks for a runtime permission through Plugin.Permissions.
    /// </summary>
    public class PermissionManager
    {
        public async Task<bool> IsPermissionGranted(Permission parPermission)
        {
            // Any status other than Granted, such as denied or unknown, counts as not granted.
            return await CrossPermissions.Current.CheckPermissionStatusAsync(parPermission) == PermissionStatus.Granted;
        }

        public async Task<bool> RequestPermission_ReturnIsAllowed(Permission parPermission)
        {
            if (await IsPermissionGranted(parPermission))
                return true;

            var results = await CrossPermissions.Current.RequestPermissionsAsync(parPermission);
            // A permission missing from the results counts as refused.
            return results.TryGetValue(parPermission, out PermissionStatus status) && status == PermissionStatus.Granted;
        }
    }
}
