using RalreRel.Helpers;
using Rg.Plugins.Popup.Services;

using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreRel.Views.SportParams
{
    /// <summary>
    /// Vue qui regroupe les différentes parties d'un paramètre sportif de type "Prix"
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PriceSportParameter : StackLayout, IViewSportParameter
    {
        /// <summary>
        /// SessionSectionId
        /// </summary>
        public int SessionSectionId { get; private set; }
        /// <summary>
        /// SportParameterName
        /// </summary>
        public string SportParameterName { get; private set; }

        /// <summary>
        /// When false, IsViewValueValid always returns true, so neither the amount nor the currency
        /// symbol is checked.
        /// </summary>
        private readonly bool MustHaveNotEmptyValue;


        /// <summary>
        /// Crée une instance de type PriceSportParameter
        /// </summary>
        /// <param name="parSessionSectionId">parSessionSectionId</param>
        /// <param name="parSportParameterName">parSportParameterName</param>
        /// <param name="parPrice">parPrice</param>
        /// <param name="parCurrencySymbol">parCurrencySymbol</param>
        /// <param name="parMustHaveNotEmptyValue">parMustHaveNotEmptyValue</param>
        public PriceSportParameter(int parSessionSectionId, string parSportParameterName, float parPrice, string parCurrencySymbol, bool parMustHaveNotEmptyValue)
        {
            InitializeComponent();

            SessionSectionId = parSessionSectionId;
            SportParameterName = parSportParameterName;
            MustHaveNotEmptyValue = parMustHaveNotEmptyValue;

            SetViewValue(parPrice);
            SetCurrencySymbol(parCurrencySymbol);
        }

        private async void ButtonChooseCurrency_Clicked(object parSender, EventArgs parArgs)
        {
            // A new popup per click; the chosen symbol is read back in
            // OnSelectCurrencyPopUpDisappearing rather than awaited here.
            ChooseCurrencyPopUp currencyPopUp = new ChooseCurrencyPopUp();
            currencyPopUp.Disappearing += OnSelectCurrencyPopUpDisappearing;
            await PopupNavigation.Instance.PushAsync(currencyPopUp);
        }

        private void OnSelectCurrencyPopUpDisappearing(object parSender, EventArgs parArgs)
        {
            var view = parSender as ChooseCurrencyPopUp;

            // Read only after the popup closes; an empty symbol means nothing was picked and the
            // current symbol is kept.
            string currencySybol = view.SelectedCurrencySymbol;
            if (currencySybol.Length > 0)
            {
                SetCurrencySymbol(currencySybol);
            }

            // Detached here because a new popup is created and subscribed on every click.
            view.Disappearing -= OnSelectCurrencyPopUpDisappearing;
        }

        /// <summary>
        /// Retourne la valeur actuellement renseigné
        /// </summary>
        /// <returns>Valeur</returns>
        public float GetViewValue()
        {
            return EntryValue.GetViewValueAsFloat();
        }

        /// <summary>
        /// Retourne le symbole de la monnaie actuellement sélectionné
        /// </summary>
        /// <returns>Symbole de la monnaie actuellement sélectionné</returns>
        public string GetCurrencySymbol()
        {
            // The button text is the only store of the currency, so a null text is reported as an
            // empty symbol.
            return ButtonChooseCurrency.Text ?? string.Empty;
        }

        /// <summary>
        /// Défini le symbole de la monnaie actuellement sélectionné dans la vue
        /// </summary>
        /// <param name="parCurrencySymbol">Paramètre indiquant le symbole de la monnaie actuellement sélectionné</param>
        public void SetCurrencySymbol(string parCurrencySymbol)
        {
            ButtonChooseCurrency.Text = parCurrencySymbol;
        }

        /// <summary>
        /// Défini la valeur actuellement renseigné dans de la vue
        /// </summary>
        /// <param name="parPrice">Valeur du prix</param>
        public void SetViewValue(float parPrice)
        {
            // Formatted with the current culture, so the decimal separator follows the device
            // locale.
            EntryValue.Text = parPrice.ToString();
        }

        /// <summary>
        /// Retourne 'true' si le contenu de la vue (des valeurs actuellement renseignées) est valide, 'false' sinon
        /// </summary>
        /// <returns>Valeur booléenne</returns>
        public bool IsViewValueValid()
        {
            // Validity is required only when the value is mandatory; then both the amount and a
            // non-empty symbol must be present.
            return !MustHaveNotEmptyValue ||
                   (EntryValue.IsViewValueValid() && ButtonChooseCurrency.Text != null && ButtonChooseCurrency.Text.Length > 0);
        }
    }
}
