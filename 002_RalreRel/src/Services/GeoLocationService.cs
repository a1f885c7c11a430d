/*
 * Wraps the cross-platform geolocator to give one-shot positions and, when wanted, a 15-second
 * polling loop that raises GpsStatusChanged only when location services switch between on and off.
 * SetEnableRefreshGPSStatus records whether polling is wanted and starts it if location permission
 * is already granted. GetCurrentLocation asks for permission and starts that polling if it is
 * wanted. It then returns a cached or fresh Position, or null with a toast on each failure. The
 * timer flags, the last seen status and IsBusy are shared by these paths on one instance.
 */
using System;
using Xamarin.Forms;
using CallaDex;
using Plugin.Permissions.Abstractions;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using System.Threading.Tasks;
using RalreRel.Helpers;
using RalreRel.WebRequest;

[assembly: Xamarin.Forms.Dependency(typeof(RalreRel.Services.GeoLocationService))]
namespace RalreRel.Services
{
    public class GeoLocationService
    {
        /// <summary>
        /// Null when the platform has no geolocator support, in which case IsGeolocationAvailable
        /// and IsGeolocationEnabled read false.
        /// </summary>
        private IGeolocator Locator;
        private readonly static TimeSpan DelayBetweenRefreshGPSStatus = new TimeSpan(0, 0, 15);
        /// <summary>
        /// Set to stop polling. The timer only sees it at its next tick, up to 15 seconds later,
        /// and then stops without raising an event.
        /// </summary>
        private bool CancelTimerRefreshGPSStatus;
        private bool IsTimerRunning;
        /// <summary>
        /// Starts false, so the first check that finds location enabled raises
        /// GpsStatusChanged(true).
        /// </summary>
        private bool LastGPSCheckStatus_WasEnabled;
        private bool IsRefreshGPSStatusEnabled;

        public bool IsBusy { get; private set; }

        public event GpsStatusChangedEventHandler GpsStatusChanged;

        public GeoLocationService()
        {
            IsBusy = false;
            CancelTimerRefreshGPSStatus = false;
            IsTimerRunning = false;
            LastGPSCheckStatus_WasEnabled = false;
            IsRefreshGPSStatusEnabled = false;
            if (CrossGeolocator.IsSupported)
            {
                Locator = CrossGeolocator.Current;
                // Accuracy in meters requested from the plugin.
                Locator.DesiredAccuracy = 500;
            }
            else
            {
                Locator = null;
            }
        }

        /// <summary>
        /// Resetting the cancel flag first means that a disable followed by an enable before the
        /// next tick keeps the running timer alive instead of stopping it. IsTimerRunning keeps a
        /// second timer from being started.
        /// </summary>
        private void StartRefreshGpsStatusTimerIFP()
        {
            CancelTimerRefreshGPSStatus = false;

            if (IsTimerRunning == false && IsGeolocationAvailable)
            {
                IsTimerRunning = true;
                // Device.StartTimer repeats while the callback returns true. The direct call after
                // it runs the first check at once instead of after 15 seconds.
                Device.StartTimer(DelayBetweenRefreshGPSStatus, OnTimerRefreshGPSStatus);
                OnTimerRefreshGPSStatus();
            }
        }

        /// <summary>
        /// Enabling starts polling only if permission is already granted, without asking for it.
        /// The stored flag lets GetCurrentLocation start polling after it has requested permission.
        /// Disabling only flags the running timer to stop.
        /// </summary>
        public async System.Threading.Tasks.Task SetEnableRefreshGPSStatus(bool parIsEnabled)
        {
            if (parIsEnabled)
            {
                var tmpPermMgr = DependencyService.Get<PermissionManager>();
                if (await tmpPermMgr.IsPermissionGranted(Permission.Location))
                {
                    StartRefreshGpsStatusTimerIFP();
                }
            }
            else
            {
                CancelTimerRefreshGPSStatus = true;
            }
            IsRefreshGPSStatusEnabled = parIsEnabled;
        }

