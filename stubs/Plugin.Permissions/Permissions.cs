// Stands in for Plugin.Permissions 3.x: on this host every permission is granted (DESIGN.md); the permission answers the activity
// forwards are recorded in Stubs.Host.Recorder.PermissionResults.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using Stubs.Host;

namespace Plugin.Permissions.Abstractions
{
	public enum Permission { Unknown, Calendar, Location, Storage }

	public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }

	public interface IPermissions
	{
		Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
		Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
	}
}

namespace Plugin.Permissions
{
	public static class CrossPermissions
	{
		public static IPermissions Current => PermissionsImplementation.Current;
	}

	public class PermissionsImplementation : IPermissions
	{
		public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

		public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(PermissionStatus.Granted);

		public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
		{
			Recorder.Print("permissions granted: " + string.Join(", ", permissions));
			return Task.FromResult(permissions.Distinct().ToDictionary(p => p, p => PermissionStatus.Granted));
		}

		/// <summary>
		/// Here the answers are only recorded and printed. In the plugin they also complete the
		/// pending permission request.
		/// </summary>
		public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
		{
			Recorder.PermissionResults.Add((requestCode, permissions, grantResults));
			Recorder.Print($"permission result {requestCode}: {string.Join(", ", permissions.Zip(grantResults, (p, g) => p + "=" + g))}");
		}
	}
}
