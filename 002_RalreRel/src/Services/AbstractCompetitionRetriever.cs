/*
 * Holds a paged list of competition summaries that is filled through a retrieval step each
 * subclass supplies. A subclass implements VirtualRetrieveCompetList for its own server request
 * and calls RequestGetCompetitions with a parameter object that names the page: page 0 restarts
 * the list and later pages append to it. After each call, CanLoadMoreCompetitionsForLastRequest
 * tells the caller whether asking for the next page is worthwhile, and LastRequestResult keeps the
 * status. IsBusyForCompetList makes overlapping calls return without doing any work.
 */
using RalreRel.Helpers;
using RalreRel.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RalreRel.Services
{
    public abstract class AbstractCompetitionRetriever
    {
        public ObservableRangeCollection<OneCompetitionSummary> CompetitionItems { get; private set; }

        public Boolean IsBusyForCompetList { get; private set; }

        public Boolean CanLoadMoreCompetitionsForLastRequest { get; private set; }

        public HttpStatusCode LastRequestResult { get; private set; }

        /// <summary>
        /// -1 means no page limit; otherwise it is the last page index for which more loading is
        /// allowed.
        /// </summary>
        protected int NbMaxPageAllowedToGet { get; set; }

        /// <summary>
        /// A page shorter than this is taken to mean the server has nothing further to return.
        /// </summary>
        private const int NbMinCompetResultToGetToAllowNextSearch = 20;

        /// <summary>
        /// Subclasses extend this with their own request fields; the base only reads the page
        /// index.
        /// </summary>
        protected interface ICompetitionRetrieverParams {
            int PageToGet { get; }
        };

        protected abstract Task<(HttpStatusCode, List<OneCompetitionSummary>)> VirtualRetrieveCompetList(ICompetitionRetrieverParams parParams);


        protected AbstractCompetitionRetriever()
        {
            CompetitionItems = new ObservableRangeCollection<OneCompetitionSummary>();

            IsBusyForCompetList = false;
            CanLoadMoreCompetitionsForLastRequest = true;
            LastRequestResult = HttpStatusCode.OK;

            // Stays -1 unless a subclass constructor sets a limit; constructors run base first, so
            // a subclass value wins.
            NbMaxPageAllowedToGet = -1;
        }

        protected async Task RequestGetCompetitions(ICompetitionRetrieverParams parParams)
        {
            // A second call made while the first is still awaiting returns at once, so it neither
            // clears nor appends anything.
            if (IsBusyForCompetList) return;
            SetIsBusy(true);
            try
            {
                // This is reset on every request, so a value left over from an earlier search
                // never blocks the new one.
                CanLoadMoreCompetitionsForLastRequest = true;

                // Clearing before the await empties the visible list while the first page loads.
                if (parParams.PageToGet == 0) CompetitionItems.Clear();

                // Call the Async function communicating with the server
                var (retrievalResult, retreivedCompetitions) = await VirtualRetrieveCompetList(parParams);

                LastRequestResult = retrievalResult;
                // Add the retrieved items
                if (parParams.PageToGet == 0)
                {
                    // ReplaceRange on page 0 swaps in the new results even if items were added
                    // between the Clear and now.
                    CompetitionItems.ReplaceRange(retreivedCompetitions);
                } else
                {
                    // Worked example with the limit at 10: page 3 returning 20 items keeps loading
                    // allowed, page 3 returning 15 stops it, and page 10 returning 20 also stops
                    // it.
                    CompetitionItems.AddRange(retreivedCompetitions);
                }

                // Set back the CanLoadMore flags if this retrieval returned less than NbMinCompetResultToGetToAllowNextSearch (no more to load on server) or the last allowed page was reached
                if (retreivedCompetitions.Count < NbMinCompetResultToGetToAllowNextSearch
                    || (NbMaxPageAllowedToGet != -1 && parParams.PageToGet == NbMaxPageAllowedToGet))
                    CanLoadMoreCompetitionsForLastRequest = false;

                // Check result of retrieval, and show alert if there is an issue
                if (!HttpStatusCodeHelper.IsSuccessStatusCode(LastRequestResult)) // Show error
                {
                    string errorResultString = HttpStatusCodeHelper.TranslateHttpResultCode(LastRequestResult);
                    IToastManager toastManager = DependencyService.Get<IToastManager>();
                    toastManager.LongAlert(errorResultString);
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("Unable to load competitions : {0}", ex);
                // On an exception, CanLoadMoreCompetitionsForLastRequest keeps the true set above,
                // and no toast is shown.
                LastRequestResult = HttpStatusCode.InternalServerError;
            }
            finally
            {
                // This runs on every path, including exceptions, so the busy flag cannot stay
                // stuck at true.
                SetIsBusy(false);
            }
        }

        protected void SetIsBusy(bool parIsBusy)
        {
            if (parIsBusy != IsBusyForCompetList)
            {
                IsBusyForCompetList = parIsBusy;
            }
        }
        
    }
}
