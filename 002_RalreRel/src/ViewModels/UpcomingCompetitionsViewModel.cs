/*
 * Shows upcoming competitions as pages loaded through the UpcomingCompetitionDataStore returned by
 * DependencyService. Each page request carries a two-letter country code taken from the device
 * region, with "FR" when no region is available. The view model holds no list: CompetitionItems,
 * the busy flag, more-pages and success flags are read from the store on every get.
 * RequestLoadPage stores the parameters, awaits the store and then raises notifications so
 * bindings read those values again. RefreshCompetListIFN reloads page 0 at most once per minute.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;
using CallaDex;
using RalreRel.Helpers;
using RalreRel.Models;
using RalreRel.Services;
using Xamarin.Forms;

namespace RalreRel.ViewModels
{
    public class UpcomingCompetitionsViewModel : INotifyPropertyChanged,
        ICompetitionListNoFiltersViewModel
    {
        /// <summary>
        /// One minute between automatic reloads of page 0.
        /// </summary>
        private static readonly TimeSpan DelayMinBetweenRequest = new TimeSpan(0, 1, 0);

        private DateTime DateLastRequest;

        // Un nouveau type de requête est demandé toutes les x secondes
        // En effet, sinon l'utilisateur va voir défiler en permanence des trierd de compétitions
        // L'utilisateur a besoin de lire les trieds et de tapper sur l'écran
        // Ce ne serait pas naturel que les trieds bougent en permanence
        public UpcomingCompetitionDataStore.UpcomingCompetitionRequestParameters LastCompetitionRequest { get; private set; }

        public UpcomingCompetitionsViewModel()
        {
            LastCompetitionRequest = null;
            // MinValue guarantees that the first RefreshCompetListIFN call reloads.
            DateLastRequest = DateTime.MinValue;
        }

        public async Task RefreshCompetListIFN()
        {
            // The time is set before the await, so overlapping calls during the load do not send a
            // second request.
            if ((DateTime.Now - DateLastRequest) > DelayMinBetweenRequest)
            {
                DateLastRequest = DateTime.Now;
                await RequestLoadPage(0);
            }
        }

        public bool IsBusyForCompetitionRequest => DependencyService.Get<UpcomingCompetitionDataStore>().IsBusyForCompetList;

        protected virtual void OnPropertyChanged(string parPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(parPropertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableRangeCollection<OneCompetitionSummary> CompetitionItems => DependencyService.Get<UpcomingCompetitionDataStore>().CompetitionItems;

        public bool CanLoadMoreCompetitionsForLastRequest => DependencyService.Get<UpcomingCompetitionDataStore>().CanLoadMoreCompetitionsForLastRequest;

        public bool LastRequestWasSuccess
        {
            get
            {
                HttpStatusCode resultCode = DependencyService.Get<UpcomingCompetitionDataStore>().LastRequestResult;
                return HttpStatusCodeHelper.IsSuccessStatusCode(resultCode);
            }
        }

        public int LastRequestPage
        {
            get
            {
                if (LastCompetitionRequest == null)
                {
                    // -1 until a first page has been requested.
                    return -1;
                }
                else
                {
                    return LastCompetitionRequest.PageToGet;
                }
            }
        }

        public async Task RequestLoadPage(int parPageToGet)
        {
            // Fallback code used when no current region is available; otherwise the region's
            // two-letter code replaces it, so a device set to Germany sends "DE".
            string geoLocSearchCountryCode = "FR";

            if (RegionInfo.CurrentRegion != null)
            {
                geoLocSearchCountryCode =
                    RegionInfo.CurrentRegion.TwoLetterISORegionName;
            }
            // Raised before and after the await so the view reads the store's busy flag on each
            // side of the request.
            OnPropertyChanged("IsBusyForCompetitionRequest");

            // Stored before the await so LastRequestPage reports the page being fetched; the
            // country code is read again on every call, so a region change applies to the next
            // page.
            LastCompetitionRequest = new UpcomingCompetitionDataStore.UpcomingCompetitionRequestParameters(parPageToGet,
                geoLocSearchCountryCode);
            await DependencyService.Get<UpcomingCompetitionDataStore>().RequestGetUpcomingCompetitions(LastCompetitionRequest);

            // Forts de cette mise à jour, les listes sont mises à jour
            OnPropertyChanged("CompetitionItems");
            OnPropertyChanged("LastRequestWasSuccess");
            OnPropertyChanged("IsBusyForCompetitionRequest");
        }

    }
}
