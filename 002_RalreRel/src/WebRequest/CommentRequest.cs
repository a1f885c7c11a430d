/*
 * Sends and fetches competition comments and comment reports through the WebRequestManager
 * obtained from DependencyService. Each method fills a small private payload class, serializes it
 * with Json.NET and passes it to PUT_Json or GET. Serialization and parsing failures are not
 * thrown; they become HttpStatusCode.NotAcceptable. Reads always return a non-null list, so
 * callers must check the status code to tell an empty result from a failed one.
 */
using RalreRel.Helpers;
using RalreRel.Models;
using RalreRel.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RalreRel.WebRequest
{
    public class CommentRequest
    {
        /// <summary>
        /// Built once, when the class is first used, so it keeps the base URL from that moment.
        /// ReportComment instead joins the base URL on every call.
        /// </summary>
        private static readonly string CommentRequestURL = string.Format("{0}comments/compet", WebRequestManager.UrlForWebRequest);

        /// <summary>
        /// Property names are written to the JSON as they stand, so the server receives for example
        /// {"compet_id":"7","message":"hi"}.
        /// </summary>
        private class SendCommentData
        {
            public string compet_id { get; set; } = string.Empty;
            public string message { get; set; } = string.Empty;
        }

        /// <summary>
        /// Returns only the status of the authenticated PUT and discards the response body. If
        /// serialization fails, it returns NotAcceptable without any network call.
        /// </summary>
        public static async Task<HttpStatusCode> SendCommentForCompetition(string parCompetId, string parMessage)
        {
            SendCommentData commentData = new SendCommentData { compet_id = parCompetId, message = parMessage };
            string jsonToSend = string.Empty;
            try
            {
                jsonToSend = JsonConvert.SerializeObject(commentData);
            }
            catch
            {
                Console.WriteLine(string.Format("Exception thrown while serializing json for SendComment, compet_id was {0}", parCompetId));
                return HttpStatusCode.NotAcceptable;
            }

            string jsonRead = string.Empty;
            // These defaults are replaced by the tuple that PUT_Json returns.
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;
            (statusCode, jsonRead) = await DependencyService.Get<WebRequestManager>().PUT_Json(CommentRequestURL, jsonToSend, EAuthentificationType.LoginNeeded);

            return statusCode;
        }

        /// <summary>
        /// Asks for the comments with an unauthenticated GET on the comment URL, using a compet_id
        /// query parameter. A transport failure returns that status with an empty list.
        /// </summary>
        public static async Task<(HttpStatusCode, List<OneComment>)> GetCommentsForCompetition(string parCompetId)
        {
            List<OneComment> result = null;
            string jsonRead = string.Empty;
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;
            (statusCode, jsonRead) = await DependencyService.Get<WebRequestManager>().GET(string.Format("{0}?compet_id={1}", CommentRequestURL, parCompetId), EAuthentificationType.NoAuthentificationRequired);
            if (HttpStatusCodeHelper.IsSuccessStatusCode(statusCode))
            {
                try
                {
                    result = JsonConvert.DeserializeObject<List<OneComment>>(jsonRead);
                }
                catch (Exception e)
                {
                    // When the body cannot be parsed as a comment list, the status becomes
                    // NotAcceptable. The message, including the raw JSON, is also sent to the
                    // server's error log.
                    string errorMessage = string.Format("Exception thrown while deserializing jsonRead for GetComments of compet_id {0}, json was : {1} error is {2}", parCompetId, jsonRead, e.Message);
                    Console.WriteLine(errorMessage);
                    statusCode = HttpStatusCode.NotAcceptable;
                    await ErrorReportingRequest.ReportMessage(errorMessage);
                }
            }

            // Also covers a successful response whose body is the JSON literal null, which
            // Json.NET turns into a null list.
            if( null == result)
            {
                result = new List<OneComment>();
            }

            return (statusCode, result);
        }


        /// <summary>
        /// Works like SendCommentForCompetition but sends to reports/comment, and the server needs
        /// a login.
        /// </summary>
        public static async Task<HttpStatusCode> ReportComment(string parCommentId, string parReason)
        {
            var data = new ReportCommentData { comment_id = parCommentId, reason = parReason };

            string jsonToSend = string.Empty;
            try
            {
                jsonToSend = JsonConvert.SerializeObject(data);
            }
            catch
            {
                Console.WriteLine(string.Format("Exception thrown while serializing json for ReportComment, comment_id was {0}", parCommentId));
                return HttpStatusCode.NotAcceptable;
            }

            string jsonRead = string.Empty;
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;
            (statusCode, jsonRead) = await DependencyService.Get<WebRequestManager>().PUT_Json(WebRequestManager.UrlForWebRequest + "reports/comment", jsonToSend, EAuthentificationType.LoginNeeded);

            return statusCode;
        }

        /// <summary>
        /// Its field names become the JSON keys of the report payload.
        /// </summary>
        private class ReportCommentData
        {
            public string comment_id { get; set; } = string.Empty;
            public string reason { get; set; } = string.Empty;
        }
    }
}
