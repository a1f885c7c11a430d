/*
 * Drives a competition search screen while holding almost no data itself: lists, busy flags and
 * GPS status are read on demand from the location, competition, sport and geolocation services
 * resolved through DependencyService. A search starts from the current GPS position or from a
 * selected town, county or region. Each search becomes a CompetitionRequestParameters object sent
 * through RequestLoadCompetition, which remembers it so RefreshCompetListIFN can replay it after
 * the competition store changes. Sport property filters built from the chosen sports go into each
 * new request. PropertyChanged is raised around every awaited store call so bindings re-read the
 * busy flags and collections.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Threading.Tasks;

using RalreRel.Helpers;
using RalreRel.Services;
using RalreRel.Models;
using RalreRel.ViewModels;
using RalreRel.Models.SportParams;

using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;


namespace RalreRel.ViewModels
{
    public class CompetitionListViewModel : NetworkViewModel, INotifyPropertyChanged, ILocationSelectorSearchViewModel
    {
        public CompetitionListViewModel()
        {
            // Filters start null so InitializeSportPropertyFiltersIFN builds them on first use;
            // requests created before that carry a null filter dictionary.
            SportPropertyFilters = null ;

            // The parameter is cast with as, so a non-string argument reaches the location search
            // as null. Location busy state also feeds IsBusyForCompetitionRequest, which is why
            // both properties are notified before and after the await.
            SearchLocationCommand = new Command(async (parLocationToSearch) =>
            {
                OnPropertyChanged(nameof(IsBusyForLocationRequest));
                OnPropertyChanged(nameof(IsBusyForCompetitionRequest));
                await DependencyService.Get<LocationDataStore>().ExecuteSearchLocationCommand(parLocationToSearch as string, null);
                OnPropertyChanged(nameof(IsBusyForLocationRequest));
                OnPropertyChanged(nameof(IsBusyForCompetitionRequest));
            }) ;

            // A null request makes RefreshCompetListIFN do nothing, and DateTime.MinValue lets the
            // first GPS lookup pass the throttle check.
            LastCompetitionRequest = null ;
            LastCompetAddedTimeStamp = 0 ;
            LastRequestOnPosition = DateTime.MinValue;
            IsCurrentlyRequestingPosition = false;
        }

        public void BindSignals()
        {
            // Each call adds one more subscription on the shared service, so calls must be matched
            // by UnbindSignals or the event is forwarded several times.
            GeoLocationService geoLocationService = DependencyService.Get<GeoLocationService>();
            geoLocationService.GpsStatusChanged += OnGpsStatusChanged;
        }

        public void UnbindSignals()
        {
            GeoLocationService geoLocationService = DependencyService.Get<GeoLocationService>();
            geoLocationService.GpsStatusChanged -= OnGpsStatusChanged;
            
        }

        public async Task RefreshCompetListIFN()
        {
            // Replays the remembered request only when the store's added timestamp differs from
            // the one captured when that request was sent: captured 3 and store now 4 reloads,
            // still 3 does nothing.
            if( null != LastCompetitionRequest && LastCompetAddedTimeStamp != DependencyService.Get<CompetitionDataStore>().CompetitionsAddedTimeStamp)
            {
                await RequestLoadCompetition(LastCompetitionRequest);
            }
        }

        public bool IsBusyForLocationRequest
        {
            get => DependencyService.Get<LocationDataStore>().IsBusy ;
        }

        public bool IsBusyForCompetitionRequest
        {
            get  
            { 
                // True when the competition store is busy, when the location store is busy, or
                // when a position lookup started by this view model is running; a GPS lookup
                // started elsewhere does not count, since IsCurrentlyRequestingPosition stays
                // false.
                if( DependencyService.Get<CompetitionDataStore>().IsBusy 
                    || (IsCurrentlyRequestingPosition && DependencyService.Get<GeoLocationService>().IsBusy ) 
                    || IsBusyForLocationRequest )
                {
                    return true ;
                }
                return false;
            }
        }

        protected virtual void OnPropertyChanged(string parPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(parPropertyName));
        }

        public List<OneSportConfiguration> SportsChoosen
        {
            get {
                // Returns the store's own list, so changes made to it by a caller change the
                // store.
                List<OneSportConfiguration> sportsChoosen = DependencyService.Get<SportDataStore>().LastChoosenSports ;
                return sportsChoosen ;
            }
            set
            {
                SportDataStore sportDataStore = DependencyService.Get<SportDataStore>();
                // Compares references, so a different list instance with the same contents is
                // still stored and still raises the notification.
                if (sportDataStore.LastChoosenSports != value)
                {
                    sportDataStore.SetLastChoosenSports(value);
                    OnPropertyChanged(nameof(SportsChoosen));
                }
            }
        }

        public List<string> SportsChoosenName
        {
            get {
                List<OneSportConfiguration> lastSport = DependencyService.Get<SportDataStore>().LastChoosenSports;
                // A new list of names is built on every read, in the order of the chosen sports,
                // so callers get a separate copy each time.
                List<string> ret = new List<string>(lastSport.Count);
                foreach (OneSportConfiguration sportConf in lastSport )
                {
                    ret.Add(sportConf.name) ;
                }
                return ret;
            }
        }


        public bool IsGpsEnabled
        {
            get
            {
                GeoLocationService geoService = DependencyService.Get<GeoLocationService>() ;
                return geoService.IsGeolocationEnabled ;
            }
        }

        private void OnGpsStatusChanged(object parSender, bool parIsGpsEnabled)
        {
            // Re-raised with the original sender, so listeners see the geolocation service as the
            // source.
            GpsStatusChanged?.Invoke(parSender, parIsGpsEnabled);
        }

        public ObservableRangeCollection<OneLocation> LocationsItems
        {
            get {
                return DependencyService.Get<LocationDataStore>().LocationsItems ;
            }
        }

        public ObservableRangeCollection<OneCompetitionSummary> CompetitionItems
        {
            get {
                return DependencyService.Get<CompetitionDataStore>().CompetitionItems ;
            }
        }

        public bool CanLoadMoreCompetitionsForLastRequest
        {
            get { return DependencyService.Get<CompetitionDataStore>().CanLoadMoreCompetitionsForLastRequest; }
        }

        public bool LastRequestWasSuccess
        {
            get
            {
                // Success is judged only from the status code of the store's most recent request.
                HttpStatusCode lastReqStatus = DependencyService.Get<CompetitionDataStore>().LastRequestResult ;
                return HttpStatusCodeHelper.IsSuccessStatusCode(lastReqStatus);
            }
        }

        public async Task RequestLoadCompetitionAtPosition(List<string> parSportList, double parLatitude, double parLongitude, int parPageToGet)
        {
            // The radius is read from CompetitionFilterConstants at call time, and the current
            // filter dictionary instance is passed along with it.
            CompetitionDataStore.CompetitionRequestParameters requestParameter = new CompetitionDataStore.CompetitionRequestParameters(
                parSportList,
                parLatitude,
                parLongitude,
                parPageToGet,
                CompetitionFilterConstants.CurrentFilterSearchRadius
                , SportPropertyFilters);

            await RequestLoadCompetition(requestParameter);
        }

        public async Task RequestLoadCompetitionAtCounties(List<string> parSportList, List<string> parCounties, int parPageToGet)
        {
            CompetitionDataStore.CompetitionRequestParameters requestParameter = new CompetitionDataStore.CompetitionRequestParameters(
                parSportList,
                parCounties,
                parPageToGet
                , SportPropertyFilters);

            await RequestLoadCompetition(requestParameter);
        }

        public async Task RequestLoadCompetition(CompetitionDataStore.CompetitionRequestParameters parRequest)
        {
            // A null request is ignored without replacing the remembered one.
            if( null == parRequest )
            {
                return ;
            }
            LastCompetitionRequest = parRequest ;
            // Captured before the store call; this is the baseline RefreshCompetListIFN compares
            // against later.
            LastCompetAddedTimeStamp = DependencyService.Get<CompetitionDataStore>().CompetitionsAddedTimeStamp ;
            OnPropertyChanged(nameof(IsBusyForCompetitionRequest));
            await DependencyService.Get<CompetitionDataStore>().RequestFindCompetitions(LastCompetitionRequest);
            OnPropertyChanged(nameof(IsBusyForCompetitionRequest));
            // CompetitionItems is notified so bindings re-read the store's collection after the
            // search.
            OnPropertyChanged(nameof(CompetitionItems));
        }

        public async Task RequestFindCompetitionsForCurrentLocation()
        {
            // GPS lookups are throttled to one per DelayMinBetwenRequestOnPositionInSec (5 s).
            // Both lists are cleared only when the lookup runs, so a call within 5 s of the last
            // one keeps the results shown.
            if( (DateTime.Now - LastRequestOnPosition).TotalSeconds > DelayMinBetwenRequestOnPositionInSec )
            {
                GeoLocationService geoService = DependencyService.Get<GeoLocationService>();
                // If the service is already busy, nothing is cleared and LastRequestOnPosition is
                // not updated, so a later call may try again at once.
                if (!geoService.IsBusy)
                {
                    DependencyService.Get<LocationDataStore>().RequestClearLocations();
                    OnPropertyChanged(nameof(LocationsItems));

                    DependencyService.Get<CompetitionDataStore>().RequestClearCompetitions();
                    OnPropertyChanged(nameof(CompetitionItems));

                    // The throttle window counts from the start of the lookup, even when no
                    // position comes back.
                    LastRequestOnPosition = DateTime.Now ;
                    IsCurrentlyRequestingPosition = true;
                    OnPropertyChanged(nameof(IsBusyForCompetitionRequest));
                    Position position = await geoService.GetCurrentLocation() ;
                    IsCurrentlyRequestingPosition = false;
                    OnPropertyChanged(nameof(IsBusyForCompetitionRequest));
                    // With no position or no chosen sports, both lists stay cleared; otherwise the
                    // first page, 0, is requested.
                    if (null != position && SportsChoosenName.Count > 0)
                    {
                        await RequestLoadCompetitionAtPosition(SportsChoosenName, position.Latitude, position.Longitude, 0);
                    }
                }
            }

        }



        /// <summary>
        /// A town takes precedence over a county, and a county over a region; a location with none
        /// of them starts no search.
        /// </summary>
        public async void OnLocationSelected(OneLocation parLocation)
        {

            // 2 actions possibles : 
            // -> Faire une recherche de compet autour de la localisation sélectionn
            // -> Faire une recherche de compétition dans les départements contenu dans la localisation

            if( null != SportsChoosenName )
            {
                // Recherche des compets autour de la ville
                if (null != parLocation.town)
            {
                // The town's pos array is read with index 1 passed as latitude and index 0 as
                // longitude.
                await RequestLoadCompetitionAtPosition(SportsChoosenName, parLocation.town.pos[1], parLocation.town.pos[0], 0);
            }
            // Recherche des compets dans le département
            else if (null != parLocation.county)
            {
                List<string> countyFilter = new List<string>();
                countyFilter.Add(parLocation.county.county);
                    await RequestLoadCompetitionAtCounties(SportsChoosenName, countyFilter, 0);
                }
            // Recherche des compets dans chaque département de lar région
            else if (null != parLocation.region)
            {
                    // The region's own county list is passed as the county filter.
                    await RequestLoadCompetitionAtCounties(SportsChoosenName, parLocation.region.counties, 0);
                }
            }
        }



        // #######################################
        // Gestion des filtres 
        // #######################################

        public bool HasSearchFilter
        {
            // Counts the entries built by UpdateSportPropertyFilters.
            get => SportPropertyFilters.Count > 0;
        }

        public void InitializeSportPropertyFiltersIFN()
        {
            if (null == SportPropertyFilters)
            {
                UpdateSportPropertyFilters();
            }
        }

        public void UpdateSportPropertyFilters()
        {
            // The same set and result list are passed for every chosen sport, so the helper adds
            // all sports' filters into one list.
            HashSet<string> processedProperties = new HashSet<string>();
            List<(ISportParameter, SportParameterFilter)> allFilters = new List<(ISportParameter, SportParameterFilter)>();

            List<OneSportConfiguration> choosenSports = DependencyService.Get<SportDataStore>().LastChoosenSports;
            foreach (OneSportConfiguration sport in choosenSports)
            {
                // On récupère les filtres des paramètres spécifiques
                SportGenericPropertiesHelper.CreateSportParamFilterForSport(sport, processedProperties, true, allFilters);
            }

            // On créé le dictionnaire de filtre de recherche, rempli sur place : la dernière requête le garde
            SportPropertyFilters ??= new Dictionary<string, string>() ;
            // Dictionary.Add throws ArgumentException if two filters produce the same
            // FilterNameForServer.
            SportPropertyFilters.Clear() ;
            foreach((ISportParameter, SportParameterFilter) sportFilter in allFilters)
            {
                SportPropertyFilters.Add(sportFilter.Item2.FilterNameForServer, sportFilter.Item1.GetParameterToExportData()) ;
            }
        }

        /// <summary>
        /// Compared with a strict greater-than against TotalSeconds, so a call exactly 5 s after
        /// the last lookup is still held back.
        /// </summary>
        private const double DelayMinBetwenRequestOnPositionInSec = 5 ;
        private DateTime LastRequestOnPosition ;
        private bool IsCurrentlyRequestingPosition ;
        private Dictionary<string, string> SportPropertyFilters ;
        /// <summary>
        /// Compared with the competition store's CompetitionsAddedTimeStamp to decide whether a
        /// refresh is needed.
        /// </summary>
        private int LastCompetAddedTimeStamp ;

        public event PropertyChangedEventHandler PropertyChanged;
        public event GpsStatusChangedEventHandler GpsStatusChanged;

        /// <summary>
        /// Set to null by the constructor and otherwise only by RequestLoadCompetition, from a
        /// non-null request.
        /// </summary>
        public CompetitionDataStore.CompetitionRequestParameters LastCompetitionRequest { get; private set; }
        public Command SearchCompetitionCommand { get; }
        public Command SearchLocationCommand { get; }

    }
}
