/*
 * Caches user profiles fetched from the server, keyed by user id, together with the time of each
 * fetch. A profile is fetched again when forced, when it is absent, or when it is older than
 * fifteen minutes. A failed fetch returns a null profile with the server's status code and leaves
 * any older cached entry as it was. After the server accepts a nickname or gender change, the same
 * values are set on the local user's cached profile.
 */
using RalreRel.Helpers;
using RalreRel.Models;
using RalreRel.WebRequest;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(RalreRel.Services.UserInfoDataStore))]
namespace RalreRel.Services
{
    public class UserInfoDataStore
    {
        private Dictionary<string, (OneUserInfo, DateTime)> UserIdToUserInfosAndDateRefresh;
        private const int DelayBetweenRefreshInfoForOneUserInMinutes = 15;

        public UserInfoDataStore() : base()
        {
            UserIdToUserInfosAndDateRefresh = new Dictionary<string, (OneUserInfo, DateTime)>();
        }

        public async Task<(OneUserInfo, HttpStatusCode)> GetUserInfo(string parUserId, bool parForceRefresh)
        {
            OneUserInfo result = null;
            
            // OK is what a cache hit returns, since no request is made.
            HttpStatusCode requestResultCode = HttpStatusCode.OK;

            bool cachedValueAlreadyPresent = UserIdToUserInfosAndDateRefresh.TryGetValue(parUserId, out (OneUserInfo, DateTime) cachedValue);
            
            // Example: for a profile fetched at 10:00, a call at 10:14 uses the cache and one at
            // 10:16 fetches again; minutes are fractional, so 15.5 counts as stale.
            if(parForceRefresh || !cachedValueAlreadyPresent || (DateTime.Now - cachedValue.Item2).TotalMinutes > DelayBetweenRefreshInfoForOneUserInMinutes )
            {
                var resultFromServer = await UserInfoRequest.GetUserInfo(parUserId);
                requestResultCode = resultFromServer.Item1;
                if(HttpStatusCodeHelper.IsSuccessStatusCode(resultFromServer.Item1))
                {
                    UserIdToUserInfosAndDateRefresh[parUserId] = (resultFromServer.Item2, DateTime.Now);
                    result = resultFromServer.Item2;
                }
            }
            else
            {
                result = cachedValue.Item1;
            }

            return (result, requestResultCode);
        }

        public async Task<HttpStatusCode> RequestUpdateUserInfo(string parNickName, string parGender)
        {
            var resultCode = await UserInfoRequest.UpdateUserInfo(parNickName, parGender);

            if(HttpStatusCodeHelper.IsSuccessStatusCode(resultCode))
            {
                var localUserId = DependencyService.Get<NetworkConnectionManager>().GetLocalUserId();
                // An empty id skips the cache edit, and a user not yet cached stays uncached.
                if(localUserId.Length > 0)
                {
                    var valueFound = UserIdToUserInfosAndDateRefresh.TryGetValue(localUserId, out (OneUserInfo, DateTime) cachedInfos);
                    if(valueFound)
                    {
                        cachedInfos.Item1.nickname = parNickName;
                        cachedInfos.Item1.gender = parGender;
                    }
                }
            }
            
            return resultCode;
        }
    }
}
