/*
 * Sends a free-text error message, tagged with this device's unique id, to the server's "errors"
 * endpoint. The request classes use it to record JSON parse failures.
 */
using RalreRel.Services;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RalreRel.WebRequest
{
    public static class ErrorReportingRequest
    {
        private class ErrorReportingData
        {
            public string message { get; set; } = string.Empty;
            public string device_id { get; set; } = string.Empty;
        }

        /// <summary>
        /// Sends an unauthenticated PUT and returns only its status. Those callers await it but
        /// ignore the status. If its own serialization fails, it logs to the console and returns
        /// NotAcceptable without reporting again.
        /// </summary>
        public static async Task<HttpStatusCode> ReportMessage(string parMessage)
        {
            IDeviceIdManager deviceIdManager = DependencyService.Get<IDeviceIdManager>();
            var data = new ErrorReportingData { message = parMessage, device_id = deviceIdManager.GetUniqueId() };

            string jsonToSend = string.Empty;
            try
            {
                jsonToSend = JsonConvert.SerializeObject(data);
            }
            catch
            {
                Console.WriteLine(string.Format("Exception thrown while serializing json for ErrorReportingRequest.ReportMessage, message was {0}", parMessage));
                return HttpStatusCode.NotAcceptable;
            }

            string jsonRead = string.Empty;
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;
            (statusCode, jsonRead) = await DependencyService.Get<WebRequestManager>().PUT_Json(WebRequestManager.UrlForWebRequest+ "errors", jsonToSend, EAuthentificationType.NoAuthentificationRequired);

            return statusCode;
        }
    }
}
