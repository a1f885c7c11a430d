/*
 * Lets the user edit one speed value in an entry beside a translated speed-unit label. When the
 * entry loses focus with valid text, the view passes itself to SportParamUpdateMessage, which
 * broadcasts it on a channel named after its session section id.
 */
using RalreRel.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreRel.Views.SportParams {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SpeedSportParameter : Grid, IViewSportParameter {
		public int SessionSectionId { get; private set; }
		public string SportParameterName { get; private set; }

		public SpeedSportParameter(int parSessionSectionId,
		                           string parSportParameterName,
		                           float parValue) {
			
            InitializeComponent();

			SessionSectionId = parSessionSectionId;
			SportParameterName = parSportParameterName;
			SetViewValue(parValue);

			LabelSpeedUnit.Text = LocalisationHelper.GetSpeedUnitTranslated();

			EntryValue.Unfocused += EntryValue_Unfocused;		
		}

		private void EntryValue_Unfocused(object parSender, FocusEventArgs parArgs) {
			if (IsViewValueValid()) {
				SportParamUpdateMessage.SendMessageFromSessionSectionIdIFN(this);
			}
		}

		public void SetValue(float parValue) {
			EntryValue.Text = parValue.ToString();
		}

		public float GetViewValue() {
			// The entry text is read as a float and passed through the helper's speed-unit
			// conversion, so callers get the default-unit value rather than the typed one.
			return LocalisationHelper.ConvertToDefaultSpeedUnitIFN(EntryValue.GetViewValueAsFloat());
		}

		public void SetViewValue(float parValue) {
			EntryValue.Text = parValue.ToString();
		}

		public bool IsViewValueValid() {
			return EntryValue.IsViewValueValid();
		}
	}
}
