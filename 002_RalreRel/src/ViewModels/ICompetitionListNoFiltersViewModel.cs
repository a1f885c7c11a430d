/*
 * View model contract for a paged competition list: refreshing, requesting a page, and exposing
 * the busy state and the items.
 */
using RalreRel.Helpers;
using RalreRel.Models;
using System.Threading.Tasks;

namespace RalreRel.ViewModels
{
    public interface ICompetitionListNoFiltersViewModel
    {
        Task RefreshCompetListIFN();

        Task RequestLoadPage(int parPageToGet);

        bool IsBusyForCompetitionRequest { get; }

        ObservableRangeCollection<OneCompetitionSummary> CompetitionItems { get; }

        /// <summary>
        /// Tells whether another page can follow the latest response.
        /// </summary>
        bool CanLoadMoreCompetitionsForLastRequest { get; }

        bool LastRequestWasSuccess { get; }

        int LastRequestPage { get; }
    }
}
