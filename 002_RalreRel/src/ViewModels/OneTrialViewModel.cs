/*
 * Holds one trial for an expandable list row and drives its notification, calendar and map
 * buttons. The constructor decides from the time left before the start whether the notification
 * button shows. Two setters swap button icons and raise change events for bindings. LoadMapIFN
 * fetches the route on demand through MapLoaderManager and keeps the last HTTP result, so that
 * only timeouts are retried. It shows a toast whenever that result is not a success.
 */
using System;
using System.Net;
using System.Threading.Tasks;

using Mapsui.Geometries;
using Xamarin.Forms;

using CallaDex;

using RalreRel.Models;
using RalreRel.Services;
using RalreRel.Helpers;
using RalreRel.Views;


namespace RalreRel.ViewModels
{
    public class OneTrialViewModel: ExpandableViewModel, IMapRouteViewModel
    {
        /// <summary>
        /// In each icon pair, the first icon is shown in the default state and the second once the
        /// matching flag is set.
        /// </summary>
        private const string TextureBeNoticed = "Bell.png";
        private const string TextureStopBeNoticed = "BellCrossed.png";
        public string TextureBeNoticedButton { get; private set; } = TextureBeNoticed;

        private const string TextureAddToCalendar = "Plus.png";
        private const string TextureRemoveFromCalendar = "Minus.png";
        public string TextureAddToCalendarButton { get; private set; } = TextureAddToCalendar;

        public OneTrial Trial;

        bool InternalCanShowBeNoticedButton;
        bool InternalIsRegisteredToBeNoticed;
        bool InternalIsAlreadyAddedToCalendar;

        /// <summary>
        /// Holds the result of the last route download. Unused marks that no download was made yet,
        /// and LoadMapIFN treats it as a reason to request.
        /// </summary>
        HttpStatusCode LastTrialRouteRequestResult;

        public LineString RoutePath { get; private set; }

        public OneTrialViewModel(OneTrial parValue, DateTime parDateStartCompet)
        {
            Trial = parValue;
            InternalCanShowBeNoticedButton  = true;
            InternalIsRegisteredToBeNoticed = false;
            InternalIsAlreadyAddedToCalendar = false;

            LastTrialRouteRequestResult = HttpStatusCode.Unused;

            DateTime _referenceHour = parDateStartCompet;

            // The trial's own start hour takes precedence over the competition start when it is
            // set.
            if (parValue.trial_start_hour != null)
                _referenceHour = (DateTime)parValue.trial_start_hour;

            // TimeSpan.Days counts whole days, so the button shows only when the start is two or
            // more full days after the current UTC time. For example, a start 47 hours ahead gives
            // Days 1 and hides the button, while 48 hours gives Days 2 and shows it.
            CanShowBeNoticedButton = (_referenceHour - DateTime.UtcNow).Days > 1;
            RoutePath = new LineString();
        }

        public OneTrial trial { get { return Trial; } }

        public bool CanShowBeNoticedButton
        {
            get { return InternalCanShowBeNoticedButton; }
            set
            {
                if (InternalCanShowBeNoticedButton != value)
                {
                    InternalCanShowBeNoticedButton = value;
                    OnPropertyChanged("CanShowBeNoticedButton");
                }
            }
        }

        /// <summary>
        /// The map button shows whenever a route file name is given, even before the route loads;
        /// CanShowMap also needs a loaded, non-empty route.
        /// </summary>
        public bool CanShowMapButton { get { return trial.trial_route_filename.Length > 0; } }
        public bool CanShowMap { get { return CanShowMapButton && !RoutePath.IsEmpty(); } }
        public bool ShowWarningPosNotAccurate { get { return false; } }

        public bool IsRegisteredToBeNoticed
        { 
            get { return InternalIsRegisteredToBeNoticed; }
            set
            {
                if (InternalIsRegisteredToBeNoticed != value)
                {
                    InternalIsRegisteredToBeNoticed = value;
                    // Only the icon property is announced here, unlike IsAlreadyAddedToCalendar,
                    // which also announces itself.
                    TextureBeNoticedButton = InternalIsRegisteredToBeNoticed ? TextureStopBeNoticed : TextureBeNoticed;
                    OnPropertyChanged("TextureBeNoticedButton");
                }
            }
        }

        public bool IsAlreadyAddedToCalendar
        {
            get { return InternalIsAlreadyAddedToCalendar; }
            set
            {
                if (InternalIsAlreadyAddedToCalendar != value)
                {
                    InternalIsAlreadyAddedToCalendar = value;
                    TextureAddToCalendarButton = InternalIsAlreadyAddedToCalendar ? TextureRemoveFromCalendar : TextureAddToCalendar;
                    OnPropertyChanged("TextureAddToCalendarButton");
                    OnPropertyChanged("IsAlreadyAddedToCalendar");
                }
            }
        }

        public async Task LoadMapIFN()
        {
            if ( trial.trial_route_filename.Length > 0 )
            {
                // A route that is already loaded is never fetched again.
                if (RoutePath.IsEmpty())
                {
                    // Only a first attempt or a gateway or request timeout starts a new download.
                    // Other failures, such as 404, stay cached and are not retried.
                    if (LastTrialRouteRequestResult == HttpStatusCode.Unused ||
                        LastTrialRouteRequestResult == HttpStatusCode.GatewayTimeout ||
                        LastTrialRouteRequestResult == HttpStatusCode.RequestTimeout)
                    {
                        MapLoaderManager _crtMapReader = DependencyService.Get<MapLoaderManager>();

                        (HttpStatusCode, LineString) _map = await _crtMapReader.LoadMap(trial.trial_route_filename);

                        // The result is stored before the success check, so a failed result both
                        // drives the toast below and blocks later retries of errors that are not
                        // timeouts.
                        LastTrialRouteRequestResult = _map.Item1;

                        if ( _map.Item1.IsSuccessStatusCode() && _map.Item2 != null)
                        {
                            RoutePath = _map.Item2;

                            // CanShowMap depends on RoutePath, so both properties are announced.
                            OnPropertyChanged("RoutePath");
                            OnPropertyChanged("CanShowMap");
                        }
                    }
                }

                // This check runs on every call, so a cached failure shows its toast again each
                // time the map is requested, even when no new request was made.
                if (!LastTrialRouteRequestResult.IsSuccessStatusCode())
                {
                    string _errMsg = string.Empty;

                    // A 404 gets a file-not-found message with the numeric code formatted in;
                    // every other code uses the generic translation.
                    if (LastTrialRouteRequestResult == HttpStatusCode.NotFound)
                        _errMsg = String.Format(Localisation.ErrorFileNotFoundServer, (int)LastTrialRouteRequestResult);
                    else
                        _errMsg = LastTrialRouteRequestResult.TranslateHttpResultCode();

                    IToastManager _manager = DependencyService.Get<IToastManager>();
                    _manager.LongAlert(_errMsg);
                }
            }
        }

        public void ShowRouteOnExternalMap(double parToLatitude, double parToLongitude)
        {
            IMapRouteOnExternalAppManager _manager = DependencyService.Get<IMapRouteOnExternalAppManager>();
            _manager.ShowMapRouteToPos(parToLatitude, parToLongitude);
        }
    }
}
