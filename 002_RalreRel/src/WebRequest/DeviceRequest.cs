/*
 * Builds a device registration record and sends it to the server with a PUT to the "device"
 * endpoint, without login. The record combines the platform device id, the language code from the
 * localization service, the caller's Firebase id and the notification flag. Only the HTTP status
 * comes back to the caller, and a serialization failure returns NotAcceptable without any request
 * being sent.
 */
using System;
using System.Net;
using System.Threading.Tasks;

using RalreRel.Services;
using RalreRel.Helpers;

using Xamarin.Forms;

using Newtonsoft.Json;


namespace RalreRel.WebRequest
{
    public static class DeviceRequest
    {
        /// <summary>
        /// With default serializer settings the snake_case property names become the JSON keys as
        /// written, e.g.
        /// {"device_id":"…","firebase_id":"…","language_code":"…","accept_notification":true}.
        /// </summary>
        private class DeviceInfo
        {

            public string device_id { get; set; } = String.Empty;
            public string firebase_id { get; set; } = String.Empty;
            public string language_code { get; set; } = String.Empty;

            public bool accept_notification { get; set; }
        }


        public static async Task<HttpStatusCode> RegisterDevice(string parFirebaseId, bool parAllowPushNotification)
        {
            // Get language code
            ILocalize locService = DependencyService.Get<ILocalize>();
            // The platform implementation is resolved through DependencyService, so a platform
            // with no registered ILocalize fails here before any request is made.
            string languageCode = locService.GetLanguageCodeEvenIfNotSupported();



            // Get Device Id
            IDeviceIdManager deviceUniqueIdProvider = DependencyService.Get<IDeviceIdManager>();

            // Create data object
            DeviceInfo deviceInfo = new DeviceInfo
            {
                device_id = deviceUniqueIdProvider.GetUniqueId(),
                firebase_id = parFirebaseId,
                language_code= languageCode,
                accept_notification = parAllowPushNotification
            };




            string sendDataJson = String.Empty;
            try
            {
                sendDataJson = JsonConvert.SerializeObject(deviceInfo);
            }
            catch
            {
                Console.WriteLine(String.Format("Exception thrown while serializing json for FirebaseRequest.RegisterUser, FirebaseId was {0}", parFirebaseId));
                // NotAcceptable is a local signal for the failed serialization; no HTTP call is
                // made on this path.
                return HttpStatusCode.NotAcceptable;
            }

            // Async call to register on server
            WebRequestManager myWebRequestManager = DependencyService.Get<WebRequestManager>();

            string jsonRead = String.Empty;
            // BadRequest is only a starting value; the deconstruction below always overwrites it
            // with the status from PUT_Json.
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;
            (HttpStatusCode, string) resultHttpRequest = await myWebRequestManager.PUT_Json($"{WebRequestManager.UrlForWebRequest}device", sendDataJson, EAuthentificationType.NoAuthentificationRequired);
            (statusCode, jsonRead) = resultHttpRequest;

            // The response body in jsonRead is not parsed, so callers can judge the registration
            // by this status alone.
            return statusCode;
        }
    }
}
