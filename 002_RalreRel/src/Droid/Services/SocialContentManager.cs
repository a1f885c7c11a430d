using System;
using RalreRel.Models;
using RalreRel.Services;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using RalreRel.Helpers;
using RalreRel.ViewModels;
using Xamarin.Auth;
using Xamarin.Forms;
using RalreRel.Droid.Services;
using RalreRel.Views;
using Plugin.CurrentActivity;

[assembly: Xamarin.Forms.Dependency(typeof(RalreRel.Droid.Services.SocialContentManager))]
namespace RalreRel.Droid.Services
{
    internal class SocialContentManager : ISocialContentManager
    {
        public SocialContentManager() : base()
        {
        }


        /// <summary>
        /// Log in through Facebook if needed, then call the given function with the account
        /// </summary>
        /// <param name="parSuccessLoginFunc">Function called with the account once logged in</param>
        protected override void LoginAndCallFunctionOnSuccess(Action<Account> parSuccessLoginFunc)
        {
            // Already logged in ?
            if (this.FacebookAccount != null)
            {
                // A stored account is reused without showing the login UI.
                parSuccessLoginFunc(this.FacebookAccount);
                return;
            }


            Context ctx = CrossCurrentActivity.Current.Activity;

            // Else, try to authenticate through Facebook
            var auth = this.CreateAuthenticator();
            auth.Completed += async (s, e) =>
            {
                if (e.IsAuthenticated)
                {
                    // The account is cached and saved only when the preference allows it;
                    // otherwise the next call shows the login again.
                    if (this.MustSaveSocialAccounts)
                    {
                        this.FacebookAccount = e.Account;
                        await SecureStorageAccountStore.SaveAsync(this.FacebookAccount, ServiceName);
                    }
                    // Called only on successful authentication; a cancelled login calls nothing.
                    parSuccessLoginFunc(e.Account);
                }
            };
            auth.Error += Auth_Error;


            // Present the OAuth UI so that the user can authenticate.
            try
            {
                // A failure to start the activity is only logged, so the callback is never
                // invoked.
                ctx.StartActivity(auth.GetUI(ctx));
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to start activity to login with facebook, error was {0}", ex.Message);
            }
        }


        protected override void VirtualHideLoginView()
        {
            Android.App.Activity activity = CrossCurrentActivity.Current.Activity;  
            // Only a separate login activity is finished; MainActivity must stay alive.
            if (activity.GetType() != typeof(MainActivity))
            {
                activity.Finish();              // Return to social activity
            }
        }

    }
}
