/*
 * Shows an editable whole-number elevation with a localised unit label, tagged with a session
 * section id and a parameter name. The constructor fills the entry and the label, then listens for
 * focus loss so that a valid edit is passed to SportParamUpdateMessage along with this view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace RalreRel.Views.SportParams
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ElevationSportParameter : Grid, IViewSportParameter
    {
        public int SessionSectionId { get; private set; }

        public string SportParameterName { get; private set; }

        public ElevationSportParameter(int parSessionSectionId, string parSportParameterName, int parElevation)
        {
            InitializeComponent();
            this.SessionSectionId = parSessionSectionId;
            this.SportParameterName = parSportParameterName;
            EntryValue.SetFloatForbidden();
            this.SetViewValue(parElevation);
            this.LabelElevationUnit.Text = RalreRel.Helpers.LocalisationHelper.GetElevationUnitTranslated();

            // Only leaving the entry triggers the check and message, not each keystroke.
            EntryValue.Unfocused += EntryValue_Unfocused;
        }

        private void EntryValue_Unfocused(object parSender, FocusEventArgs parArgs)
        {
            // Invalid text stays in the entry and nothing is sent.
            if (this.IsViewValueValid())
            {
                SportParamUpdateMessage.SendMessageFromSessionSectionIdIFN(this);
            }
        }

        public int GetViewValue()
        {
            return this.EntryValue.GetViewValueAsInt();
        }

        public void SetViewValue(int parElevation)
        {
            // Example: 1250 is shown as the text 1250.
            this.EntryValue.Text = parElevation.ToString();
        }

        public bool IsViewValueValid()
        {
            return this.EntryValue.IsViewValueValid();
        }
    }
}
