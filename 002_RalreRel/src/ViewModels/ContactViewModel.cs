/*
 * Gives a contact screen the device's unique id, fetched from the dependency service's device id
 * manager anew on every read of the property.
 */
using RalreRel.Services;
using Xamarin.Forms;

namespace RalreRel.ViewModels
{
    public class ContactViewModel
    {
        public ContactViewModel()
        {
        }
        public string DeviceIdFormated
        {
            get
            {
                IDeviceIdManager deviceIdManager = DependencyService.Get<IDeviceIdManager>();
                return deviceIdManager.GetUniqueId();
            }
        }
    }
}
