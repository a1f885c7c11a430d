/*
 * Manages three things behind DependencyService: the user's friend list, a nickname search for
 * users, and a friend's upcoming competitions. The friend list and the nickname search each have
 * their own busy flag and collection, and each replaces the whole collection on success and shows
 * a toast for a non-success status. Friend competitions reuse AbstractCompetitionRetriever's
 * paging with a parameter object that carries the friend id, and no page cap is set, so paging
 * stops only on a short page. Add and remove requests bump TimeStampAddRemoveFriend before they
 * are sent.
 */
using RalreRel.Helpers;
using RalreRel.Models;
using RalreRel.WebRequest;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(RalreRel.Services.FriendDataStore))]
namespace RalreRel.Services
{
    public class FriendDataStore : AbstractCompetitionRetriever
    {
        // Friends
        public Boolean IsBusyForFriendList { get; private set; }

        public ObservableRangeCollection<OneFriend> FriendItems { get; private set; }
        /// <summary>
        /// Incremented before each add or remove request, whatever its result, so it counts
        /// requests issued during this instance's lifetime.
        /// </summary>
        public int TimeStampAddRemoveFriend { get; private set; }

        // Users by nickname
        public Boolean IsBusyForFriendByNickname { get; private set; }

        public ObservableRangeCollection<OneUserByNickname> FriendByNicknameItems { get; private set; }

        public FriendDataStore()
        {
            FriendItems = new ObservableRangeCollection<OneFriend>();
            FriendByNicknameItems = new ObservableRangeCollection<OneUserByNickname>();
            IsBusyForFriendList = false;
            IsBusyForFriendByNickname = false;
            TimeStampAddRemoveFriend = 0;
        }

        public async Task RequestRefreshFriendList()
        {
            // Overlapping refreshes are dropped, not queued.
            if (IsBusyForFriendList)
                return;

            SetIsBusyForFriendList(true);

            try
            {
                var (retrievalResult, retreivedFriends) = await FriendRequest.GetAllFriends();

                // A null list clears the friends, while an empty list replaces them with nothing;
                // both leave FriendItems empty.
                if (retreivedFriends != null)
                {
                    FriendItems.ReplaceRange(retreivedFriends);
                }
                else
                {
                    FriendItems.Clear();
                }

                // Check result of retrieval, and show alert if there is an issue
                if (!HttpStatusCodeHelper.IsSuccessStatusCode(retrievalResult)) // Show error
                {
                    string errorResultString = HttpStatusCodeHelper.TranslateHttpResultCode(retrievalResult);
                    IToastManager toastManager = DependencyService.Get<IToastManager>();
                    toastManager.LongAlert(errorResultString);
                }
            }
            catch(Exception ex)
            {
                // After an exception FriendItems keeps its previous content and no toast is shown.
                Console.WriteLine("Unable to load friends : {0}", ex);
            }
            finally
            {
                SetIsBusyForFriendList(false);
            }
        }

        public async Task<HttpStatusCode> RequestAddFriend(string parFriendId)
        {
            // The counter moves before the await, so it changes even when the request fails or
            // throws.
            TimeStampAddRemoveFriend++;
            var result = await FriendRequest.AddFriend(parFriendId);
            return result;
        }

        public async Task<HttpStatusCode> RequestRemoveFriend(string parFriendId)
        {
            TimeStampAddRemoveFriend++;
            var result = await FriendRequest.RemoveFriend(parFriendId);
            return result;
        }

        /// <summary>
        /// Mirrors the base class's SetIsBusy for the separate friend-list flag.
        /// </summary>
        private void SetIsBusyForFriendList(bool parIsBusy)
        {
            if (parIsBusy != IsBusyForFriendList)
            {
                IsBusyForFriendList = parIsBusy;
            }
        }

        public async Task RequestSearchFriendByNickname(string parNicknameToSearch)
        {
            if (IsBusyForFriendByNickname)
                return;

            // The plain flag is set here without a helper; the finally block clears it.
            IsBusyForFriendByNickname = true;

            try
            {
                // The result is a key/value pair: Key is the HTTP status and Value is the user
                // list.
                var retreivedFriends = await FriendRequest.SearchFriendByNickname(parNicknameToSearch);
                // A null Value throws here and goes to the catch, which leaves the previous search
                // results in place.
                Console.WriteLine("RequestSearchFriendByNickname -> {0} users received for {1}", retreivedFriends.Value.Count, parNicknameToSearch);

                // The results are shown before the status is checked, so a failed search still
                // replaces the list with whatever Value holds.
                FriendByNicknameItems.ReplaceRange(retreivedFriends.Value);

                // Check result of retrieval, and show alert if there is an issue
                if (!HttpStatusCodeHelper.IsSuccessStatusCode(retreivedFriends.Key)) // Show error
                {
                    string errorResultString = HttpStatusCodeHelper.TranslateHttpResultCode(retreivedFriends.Key);
                    IToastManager toastManager = DependencyService.Get<IToastManager>();
                    toastManager.LongAlert(errorResultString);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("RequestSearchFriendByNickname failed : exception message is {0}", ex.Message);
            }
            finally
            {
                IsBusyForFriendByNickname = false;
            }
        }

        /// <summary>
        /// Adds the friend id to the page index; both are fixed at construction.
        /// </summary>
        public class FriendCompetitionRequestParameters : ICompetitionRetrieverParams
        {
            public int PageToGet { get; private set; }
            public readonly string FriendId;

            public FriendCompetitionRequestParameters(int parPageToGet, string parFriendId)
            {
                FriendId = parFriendId;
                PageToGet = parPageToGet;
            }
        }

        /// <summary>
        /// The page comes from the interface and the friend id from the cast; this store only
        /// passes in this parameter type.
        /// </summary>
        protected override async Task<(HttpStatusCode, List<OneCompetitionSummary>)> VirtualRetrieveCompetList(ICompetitionRetrieverParams parParams)
        {
            FriendCompetitionRequestParameters finalParams = parParams as FriendCompetitionRequestParameters;
            var retrievedCompetitions = await FriendRequest.GetAllUpcomingCompetitionsForFriend(parParams.PageToGet, finalParams.FriendId);
            return retrievedCompetitions;
        }



        /// <summary>
        /// Results land in the inherited CompetitionItems, and because the base starts at -1 with
        /// no cap, only a page with fewer than 20 items ends paging.
        /// </summary>
        public async Task RequestGetCompetitionsForFriend(FriendCompetitionRequestParameters parParams)
        {
            await RequestGetCompetitions(parParams);
        }
    }
}
