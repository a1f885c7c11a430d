/*
 * Routes the account and connection calls a page needs. Each method looks up the
 * NetworkConnectionManager, or the WebRequestManager for saved credentials, through the dependency
 * service on every call and passes arguments and results straight through, keeping no state. The
 * async methods return the manager's HTTP status code unchanged, leaving callers to judge success.
 */
using System.Net;
using RalreRel.Helpers;
using RalreRel.Services;
using RalreRel.WebRequest;
using Xamarin.Forms;

namespace RalreRel.ViewModels
{
    public class NetworkViewModel
    {
        public NetworkViewModel()
        {
        }

        /// <summary>
        /// Both query methods answer from the manager's state at the moment of the call; nothing is
        /// cached here.
        /// </summary>
        public bool IsConnected()
        {
            NetworkConnectionManager networkConnectionManager = DependencyService.Get<NetworkConnectionManager>();
            return networkConnectionManager.IsConnected();
        }

        public bool NeedClientCredentials()
        {
            NetworkConnectionManager networkConnectionManager = DependencyService.Get<NetworkConnectionManager>();
            return networkConnectionManager.NeedClientCredentials();
        }

        /// <summary>
        /// Signs in with an explicit e-mail and password; the awaited status code is returned as
        /// is.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpStatusCode> RequestConnect(string parEmail, string parPassword)
        {
            NetworkConnectionManager networkConnectionManager = DependencyService.Get<NetworkConnectionManager>();
            var resultCode = await networkConnectionManager.RequestConnect(parEmail, parPassword);
            return resultCode;
        }

        /// <summary>
        /// Overload that passes no credentials, calling the manager's parameterless RequestConnect.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpStatusCode> RequestConnect()
        {
            NetworkConnectionManager networkConnectionManager = DependencyService.Get<NetworkConnectionManager>();
            var resultCode = await networkConnectionManager.RequestConnect();
            return resultCode;
        }

        /// <summary>
        /// All five account fields, with birth year as an int and gender as a string, go unchanged
        /// to the manager.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpStatusCode> RequestCreateAccount(string parEmail, string parPassword, string parNickName, int parBirthYear, string parGender)
        { 
            NetworkConnectionManager networkConnectionManager = DependencyService.Get<NetworkConnectionManager>();
            var resultCode = await networkConnectionManager.RequestCreateAccount(parEmail, parPassword, parNickName, parBirthYear, parGender);
            return resultCode;
        }

        /// <summary>
        /// Asks for a reinitialisation code for the e-mail; RequestResetPassword below takes a code
        /// together with the e-mail and new password.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpStatusCode> RequestGetReInitPasswordCode(string parEmail)
        {
            NetworkConnectionManager networkConnectionManager = DependencyService.Get<NetworkConnectionManager>();
            var resultCode = await networkConnectionManager.RequestGetReInitPasswordCode(parEmail);
            return resultCode;
        }

        public async System.Threading.Tasks.Task<HttpStatusCode> RequestResetPassword(string parEmail, string parCode, string parNewPassword)
        {
            NetworkConnectionManager networkConnectionManager = DependencyService.Get<NetworkConnectionManager>();
            var resultCode = await networkConnectionManager.RequestResetPassword(parEmail, parCode, parNewPassword);
            return resultCode;
        }

        /// <summary>
        /// Unlike a reset, a change passes the old password instead of a code.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpStatusCode> RequestChangePassword(string parEmail, string parOldPassword, string parNewPassword)
        {
            NetworkConnectionManager networkConnectionManager = DependencyService.Get<NetworkConnectionManager>();
            var resultCode = await networkConnectionManager.RequestChangePassword(parEmail, parOldPassword, parNewPassword);
            return resultCode;
        }

        /// <summary>
        /// The out values come straight from the web request manager's saved login and password;
        /// this method only forwards them.
        /// </summary>
        public void FillSavedLoginAndPassword(out string outLogin, out string outPassword)
        {
            WebRequestManager webRequestManager = DependencyService.Get<WebRequestManager>();
            webRequestManager.FillSavedLoginAndPassword(out outLogin, out outPassword);
        }

    }
}
