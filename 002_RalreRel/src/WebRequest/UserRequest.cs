/*
 * Sends the account requests: creating a user, asking for a password code, resetting a password
 * with that code, changing a password, and updating the stored device id. Each method fills a
 * private data class whose snake_case property names become JSON keys, serializes it and sends it
 * through WebRequestManager. Only CreateUserAccount reads the response body, taking an auth token
 * from it. RequestUpdateUserDeviceId is the only method that uses LoginNeeded; the others send
 * NoAuthentificationRequired.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

using RalreRel.Helpers;
using RalreRel.Services;

using Xamarin.Forms;

using Newtonsoft.Json;

namespace RalreRel.WebRequest
{
    public class UserRequest
    {
        private class CreateUserAccountData
        {
            public string mail { get; set; } = String.Empty;
            public string password { get; set; } = String.Empty;
            public string nickname { get; set; } = String.Empty;
            public string year_birthdate { get; set; } = String.Empty;
            public string gender { get; set; } = String.Empty;
            public string device_id { get; set; } = String.Empty;
            public string language_code { get; set; } = String.Empty;

            /// <summary>
            /// The device id and language code come from the caller, so CreateUserAccount must
            /// resolve them before it builds this object.
            /// </summary>
            public CreateUserAccountData(string parEmail, string parPassword, string parNickName, int parBirthYear, string parGender, string parDeviceId, string parLanguageCode)
            {
                mail = parEmail;
                password = parPassword;
                nickname = parNickName;
                // The birth year is sent as a JSON string, e.g. 1990 becomes
                // "year_birthdate":"1990".
                year_birthdate = parBirthYear.ToString();
                gender = parGender;
                device_id = parDeviceId;
                language_code = parLanguageCode;
            }
        }

        /// <summary>
        /// Maps the "token" key of the account-creation response; if the key is absent, token keeps
        /// its String.Empty default.
        /// </summary>
        private class AuthTokenResult
        {
            public string token { get; set; } = String.Empty;
        }

        private class GetReInitPasswordData
        {
            public string mail { get; set; } = String.Empty;
            
            public GetReInitPasswordData(string parEmail)
            {
                mail = parEmail;
            }
        }
        private class ResetPasswordData
        {
            public string mail { get; set; } = String.Empty;
            public string code { get; set; } = String.Empty;
            public string new_password { get; set; } = String.Empty;

            public ResetPasswordData(string parEmail, string parCode, string parNewPassword)
            {
                mail = parEmail;
                code = parCode;
                new_password = parNewPassword;
            }
        }

        private class ChangePasswordData
        {
            public string mail { get; set; } = String.Empty;
            public string old_password { get; set; } = String.Empty;
            public string new_password { get; set; } = String.Empty;

            public ChangePasswordData(string parEmail, string parOldPassword, string parNewPassword)
            {
                mail = parEmail;
                old_password = parOldPassword;
                new_password = parNewPassword;
            }
        }

        private class UpdateUserDeviceIdParams
        {
            public string device_id { get; set; } = String.Empty;

            public UpdateUserDeviceIdParams(string parDeviceId)
            {
                device_id = parDeviceId;
            }
        }

        /// <summary>
        /// Returns the status paired with the auth token; the token is String.Empty unless a
        /// success response parses.
        /// </summary>
        public static async Task<KeyValuePair<HttpStatusCode, string>> CreateUserAccount(string parEmail, string parPassword, string parNickName, int parBirthYear, string parGender)
        {
            // Get Device Id
            IDeviceIdManager deviceUniqueIdProvider = DependencyService.Get<IDeviceIdManager>();
            string deviceId = deviceUniqueIdProvider.GetUniqueId();
            // Get language code
            ILocalize locService = DependencyService.Get<ILocalize>();
            string languageCode = locService.GetLanguageCodeEvenIfNotSupported();

            // Create data object
            CreateUserAccountData sendData = new CreateUserAccountData(parEmail, parPassword, parNickName, parBirthYear, parGender, deviceId, languageCode);
            // This serialization has no try/catch, unlike DeviceRequest and UserInfoRequest, so an
            // exception here reaches the caller.
            string sendDataJson = JsonConvert.SerializeObject(sendData);

            // Async call to register on server
            string authToken = String.Empty;
            string jsonRead = String.Empty;
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;

            WebRequestManager myWebRequestManager = DependencyService.Get<WebRequestManager>();
            (HttpStatusCode, string) resultHttpRequest = await myWebRequestManager.PUT_Json($"{WebRequestManager.UrlForWebRequest}users", sendDataJson, EAuthentificationType.NoAuthentificationRequired);
            (statusCode, jsonRead) = resultHttpRequest;

            if (HttpStatusCodeHelper.IsSuccessStatusCode(statusCode))
            {
                try
                {
                    // If the body is the JSON literal null, resultObject is null and the next line
                    // throws; the catch below turns that into NotAcceptable.
                    AuthTokenResult resultObject = JsonConvert.DeserializeObject<AuthTokenResult>(jsonRead);
                    authToken = resultObject.token;
                }
                catch
                {
                    Console.WriteLine("Exception thrown while deserializing jsonRead for CreateUserAccount, json was : {0}", jsonRead);
                    // This overrides a success status, so the caller never receives a success code
                    // paired with an empty token.
                    statusCode = HttpStatusCode.NotAcceptable;
                }
            }

            return new KeyValuePair<HttpStatusCode, string>(statusCode, authToken);
        }


        /// <summary>
        /// Sends {"mail":"…"} with POST to "users/password_code" and returns only the status.
        /// </summary>
        public static async Task<HttpStatusCode> GetReInitPasswordCode(string parEmail)
        {
            GetReInitPasswordData data = new GetReInitPasswordData(parEmail);
            string sendDataJson = JsonConvert.SerializeObject(data);

            string jsonRead = String.Empty;
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;

            WebRequestManager myWebRequestManager = DependencyService.Get<WebRequestManager>();
            (HttpStatusCode, string) resultHttpRequest = await myWebRequestManager.POST_Json($"{WebRequestManager.UrlForWebRequest}users/password_code", sendDataJson, EAuthentificationType.NoAuthentificationRequired);
            (statusCode, jsonRead) = resultHttpRequest;
            return statusCode;
        }


        /// <summary>
        /// Sends mail, the code as a string and new_password together in one POST to
        /// "users/password_reset", without login.
        /// </summary>
        public static async Task<HttpStatusCode> ResetPassword(string parEmail, string parCode, string parNewPassword)
        {
            ResetPasswordData sendData = new ResetPasswordData(parEmail, parCode, parNewPassword);
            string sendDataJson = JsonConvert.SerializeObject(sendData);

            string jsonRead = String.Empty;
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;

            WebRequestManager myWebRequestManager = DependencyService.Get<WebRequestManager>();
            (HttpStatusCode, string) resultHttpRequest = await myWebRequestManager.POST_Json($"{WebRequestManager.UrlForWebRequest}users/password_reset", sendDataJson, EAuthentificationType.NoAuthentificationRequired);
            (statusCode, jsonRead) = resultHttpRequest;

            return statusCode;
        }


        /// <summary>
        /// Sends the email with the old and new password to "users/change_password" using
        /// NoAuthentificationRequired, so the request carries no login credentials.
        /// </summary>
        public static async Task<HttpStatusCode> RequestChangePassword(string parEmail, string parOldPassword, string parNewPassword)
        {
            ChangePasswordData sendData = new ChangePasswordData(parEmail, parOldPassword, parNewPassword);

            string sendDataJson = JsonConvert.SerializeObject(sendData);

            string jsonRead = String.Empty;
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;

            WebRequestManager myWebRequestManager = DependencyService.Get<WebRequestManager>();
            (HttpStatusCode, string) resultHttpRequest = await myWebRequestManager.POST_Json($"{WebRequestManager.UrlForWebRequest}users/change_password", sendDataJson, EAuthentificationType.NoAuthentificationRequired);
            (statusCode, jsonRead) = resultHttpRequest;

            return statusCode;
        }

        /// <summary>
        /// Reads the current device id at call time and sends it as {"device_id":"…"} with PUT
        /// under login, so it applies to the signed-in account.
        /// </summary>
        public static async Task<HttpStatusCode> RequestUpdateUserDeviceId()
        {
            // Get Device Id
            IDeviceIdManager deviceUniqueIdProvider = DependencyService.Get<IDeviceIdManager>();
            string deviceId = deviceUniqueIdProvider.GetUniqueId();
            UpdateUserDeviceIdParams data = new UpdateUserDeviceIdParams(deviceId);

            string sendDataJson = JsonConvert.SerializeObject(data);

            string jsonRead = String.Empty;
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;

            WebRequestManager myWebRequestManager = DependencyService.Get<WebRequestManager>();
            (HttpStatusCode, string) resultHttpRequest = await myWebRequestManager.PUT_Json($"{WebRequestManager.UrlForWebRequest}users/device_id", sendDataJson, EAuthentificationType.LoginNeeded);
            (statusCode, jsonRead) = resultHttpRequest;

            return statusCode;
        }
    }
}
