/*
 * Actions of the More menu, followed by a count and an index marker.
 */
namespace RalreRel.ViewModels
{
    public enum MoreMenuAction
    {
        ShowHistory,
        ShowNextCompetitions,
        ShowLastCompetitionRegistrations,
        ShowCredits,
        ShowPreferences,
        ShowContact,
        ShowAccountInfos,
        Disconnect,
        /// <summary>
        /// Value 8, the count of actions above it.
        /// </summary>
        __LENGTH__,
        /// <summary>
        /// Value 6, so ShowAccountInfos and Disconnect sit at or past it.
        /// </summary>
        StartNeedConnectionIndex = ShowAccountInfos
    }
}
