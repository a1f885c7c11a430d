using CallaDex;
using RalreRel.Views.SportParams;
using Xamarin.Forms;

namespace RalreRel.Models.SportParams
{
    /// <summary>
    /// Free-text distance detail, kept as typed rather than parsed as a number; it is never offered
    /// as a competition search filter.
    /// </summary>
    public class DistanceString : ISportParameter
    {
        public const string ParameterName = "DistanceString";
        public string Distance { get; private set; }


        public DistanceString()
            :base()
        {
            // Starts empty so the Length checks below never see null on a default instance.
            Distance = string.Empty;
        }


        public DistanceString(string parDistance)
            :base()
        {
            // The text is stored as given; a null here would make CanShowParameterForTrial throw.
            Distance = parDistance;
        }


        /* Retrieve the parameter name */
        public override string GetParameterName()
        {
            return ParameterName;
        }


        /* Obtain a string to export the parameter content */
        public override string GetParameterToExportData()
        {
            // The export text is the raw entry, so import restores it unchanged.
            return Distance;
        }


        /* Retrieve the parameter data from which export has been done before */
        public override void SetSessionParameterFromExportedData(string parValue)
        {
            // No validation; whatever text was exported is restored as is.
            Distance = parValue;
        }


        /* Obtain the string to show on the UI (no graphical content) */
        public override string GetParameterFormatedForInterface()
        {
            return Distance;
        }

        /* Helper function to decide if we can show this parameter in a session detail */
        public override bool CanShowParameterForSession()
        {
            return true;
        }

        /* Helper function to decide if we can show this parameter in a trial detail */
        public override bool CanShowParameterForTrial()
        {
            // Shown on a trial only when some text was entered; a null Distance would throw here.
            return Distance.Length > 0;
        }

        /* Check if we can export this parameter as a filter for a trial query */
        public override bool IsValueValidToExportFilter()
        {
            // Always false, so this detail never becomes a trial query filter.
            return false; // not linked to a compet
        }


        /* Retrieve the name of the parameter - translated */
        public override string GetParameterNameTranslated()
        {
            return Localisation.DistanceParam;
        }

        /* Create a view to show on an edit composite view */
        protected override View VirtualCreateViewToEditParam(int parSessionSectionId, string parFieldName)
        {
            // The final false argument is passed through unchanged to the entry view.
            RalreRel.Views.SportParams.OneSportParamTextView lView = new RalreRel.Views.SportParams.OneSportParamTextView(this, parFieldName,
                                                                       new EntrySportParameter(parSessionSectionId, DistanceString.ParameterName, Distance, false));
            return lView;
        }


        /* Fill the current instance from values edited by user in the view */
        public override void FillFromViewToEditParam(View parView)
        {
            // Views of another type are ignored and leave the value unchanged.
            OneSportParamTextView lOneView = parView as OneSportParamTextView;
            if (lOneView != null)
            {
                // The cast assumes the content view was built by VirtualCreateViewToEditParam
                // above; any other type throws.
                EntrySportParameter lFieldView = (EntrySportParameter)lOneView.GetFieldContentView();
                Distance = lFieldView.GetViewValue();
            }
        }


        /* Update the view shown to edit the current instance*/
        public override void UpdateViewFromCurrentParamValue(View parView)
        {
            OneSportParamTextView lOneView = parView as OneSportParamTextView;
            if (lOneView != null)
            {
                EntrySportParameter lFieldView = (EntrySportParameter)lOneView.GetFieldContentView();
                lFieldView.SetViewValue(Distance);
            }
        }


        /* Get the name of the texture used for this parameter */
        public override string GetTextureName()
        {
            // The same image is used by Distance.
            return "Distance.png";
        }

    }
}