        private bool OnTimerRefreshGPSStatus()
        {
            if (CancelTimerRefreshGPSStatus)
            {
                // The flags are reset here so that a later enable starts a new timer that does not
                // stop itself at once.
                CancelTimerRefreshGPSStatus = false;
                IsTimerRunning = false;
                return false;
            }
            // The status is read from the instance registered with DependencyService, while the
            // event is raised on this one.
            GeoLocationService tmpGeoLocationService = DependencyService.Get<GeoLocationService>();
            // Events fire only on a change: enabled after disabled raises true, and disabled after
            // enabled raises false. An unchanged state raises nothing.
            if (tmpGeoLocationService.IsGeolocationEnabled)
            {
                if (LastGPSCheckStatus_WasEnabled == false && GpsStatusChanged != null)
                    GpsStatusChanged(this, true);
            }
            else
            {
                if (LastGPSCheckStatus_WasEnabled && GpsStatusChanged != null)
                    GpsStatusChanged(this, false);
            }
            LastGPSCheckStatus_WasEnabled = tmpGeoLocationService.IsGeolocationEnabled;
            return true;
        }

        /// <summary>
        /// Checks run in this order: a call already in progress, permission (asked for here),
        /// availability, then enabled. Each failure returns null with a long toast, except the
        /// disabled case, which uses a short one. IsBusy is a plain flag that blocks reentry, and
        /// it is reset before each return below.
        /// </summary>
        public async System.Threading.Tasks.Task<Position> GetCurrentLocation()
        {
            if(IsBusy)
            {
                Console.WriteLine("GeoLocationService.GetCurrentLocation error, geolocation is already in progress");
                return null;
            }
            IToastManager tmpToastManager = DependencyService.Get<IToastManager>();
            if(await DependencyService.Get<PermissionManager>().RequestPermission_ReturnIsAllowed(Permission.Location) == false)
            {
                tmpToastManager.LongAlert(Localisation.GpsNotAvailable);
                return null;
            }

            if (IsRefreshGPSStatusEnabled)
            {
                StartRefreshGpsStatusTimerIFP();
            }

            if (IsGeolocationAvailable == false)
            {
                tmpToastManager.LongAlert(Localisation.GpsNotAvailable);
                return null;
            }
            if(IsGeolocationEnabled == false)
            {
                tmpToastManager.ShortAlert(Localisation.GpsNotEnabled);
                return null;
            }

            IsBusy = true;

            Position position = null;
            try 
            {
                if(Locator == null)
                {
                    Console.WriteLine("GeoLocationService.GetCurrentLocation error, geolocation is not supported");
                    IsBusy = false;
                    return null;
                }
                // A cached fix is returned at once, and only without one does the code wait for a
                // new reading.
                position = await Locator.GetLastKnownLocationAsync();
                if (position != null)
                {
                    //got cached location, no need to wait
                    IsBusy = false;
                    return position;
                }
                if(!Locator.IsGeolocationAvailable || !Locator.IsGeolocationEnabled)
                {
                    IsBusy = false;
                    return null;
                }
                // Waits up to 20 seconds with no cancellation token and asks for heading. An
                // exception lands in the catch, which leaves position null, so the method returns
                // null after the toast.
                position = await Locator.GetPositionAsync(TimeSpan.FromSeconds(20), null, true);
            }
            catch(Exception ex)
            {
                Console.WriteLine("GeoLocationService.GetCurrentLocation exception catched, message is {0}", ex.Message);
                tmpToastManager.LongAlert(Localisation.GpsErrorFindLocation);
            }

            if(position == null)
            {
                IsBusy = false;
                return null;
            }

            IsBusy = false; 
            return position;
        }

        public bool IsGeolocationAvailable
        {
            get => Locator != null && Locator.IsGeolocationAvailable;
        }

        public bool IsGeolocationEnabled
        {
            // Enabled implies available, so both must be true, and a missing locator gives false.
            get => Locator != null && Locator.IsGeolocationAvailable && Locator.IsGeolocationEnabled;
        }
    }
}
