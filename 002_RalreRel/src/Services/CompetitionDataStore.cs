/*
 * Fetches competitions page by page and forwards detail, add, update and report calls to
 * CompetitionRequest. A search is handed to the base class's RequestGetCompetitions, and this
 * class supplies the server call by overriding VirtualRetrieveCompetList, which picks the county
 * or the around-position request. The result list and the busy flag are base-class members. Add
 * and update share one path that moves CompetitionsAddedTimeStamp on success, so a list holding an
 * older stamp can tell its results may be out of date.
 */
using RalreRel.Helpers;
using RalreRel.Models;
using RalreRel.WebRequest;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(RalreRel.Services.CompetitionDataStore))]
namespace RalreRel.Services
{
    /// <summary>
    /// Supplies paged lists of competitions found around a position or in counties through the
    /// base retriever, and sends the competitions added, updated or reported.
    /// </summary>
    public class CompetitionDataStore : AbstractCompetitionRetriever
    {
        /// <summary>
        /// A search around a position (latitude, longitude, radius) or in counties.
        /// </summary>
        public class CompetitionRequestParameters : ICompetitionRetrieverParams
        {
            /// <summary>
            /// Page to ask for; SetPageToSearch changes it so the same parameters can fetch another
            /// page.
            /// </summary>
            public int PageToGet { get; private set; }
            /// <summary>
            /// Sports to search; besides the page, the only search field that can change after
            /// construction, through SetSportList.
            /// </summary>
            public List<string> SportList { get; private set; }
            /// <summary>
            /// Latitude, longitude and radius are set only by the position constructor; the county
            /// constructor leaves them 0.
            /// </summary>
            public readonly double Latitude;
            public readonly double Longitude;
            public readonly float SearchRadiusKm;
            /// <summary>
            /// Null for a position search; any non-null list, even an empty one, makes
            /// VirtualRetrieveCompetList choose the county request.
            /// </summary>
            public readonly List<string> Counties;
            public readonly Dictionary<string, string> SportPropertyFilters;

            public CompetitionRequestParameters(List<string> parSportList, double parLatitude, double parLongitude, int parPageToGet, float parSearchRadiusKm, Dictionary<string, string> parSportPropertyFilters)
            {
                SportList = parSportList;
                Latitude = parLatitude;
                Longitude = parLongitude;
                PageToGet = parPageToGet;
                SearchRadiusKm = parSearchRadiusKm;
                SportPropertyFilters = parSportPropertyFilters;
            }

            public CompetitionRequestParameters(List<string> parSportList, List<string> parCounties, int parPageToGet, Dictionary<string, string> parSportPropertyFilters)
            {
                SportList = parSportList;
                Counties = parCounties;
                PageToGet = parPageToGet;
                SportPropertyFilters = parSportPropertyFilters;
            }

            public void SetPageToSearch(int parPageToGet) => PageToGet = parPageToGet;

            public void SetSportList(List<string> parSportList) => SportList = parSportList;
        }

        /// <summary>
        /// Grows with each competition added or updated, so that lists know to search again.
        /// </summary>
        public int CompetitionsAddedTimeStamp { get; private set; }

        /// <summary>
        /// Mirrors the base class's busy flag for the competition list.
        /// </summary>
        public bool IsBusy => IsBusyForCompetList;

        public CompetitionDataStore() : base()
        { }

        public async Task RequestFindCompetitions(CompetitionRequestParameters parParams)
        {
            await RequestGetCompetitions(parParams);
        }

        public void RequestClearCompetitions()
        {
            CompetitionItems.Clear();
        }

        protected override async Task<(HttpStatusCode, List<OneCompetitionSummary>)> VirtualRetrieveCompetList(ICompetitionRetrieverParams parParams)
        {
            CompetitionRequestParameters tmpParams = parParams as CompetitionRequestParameters;
            // Example: parameters built with counties A and B have Counties set, so the county
            // request runs and the zero position is ignored; parameters built around a position
            // leave Counties null and fall through to the around request.
            if (tmpParams.Counties != null)
                return await CompetitionRequest.GetAllCompetitionAtCounties(tmpParams.SportList, tmpParams.Counties, tmpParams.PageToGet, tmpParams.SportPropertyFilters);

            return await CompetitionRequest.GetAllCompetitionAround(tmpParams.SportList, tmpParams.Latitude, tmpParams.Longitude, tmpParams.PageToGet, tmpParams.SearchRadiusKm, tmpParams.SportPropertyFilters);
        }

        public Task<(HttpStatusCode, OneCompetition)> RequestGetCompetitionDetail(string parCompetId) => CompetitionRequest.GetOneCompetitionDetail(parCompetId);

        /// <summary>
        /// Add and update both go through RequestAddOrUpdateCompetition and the same
        /// AddOrUpdateCompetition call.
        /// </summary>
        public Task<(HttpStatusCode, string)> RequestAddCompetition(OneCompetition parCompetition) => RequestAddOrUpdateCompetition(parCompetition);

        public Task<(HttpStatusCode, string)> RequestUpdateCompetition(OneCompetition parCompetition) => RequestAddOrUpdateCompetition(parCompetition);

        private async Task<(HttpStatusCode, string)> RequestAddOrUpdateCompetition(OneCompetition parCompetition)
        {
            var tmpResult = await CompetitionRequest.AddOrUpdateCompetition(parCompetition);
            // Only a success status moves the stamp; the status and the returned text go back to
            // the caller either way.
            if (tmpResult.Item1.IsSuccessStatusCode())
                CompetitionsAddedTimeStamp++;

            return tmpResult;
        }

        public Task<HttpStatusCode> RequestReportCompetition(string parCompetId, string parReason) => CompetitionRequest.ReportCompetition(parCompetId, parReason);
    }
}
