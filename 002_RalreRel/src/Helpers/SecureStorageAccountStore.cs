/*
 * Keeps Xamarin.Auth accounts as one JSON list per service id in Xamarin.Essentials SecureStorage,
 * reading and rewriting the whole list on each save.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Auth;
using Xamarin.Essentials;

namespace RalreRel.Helpers
{
    public class SecureStorageAccountStore
    {
        public static async Task SaveAsync(Account account, string serviceId)
        {
            var accountList = await FindAccountsForServiceAsync(serviceId);

            // Usernames stay unique within a service: an entry with the same name is replaced, and
            // the new account goes to the end of the list.
            accountList.RemoveAll(a => a.Username == account.Username);
            accountList.Add(account);

            var serializedAccounts = JsonConvert.SerializeObject(accountList);
            await SecureStorage.SetAsync(serviceId, serializedAccounts);
        }

        public static async Task<List<Account>> FindAccountsForServiceAsync(string serviceId)
        {
            var accounts = await SecureStorage.GetAsync(serviceId);

            List<Account> ret;
            try
            {
                ret = JsonConvert.DeserializeObject<List<Account>>(accounts);
            }
            catch
            {
                // Any deserialization failure, such as malformed stored text, gives an empty list,
                // so a save starts a fresh one.
                ret = new List<Account>();
            }
            return ret;
        }

        public static void RemoveAll()
        {
            // Clears every key the app holds in SecureStorage, not just one service's list.
            SecureStorage.RemoveAll();
        }
    }
}
