/*
 * Opens the store listing at the address in Localisation.PlayStoreURL through the platform's URI
 * handler, using the Xamarin.Forms dependency service.
 */
using System;
using CallaDex;
using RalreRel.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(RalreRel.Droid.Services.DeviceAppStoreManager))]
namespace RalreRel.Droid.Services
{
    public class DeviceAppStoreManager : IDeviceAppStoreManager
    {
        public void OpenCurrentAppOnAppStore()
        {
            Device.OpenUri(new Uri(Localisation.PlayStoreURL));
        }
    }
}
