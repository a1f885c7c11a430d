using CallaDex;
using RalreRel.Views.SportParams;
using System;
using Xamarin.Forms;

namespace RalreRel.Models.SportParams
{
    /// <summary>
    /// Finishing place out of a field size, e.g. 3 of 120.
    /// </summary>
    public class Rank : ISportParameter
    {
        public const string ParameterName = "Rank";


        public int CurrentRank
        {
            get;
            private set;
        }

        public int NbOpponents
        {
            get;
            private set;
        }


        /* default c'tor */
        public Rank()
            : base()
        {
            CurrentRank = 0;
            NbOpponents = 0;
        }

        /* c'tor */
        public Rank(int parRank, int parNbOpponents)
            : base()
        {
            CurrentRank = parRank;
            NbOpponents = parNbOpponents;
        }


        /* Retrieve the parameter name */
        public override string GetParameterName()
        {
            return ParameterName;
        }


        /* Obtain a string to export the parameter content */
        public override string GetParameterToExportData()
        {
            // Exported as "rank/count", e.g. "3/120".
            return string.Format("{0}/{1}", CurrentRank, NbOpponents);
        }


        /* Retrieve the parameter data from which export has been done before */
        public override void SetSessionParameterFromExportedData(string parValue)
        {
            // Anything other than exactly two parts is logged and leaves the current values
            // unchanged.
            string[] lValues = parValue.Split('/');
            if (lValues.Length == 2)
            {
                // Parsed with the current culture; non-numeric parts throw, and in that case the
                // rank may already have been changed.
                CurrentRank = int.Parse(lValues[0]);
                NbOpponents = int.Parse(lValues[1]);
            }
            else
            {
                Console.WriteLine("Rank::SetSessionParameterFromExportedData : failed to parse data {0}", parValue);
            }
        }


        /* Obtain the string to show on the UI (no graphical content) */
        public override string GetParameterFormatedForInterface()
        {
            return string.Format(Localisation.RankFormated, CurrentRank, NbOpponents);
        }


        /* Helper function to decide if we can show this parameter in a session detail */
        public override bool CanShowParameterForSession()
        {
            return true;
        }


        /* Helper function to decide if we can show this parameter in a trial detail */
        public override bool CanShowParameterForTrial()
        {
            // Shown on a trial only when the place is between 1 and the field size, e.g. 5/3 is
            // hidden.
            return CurrentRank > 0 && NbOpponents > 0 && CurrentRank <= NbOpponents;
        }


        /* Check if we can export this parameter as a filter for a trial query */
        public override bool IsValueValidToExportFilter()
        {
            return false; // no link with server
        }


        /* Retrieve the name of the parameter - translated */
        public override string GetParameterNameTranslated()
        {
            return Localisation.RankParam;
        }


        /* Create a view to show on an edit composite view */
        protected override View VirtualCreateViewToEditParam(int parSessionSectionId, string parFieldName)
        {
            RalreRel.Views.SportParams.OneSportParamTextView lView = new RalreRel.Views.SportParams.OneSportParamTextView(this, parFieldName,
                                                                       new RankSportParameter(parSessionSectionId, Rank.ParameterName, CurrentRank, NbOpponents));
            return lView;
        }


        /* Fill the current instance from values edited by user in the view */
        public override void FillFromViewToEditParam(View parView)
        {
            OneSportParamTextView lOneView = parView as OneSportParamTextView;
            if (lOneView != null)
            {
                // The cast assumes the rank view built above; any other content type throws.
                RalreRel.Views.SportParams.RankSportParameter lFieldView = (RalreRel.Views.SportParams.RankSportParameter)lOneView.GetFieldContentView();
                CurrentRank = lFieldView.GetUserRank();
                NbOpponents = lFieldView.GetNbCompetitors();
            }
        }


        /* Update the view shown to edit the current instance*/
        public override void UpdateViewFromCurrentParamValue(View parView)
        {
            OneSportParamTextView lOneView = parView as OneSportParamTextView;
            if (lOneView != null)
            {
                RalreRel.Views.SportParams.RankSportParameter lFieldView = (RalreRel.Views.SportParams.RankSportParameter)lOneView.GetFieldContentView();
                lFieldView.SetViewValue(CurrentRank, NbOpponents);
            }
        }


        /* Get the name of the texture used for this parameter */
        public override string GetTextureName()
        {
            return "Podium.png";
        }

    }
}
