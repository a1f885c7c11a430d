using RalreRel.Helpers;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreRel.Views.SportParams
{
    /// <summary>
    /// Vue qui regroupe les différentes parties d'un paramètre sportif de type "Distance"
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DistanceSportParameter : Grid, IViewSportParameter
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
        /// Crée une instance de type DistanceSportParameter
        /// </summary>
        /// <param name="parSessionSectionId">parSessionSectionId</param>
        /// <param name="parSportParameterName">parSportParameterName</param>
        /// <param name="parDistance">parDistance</param>
        public DistanceSportParameter(int parSessionSectionId, string parSportParameterName, float parDistance)
        {
            InitializeComponent();

            SessionSectionId = parSessionSectionId;
            SportParameterName = parSportParameterName;

            SetViewValue(parDistance);

            // The unit label is set once at construction and does not follow later changes of the
            // unit setting.
            LabelDistanceUnit.Text = LocalisationHelper.GetDistanceUnitTranslated();

            // Edits are reported only when the entry loses focus, not on each keystroke.
            EntryValue.Unfocused += EntryValue_Unfocused;
        }

        private void EntryValue_Unfocused(object parSender, FocusEventArgs parArgs)
        {
            if (IsViewValueValid())
            {
                // Invalid input is not reported, so the section keeps the last valid distance.
                SportParamUpdateMessage.SendMessageFromSessionSectionIdIFN(this);
            }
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
        /// Défini la valeur actuellement renseigné dans de la vue
        /// </summary>
        /// <param name="parDistance">Valeur de la distance</param>
        public void SetViewValue(float parDistance)
        {
            // Formatted with the current culture, so the decimal separator follows the device
            // locale.
            EntryValue.Text = parDistance.ToString();
        }

        /// <summary>
        /// Retourne 'true' si le contenu de la vue (des valeurs actuellement renseignées) est valide, 'false' sinon
        /// </summary>
        /// <returns>Valeur booléenne</returns>
        public bool IsViewValueValid()
        {
            // Unlike the price, the distance is always checked, since there is no optional flag.
            return EntryValue.IsViewValueValid();
        }
    }
}
