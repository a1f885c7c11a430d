using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalreRel.ViewModels;
using RalreRel.Models;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Xamarin.Essentials;

namespace RalreRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseOneSportPopUp : PopupPage
    {
        CompetitionFiltersViewModel ViewModel; //Model pour lier les données aux Views
        OneSportConfiguration SelectedSport;

        /// <summary>
        /// Simple Constructor
        /// </summary>
        /// <param name="parTitle"></param>
        public ChooseOneSportPopUp(string parTitle)
        {
            // BindingContext must be set before InitializeComponent so the ListView's SportItems
            // binding resolves against this view model.
            BindingContext = ViewModel = new CompetitionFiltersViewModel();

            InitializeComponent();

            //Ajout du titre body de la popup
            TitleListViewLabel.Text = parTitle;

            SelectedSport = null;
        }

        /// <summary>
        /// Returns null until a sport has been tapped, including when the popup was closed by the
        /// back button or a background tap.
        /// </summary>
        public OneSportConfiguration GetSelectedSport()
        {
            return this.SelectedSport;
        }

        protected override bool OnBackButtonPressed()
        {
            //Si le bouton "retour" du téléphone est pressé, on ferme la popup
            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            // Si le fond de la popup est pressé, on ferme la popup
            return base.OnBackgroundClicked();
        }

        // Methode qui est appelé si un événement "OnSportSelected" est déclenché.
        // Determine le sport choisi par la personne et renvoi vers la bonne action.
        private async void OnSportSelected(object parSender, SelectedItemChangedEventArgs parArgs)
        {
            // Only items of the view model's item type count as a choice; any other selection
            // leaves SelectedSport unchanged and the popup open.
            if (parArgs.SelectedItem is CompetitionFiltersViewModel.CompetitionFiltersViewModelItem item)
            {
                // Stored before the popup closes, so the calling screen can read it once the popup
                // is gone.
                SelectedSport = item.Sport;

                // On ferme la popup
                await PopupNavigation.Instance.PopAsync(true);
            }
        }
    }
}
