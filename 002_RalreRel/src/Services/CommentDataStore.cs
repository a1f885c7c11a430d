/*
 * Sends and fetches competition comments and reports single comments. It is registered with
 * Xamarin.Forms DependencyService so it can be resolved anywhere. Each method forwards its
 * arguments to CommentRequest and returns the HTTP status, plus the comment list for reads,
 * unchanged, with no caching or busy tracking.
 */
using RalreRel.Models;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(RalreRel.Services.CommentDataStore))]
namespace RalreRel.Services
{
    public class CommentDataStore
    {
        public CommentDataStore()
        {

        }

        public async Task<HttpStatusCode> RequestSendCommentForCompetition(string parCompetId, string parMessage)
        {
            var resultComment = await WebRequest.CommentRequest.SendCommentForCompetition(parCompetId, parMessage);
            return resultComment;
        }

        /// <summary>
        /// The caller gets both the status and the list, so it must check the status before
        /// trusting the list.
        /// </summary>
        public async Task<(HttpStatusCode, List<OneComment>)> RequestGetCommentsForCompetition(string parCompetId)
        {
            var retrievedComments = await WebRequest.CommentRequest.GetCommentsForCompetition(parCompetId);
            return retrievedComments;
        }

        public async Task<HttpStatusCode> RequestReportComment(string parCommentId, string parReason)
        {
            var resultReport = await WebRequest.CommentRequest.ReportComment(parCommentId, parReason);
            return resultReport;
        }
    }
}
