/*
 * Sends a user report about a competition or a comment to the matching data store and tells the
 * user the outcome in a long toast. The report type and object id are fixed at construction and
 * pick both the title and the store that is called.
 */
using System;
using System.Net;
using RalreRel.Helpers;
using RalreRel.Services;
using Xamarin.Forms;

namespace RalreRel.ViewModels
{
    public class ReportViewModel
    {
        private ReportType ReportType;
        private readonly string ReportedObjectId;

        public ReportViewModel(ReportType parReportType, string parReportedObjectId)
        {
            ReportType = parReportType;
            ReportedObjectId = parReportedObjectId;
        }

        public string Title
        {
            get
            {
                // Only Competition and Comment have titles; any other type yields an empty string.
                switch (ReportType)
                {
                    case ReportType.Competition:
                        return CallaDex.Localisation.ReportCompetTitle;
                    case ReportType.Comment:
                        return CallaDex.Localisation.ReportCommentTitle;
                }
                return string.Empty;
            }
        }

        public async System.Threading.Tasks.Task RequestSendReport(string parReason)
        {
            // BadRequest is the default, so a type neither case handles sends nothing and shows
            // the translated BadRequest message.
            HttpStatusCode internalResultCode = HttpStatusCode.BadRequest;
            switch (ReportType)
            {
                case ReportType.Competition:
                    CompetitionDataStore competitionDataStore = DependencyService.Get<CompetitionDataStore>();
                    internalResultCode = await competitionDataStore.RequestReportCompetition(ReportedObjectId, parReason);
                    break;
                case ReportType.Comment:
                    CommentDataStore commentDataStore = DependencyService.Get<CommentDataStore>();
                    internalResultCode = await commentDataStore.RequestReportComment(ReportedObjectId, parReason);
                    break;
            }
            string strItemError = string.Empty;
            // A success code shows the sent message, Conflict (409) shows the already-sent
            // message, and any other code is turned into text by the helper.
            if (HttpStatusCodeHelper.IsSuccessStatusCode(internalResultCode))
            {
                strItemError = CallaDex.Localisation.ReportSuccessfullySent;
            }
            else
            {
                if (internalResultCode == HttpStatusCode.Conflict)
                {
                    strItemError = CallaDex.Localisation.ReportAlreadySent;
                }
                else
                {
                    strItemError = HttpStatusCodeHelper.TranslateHttpResultCode(internalResultCode);
                }
            }
            // The toast is shown in every case, failures included, and nothing is returned to the
            // caller.
            IToastManager toastManager = DependencyService.Get<IToastManager>();
            toastManager.LongAlert(strItemError);
        }
    }
}
