using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalreRel.ViewModels;
using RalreRel.Models;

namespace RalreRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseSessionTypePopUp : PopupPage
    {
        /// <summary>
        /// False when the popup was closed by the back button or a background tap.
        /// </summary>
        public bool HasSelectedSessionType { get; private set; }
        public SessionType SelectedSessionType { get; private set; }

        public ChooseSessionTypePopUp()
        {
            BindingContext = new ChooseSessionTypeViewModel();

            InitializeComponent();
        }

        private async void OnSessionTypeSelected(object parSender, SelectedItemChangedEventArgs parArgs)
        {
            if (parArgs.SelectedItem is ChooseSessionTypeViewModel.ChooseSessionTypeModelItem item)
            {
                // Stored before the popup closes: the caller reads it in Disappearing
                SelectedSessionType = item.Value;
                HasSelectedSessionType = true;

                await PopupNavigation.Instance.PopAsync(true);
            }
        }
    }
}
