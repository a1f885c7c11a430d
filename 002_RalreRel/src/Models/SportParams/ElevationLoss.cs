using CallaDex;
using RalreRel.Helpers;
using RalreRel.Views.SportParams;
using System.Globalization;
using Xamarin.Forms;

namespace RalreRel.Models.SportParams
{
    /// <summary>
    /// Negative elevation of a route as whole positive meters; 0 means unset.
    /// </summary>
    public class ElevationLoss : ISportParameter
    {
        /* height in meters of the negative elevation on a route */
        public const string ParameterName = "ElevationLoss";

        public int Value
        {
            get;
            private set;
        }


        /* Default constructor */
        public ElevationLoss()
        {
            /* set the default value */
            Value = 0;
        }

        /* Constructor from detail */
        public ElevationLoss(int parValue)
        {
            /* set the default value */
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
            // Uses the current culture while import parses with the invariant culture; plain
            // integers read back the same.
            return Value.ToString();
        }


        /* Retrieve the parameter data from which export has been done before */
        public override void SetSessionParameterFromExportedData(string parValue)
        {
            // Throws on null, empty or non-integer text.
            Value = int.Parse(parValue, CultureInfo.InvariantCulture);
        }


        /* Obtain the string to show on the UI (no graphical content) */
        public override string GetParameterFormatedForInterface()
        {
            // Stored in meters and converted to the local distance unit only for display.
            return LocalisationHelper.FormatElevationWithLocalDistanceUnit(Value);
        }


        /* Helper function to decide if we can show this parameter in a session detail */
        public override bool CanShowParameterForSession()
        {
            // Always shown in a session, even at 0.
            return true;
        }


        /* Helper function to decide if we can show this parameter in a trial detail */
        public override bool CanShowParameterForTrial()
        {
            // On a trial it is hidden at 0, the unset value.
            return Value > 0; /* > 0 by default */
        }


        /* Check if we can export this parameter as a filter for a trial query */
        public override bool IsValueValidToExportFilter()
        {
            // Only a positive loss is sent as a filter.
            return Value > 0;
        }


        /* Retrieve the name of the parameter - translated */
        public override string GetParameterNameTranslated()
        {
            return Localisation.ElevLossNameParam;
        }


        /* Create a view to show on an edit composite view */
        protected override View VirtualCreateViewToEditParam(int parSessionSectionId, string parFieldName)
        {
            // Shares the elevation view type with ElevationGain; ParameterName tells them apart.
            RalreRel.Views.SportParams.OneSportParamTextView lView = new RalreRel.Views.SportParams.OneSportParamTextView(this, parFieldName,
                                                                       new ElevationSportParameter(parSessionSectionId, ElevationLoss.ParameterName, Value));
            return lView;
        }


        /* Fill the current instance from values edited by user in the view */
        public override void FillFromViewToEditParam(View parView)
        {
            OneSportParamTextView lOneView = parView as OneSportParamTextView;
            if (lOneView != null)
            {
                // The cast assumes the elevation view built above; any other content type throws.
                ElevationSportParameter lFieldView = (ElevationSportParameter)lOneView.GetFieldContentView();
                Value = lFieldView.GetViewValue();
            }
        }


        /* Update the view shown to edit the current instance*/
        public override void UpdateViewFromCurrentParamValue(View parView)
        {
            OneSportParamTextView lOneView = parView as OneSportParamTextView;
            if (lOneView != null)
            {
                ElevationSportParameter lFieldView = (ElevationSportParameter)lOneView.GetFieldContentView();
                lFieldView.SetViewValue(Value);
            }
        }


        /* Get the name of the texture used for this parameter */
        public override string GetTextureName()
        {
            // The negative elevation image, separate from ElevationGain.
            return "DenivNeg.png";
        }
    }
}
