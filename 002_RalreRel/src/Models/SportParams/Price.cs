using CallaDex;
using RalreRel.Helpers;
using RalreRel.Views.SportParams;
using System.Globalization;
using Xamarin.Forms;

namespace RalreRel.Models.SportParams
{
    /// <summary>
    /// Registration price stored as an amount plus a currency symbol, so a price keeps the symbol
    /// it was entered with.
    /// </summary>
    public class Price : ISportParameter
    {
        /* Price of the registration for an event */
        public const string ParameterName = "Price";

        public float Value
        {
            get;
            private set;
        }

        public string CurrencySymbol
        {
            get;
            private set;
        }


        /* Default constructor */
        public Price()
        {
            /* set the default value */
            Value = 0.0f;
            // A new price defaults to the device currency; the value 0 means no price.
            CurrencySymbol = GetDefaultCurrency();
        }

        /* Constructor from detail */
        public Price(float parValue, string parCurrencySymbol)
        {
            /* set the default value */
            Value = parValue;
            CurrencySymbol = parCurrencySymbol;
        }


        /* Retrieve the parameter name */
        public override string GetParameterName()
        {
            return ParameterName;
        }


        /* Obtain a string to export the parameter content */
        public override string GetParameterToExportData()
        {
            // A zero or negative price exports as empty text, which import turns back into the
            // default of 0.
            if (Value > 0)
            {
                // The invariant culture keeps the decimal point stable across device locales, e.g.
                // 12.5 with "€" gives "12.5|€".
                return string.Format("{0}|{1}", Value.ToString(CultureInfo.InvariantCulture), CurrencySymbol);
            }
            return string.Empty;
        }


        /* Retrieve the parameter data from which export has been done before */
        public override void SetSessionParameterFromExportedData(string parValue)
        {
            bool lIsValueUpdated = false;
            if(parValue != null)
            {
                int lDelimeter = parValue.IndexOf('|');
                // A leading '|' (index 0) or no '|' at all falls back to the defaults; the upper
                // bound always holds.
                if(lDelimeter > 0 && lDelimeter < parValue.Length)
                {
                    // Throws on a non-numeric amount, and in that case the currency is left
                    // unchanged.
                    Value = float.Parse(parValue.Substring(0, lDelimeter), CultureInfo.InvariantCulture);
                    // Everything after the first '|' becomes the symbol, which may be empty, e.g.
                    // "12.5|" keeps an empty symbol.
                    CurrencySymbol = parValue.Substring(lDelimeter + 1, parValue.Length - lDelimeter - 1);
                    lIsValueUpdated = true;
                }
            }

            // Null or malformed text resets to 0 and the device currency rather than keeping stale
            // values.
            if(!lIsValueUpdated)
            {
                Value = 0;
                CurrencySymbol = GetDefaultCurrency();
            }
        }


        /* Obtain current device currency */
        private string GetDefaultCurrency()
        {
            // This depends on the device culture, so the same default may differ between devices.
            return CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;
        }


        /* Obtain the string to show on the UI (no graphical content) */
        public override string GetParameterFormatedForInterface()
        {
            return LocalisationHelper.FormatPrice(Value, CurrencySymbol);
        }


        /* Helper function to decide if we can show this parameter in a session detail */
        public override bool CanShowParameterForSession()
        {
            return Value > 0;
        }


        /* Helper function to decide if we can show this parameter in a trial detail */
        public override bool CanShowParameterForTrial()
        {
            return Value > 0; /* > 0 by default */
        }


        /* Check if we can export this parameter as a filter for a trial query */
        public override bool IsValueValidToExportFilter()
        {
            // Only a positive price is sent as a filter, matching the rule that 0 means unset.
            return Value > 0;
        }


        /* Retrieve the name of the parameter - translated */
        public override string GetParameterNameTranslated()
        {
            return Localisation.PriceParam;
        }


        /* Create a view to show on an edit composite view */
        protected override View VirtualCreateViewToEditParam(int parSessionSectionId, string parFieldName)
        {
            // The final false argument is passed through unchanged to the price view.
            RalreRel.Views.SportParams.OneSportParamTextView lView = new RalreRel.Views.SportParams.OneSportParamTextView(this, parFieldName,
                                                                       new PriceSportParameter(parSessionSectionId, Price.ParameterName, Value, CurrencySymbol, false));
            return lView;
        }


        /* Fill the current instance from values edited by user in the view */
        public override void FillFromViewToEditParam(View parView)
        {
            OneSportParamTextView lOneView = parView as OneSportParamTextView;
            if (lOneView != null)
            {
                // The cast assumes the price view built above; any other content type throws.
                PriceSportParameter lFieldView = (PriceSportParameter)lOneView.GetFieldContentView();
                Value = lFieldView.GetViewValue();
                CurrencySymbol = lFieldView.GetCurrencySymbol();
            }
        }


        /* Update the view shown to edit the current instance*/
        public override void UpdateViewFromCurrentParamValue(View parView)
        {
            OneSportParamTextView lOneView = parView as OneSportParamTextView;
            if (lOneView != null)
            {
                PriceSportParameter lFieldView = (PriceSportParameter)lOneView.GetFieldContentView();
                // The value and the symbol are set separately, so both must be pushed to keep the
                // view consistent.
                lFieldView.SetViewValue(Value);
                lFieldView.SetCurrencySymbol(CurrencySymbol);
            }
        }


        /* Get the name of the texture used for this parameter */
        public override string GetTextureName()
        {
            return "Price.png";
        }
    }
}
