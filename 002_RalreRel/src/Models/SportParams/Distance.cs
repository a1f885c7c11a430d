using CallaDex;
using RalreRel.Helpers;
using RalreRel.Views.SportParams;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace RalreRel.Models.SportParams
{
    /// <summary>
    /// Numeric distance that also gives the minimum and maximum distance filters for competition
    /// search.
    /// </summary>
    public class Distance : ISportParameter
    {
        public const string ParameterName = "Distance";

        /// <summary>
        /// These keys are sent to the server and are also used to look up filters already chosen.
        /// </summary>
        private const string CompetDistanceMinFilter = "trial_distance_min";
        private const string CompetDistanceMaxFilter = "trial_distance_max";

        public float Value
        {
            get;
            private set;
        }


        public Distance()
            : base()
        {
            Value = 0;
        }


        public Distance(float parValue)
            : base()
        {
            Value = parValue;
        }


        /* Retrieve the parameter name */
        public override string GetParameterName()
        {
            return ParameterName;
        }


        /* Obtain a string to export the parameter content */
        public override string GetParameterToExportData()
        {
            // The invariant culture keeps "10.5" readable by import on any device locale.
            return Value.ToString(CultureInfo.InvariantCulture);
        }


        /* Retrieve the parameter data from which export has been done before */
        public override void SetSessionParameterFromExportedData(string parValue)
        {
            // Throws on null, empty or non-numeric text.
            Value = float.Parse(parValue, CultureInfo.InvariantCulture);
        }


        /* Obtain the string to show on the UI (no graphical content) */
        public override string GetParameterFormatedForInterface()
        {
            return LocalisationHelper.FormatDistanceWithLocalDistanceUnit(Value);
        }

        /* Helper function to decide if we can show this parameter in a session detail */
        public override bool CanShowParameterForSession()
        {
            return true;
        }

        /* Helper function to decide if we can show this parameter in a trial detail */
        public override bool CanShowParameterForTrial()
        {
            return Value > 0;
        }


        /* Check if we can export this parameter as a filter for a trial query */
        public override bool IsValueValidToExportFilter()
        {
            return Value > 0; /* > 0 by default */
        }


        /* Check if we can use this filter (associated to the name of the filter) when a filter has already been submitted */
        public override bool IsFilterCompatibleWithOtherFilters(string parFilterName, System.Collections.Generic.Dictionary<string, string> parAllFilters)
        {
            // Setting a max is rejected when an already chosen min is larger than this value;
            // equal values are allowed. Example: min "10", max 5 gives false.
            if (parFilterName == CompetDistanceMaxFilter && IsValueValidToExportFilter())
            {
                bool lIsFilterAvailable;
                string lFilterValue;
                lIsFilterAvailable = parAllFilters.TryGetValue(CompetDistanceMinFilter, out lFilterValue);
                if (lIsFilterAvailable)
                {
                    // Assumes the stored filter text is an invariant culture float; otherwise this
                    // throws.
                    float lValue = float.Parse(lFilterValue, System.Globalization.CultureInfo.InvariantCulture);
                    if (lValue > Value) /* Both could be equals */
                    {
                        return false;
                    }
                }
            }
            else if (parFilterName == CompetDistanceMinFilter && IsValueValidToExportFilter())
            {
                bool lIsFilterAvailable;
                string lFilterValue;
                lIsFilterAvailable = parAllFilters.TryGetValue(CompetDistanceMaxFilter, out lFilterValue);
                if (lIsFilterAvailable)
                {
                    float lValue = float.Parse(lFilterValue, System.Globalization.CultureInfo.InvariantCulture);
                    if (Value > lValue)
                    {
                        return false;
                    }
                }
            }

            // Other filter names, or a value of 0 or less, never block.
            return true;
        }


        /* Create all filters from the type of parameter and the current instance */
        public override List<SportParameterFilter> GetFiltersForCompetitionSearch()
        {
            // Both filters are returned whatever the current Value is.
            List<SportParameterFilter> lRetval = new List<SportParameterFilter>
            {
                new SportParameterFilter() { FilterFormatedForInterface = Localisation.FilterDistanceMin, FilterNameForServer = CompetDistanceMinFilter },
                new SportParameterFilter() { FilterFormatedForInterface = Localisation.FilterDistanceMax, FilterNameForServer = CompetDistanceMaxFilter }
            };

            return lRetval;
        }


        /* Retrieve the name of the parameter - translated */
        public override string GetParameterNameTranslated()
        {
            return Localisation.DistanceParam;
        }


        /* Create a view to show on an edit composite view */
        protected override View VirtualCreateViewToEditParam(int parSessionSectionId, string parFieldName)
        {
            // The view gets the raw float; the display unit conversion happens only in the
            // formatting above.
            RalreRel.Views.SportParams.OneSportParamTextView lView = new RalreRel.Views.SportParams.OneSportParamTextView(this, parFieldName,
                                                                       new DistanceSportParameter(parSessionSectionId, Distance.ParameterName, Value));
            return lView;
        }


        /* Fill the current instance from values edited by user in the view */
        public override void FillFromViewToEditParam(View parView)
        {
            OneSportParamTextView lOneView = parView as OneSportParamTextView;
            if (lOneView != null)
            {
                // The cast assumes the distance view built above; any other content type throws.
                DistanceSportParameter lFieldView = (DistanceSportParameter)lOneView.GetFieldContentView();
                Value = lFieldView.GetViewValue();
            }
        }


        /* Update the view shown to edit the current instance*/
        public override void UpdateViewFromCurrentParamValue(View parView)
        {
            OneSportParamTextView lOneView = parView as OneSportParamTextView;
            if (lOneView != null)
            {
                DistanceSportParameter lFieldView = (DistanceSportParameter)lOneView.GetFieldContentView();
                lFieldView.SetViewValue(Value);
            }
        }


        /* Get the name of the texture used for this parameter */
        public override string GetTextureName()
        {
            return "Distance.png";
        }
    }
}
