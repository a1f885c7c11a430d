/*
 * Signs the user in, creates accounts and changes or resets passwords, keeping the credentials
 * held by WebRequestManager in step with what the server accepted. Connecting runs in two steps, a
 * new auth token from the credentials and then the device id sent with UserRequest, and
 * ConnectEvent fires only once both succeed. Most requests hand the HTTP status back to the
 * caller, and disconnecting resets the credentials before DisconnectEvent fires.
 */
using System.Net;
using System.Threading.Tasks;
using RalreRel.Helpers;
using RalreRel.WebRequest;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(RalreRel.Services.NetworkConnectionManager))]
namespace RalreRel.Services
{
    /// <summary>
    /// Facade over WebRequestManager and UserRequest: login, account and password requests, and
    /// the events telling the app that the user connected or disconnected.
    /// </summary>
    public class NetworkConnectionManager
    {
        public event NetworkConnectionStatusEventHandler ConnectEvent;
        public event NetworkConnectionStatusEventHandler DisconnectEvent;

        /// <summary>
        /// Fetched from DependencyService on each read rather than held; by default it hands back
        /// one shared instance, so every call here sees the same credentials.
        /// </summary>
        private WebRequestManager WebManager => DependencyService.Get<WebRequestManager>();

        /// <summary>
        /// Connected means a valid auth token, while NeedClientCredentials only asks whether
        /// credentials are held.
        /// </summary>
        public bool IsConnected() => WebManager.HasValidAuthToken();

        public bool NeedClientCredentials() => !WebManager.HasClientCredentials();

        public string GetLocalUserId() => WebManager.LocalUserId ?? string.Empty;

        public async Task LoadLoginCredentialsAndConnectIFN()
        {
            WebManager.LoadLoginCredentials();
            // With no saved credentials nothing is sent and no event fires.
            if (WebManager.HasClientCredentials())
                await RequestConnect();
        }

        /// <summary>
        /// Checks the credentials held, links the device to the account (403: device banned),
        /// then raises ConnectEvent.
        /// </summary>
        public async Task<HttpStatusCode> RequestConnect()
        {
            HttpStatusCode result = await WebManager.RequestUpdateClientAuthToken();
            // The device id is sent only after a new token; the first failing status is the one
            // returned.
            if (result.IsSuccessStatusCode())
                result = await UserRequest.RequestUpdateUserDeviceId();

            if (result.IsSuccessStatusCode())
                ConnectEvent?.Invoke(this);

            return result;
        }

        public async Task<HttpStatusCode> RequestConnect(string parEmail, string parPassword)
        {
            WebManager.SetClientCredentials(parEmail, parPassword);
            HttpStatusCode result = await RequestConnect();

            // A refused login must not leave the typed credentials held
            if (!result.IsSuccessStatusCode())
                WebManager.ResetClientCredentials();

            return result;
        }

        public async Task<HttpStatusCode> RequestCreateAccount(string parEmail, string parPassword, string parNickName, int parBirthYear, string parGender)
        {
            // The token from the creation reply is handed to SetClientCredentials with the email
            // and password.
            var (result, token) = await UserRequest.CreateUserAccount(parEmail, parPassword, parNickName, parBirthYear, parGender);
            if (result.IsSuccessStatusCode())
            {
                WebManager.SetClientCredentials(parEmail, parPassword, token);
                // Learns the user id of the new account
                if ((await WebManager.RequestUpdateClientAuthToken()).IsSuccessStatusCode())
                    ConnectEvent?.Invoke(this);
            }

            // The creation status is returned even when the token step fails, and in that case
            // ConnectEvent does not fire.
            return result;
        }

        public Task<HttpStatusCode> RequestGetReInitPasswordCode(string parEmail) => UserRequest.GetReInitPasswordCode(parEmail);

        public Task<HttpStatusCode> RequestResetPassword(string parEmail, string parCode, string parNewPassword) => UserRequest.ResetPassword(parEmail, parCode, parNewPassword);

        public async Task<HttpStatusCode> RequestChangePassword(string parEmail, string parOldPassword, string parNewPassword)
        {
            HttpStatusCode result = await UserRequest.RequestChangePassword(parEmail, parOldPassword, parNewPassword);
            // The credentials held (and saved) follow the new password
            if (result.IsSuccessStatusCode() && WebManager.HasClientCredentials())
            {
                WebManager.SetClientCredentials(parEmail, parNewPassword);
                // The token request's status is ignored, since the password change itself already
                // succeeded.
                await WebManager.RequestUpdateClientAuthToken();
            }

            return result;
        }

        public void RequestDisconnect()
        {
            // DisconnectEvent handlers run after the credentials are reset.
            WebManager.ResetClientCredentials();
            DisconnectEvent?.Invoke(this);
        }
    }
}
