/*
 * Keeps the user's sessions in a local LiteDB collection, mirrors future sessions as device
 * calendar events, and registers or unregisters competition participation when a session carries a
 * competition id. The collection is opened lazily by RequestLoadSessionList, which each public
 * method calls first. Every write bumps SessionUpdateTimeStamp, so callers can detect changes by
 * comparing counters. Queries run on a worker task inside a counter of pending requests, and
 * IsBusyPropertyChanged fires when that counter moves between zero and non-zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using RalreRel.Helpers;
using RalreRel.Models;
using RalreRel.Services.Internal;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(RalreRel.Services.SessionDataStore))]
namespace RalreRel.Services
{
    public class SessionDataStore
    {
        private const string SessionCollectionName = "Sessions";

        private LiteDB.ILiteCollection<OneSession> SessionCollection;
        /// <summary>
        /// Count of queries in progress; IsBusy stays true while it is above zero, so overlapping
        /// queries keep the store busy until the last one ends.
        /// </summary>
        private int NbBusyRequest;

        public bool IsBusy 
        {
            get
            {
                return NbBusyRequest > 0;
            }
        }

        /// <summary>
        /// Incremented on every insert, update and delete; a caller keeps the last value seen and
        /// compares it to learn that the list changed, though not what changed.
        /// </summary>
        public int SessionUpdateTimeStamp 
        {
            get;
            private set;
        }
        
        public SessionDataStore() : base()
        {
            SessionCollection = null;
            NbBusyRequest = 0;
            SessionUpdateTimeStamp = 0;
        }

        public async Task<(bool isSuccess, string errorMessage)> RequestAddNewSession(OneSession parSession)
        {
            // Needed to initialize collection on local DB
            RequestLoadSessionList();

            bool isSuccess = true;
            string errorMessage = string.Empty;
            // Stays -1 when no calendar event is created, which is the case for a session dated
            // now or earlier.
            long calendarEventId = -1;
            if(parSession.date > DateTime.Now)
            {
                // Add entry to mobile's calendar linked to Runs'
                IDeviceCalendarManager deviceCalendarManager = DependencyService.Get<IDeviceCalendarManager>();
                (isSuccess, errorMessage, calendarEventId) = await deviceCalendarManager.AddEvent(parSession);
            }
            else
            {
                errorMessage = string.Empty;
            }
            
            // Written into the session before the insert so the saved record carries it.
            parSession.calendarEventId = calendarEventId; 

            // We save locally even if we didn't succeed to add entry in mobile's calendar
            SessionCollection.Insert(parSession);
            SessionUpdateTimeStamp += 1;

            // Registration needs isSuccess, which is true when the calendar step succeeded or was
            // skipped, plus a competition id in the custom properties. A failed calendar add
            // therefore skips registration even though the session was saved.
            if(isSuccess && parSession.session_type == SessionType.Competition && parSession.customProperties.TryGetValue(SessionCustomProperties.CompetId, out string competIdFound))
            {
                CompetitionParticipantsDataStore competitionParticipantsDataStore = DependencyService.Get<CompetitionParticipantsDataStore>();
                await competitionParticipantsDataStore.RequestRegisterAsCompetParticipant(competIdFound);
            }

            return (isSuccess, errorMessage);
        }

        public async Task<(bool isSuccess, string errorMessage)> RequestValidateEditedSession(OneSession parSession)
        {
            // Needed to initialize collection on local DB
            RequestLoadSessionList();

            //update entry in mobile's calendar linked to Runs'
            IDeviceCalendarManager deviceCalendarManager = DependencyService.Get<IDeviceCalendarManager>();
            bool isSuccess = true;
            string errorMessage = string.Empty;
            (isSuccess, errorMessage) = await deviceCalendarManager.UpdateEvent(parSession);
            
            // The local record is updated whatever the calendar update returned; a failure is only
            // passed back to the caller.
            SessionCollection.Update(parSession);
            SessionUpdateTimeStamp += 1;

            return (isSuccess, errorMessage);
        }

        public async Task<(bool isSuccess, string errorMessage)> RequestRemoveSession(OneSession parSession)
        {
            // Needed to initialize collection on local DB
            RequestLoadSessionList();

            // The local delete comes before the calendar removal, so the session is gone locally
            // even if removing its calendar event fails.
            SessionCollection.Delete(parSession._id);
            SessionUpdateTimeStamp += 1;
        
            //remove entry in mobile's calendar linked to Runs'
            IDeviceCalendarManager deviceCalendarManager = DependencyService.Get<IDeviceCalendarManager>();
            bool isSuccess = true;
            string errorMessage = string.Empty;
            (isSuccess, errorMessage) = await deviceCalendarManager.RemoveEvent(parSession);


            // As when adding, unregistration is skipped when the calendar removal reports failure.
            if(isSuccess && parSession.session_type == SessionType.Competition && parSession.customProperties.TryGetValue(SessionCustomProperties.CompetId, out string competIdFound))
            {
                CompetitionParticipantsDataStore competitionParticipantsDataStore = DependencyService.Get<CompetitionParticipantsDataStore>();
                await competitionParticipantsDataStore.RequestUnregisterAsCompetParticipant(competIdFound);
            }

            return (isSuccess, errorMessage);
        }

        public void RequestLoadSessionList()
        {
            // Existence is checked before GetCollection so that the date index is ensured only for
            // a new collection; every query here filters and sorts on date.
            if(SessionCollection == null)
            {
                LocalDatabaseStorageManager database = DependencyService.Get<LocalDatabaseStorageManager>();
                bool alreadyExist = database.CollectionExists(SessionCollectionName);
                SessionCollection = database.GetCollection<OneSession>(SessionCollectionName);
                if(!alreadyExist)
                {
                    SessionCollection.EnsureIndex(x=>x.date);
                }
            }
        }

        /// <summary>
        /// Example: with skip 50 and take 50, this returns the 51st to 100th sessions dated at or
        /// after parDate, earliest first.
        /// </summary>
        public async Task<ObservableRangeCollection<OneSession>> GetSessionListSinceDate(DateTime parDate, int parNbResultToSkip = 0, int parNbResultToGet = 50)
        {
            RequestLoadSessionList();

            SetIsBusy(true);

            var entitiesResultset = await Task.Run( () => new ObservableRangeCollection<OneSession>(
                SessionCollection.Find(x=>x.date >= parDate).OrderBy(x=>x.date).Skip(parNbResultToSkip).Take(parNbResultToGet)
            ));
            
            SetIsBusy(false);
            
            return entitiesResultset;
        }

        /// <summary>
        /// Strictly before parDate and newest first, so paging with skip walks back in time; a
        /// session dated exactly parDate belongs to GetSessionListSinceDate instead.
        /// </summary>
        public async Task<ObservableRangeCollection<OneSession>> GetSessionListToDate(DateTime parDate, int parNbResultToSkip = 0, int parNbResultToGet = 50)
        {
            RequestLoadSessionList();

            SetIsBusy(true);

            var entitiesResultset = await Task.Run( () => new ObservableRangeCollection<OneSession>(
                SessionCollection.Find(x=>x.date < parDate).OrderByDescending(x=>x.date).Skip(parNbResultToSkip).Take(parNbResultToGet)
            ));
            
            SetIsBusy(false);
            return entitiesResultset;
        }

        /// <summary>
        /// Only sessions dated after the moment of the call whose competition id property equals
        /// parCompetId are returned.
        /// </summary>
        public async Task<IEnumerable<OneSession>> GetSessionsCreatedFromCompetition(string parCompetId)
        {
            RequestLoadSessionList();

            SetIsBusy(true);

            var entitiesResultset = await Task.Run( () => 
                SessionCollection.Find(x=>x.date > DateTime.Now && x.customProperties[SessionCustomProperties.CompetId] == parCompetId )
            );
            
            SetIsBusy(false);
            
            return entitiesResultset;
        }


        public event SessionDataStoreIsBusyEventHandler IsBusyPropertyChanged;

        /// <summary>
        /// Raises the event only when IsBusy flips. Example: 0→1 raises true, 1→2 and 2→1 raise
        /// nothing, and 1→0 raises false.
        /// </summary>
        private void SetIsBusy(bool parIsBusy)
        {
            var oldValue = IsBusy;

            if(parIsBusy)
            {
                NbBusyRequest += 1;
            }
            else
            {
                NbBusyRequest -= 1;
            }

            if(oldValue != IsBusy && IsBusyPropertyChanged != null)
            {
                IsBusyPropertyChanged(this, IsBusy);
            }
        }
    }   
}
