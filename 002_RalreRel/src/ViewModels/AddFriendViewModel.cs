/*
 * Backs the add-friend screen. A command searches users by nickname through the FriendDataStore
 * service and copies the results into a bindable list. RequestAddFriend sends a friend request and
 * shows a toast when it fails. The store is resolved from DependencyService on each use, and the
 * busy flag is read straight from it.
 */
using System;
using Xamarin.Forms;
using System.Net;
using System.Threading.Tasks;

using RalreRel.Models;
using RalreRel.Services;
using RalreRel.Helpers;

using CallaDex;

namespace RalreRel.ViewModels
{
    public class AddFriendViewModel
    {
        public ObservableRangeCollection<OneUserByNickname> NicknameItems { get; private set; }

        public Command SearchNicknameCommand { get; }

        public AddFriendViewModel()
        {
            NicknameItems = new ObservableRangeCollection<OneUserByNickname>();

            SearchNicknameCommand = new Command( async (object parNicknameToSearch) =>
            {
                FriendDataStore _crtDataStore = DependencyService.Get<FriendDataStore>();

                // A command parameter that is not a string reaches the store as null.
                await _crtDataStore.RequestSearchFriendByNickname(parNicknameToSearch as string);

                // The store's results are read only after the await, so the search must have
                // filled FriendByNicknameItems by then.
                if (_crtDataStore.FriendByNicknameItems.Count == 0)
                {
                    // When nothing matches, the list holds a single placeholder whose only content
                    // is the localized no-match text in its nickname field, so the view shows a
                    // message row instead of an empty list.
                    OneUserByNickname _item = new OneUserByNickname()
                    {
                        shared_info = new OneUserInfo()
                        {
                            nickname = Localisation.NoNicknameMatch
                        }
                    };
                    NicknameItems.Clear();
                    NicknameItems.Add(_item);
                }
                else
                    NicknameItems.ReplaceRange(_crtDataStore.FriendByNicknameItems);
           });
        }

        public bool IsBusyForFriendByNicknameRequest
        {
            get { return DependencyService.Get<FriendDataStore>().IsBusyForFriendByNickname; }
        }

        public async Task<HttpStatusCode> RequestAddFriend(string parFriendId)
        {
            FriendDataStore _crtDataStore = DependencyService.Get<FriendDataStore>();

            HttpStatusCode _res = await _crtDataStore.RequestAddFriend(parFriendId);

            // The status is returned to the caller whether or not it succeeded; the toast is the
            // only error handling here.
            if (!_res.IsSuccessStatusCode())
            {
                string _errMsg = _res.TranslateHttpResultCode();

                IToastManager _manager = DependencyService.Get<IToastManager>();
                _manager.LongAlert(_errMsg);
            }

            return _res;
        }
    }
}
