using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalreRel.ViewModels.SportParams;

namespace RalreRel.Views.SportParams
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseCurrencyPopUp : PopupPage
    {
        /// <summary>
        /// Empty until a currency has been tapped, including when the popup was closed by the
        /// back button or a background tap.
        /// </summary>
        public string SelectedCurrencySymbol { get; private set; } = string.Empty;

        public ChooseCurrencyPopUp()
        {
            BindingContext = new ChooseCurrencyViewModel();

            InitializeComponent();
        }

        private async void OnCurrencySelected(object parSender, SelectedItemChangedEventArgs parArgs)
        {
            if (parArgs.SelectedItem is ChooseCurrencyViewModel.ChooseCurrencyItemViewModel item)
            {
                // Stored before the popup closes: the caller reads it in Disappearing
                SelectedCurrencySymbol = item.CurrencySymbol;

                await PopupNavigation.Instance.PopAsync(true);
            }
        }
    }
}
