/*
 * Names the preference keys for competition search filters and holds the search radius setting,
 * which reads and writes through PreferencesManager with a default and an upper bound.
 */
using Xamarin.Forms;

namespace RalreRel.Services
{
    public static class CompetitionFilterConstants
    {

        public const string PreferenceSearchFilterPrefix = "CompetFilters/";
        /// <summary>
        /// Resolves to "CompetFilters/SearchRadius".
        /// </summary>
        public static readonly string PreferenceSearchRadiusFilter = string.Format("{0}SearchRadius", PreferenceSearchFilterPrefix);

        public const float DefaultSearchRadiusInKm = 50;
        public const float MaxSearchRadiusInKm = 300;

        /// <summary>
        /// Example: ("Run", "Dist") gives "CompetFilters/Run/Dist", which keeps per-sport filters
        /// under the common prefix.
        /// </summary>
        public static string GetPreferenceFilterName(string parSportParameterName, string parFilterName)
        {
            return string.Format("{0}{1}/{2}", PreferenceSearchFilterPrefix, parSportParameterName, parFilterName);
        }

        public static float CurrentFilterSearchRadius
        {
            get {
                var preferencesMgr = DependencyService.Get<PreferencesManager>();
                // 50 km is passed as the default for when no radius has been stored.
                var currentSearchRadius = preferencesMgr.GetPreference(PreferenceSearchRadiusFilter, CompetitionFilterConstants.DefaultSearchRadiusInKm);
                return currentSearchRadius;
            }
            set
            {
                // Values of 0 or less are silently ignored and leave the stored radius unchanged;
                // 500 is stored as 300.
                if (value > 0)
                {
                    if (value > MaxSearchRadiusInKm)
                        value = MaxSearchRadiusInKm;
                    var preferencesMgr = DependencyService.Get<PreferencesManager>();
                    preferencesMgr.AddOrUpdatePreference(PreferenceSearchRadiusFilter, value);
                }
            }
        }
    }
}
