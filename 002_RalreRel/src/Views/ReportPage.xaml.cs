/*
 * Page where the user types a reason and sends a report, through a view model built from the
 * report type and object id. Text longer than the maximum is rolled back, and the report button is
 * enabled only once the text is long enough.
 */
using RalreRel.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportPage : ContentPageWithNetworkConnection
    {
        private const int NbMaxCharAllowed = 300;

        /// <summary>
        /// 300 / 100 gives 3, so the button needs at least 4 characters.
        /// </summary>
        private const int NbMinCharToActivateReportBtn = NbMaxCharAllowed / 100;
        readonly ReportViewModel ViewModel;
        public ReportPage(ReportType parReportType, string parReportedObjectId)
        {
            InitializeComponent();
            BindingContext = ViewModel = new ReportViewModel(parReportType, parReportedObjectId);

            // Starts disabled while the entry is null or holds 3 characters or fewer.
            ButtonReport.IsEnabled = IsButtonReportEnabled;
            Title = ViewModel.Title;
            TitleLabel.Text = Title;
        }

        public string GetReason()
        {
            // Returns an empty string instead of null when nothing was typed.
            return ReasonEntry.Text ?? string.Empty;
        }

        bool IsButtonReportEnabled => ReasonEntry.Text != null && ReasonEntry.Text.Length > NbMinCharToActivateReportBtn;

        async void ButtonReport_Clicked(object parSender, System.EventArgs parArgs)
        {
            await ViewModel.RequestSendReport(ReasonEntry.Text);

            // The page leaves only after the send task has finished.
            await Navigation.PopAsync();
        }

        void ReasonEntry_TextChanged(object parSender, TextChangedEventArgs parArgs)
        {
            if (parArgs.NewTextValue != null && parArgs.NewTextValue.Length > NbMaxCharAllowed)
            {
                // A 301-character input reverts to the previous value.
                ReasonEntry.Text = parArgs.OldTextValue;
            }
            ButtonReport.IsEnabled = IsButtonReportEnabled;
        }
    }
}
