/*
 * Shows the competitions of one friend as pages loaded through the FriendDataStore returned by
 * DependencyService. The friend id is fixed at construction and sent with every page request.
 * CompetitionItems, busy state, more-pages and success flags are read from the store on each get,
 * not from a copy held here. RequestLoadPage stores the parameters, awaits the store and then
 * raises notifications so bindings read them again. RefreshCompetListIFN reloads page 0 at most
 * once per minute.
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
    public class FriendCompetitionListViewModel : ICompetitionListNoFiltersViewModel, INotifyPropertyChanged
    {
        private static readonly TimeSpan DelayMinBetweenRequest = new TimeSpan(0, 1, 0);

        private DateTime DateLastRequest;

        public FriendDataStore.FriendCompetitionRequestParameters LastCompetitionRequest { get; private set; }
        /// <summary>
        /// Set once in the constructor and passed with each FriendCompetitionRequestParameters
        /// built by RequestLoadPage.
        /// </summary>
        private readonly string FriendId;

        public FriendCompetitionListViewModel(string parFriendId)
        {
            LastCompetitionRequest = null;
            // MinValue makes the first RefreshCompetListIFN call always reload.
            DateLastRequest = DateTime.MinValue;
            FriendId = parFriendId;
        }

        public async Task RefreshCompetListIFN()
        {
            // The time is recorded before the await, so a call made during the load does not start
            // a second request.
            if ((DateTime.Now - DateLastRequest) > DelayMinBetweenRequest)
            {
                DateLastRequest = DateTime.Now;
                await RequestLoadPage(0);
            }
        }

        public bool IsBusyForCompetitionRequest => DependencyService.Get<FriendDataStore>().IsBusyForCompetList;

        protected virtual void OnPropertyChanged(string parPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(parPropertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reads the list held by the store instance, so it shows whatever that store last loaded,
        /// not a list kept for this friend.
        /// </summary>
        public ObservableRangeCollection<OneCompetitionSummary> CompetitionItems => DependencyService.Get<FriendDataStore>().CompetitionItems;

        public bool CanLoadMoreCompetitionsForLastRequest => DependencyService.Get<FriendDataStore>().CanLoadMoreCompetitionsForLastRequest;

        public bool LastRequestWasSuccess
        {
            get
            {
                HttpStatusCode resultCode = DependencyService.Get<FriendDataStore>().LastRequestResult;
                return HttpStatusCodeHelper.IsSuccessStatusCode(resultCode);
            }
        }

        public int LastRequestPage
        {
            get
            {
                if (LastCompetitionRequest == null)
                {
                    // -1 means no page has been requested yet.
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
            OnPropertyChanged("IsBusyForCompetitionRequest");

            // Stored before the await so LastRequestPage reports the page in flight.
            LastCompetitionRequest = new FriendDataStore.FriendCompetitionRequestParameters(parPageToGet, FriendId);
            await DependencyService.Get<FriendDataStore>().RequestGetCompetitionsForFriend(LastCompetitionRequest);

            // Forts de cette mise à jour, les listes sont mises à jour
            OnPropertyChanged("CompetitionItems");
            OnPropertyChanged("LastRequestWasSuccess");
            OnPropertyChanged("IsBusyForCompetitionRequest");
        }
    }
}
