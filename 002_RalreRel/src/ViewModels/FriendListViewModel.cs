/*
 * Keeps its own FriendItems collection of OneFriendViewModel wrappers, rebuilt from the
 * FriendDataStore list on each forced refresh and sorted by invitation status.
 * RefreshFriendListIFN rebuilds when more than a minute has passed, when the store's add/remove
 * timestamp differs from the last snapshot, or when the local user id has changed.
 * RequestRemoveFriend and RequestConfirmFriendInvitation call the store and rebuild only on an
 * HTTP success code. Failures are shown as toasts, and removal also shows a toast on success.
 */
using System;
using CallaDex;
using System.Threading.Tasks;
using RalreRel.Models;
using System.Collections.Generic;
using RalreRel.Helpers;
using RalreRel.Services;
using Xamarin.Forms;
using System.Linq;
using System.ComponentModel;
using System.Net;

namespace RalreRel.ViewModels
{
    public class FriendListViewModel : INotifyPropertyChanged
    {
        private static readonly TimeSpan DelayMinBetweenRequest = new TimeSpan(0, 1, 0);

        private DateTime DateLastRequest;

        /// <summary>
        /// Snapshot of the store's TimeStampAddRemoveFriend at the last rebuild; a different
        /// current value means the friend list changed after that rebuild.
        /// </summary>
        private int LastTimeStampAddRemoveFriend;

        /// <summary>
        /// Snapshot of the local user id at the last rebuild; a different current value means the
        /// list was built for another user.
        /// </summary>
        private string LastLocalUserId;

        public bool IsBusyForFriendListRequest
        {
            get => DependencyService.Get<FriendDataStore>().IsBusyForFriendList;
        }

        public ObservableRangeCollection<OneFriendViewModel> FriendItems { get; private set; }

        /// <summary>
        /// Becomes false again after RequestRemoveFriend resets DateLastRequest, until the
        /// following rebuild sets it.
        /// </summary>
        public bool HasMadeAtLeastOneRequest
        {
            get => (DateLastRequest != DateTime.MinValue);
        }

        public FriendListViewModel()
        {
            this.FriendItems = new ObservableRangeCollection<OneFriendViewModel>();
            this.DateLastRequest = DateTime.MinValue;
            // Both snapshots match at construction, so the first refresh is triggered by the
            // MinValue time check alone.
            LastTimeStampAddRemoveFriend = DependencyService.Get<FriendDataStore>().TimeStampAddRemoveFriend;
            LastLocalUserId = DependencyService.Get<NetworkConnectionManager>().GetLocalUserId();
        }

        public async Task RefreshFriendListIFN()
        {
            bool needRefresh = ((DateTime.Now - DateLastRequest) > DelayMinBetweenRequest)
                || LastTimeStampAddRemoveFriend != DependencyService.Get<FriendDataStore>().TimeStampAddRemoveFriend
                || LastLocalUserId != DependencyService.Get<NetworkConnectionManager>().GetLocalUserId();

            if (!needRefresh)
            {
                return;
            }

            await ForceRefreshFriendList();
        }

        private async Task ForceRefreshFriendList()
        {
            // All three snapshots are taken before the await, so a RefreshFriendListIFN call made
            // during the load finds nothing new and returns.
            this.DateLastRequest = DateTime.Now;
            LastTimeStampAddRemoveFriend = DependencyService.Get<FriendDataStore>().TimeStampAddRemoveFriend;
            LastLocalUserId = DependencyService.Get<NetworkConnectionManager>().GetLocalUserId();
            // Emptied before the request, so the view shows no stale friends while loading.
            FriendItems.Clear();
            FriendDataStore friendStore = DependencyService.Get<FriendDataStore>();
            OnPropertyChanged("IsBusyForFriendListRequest");
            await friendStore.RequestRefreshFriendList();
            OnPropertyChanged("IsBusyForFriendListRequest");
            List<OneFriendViewModel> listVM = new List<OneFriendViewModel>();
            foreach (OneFriend oneFriend in friendStore.FriendItems)
            {
                listVM.Add(new OneFriendViewModel() { friend = oneFriend });
            }
            // Sorted by the numeric value of invitation_status; OrderBy is stable, so friends with
            // equal status keep the store's order.
            FriendItems.ReplaceRange(listVM.OrderBy(friendViewModel => (int)friendViewModel.friend.invitation_status));
            OnPropertyChanged("FriendItems");
        }

        public async Task RequestRemoveFriend(OneFriend parFriend)
        {
            string message;
            HttpStatusCode resultCode = await DependencyService.Get<FriendDataStore>().RequestRemoveFriend(parFriend.friend_id);
            message = string.Empty;
            // Reset before the result is checked, so the next RefreshFriendListIFN reloads even if
            // the removal failed; on success the rebuild below sets it again.
            DateLastRequest = DateTime.MinValue; // Force refresh
            if (!HttpStatusCodeHelper.IsSuccessStatusCode(resultCode))
            {
                message = HttpStatusCodeHelper.TranslateHttpResultCode(resultCode);
            }
            else
            {
                // The success text is built from Localisation.FriendRemoved with the friend's
                // nickname.
                message = string.Format(Localisation.FriendRemoved, parFriend.shared_infos.nickname);
            }

            IToastManager toast = DependencyService.Get<IToastManager>();
            toast.LongAlert(message);

            // The list is rebuilt only after the toast is shown, and only on success.
            if (HttpStatusCodeHelper.IsSuccessStatusCode(resultCode))
            {
                await ForceRefreshFriendList();
            }
        }

        public async Task RequestConfirmFriendInvitation(OneFriend parFriend)
        {
            HttpStatusCode resultCode = await DependencyService.Get<FriendDataStore>().RequestAddFriend(parFriend.friend_id);
            // On failure only the translated HTTP error is shown; success shows no toast and just
            // rebuilds the list.
            if (!HttpStatusCodeHelper.IsSuccessStatusCode(resultCode))
            {
                string message = HttpStatusCodeHelper.TranslateHttpResultCode(resultCode);

                IToastManager toast = DependencyService.Get<IToastManager>();
                toast.LongAlert(message);
            }
            else
            {
                await ForceRefreshFriendList();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string parPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(parPropertyName));
        }
    }
}
