/*
 * Fetches pages of upcoming competitions for a country through the inherited
 * AbstractCompetitionRetriever, supplying the web call in VirtualRetrieveCompetList. Registration,
 * unregistration and participant-count requests go straight to CompetitionRequest, and their
 * results are returned unchanged.
 */
using RalreRel.Models;
using RalreRel.WebRequest;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(RalreRel.Services.UpcomingCompetitionDataStore))]
namespace RalreRel.Services
{
    public class UpcomingCompetitionDataStore : AbstractCompetitionRetriever
    {
        public class UpcomingCompetitionRequestParameters : AbstractCompetitionRetriever.ICompetitionRetrieverParams
        {
            /// <summary>
            /// Page number and country are passed as they stand to GetAllUpcomingCompetitions.
            /// </summary>
            public int PageToGet { get; private set; }
            public readonly string Country;
            public UpcomingCompetitionRequestParameters(int parPageToGet, string parCountry)
            {
                PageToGet = parPageToGet;
                Country = parCountry;
            }
        }

        public UpcomingCompetitionDataStore() : base()
        { }

        public async Task RequestGetUpcomingCompetitions(UpcomingCompetitionRequestParameters parParams)
        {
            await RequestGetCompetitions(parParams);
        }

        protected override async Task<(HttpStatusCode, List<OneCompetitionSummary>)> VirtualRetrieveCompetList(AbstractCompetitionRetriever.ICompetitionRetrieverParams parParams)
        {
            // Only UpcomingCompetitionRequestParameters works here. Any other parameter type gives
            // null from the cast, and the property read below then throws.
            UpcomingCompetitionRequestParameters tmpParams = parParams as UpcomingCompetitionRequestParameters;
            var tmpResult = await CompetitionRequest.GetAllUpcomingCompetitions(tmpParams.PageToGet, tmpParams.Country);

            return tmpResult;
        }

        public async Task<HttpStatusCode> RequestRegisterAsCompetParticipant(string parCompetId)
        {
            var tmpResult = await CompetitionRequest.RegisterAsCompetParticipant(parCompetId);

            return tmpResult;
        }

        public async Task<HttpStatusCode> RequestUnregisterAsCompetParticipant(string parCompetId)
        {
            var tmpResult = await CompetitionRequest.UnregisterAsCompetParticipant(parCompetId);

            return tmpResult;
        }

        /// <summary>
        /// Returns the server status together with the count, both as given by CompetitionRequest.
        /// </summary>
        public async Task<(HttpStatusCode, int)> RequestGetNbParticipantsForCompetition(string parCompetId)
        {
            var tmpResult = await CompetitionRequest.GetCompetNbParticipants(parCompetId);

            return tmpResult;
        }
    }
}
