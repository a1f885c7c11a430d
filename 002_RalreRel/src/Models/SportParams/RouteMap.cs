using CallaDex;
using RalreRel.Views.SportParams;
using System.Collections.Generic;
using Xamarin.Forms;

namespace RalreRel.Models.SportParams
{
    /// <summary>
    /// GPS route file; it is carried as a file name for export and is never shown as text.
    /// </summary>
    public class RouteMap : ISportParameter
    {
        /* GPS trail */
        public const string ParameterName = "RouteMap";

        /// <summary>
        /// The file picker accepts only these extensions.
        /// </summary>
        static List<string> AllowedFileExtensions = new List<string>() { ".gpx" };

        private string FileName;

        /* Default constructor */
        public RouteMap()
        {
            FileName = string.Empty;
        }


        /* Constructor */
        public RouteMap(string parFileName)
        {
            FileName = parFileName;
        }


        /* Helper function to decide if we can show this parameter in a session detail */
        public override bool CanShowParameterForSession()
        {
            // Always false, since the detail is edited but never displayed.
            return false; // only for edit purpose - no display
        }


        /* Helper function to decide if we can show this parameter in a trial detail */
        public override bool CanShowParameterForTrial()
        {
            return false; // only for edit purpose - no display
        }


        /* Check if we can export this parameter as a filter for a trial query */
        public override bool IsValueValidToExportFilter()
        {
            return false;
        }


        /* Create a view to show on an edit composite view */
        protected override View VirtualCreateViewToEditParam(int parSessionSectionId, string parFieldName)
        {
            // The picker starts blank; the current FileName is not passed to it.
            RalreRel.Views.SportParams.OneSportParamTextView lView = new RalreRel.Views.SportParams.OneSportParamTextView(this, parFieldName,
                                                                       new FilePickerParameter(parSessionSectionId, ParameterName, Localisation.BrowseGpxFile, AllowedFileExtensions));
            return lView;
        }


        /* Fill the current instance from values edited by user in the view */
        public override void FillFromViewToEditParam(View parView)
        {
            OneSportParamTextView lOneView = parView as OneSportParamTextView;
            if (lOneView != null)
            {
                // The cast assumes the file picker built above; any other content type throws.
                FilePickerParameter lFieldView = (FilePickerParameter)lOneView.GetFieldContentView();
                FileName = lFieldView.GetViewValue();
            }
        }


        /* Update the view shown to edit the current instance*/
        public override void UpdateViewFromCurrentParamValue(View parView)
        {
            /* no edit */
        }


        /* Obtain the string to show on the UI (no graphical content) */
        public override string GetParameterFormatedForInterface()
        {
            /* no display on the UI - export only */
            return string.Empty;
        }


        /* Retrieve the parameter name */
        public override string GetParameterName()
        {
            return ParameterName;
        }


        /* Retrieve the name of the parameter - translated */
        public override string GetParameterNameTranslated()
        {
            return Localisation.RouteMapParam;
        }


        /* Obtain a string to export the parameter content - not a string a memory stream */
        public override string GetParameterToExportData()
        {
            // Returns empty text, so callers must read the file through GetFileNameToExportData
            // instead.
            return string.Empty; // no direct export
        }

        public override string GetFileNameToExportData()
        {
            // The chosen file name, empty until one is picked.
            return FileName;
        }

        /* Get the name of the texture used for this parameter */
        public override string GetTextureName()
        {
            return "Map.png";
        }


        /* Retrieve the parameter data from which export has been done before */
        public override void SetSessionParameterFromExportedData(string parValue)
        {
            /* not expected */
            FileName = parValue;
        }
    }
}
