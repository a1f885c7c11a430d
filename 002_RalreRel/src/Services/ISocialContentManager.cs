/*
 * Shares a text with the store link on the user's Facebook feed. RequestShareDatasOnFacebook marks
 * a share in progress, loads a stored account if none is held, and hands a posting callback to the
 * subclass's login. IsSharingData goes back to false when the post finishes, when it throws, or
 * when Auth_Error reports a failed login. Stored accounts are dropped when the user turns off
 * keeping them, or when a post fails for a reason other than a timeout.
 */
using CallaDex;
using RalreRel.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Auth;
using Xamarin.Forms;

namespace RalreRel.Services
{
    public abstract class ISocialContentManager
    {
        protected const string ServiceName = "Facebook";
        private const string PreferencesKeepSocialAccountsKey = "KeepSocialAccounts";

        public bool IsSharingData { get; private set; }
        /// <summary>
        /// Set only by RetrieveAccount and cleared by ForgetAccounts. The post itself uses the
        /// account the subclass passes to the callback.
        /// </summary>
        protected Account FacebookAccount;

        public ISocialContentManager()
        {
            FacebookAccount = null;
            IsSharingData = false;
        }

        /// <summary>
        /// Implementations receive the action to call with the account to post with once login
        /// succeeds.
        /// </summary>
        protected abstract void LoginAndCallFunctionOnSuccess(Action<Account> parSuccessLoginFunc);

        public async Task RequestShareDatasOnFacebook(string parText)
        {
            IsSharingData = true;
            if(FacebookAccount == null)
            {
                await RetrieveAccount();
            }

            // The async lambda becomes an async void Action, so this method returns before the
            // post is done. IsSharingData tracks completion instead.
            LoginAndCallFunctionOnSuccess(async (parAccount) =>
            {
                try
                {
                    await ShareMessageAndUrlOnFacebookUsingAccount(parAccount, parText, Localisation.PlayStoreURL);
                }
                catch (Exception ex)
                {
                    // A post that cannot be sent, e.g. without network, is told like a server that
                    // cannot be reached, and another share can start.
                    Console.WriteLine("Failed to post on Facebook {0}", ex.Message);
                    DependencyService.Get<IToastManager>().LongAlert(HttpStatusCodeHelper.TranslateHttpResultCode(HttpStatusCode.ServiceUnavailable));
                    IsSharingData = false;
                }
            });
        }

        public bool MustSaveSocialAccounts
        {
            get
            {
                var tmpPreferenceManager = DependencyService.Get<PreferencesManager>();
                // Defaults to true when never set.
                bool tmpResult = tmpPreferenceManager.GetPreference(PreferencesKeepSocialAccountsKey, true);
                return tmpResult;
            }
            set
            {
                var tmpPreference = DependencyService.Get<PreferencesManager>();
                tmpPreference.AddOrUpdatePreference(PreferencesKeepSocialAccountsKey, value);
                // Turning keeping off also clears the held account and every account in the secure
                // store.
                if (value == false)
                    ForgetAccounts();
            }
        }

        /// <summary>
        /// Asks for the publish_actions scope and lets the user cancel. This method neither hooks
        /// the authenticator's events nor shows it.
        /// </summary>
        protected OAuth2Authenticator CreateAuthenticator()
        {
            var tmpAuthenticator = new OAuth2Authenticator(
                clientId: "YOUR_FACEBOOK_APP_ID",
                scope: "publish_actions",
                authorizeUrl: new Uri("https://m.facebook.com/dialog/oauth/"),
                redirectUrl: new Uri("https://www.facebook.com/connect/login_success.html"))
            {
                AllowCancel = true,
                Title = Localisation.TitleAuthFacebook,
            };

            return tmpAuthenticator;
        }

        /// <summary>
        /// Matches the authenticator's Error event. It hides the login view before the toast and
        /// clears IsSharingData so that a new share can start.
        /// </summary>
        protected void Auth_Error(object parSender, AuthenticatorErrorEventArgs parErrorArgs)
        {
            Console.WriteLine("Failed to authentificate on Facebook {0}", parErrorArgs.Message);
            VirtualHideLoginView();
            IToastManager tmpToastManager = DependencyService.Get<IToastManager>();
            tmpToastManager.LongAlert(String.Format(Localisation.ErrorLoginFacebookFailed, parErrorArgs.Message));
            IsSharingData = false;
        }

        protected abstract void VirtualHideLoginView();

        private async Task RetrieveAccount()
        {
            List<Account> tmpAccounts = await Helpers.SecureStorageAccountStore.FindAccountsForServiceAsync(ServiceName);

            // With several stored accounts the first one is used, and with none FacebookAccount
            // stays null.
            if (tmpAccounts.Count > 0)
            {
                FacebookAccount = tmpAccounts[0];
            }
        }

        private void ForgetAccounts()
        {
            FacebookAccount = null;
            Helpers.SecureStorageAccountStore.RemoveAll();
        }

        private async Task ShareMessageAndUrlOnFacebookUsingAccount(Account parAccount, string parText, string parURL)
        {
            // Serialises to {"value":"ALL_FRIENDS"}, the privacy form sent with the post. If
            // serialisation fails, the privacy parameter is sent as an empty string.
            FacebookPrivacyValue tmpOnlyFriendsValue = new FacebookPrivacyValue() { value = "ALL_FRIENDS" };
            String tmpPrivacyValue = String.Empty;
            try
            {
                tmpPrivacyValue = JsonConvert.SerializeObject(tmpOnlyFriendsValue);
            }
            catch
            {
                Console.WriteLine("Failed to serialize privacy policy in ShareMessageAndUrlOnFacebookUsingAccount");
            }
            var tmpParameters = new Dictionary<string, string>();
            tmpParameters.Add("message", parText);
            tmpParameters.Add("link", parURL);
            tmpParameters.Add("privacy", tmpPrivacyValue);

            Uri tmpFeedUri = new Uri("https://graph.facebook.com/me/feed");
            OAuth2Request tmpShareRequest = new OAuth2Request("POST", tmpFeedUri, tmpParameters, parAccount);
            // A thrown exception, such as one caused by no network, propagates to the catch in the
            // callback of RequestShareDatasOnFacebook.
            var tmpResponse = await tmpShareRequest.GetResponseAsync();

            String tmpMessageToToast = String.Empty;
            if(HttpStatusCodeHelper.IsSuccessStatusCode(tmpResponse.StatusCode))
            {
                tmpMessageToToast = Localisation.PostSuccessFacebook;
            }
            else 
            {
                tmpMessageToToast = HttpStatusCodeHelper.TranslateHttpResultCode(tmpResponse.StatusCode);
                // Any failure status other than 408 or 504 drops the held and stored accounts, so
                // the next share finds none in the store. A timeout keeps them for a retry.
                if(tmpResponse.StatusCode != HttpStatusCode.RequestTimeout && tmpResponse.StatusCode != HttpStatusCode.GatewayTimeout)
                {
                    ForgetAccounts();
                }
            }

            var tmpToastManager = DependencyService.Get<IToastManager>();
            tmpToastManager.LongAlert(tmpMessageToToast);
            IsSharingData = false;
        }

        private class FacebookPrivacyValue
        {
            public string value = string.Empty;
        }
    }
}
