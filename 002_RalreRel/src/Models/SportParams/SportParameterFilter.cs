/*
 * Holds one search filter as a pair of strings: the localised label shown to the user and the key
 * sent to the server, as Distance builds for competition search.
 */
namespace RalreRel.Models.SportParams
{
    public class SportParameterFilter
    {
        /// <summary>
        /// Both strings start empty, so a filter built without initialisers holds no null text.
        /// </summary>
        public string FilterFormatedForInterface { get; set; } = string.Empty;
        public string FilterNameForServer { get; set; } = string.Empty;


        /* Default / empty constructor */
        public SportParameterFilter()
        {
        }
    }
}
