/*
 * Loads competitions with their latest participants through the shared paging in
 * AbstractCompetitionRetriever, capped at page 10. It also forwards register, unregister and
 * participant-count requests to CompetitionRequest, and these calls return their HTTP status
 * without touching the shared list. Callers page by calling
 * RequestGetCompetitionsWithLatestParticipants, starting at page 0 and then asking for increasing
 * pages while CanLoadMoreCompetitionsForLastRequest stays true.
 */
using RalreRel.Helpers;
using RalreRel.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(RalreRel.Services.CompetitionParticipantsDataStore))]
namespace RalreRel.Services
{
    public class CompetitionParticipantsDataStore : AbstractCompetitionRetriever
    {
        public class CompetitionParticipantsRequestParameters : ICompetitionRetrieverParams
        {
            public int PageToGet { get; private set; }

            public CompetitionParticipantsRequestParameters(int parPageToGet)
            {
                PageToGet = parPageToGet;
            }
        }

        public CompetitionParticipantsDataStore()
        {
            // With this cap, loading stops after page 10 even when that page is full.
            NbMaxPageAllowedToGet = 10;
        }

        protected override async Task<(HttpStatusCode, List<OneCompetitionSummary>)> VirtualRetrieveCompetList(ICompetitionRetrieverParams parParams)
        {
            // The cast holds because the only public entry point takes
            // CompetitionParticipantsRequestParameters.
            var tmpParams = parParams as CompetitionParticipantsRequestParameters;

            var retrievedCompetitions = await WebRequest.CompetitionRequest.GetAllCompetitionWithLatestParticipants(tmpParams.PageToGet);
            return retrievedCompetitions;
        }

        /// <summary>
        /// Typed wrapper that exposes the protected base loader with this store's own parameter
        /// class.
        /// </summary>
        public async Task RequestGetCompetitionsWithLatestParticipants(CompetitionParticipantsRequestParameters parParams)
        {
            await RequestGetCompetitions(parParams);
        }

        public async Task<HttpStatusCode> RequestRegisterAsCompetParticipant(string parCompetId)
        {
            var resultRegistration = await WebRequest.CompetitionRequest.RegisterAsCompetParticipant(parCompetId);
            return resultRegistration;
        }

        public async Task<HttpStatusCode> RequestUnregisterAsCompetParticipant(string parCompetId)
        {
            var resultRegistration = await WebRequest.CompetitionRequest.UnregisterAsCompetParticipant(parCompetId);
            return resultRegistration;
        }

        public async Task<(HttpStatusCode, int)> RequestGetNbParticipantsForCompetition(string parCompetId)
        {
            var getNbParticipantsResult = await WebRequest.CompetitionRequest.GetCompetNbParticipants(parCompetId);
            return getNbParticipantsResult;
        }
    }
}
