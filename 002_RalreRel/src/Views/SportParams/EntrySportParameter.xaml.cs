/*
 * Shows a sport parameter as an editable text entry tied to a session section, and when the entry
 * loses focus with acceptable text it asks SportParamUpdateMessage to send an update for this
 * view.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreRel.Views.SportParams
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EntrySportParameter : Entry, IViewSportParameter
    {
        public int SessionSectionId { get; private set; }
        public string SportParameterName { get; private set; }

        private bool AllowEmptyValue;

        public EntrySportParameter(int parSessionSectionId, string parSportParameterName, String parText, bool parAllowEmptyValue = false)
        {
            InitializeComponent();

            SessionSectionId = parSessionSectionId;
            SportParameterName = parSportParameterName;
            SetViewValue( parText);
            AllowEmptyValue = parAllowEmptyValue;

            // Updates go out only when focus leaves the entry, not on each keystroke.
            Unfocused += Entry_Unfocused;
        }

        void Entry_Unfocused(object parSender, FocusEventArgs parArgs)
        {
            if( IsViewValueValid())
                SportParamUpdateMessage.SendMessageFromSessionSectionIdIFN( this);
        }

        public virtual string GetViewValue()
        {
            return Text ?? string.Empty;
        }

        public void SetViewValue(string parValue)
        {
            Text = parValue;
        }

        public virtual bool IsViewValueValid()
        {
            // When empty values are not allowed, null or "" counts as invalid, so leaving a blank
            // entry sends no update.
            return AllowEmptyValue || (Text != null && Text.Length > 0);
        }
    }
}
