/*
 * Lets the user edit a duration in a Xamarin.Forms grid through four whole-number entries for
 * hours, minutes, seconds and milliseconds. The constructor fills the entries from the given
 * TimeSpan and then hooks every entry's Unfocused event. Leaving any entry sends an update message
 * for this view, but only when all four entries are valid. GetViewValue rebuilds the TimeSpan from
 * the entries.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreRel.Views.SportParams {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DurationSportParameter : Grid, IViewSportParameter {
        // *************************************
        // Initialize
        // *************************************

        public int SessionSectionId { get; private set; }
        public string SportParameterName { get; private set; }

        public DurationSportParameter(int parSessionSectionId, string parSportParameterName, TimeSpan parDuration) {
            InitializeComponent();
            SessionSectionId = parSessionSectionId;
            SportParameterName = parSportParameterName;

            EntryHours.SetFloatForbidden();
            EntryMinutes.SetFloatForbidden();
            EntrySecond.SetFloatForbidden();
            EntryMilliSecond.SetFloatForbidden();
            SetViewValue(parDuration);

            EntryHours.Unfocused += EntryValues_Unfocused;
            EntryMinutes.Unfocused += EntryValues_Unfocused;
            EntrySecond.Unfocused += EntryValues_Unfocused;
            EntryMilliSecond.Unfocused += EntryValues_Unfocused;
        }

        private void EntryValues_Unfocused(object parSender, FocusEventArgs parArgs) {
            if (IsViewValueValid()) {
                SportParamUpdateMessage.SendMessageFromSessionSectionIdIFN(this);
            }
        }

        public TimeSpan GetViewValue() {
            // Days are fixed at zero, and the constructor carries overflow into larger units; for
            // example, 25 hours and 90 minutes becomes 1 day, 2:30:00.
            TimeSpan timeSpan = new TimeSpan(
                0,
                EntryHours.GetViewValueAsInt(),
                EntryMinutes.GetViewValueAsInt(),
                EntrySecond.GetViewValueAsInt(),
                EntryMilliSecond.GetViewValueAsInt());
            return timeSpan;
        }
        public void SetViewValue(TimeSpan parDuration) {
            // Truncating TotalHours keeps whole days inside the hours entry, so 1 day 2:30:00
            // shows 26 hours and 30 minutes.
            EntryHours.Text = ((int)parDuration.TotalHours).ToString();
            EntryMinutes.Text = parDuration.Minutes.ToString();
            EntrySecond.Text = parDuration.Seconds.ToString();
            EntryMilliSecond.Text = parDuration.Milliseconds.ToString();
        }
        public bool IsViewValueValid() {
            return
                EntryHours.IsViewValueValid() &&
                EntryMinutes.IsViewValueValid() &&
                EntrySecond.IsViewValueValid() &&
                EntryMilliSecond.IsViewValueValid();
        }
    }
}
