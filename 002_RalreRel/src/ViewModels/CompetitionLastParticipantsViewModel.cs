/*
 * Shows the paged competition summaries held by the shared CompetitionParticipantsDataStore, which
 * is resolved through DependencyService, in a bound view. The view model keeps no list of its own:
 * CompetitionItems, the busy flag, CanLoadMoreCompetitionsForLastRequest and LastRequestWasSuccess
 * all read the store each time they are read. RequestLoadPage records the request parameters,
 * awaits the store's load and then raises change notifications so bindings read those store-backed
 * values again. RefreshCompetListIFN reloads page 0 at most once per minute.
 */
using System.ComponentModel;
using System.Net;
using CallaDex;
using RalreRel.Helpers;
using RalreRel.Models;
using RalreRel.Services;
using Xamarin.Forms;
using System.Threading.Tasks;
using System;

namespace RalreRel.ViewModels
{
    public class CompetitionLastParticipantsViewModel : INotifyPropertyChanged,
        ICompetitionListNoFiltersViewModel
    {
        /// <summary>
        /// One minute; RefreshCompetListIFN reloads only when more time than this has passed since
        /// its last reload.
        /// </summary>
        private static readonly TimeSpan DelayMinBetweenRequest = new TimeSpan(0, 1, 0);

        private DateTime DateLastRequest;

        // Un nouveau type de requête est demandé toutes les x secondes
        // En effet, sinon l'utilisateur va voir défiler en permanence des trierd de compétitions
        // L'utilisateur a besoin de lire les trieds et de tapper sur l'écran
        // Ce ne serait pas naturel que les trieds bougent en permanence
        public CompetitionParticipantsDataStore.CompetitionParticipantsRequestParameters LastCompetitionRequest { get; private set; }

        public CompetitionLastParticipantsViewModel()
        {
            LastCompetitionRequest = null;
            // MinValue makes the first RefreshCompetListIFN call always pass the one-minute check,
            // because Now minus MinValue is far above a minute.
            DateLastRequest = DateTime.MinValue;
        }

        public async Task RefreshCompetListIFN()
        {
            // The timestamp is set before the await, so a second call made while the load is still
            // running is skipped; RequestLoadPage itself has no throttle.
            if ((DateTime.Now - DateLastRequest) > DelayMinBetweenRequest)
            {
                DateLastRequest = DateTime.Now;
                await RequestLoadPage(0);
            }
        }

        public bool IsBusyForCompetitionRequest => DependencyService.Get<CompetitionParticipantsDataStore>().IsBusyForCompetList;

        protected virtual void OnPropertyChanged(string parPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(parPropertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableRangeCollection<OneCompetitionSummary> CompetitionItems => DependencyService.Get<CompetitionParticipantsDataStore>().CompetitionItems;

        public bool CanLoadMoreCompetitionsForLastRequest => DependencyService.Get<CompetitionParticipantsDataStore>().CanLoadMoreCompetitionsForLastRequest;

        public bool LastRequestWasSuccess
        {
            get
            {
                HttpStatusCode resultCode = DependencyService.Get<CompetitionParticipantsDataStore>().LastRequestResult;
                return HttpStatusCodeHelper.IsSuccessStatusCode(resultCode);
            }
        }

        /// <summary>
        /// Returns -1 until a first request has been made, so callers can tell that no page has
        /// been loaded yet.
        /// </summary>
        public int LastRequestPage
        {
            get
            {
                if (LastCompetitionRequest == null)
                {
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
            // Raised both before and after the await so bindings read the store's busy flag on
            // each side of the request.
            OnPropertyChanged("IsBusyForCompetitionRequest");

            // The parameters are stored before the await, so LastRequestPage already reports the
            // page being fetched while the request is still running.
            LastCompetitionRequest = new CompetitionParticipantsDataStore.CompetitionParticipantsRequestParameters(parPageToGet);
            await DependencyService.Get<CompetitionParticipantsDataStore>().RequestGetCompetitionsWithLatestParticipants(LastCompetitionRequest);

            // Forts de cette mise à jour, les listes sont mises à jour
            OnPropertyChanged("CompetitionItems");
            OnPropertyChanged("LastRequestWasSuccess");
            OnPropertyChanged("IsBusyForCompetitionRequest");
        }
    }
}
