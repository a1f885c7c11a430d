/*
 * Wraps the friend endpoints: listing friends, adding and removing a friend by id, searching users
 * by nickname, and paging a friend's upcoming competitions. Every call gets WebRequestManager from
 * DependencyService and uses login authentication. Responses are only deserialized when the helper
 * reports a success status. If deserialization throws, the status is replaced by NotAcceptable,
 * the message goes to the console, and in all three parsing methods it is also awaited through
 * ErrorReportingRequest. Only GetAllFriends can return a null list; the search and competition
 * methods replace null with an empty list.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

using RalreRel.Models;
using RalreRel.Helpers;

using Xamarin.Forms;

using Newtonsoft.Json;


namespace RalreRel.WebRequest
{
    public static class FriendRequest
    {
        /// <summary>
        /// One body shape serves both AddFriend and RemoveFriend, and it serializes to
        /// {"friend_id":"…"}.
        /// </summary>
        private class AddRemoveFriendData
        {
            public string friend_id { get; set; } = String.Empty;

            public AddRemoveFriendData(string parFriendId)
            {
                friend_id = parFriendId;
            }
        }


        /// <summary>
        /// The list is null when the status is not a success or parsing fails, and also when the
        /// body is the JSON literal null, so callers must check it before use.
        /// </summary>
        public static async Task<(HttpStatusCode, List<OneFriend>)> GetAllFriends()
        {
            List<OneFriend> result = null;

            string resultJsonString = String.Empty;
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;

            WebRequestManager myWebRequestManager = DependencyService.Get<WebRequestManager>();
            (HttpStatusCode, string) resultHttpRequest = await myWebRequestManager.GET($"{WebRequestManager.UrlForWebRequest}friends", EAuthentificationType.LoginNeeded);
            (statusCode, resultJsonString) = resultHttpRequest;

            // Skipping parsing on failure keeps an error body from being read as a friend list;
            // the server's status is passed through unchanged.
            if (HttpStatusCodeHelper.IsSuccessStatusCode(statusCode))
            {
                try
                {
                    result = JsonConvert.DeserializeObject<List<OneFriend>>(resultJsonString);
                }
                catch(Exception exc)
                {
                    string errorMessage = $"Exception thrown while deserializing jsonRead for GetAllFriends, json was : {resultJsonString} error is {exc.Message}";
                    Console.WriteLine(errorMessage);
                    // This overrides the server's success code, so a caller that checks only the
                    // status treats malformed JSON as a failure.
                    statusCode = HttpStatusCode.NotAcceptable;
                    // The report is awaited, so the caller's task completes only after the report
                    // call returns.
                    await ErrorReportingRequest.ReportMessage(errorMessage);
                }
            }

            return (statusCode, result);
        }



        /// <summary>
        /// The JSON body is sent with PUT to "friend"; RemoveFriend sends the same body to the same
        /// path with DELETE, so the HTTP verb is what tells the two apart.
        /// </summary>
        public static async Task<HttpStatusCode> AddFriend(string parFriendId)
        {
            AddRemoveFriendData inputData = new AddRemoveFriendData(parFriendId);
            string sendDataJson = JsonConvert.SerializeObject(inputData);

            string resultJsonString = String.Empty;
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;

            WebRequestManager myWebRequestManager = DependencyService.Get<WebRequestManager>();
            (HttpStatusCode, string) resultHttpRequest = await myWebRequestManager.PUT_Json($"{WebRequestManager.UrlForWebRequest}friend", sendDataJson, EAuthentificationType.LoginNeeded);
            (statusCode, resultJsonString) = resultHttpRequest;

            return statusCode;
        }


        public static async Task<HttpStatusCode> RemoveFriend(string parFriendId)
        {
            AddRemoveFriendData inputData = new AddRemoveFriendData(parFriendId);
            string sendDataJson = JsonConvert.SerializeObject(inputData);

            string resultJsonString = String.Empty;
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;

            WebRequestManager myWebRequestManager = DependencyService.Get<WebRequestManager>();
            (HttpStatusCode, string) resultHttpRequest = await myWebRequestManager.DELETE_Json($"{WebRequestManager.UrlForWebRequest}friend", sendDataJson, EAuthentificationType.LoginNeeded);
            (statusCode, resultJsonString) = resultHttpRequest;

            return statusCode;
        }



        public static async Task<KeyValuePair<HttpStatusCode, List<OneUserByNickname>>> SearchFriendByNickname(string parNickname)
        {
            List<OneUserByNickname> result = null;

            HttpStatusCode statusCode = HttpStatusCode.BadRequest;

            // Nicknames shorter than four characters never reach the network, e.g. "abc" returns
            // (BadRequest, empty list). A null nickname throws here.
            if (parNickname.Length >= 4)
            {
                string resultJsonString = String.Empty;
                // The nickname is URL-escaped before it goes into the query string, e.g. "a b&c"
                // becomes "a%20b%26c", so spaces and '&' cannot break the query.
                WebRequestManager myWebRequestManager = DependencyService.Get<WebRequestManager>();
                (HttpStatusCode, string) resultHttpRequest = await myWebRequestManager.GET($"{WebRequestManager.UrlForWebRequest}friend/search?nickname={Uri.EscapeDataString(parNickname)}", EAuthentificationType.LoginNeeded);
                (statusCode, resultJsonString) = resultHttpRequest;

                if (HttpStatusCodeHelper.IsSuccessStatusCode(statusCode))
                {
                    try
                    {
                        result = JsonConvert.DeserializeObject<List<OneUserByNickname>>(resultJsonString);
                    }
                    catch
                    {
                        string message = $"Exception thrown while deserializing jsonRead for GetUsersByNickname, nickname was {parNickname}, json was : {resultJsonString}";
                        Console.WriteLine(message);
                        statusCode = HttpStatusCode.NotAcceptable;
                        await ErrorReportingRequest.ReportMessage(message);
                    }
                }
            }

            // Every failure path, including a too-short nickname, ends with an empty list rather
            // than null, so callers can iterate the value without a check.
            if(result == null)
            {
                result = new List<OneUserByNickname>();
            }

            return new KeyValuePair<HttpStatusCode, List<OneUserByNickname>>(statusCode, result);
        }



        /// <summary>
        /// The friend id and page number go straight into the query string, e.g. friend "x" and
        /// page 2 give "friend/compets?friend_id=x&amp;page=2".
        /// </summary>
        public static async Task<(HttpStatusCode, List<OneCompetitionSummary>)> GetAllUpcomingCompetitionsForFriend(int parPageToGet, string parFriendId)
        {
            List<OneCompetitionSummary> result = null;
            string resultJsonString = String.Empty;
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;

            WebRequestManager myWebRequestManager = DependencyService.Get<WebRequestManager>();
            (HttpStatusCode, string) resultHttpRequest = await myWebRequestManager.GET($"{WebRequestManager.UrlForWebRequest}friend/compets?friend_id={parFriendId}&page={parPageToGet}", EAuthentificationType.LoginNeeded);
            (statusCode, resultJsonString) = resultHttpRequest;

            if (HttpStatusCodeHelper.IsSuccessStatusCode(statusCode))
            {
                try
                {
                    result = JsonConvert.DeserializeObject<List<OneCompetitionSummary>>(resultJsonString);
                }
                catch(Exception exc)
                {
                    string errorMessage = $"Exception thrown while deserializing jsonRead for GetAllUpcomingCompetitionsForFriend, json was : {resultJsonString} error is {exc.Message}";
                    Console.WriteLine(errorMessage);
                    statusCode = HttpStatusCode.NotAcceptable;
                    await ErrorReportingRequest.ReportMessage(errorMessage);
                }
            }

            // Failures reach the caller as an empty page, so only the status tells an empty result
            // apart from an error.
            if(result == null)
            {
                result= new List<OneCompetitionSummary>();
            }

            return (statusCode, result);
        }
    }
}
