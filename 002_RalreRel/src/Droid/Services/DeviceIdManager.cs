/*
 * Returns a per-installation identifier. The first call stores a new random GUID string in the
 * app's default shared preferences, and later calls return that stored value.
 */
using System;
using Android.Content;
using RalreRel.Services;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(RalreRel.Droid.Services.DeviceIdManager))]
namespace RalreRel.Droid.Services
{
    class DeviceIdManager : IDeviceIdManager
    {
        const string KeyUniqueId = "DeviceUniqueId";

        public string GetUniqueId()
        {
            var prefs = Android.Preferences.PreferenceManager
                .GetDefaultSharedPreferences(Android.App.Application.Context);

            var id = prefs.GetString(KeyUniqueId, string.Empty);
            // An empty string is the default for a missing key, so here it means no id has been
            // created yet.
            if (id.Length == 0)
            {
                id = Guid.NewGuid().ToString();
                var editor = prefs.Edit();
                editor.PutString(KeyUniqueId, id);
                // Apply writes in the background; the new id is returned immediately.
                editor.Apply();
            }
            return id;
        }
    }
}
