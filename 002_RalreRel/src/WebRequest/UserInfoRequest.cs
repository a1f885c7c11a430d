/*
 * Fetches a user's information by id without login, and updates the logged-in user's nickname and
 * gender with a PUT to "users/infos". GetUserInfo returns null with the status whenever the
 * request or parsing fails. A parse failure there turns the status into NotAcceptable and is only
 * written to the console, with no error report. UpdateUserInfo returns only the HTTP status.
 */
using System;
using System.Net;
using System.Threading.Tasks;

using RalreRel.Models;
using RalreRel.Helpers;

using Xamarin.Forms;

using Newtonsoft.Json;

namespace RalreRel.WebRequest
{
    public static class UserInfoRequest
    {
        /// <summary>
        /// Serializes to {"nickname":"…","gender":"…"}; both values are sent as given, with no
        /// check on them.
        /// </summary>
        private class UpdateUserInfoData
        {
            public string nickname { get; set; } = String.Empty;
            public string gender { get; set; } = String.Empty;

            public UpdateUserInfoData(string parNickName, string parGender)
            {
                nickname = parNickName;
                gender = parGender;
            }
        }

        /// <summary>
        /// The user id is placed unescaped into the "userid" query parameter, and the request needs
        /// no login.
        /// </summary>
        public static async Task<(HttpStatusCode, OneUserInfo)> GetUserInfo(string parUserId)
        {
            string resultJsonString = String.Empty;
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;

            WebRequestManager myWebRequestManager = DependencyService.Get<WebRequestManager>();
            (HttpStatusCode, string) resultHttpRequest = await myWebRequestManager.GET($"{WebRequestManager.UrlForWebRequest}users/infos?userid={parUserId}", EAuthentificationType.NoAuthentificationRequired);
            (statusCode, resultJsonString) = resultHttpRequest;

            // The result stays null unless a success response parses, so callers must check it
            // along with the status.
            OneUserInfo result = null;

            if (HttpStatusCodeHelper.IsSuccessStatusCode(statusCode))
            {
                try
                {
                    result = JsonConvert.DeserializeObject<OneUserInfo>(resultJsonString);
                }
                catch
                {
                    Console.WriteLine($"Exception thrown while deserializing jsonRead for GetUserInfo, json was : {resultJsonString}");
                    // Replacing a success status with NotAcceptable keeps callers from trusting a
                    // null result that arrives with a 2xx code.
                    statusCode = HttpStatusCode.NotAcceptable;
                }
            }

            return (statusCode, result);
        }



        public static async Task<HttpStatusCode> UpdateUserInfo(string parNickName, string parGender)
        {
            UpdateUserInfoData data = new UpdateUserInfoData(parNickName, parGender);

            string sendDataJson = String.Empty;
            try
            {
                sendDataJson = JsonConvert.SerializeObject(data);
            }
            catch
            {
                Console.WriteLine(String.Format("Exception thrown while serializing json for UpdateUserInfo, parNickName was {0}, parGender was {1}", parNickName, parGender));
                // On a serialization failure the method returns NotAcceptable before any request
                // is made.
                return HttpStatusCode.NotAcceptable;
            }

            // Async call to register on server
            string resultJsonString = String.Empty;
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;

            WebRequestManager myWebRequestManager = DependencyService.Get<WebRequestManager>();
            (HttpStatusCode, string) resultHttpRequest = await myWebRequestManager.PUT_Json($"{WebRequestManager.UrlForWebRequest}users/infos", sendDataJson, EAuthentificationType.LoginNeeded);
            (statusCode, resultJsonString) = resultHttpRequest;

            // The response body is read into resultJsonString but not parsed, so the status is the
            // only outcome.
            return statusCode;
        }
    }


}
