using System.Collections.Generic;
using RalreRel.Views.SportParams;
using Xamarin.Forms;

namespace RalreRel.Models.SportParams
{
    /// <summary>
    /// Class that represent a sport parametre, for example Duration (for how much time a runner train),
    /// Distance, Speed, etc...
    /// </summary>
    public abstract class ISportParameter
    {
        public string ParameterNameFormated {
            get{
                return GetParameterNameTranslated();
            }
        }
        public  string ParameterContentFormated
        {
            get
            {
                return GetParameterFormatedForInterface();
            }
        }

        public string TextureName
        {
            get
            {
                return GetTextureName();
            }
        }

        /// <summary>
        /// When set to false, the platform should hide the 'remove param' button in edit mode.
        /// Used, for example, when a param can not existe without another. (for example, in the FFA ruleset,
        /// the max time param require the max duration param).
        /// </summary>
        public bool CanRemoveParameterInEditMode { get; set; } = true;

        /// <summary>
        /// Must accept exactly the text that GetParameterToExportData writes, because parameters
        /// are rebuilt from stored strings by type name.
        /// </summary>
        public abstract void SetSessionParameterFromExportedData(string parValue);
        public abstract string GetParameterToExportData();
        /// <summary>
        /// return const string that is the unique name of the param (for example "Duration" for duration param)
        /// </summary>
        public abstract string GetParameterName();
        public abstract string GetParameterNameTranslated();

        /// <summary>
        /// Return the parameter as string where value is readable for the user. More readable than when dumping
        /// the session to CSV for example.
        /// </summary>
        public abstract string GetParameterFormatedForInterface();

        /// <summary>
        /// Null means the parameter has no file of its own to export.
        /// </summary>
        public virtual string GetFileNameToExportData()
        {
            return null;
        }

        protected abstract View VirtualCreateViewToEditParam(int parSessionSectionId, string parFieldName);

        /// <summary>
        /// Create the view used to edit the param. The view will contain controls for the user to enter the param value.
        /// </summary>
        /// <param name="parSessionSectionId">Used to differentiate views of all params in the session</param>
        public View CreateViewToEditParam(int parSessionSectionId)
        {
            return VirtualCreateViewToEditParam(parSessionSectionId, ParameterNameFormated);
        }

        public View CreateViewToEditParam(int parSessionSectionId, string parFieldName)
        {
            return VirtualCreateViewToEditParam(parSessionSectionId, parFieldName);
        }

        public abstract void FillFromViewToEditParam(View parView);
        public abstract void UpdateViewFromCurrentParamValue(View parView);

        public abstract bool CanShowParameterForSession();
        public abstract bool CanShowParameterForTrial();

        /// <summary>
        /// Optional, used to check if the parameter is valid to add in the export file.
        /// </summary>
        /// <returns>True if the value is valid, false otherwise</returns>
        public abstract bool IsValueValidToExportFilter();
        /// <summary>
        /// Called when the value is updated to check if this value does not conflict
        /// with other filter values. For example, getting the time min filter param have been updated
        /// but the time max is smaller. This occurs when reloading filter values from preferences.
        /// </summary>
        /// <returns>False if the value conflicts with the other filters, true otherwise</returns>
        public virtual bool IsFilterCompatibleWithOtherFilters(string parFilterName, Dictionary<string, string> parAllFilters)
        {
            return true;
        }

        /// <summary>
        /// Null means the parameter offers no competition search filter; callers skip it.
        /// </summary>
        public virtual List<SportParameterFilter> GetFiltersForCompetitionSearch()
        {
            return null;
        }

        /// <summary>
        /// Called after another parameter changed so a derived value can refresh its view; the
        /// default does nothing.
        /// </summary>
        public virtual void AutoUpdateValueIFN(string parSportParameterUpdated, IOneSportParamView parView, Dictionary<string,string> parAllSportPropertiesValues)
        {
            
        }

        public abstract string GetTextureName();
    }
}
