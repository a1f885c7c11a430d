/*
 * Shows one start-up message in a popup and forwards the user's choice to a view model built from
 * it. Buttons report validate, remind later or ignore, then close the top popup; back presses and
 * background taps count as remind later.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using RalreRel.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalreRel.ViewModels;

namespace RalreRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartUpMessagePopUp : PopupPage
    {
        /// <summary>
        /// Same instance as BindingContext, kept typed so the handlers can call it without casting.
        /// </summary>
        private StartUpMessageViewModel ViewModel;
        public StartUpMessagePopUp(OneStartUpMessage parMessage)
        {
            InitializeComponent();

            //This is the binding context of the page itself
            BindingContext = ViewModel =new StartUpMessageViewModel(parMessage);
        }

        /// <summary>
        /// Records remind later first, then leaves the return value to the base handler.
        /// </summary>
        protected  override bool OnBackButtonPressed()
        {
            ViewModel.OnRequestRemindMeLater();
            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            ViewModel.OnRequestRemindMeLater();
            return base.OnBackgroundClicked();
        }

        /// <summary>
        /// The choice is reported before the animated pop is awaited.
        /// </summary>
        private async void ButtonValidate_Clicked(object parSender, EventArgs parArgs)
        {
            ViewModel.OnRequestValidateMessage();
            await PopupNavigation.Instance.PopAsync(true);
        }

        private async void ButtonRemindMeLater_Clicked(object parSender, EventArgs parArgs)
        {
            ViewModel.OnRequestRemindMeLater();
            await PopupNavigation.Instance.PopAsync(true);
        }

        private async void ButtonIgnore_Clicked(object parSender, EventArgs parArgs)
        {
            ViewModel.OnRequestIgnoreMessage();
            await PopupNavigation.Instance.PopAsync(true);
        }

    }
}
