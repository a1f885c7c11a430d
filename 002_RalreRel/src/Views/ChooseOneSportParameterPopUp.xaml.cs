using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalreRel.ViewModels;
using RalreRel.Models.SportParams;

namespace RalreRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseOneSportParameterPopUp : PopupPage
    {
        /// <summary>
        /// Null until a parameter has been tapped, including when the popup was closed by the
        /// back button or a background tap.
        /// </summary>
        public ISportParameter SelectedSportParameter { get; private set; }

        public ChooseOneSportParameterPopUp(List<ISportParameter> parSportParameters)
        {
            BindingContext = new ChooseSportParameterViewModel(parSportParameters);

            InitializeComponent();
        }

        private async void OnSportParameterSelected(object parSender, SelectedItemChangedEventArgs parArgs)
        {
            if (parArgs.SelectedItem is ISportParameter item)
            {
                // Stored before the popup closes: the caller reads it in Disappearing
                SelectedSportParameter = item;

                await PopupNavigation.Instance.PopAsync(true);
            }
        }
    }
}
