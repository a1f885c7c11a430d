/*
 * An integer Score sport parameter that is stored as text through its export methods, shown as
 * plain digits and edited through a numeric entry that refuses decimals.
 */
using System;
using System.Globalization;
using CallaDex;
using RalreRel.Views.SportParams;
using Xamarin.Forms;

namespace RalreRel.Models.SportParams
{
    public class Score : ISportParameter
    {
        public const string ParameterName = "Score";

        public int Value { get; private set; }

        public Score()
        {
            Value = 0;
        }

        public Score(int parValue)
        {
            Value = parValue;
        }

        public override string GetParameterName()
        {
            return ParameterName;
        }

        public override string GetParameterToExportData()
        {
            return Value.ToString();
        }

        public override void SetSessionParameterFromExportedData(string parValue)
        {
            // Parsing takes invariant-culture digits and throws on non-integer text such as
            // "12.5", so the input should be what GetParameterToExportData produced.
            Value = Int32.Parse(parValue, NumberFormatInfo.InvariantInfo);
        }

        public override string GetParameterFormatedForInterface()
        {
            return Value.ToString();
        }

        public override bool CanShowParameterForSession()
        {
            return true;
        }

        public override bool CanShowParameterForTrial()
        {
            return true;
        }

        public override bool IsValueValidToExportFilter()
        {
            // Score never counts as valid for the filter export.
            return false;
        }

        public override string GetParameterNameTranslated()
        {
            return Localisation.ScoreParam;
        }

        protected override View VirtualCreateViewToEditParam(int parSessionSectionId, string parFieldName)
        {
            // The entry is keyed by parSessionSectionId and the constant name, while the visible
            // label comes from parFieldName, which defaults to the translated name.
            NumericalEntrySportParameter numericalParamView = new NumericalEntrySportParameter(parSessionSectionId, ParameterName, Value);
            numericalParamView.SetFloatForbidden();
            OneSportParamTextView ret = new OneSportParamTextView(this, parFieldName, numericalParamView);
            return ret;
        }

        public override void FillFromViewToEditParam(View parView)
        {
            if (parView is OneSportParamTextView sportParamView)
            {
                // The cast assumes the content was built by VirtualCreateViewToEditParam and
                // throws InvalidCastException for any other content type; a view that is not a
                // OneSportParamTextView is ignored.
                NumericalEntrySportParameter numericalParamView = (NumericalEntrySportParameter)sportParamView.GetFieldContentView();
                Value=numericalParamView.GetViewValueAsInt();
            }
        }

        public override void UpdateViewFromCurrentParamValue(View parView)
        {
            if (parView is OneSportParamTextView sportParamView)
            {
                NumericalEntrySportParameter numericalParamView = (NumericalEntrySportParameter)sportParamView.GetFieldContentView();
                // Writes the current integer back into the numeric entry, with the same assumption
                // about the content type as FillFromViewToEditParam.
                numericalParamView.SetViewValue(Value);
            }
        }

        public override string GetTextureName()
        {
            return "Score.png";
        }
    }
}
