/*
 * Keeps a paged list of sessions from the SessionDataStore found through DependencyService,
 * fetching sessions after or before an anchor date depending on DateTimeConstraint.
 * RequestRefreshSessionList reloads the first page and replaces SessionItems.
 * RequestGetNextResultForLastRequest appends later pages using the same anchor date. Both share
 * the LastRequest state, which tracks the date, the page and whether the end was reached.
 * BindSignals and UnbindSignals should be called in pairs so that the store's busy changes are
 * forwarded as PropertyChanged for IsBusyForSessionRequest.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading.Tasks;
using RalreRel.Helpers;
using RalreRel.Models;
using RalreRel.Services;
using Xamarin.Forms;



namespace RalreRel.ViewModels
{
    public class SessionListViewModel: INotifyPropertyChanged
    {
        //
        // Rules for data update:
        // When we open the session list or click on refresh: ask for the first 50 sessions if the last request is more than 15 min old or sessions were updated, else nothing
        // When we reach the end of session list : get 50 more unless the last request returned less than 50
        //
        
        #region Private data
        private const int NbResultToGetPerRequest = 50;
        private const int DelayBetweenRefreshInMinutes = 15;

        /// <summary>
        /// Paging state shared by refresh and load-more: the anchor date sent to the store, the
        /// zero-based page index, and a flag set once a page comes back short.
        /// </summary>
        private class RequestData
        {
            public DateTime Date;
            public int PageNumber;
            public bool HasNoMoreResult;
        }

        private RequestData LastRequest;
        /// <summary>
        /// Starts at -1 so that the first refresh fetches whenever the store's stamp differs from
        /// -1. The time test alone would not fire, because the constructor sets LastRequest.Date to
        /// now.
        /// </summary>
        private int LastSessionUpdateTimeStamp;
        #endregion


        public readonly DateAndHourTimeConstraint DateTimeConstraint;

        public ObservableRangeCollection<OneSession> SessionItems { get; private set; }

        public bool IsBusyForSessionRequest
        {
            get { return DependencyService.Get<SessionDataStore>().IsBusy; }
        }

        public OneSportConfiguration NextSportSessionToAdd { get; set; }

        #region Events & signals
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion


        public SessionListViewModel(DateAndHourTimeConstraint parDateConstraint)
        {
            LastRequest = new RequestData();
            LastRequest.Date = System.DateTime.Now;
            LastRequest.PageNumber = 0;
            LastRequest.HasNoMoreResult = false;

            LastSessionUpdateTimeStamp = -1;
            DateTimeConstraint = parDateConstraint;

        }

        /// <summary>
        /// Resets paging to page 0 with a new anchor date only when a fetch is due. Otherwise it
        /// just raises a busy notification and leaves SessionItems unchanged.
        /// </summary>
        public async Task RequestRefreshSessionList()
        {
            SessionDataStore dataStore = DependencyService.Get<SessionDataStore>();

            // If last request is older than 15 min or sessions were updated then we ask data from server
            if ((DateTime.Now - LastRequest.Date).TotalMinutes > DelayBetweenRefreshInMinutes ||
                (LastSessionUpdateTimeStamp != dataStore.SessionUpdateTimeStamp))
            {
                LastSessionUpdateTimeStamp = dataStore.SessionUpdateTimeStamp;
                LastRequest.Date = DateTime.Now;
                LastRequest.PageNumber = 0;
                LastRequest.HasNoMoreResult = false;

                if (DateTimeConstraint == DateAndHourTimeConstraint.FutureDate)
                {
                    // Page 0 means offset 0 * 50 = 0, so this asks the store for the first 50
                    // sessions from the anchor date.
                    SessionItems = await dataStore.GetSessionListSinceDate(LastRequest.Date, LastRequest.PageNumber * NbResultToGetPerRequest, NbResultToGetPerRequest);
                }
                else if (DateTimeConstraint == DateAndHourTimeConstraint.PastDate)
                {
                    SessionItems = await dataStore.GetSessionListToDate(LastRequest.Date, LastRequest.PageNumber * NbResultToGetPerRequest, NbResultToGetPerRequest);
                }
                else
                {
                    Console.WriteLine($"Invalid DateTimeConstraint {DateTimeConstraint} in RequestRefreshSessionList");
                }
                
                OnPropertyChanged(nameof(SessionItems));

                // A page with fewer or more than 50 items ends paging. For example, 37 results set
                // the flag, so RequestGetNextResultForLastRequest does nothing afterwards.
                if (SessionItems.Count != NbResultToGetPerRequest)
                {
                    LastRequest.HasNoMoreResult = true;
                }
            }
            else
            {
                // With no fetch due, this notification still lets bound views re-read the store's
                // busy state.
                OnPropertyChanged(nameof(IsBusyForSessionRequest));
            }
        }

        /// <summary>
        /// Loads the next page for the anchor date of the last refresh, so offsets stay consistent
        /// with the first page, and appends the results to SessionItems.
        /// </summary>
        public async Task RequestGetNextResultForLastRequest()
        {
            SessionDataStore dataStore = DependencyService.Get<SessionDataStore>();

            if (LastRequest.HasNoMoreResult == false)
            {
                // The page index is incremented before the offset is computed. Page 1 gives offset
                // 50 and count 50, page 2 gives offset 100.
                LastRequest.PageNumber++;

                ObservableRangeCollection<OneSession> additionalSessionList = null;

                if (DateTimeConstraint == DateAndHourTimeConstraint.FutureDate)
                {
                    additionalSessionList = await dataStore.GetSessionListSinceDate(LastRequest.Date, LastRequest.PageNumber * NbResultToGetPerRequest, NbResultToGetPerRequest);
                }
                else if (DateTimeConstraint == DateAndHourTimeConstraint.PastDate)
                {
                    additionalSessionList = await dataStore.GetSessionListToDate(LastRequest.Date, LastRequest.PageNumber * NbResultToGetPerRequest, NbResultToGetPerRequest);
                }
                else
                {
                    Console.WriteLine($"Invalid DateTimeConstraint {DateTimeConstraint} in RequestGetNextResultForLastRequest");
                }

                if (additionalSessionList.Count != NbResultToGetPerRequest)
                {
                    LastRequest.HasNoMoreResult = true;
                }

                // An empty page only sets the end flag. Items are appended and a change is raised
                // only when something came back.
                if (additionalSessionList.Count > 0)
                {
                    SessionItems.AddRange(additionalSessionList, NotifyCollectionChangedAction.Add);
                    OnPropertyChanged(nameof(SessionItems));
                }
            }
        }

        /// <summary>
        /// Lets the view decide whether reaching the end of the list should trigger
        /// RequestGetNextResultForLastRequest.
        /// </summary>
        public bool CanLoadMoreSessionsForLastRequest
        {
            get
            {
                return LastRequest.HasNoMoreResult == false;
            }
        }

        /// <summary>
        /// Subscribes to the store's busy event. A matching UnbindSignals call removes the same
        /// handler from the store's event.
        /// </summary>
        public void BindSignals()
        {
            SessionDataStore dataStore = DependencyService.Get<SessionDataStore>();
            dataStore.IsBusyPropertyChanged += OnSessionDataStoreIsBusyChanged;
        }

        public void UnbindSignals()
        {
            SessionDataStore dataStore = DependencyService.Get<SessionDataStore>();
            dataStore.IsBusyPropertyChanged -= OnSessionDataStoreIsBusyChanged;
        }

        #region Signals callback
        protected virtual void OnPropertyChanged(string parPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(parPropertyName));
        }
        /// <summary>
        /// The store passes its busy value, but the handler ignores it and only notifies. Bound
        /// views then re-read IsBusyForSessionRequest from the store.
        /// </summary>
        private void OnSessionDataStoreIsBusyChanged(object parSender, Boolean parIsBusy)
        {
            OnPropertyChanged(nameof(IsBusyForSessionRequest));
        }
        #endregion
    }
}
