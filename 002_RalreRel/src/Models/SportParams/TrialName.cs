using CallaDex;
using RalreRel.Views.SportParams;
using Xamarin.Forms;

namespace RalreRel.Models.SportParams
{
    /// <summary>
    /// Trial name detail; it is never displayed in lists or used as a filter, but it has a
    /// translated label.
    /// </summary>
    public class TrialName : ISportParameter
    {
        public const string ParameterName = "TrialName";
        public string Name { get; private set; }


        public TrialName()
            : base()
        {
            // Starts empty rather than null, so export returns text.
            Name = string.Empty;
        }


        public TrialName(string parName)
            :base()
        {
            Name = parName;
        }


        /* Retrieve the parameter name */
        public override string GetParameterName()
        {
            return ParameterName;
        }


        /* Obtain a string to export the parameter content */
        public override string GetParameterToExportData()
        {
            // Export and import pass the name through unchanged.
            return Name;
        }


        /* Retrieve the parameter data from which export has been done before */
        public override void SetSessionParameterFromExportedData(string parValue)
        {
            Name = parValue;
        }


        /* Obtain the string to show on the UI (no graphical content) */
        public override string GetParameterFormatedForInterface()
        {
            return Name;
        }

        /* Helper function to decide if we can show this parameter in a session detail */
        public override bool CanShowParameterForSession()
        {
            // Always false: it is not listed in session details.
            return false;
        }

        /* Helper function to decide if we can show this parameter in a trial detail */
        public override bool CanShowParameterForTrial()
        {
            // Always false for trial details as well.
            return false;
        }


        /* Check if we can export this parameter as a filter for a trial query */
        public override bool IsValueValidToExportFilter()
        {
            // Always false: never used as a filter.
            return false;
        }


        /* Retrieve the name of the parameter - translated */
        public override string GetParameterNameTranslated()
        {
            return Localisation.TrialNameParam;
        }


        /* Create a view to show on an edit composite view */
        protected override View VirtualCreateViewToEditParam(int parSessionSectionId, string parFieldName)
        {
            // The final false argument is passed through unchanged to the entry view.
            RalreRel.Views.SportParams.OneSportParamTextView lView = new RalreRel.Views.SportParams.OneSportParamTextView(this, parFieldName,
                                                                       new EntrySportParameter(parSessionSectionId, TrialName.ParameterName, Name, false));
            return lView;
        }


        /* Fill the current instance from values edited by user in the view */
        public override void FillFromViewToEditParam(View parView)
        {
            OneSportParamTextView lOneView = parView as OneSportParamTextView;
            if (lOneView != null)
            {
                // The cast assumes the entry view built above; any other content type throws.
                EntrySportParameter lFieldView = (EntrySportParameter)lOneView.GetFieldContentView();
                Name = lFieldView.GetViewValue();
            }
        }


        /* Update the view shown to edit the current instance*/
        public override void UpdateViewFromCurrentParamValue(View parView)
        {
            OneSportParamTextView lOneView = parView as OneSportParamTextView;
            if (lOneView != null)
            {
                EntrySportParameter lFieldView = (EntrySportParameter)lOneView.GetFieldContentView();
                lFieldView.SetViewValue(Name);
            }
        }


        /* Get the name of the texture used for this parameter */
        public override string GetTextureName()
        {
            // An empty name means no image is tied to this detail.
            return string.Empty;
        }
    }
}
