/*
 * Asks the user to confirm deleting one session, showing its title in a localised prompt and
 * binding the page to a view model built from that session. Confirm awaits the view model's
 * removal request, closes the page, then raises SessionRemoved with that session; Cancel only
 * closes the page.
 */
using CallaDex;
using RalreRel.ViewModels;
using System;
using Xamarin.Forms.Xaml;

using RalreRel.Models;
using Xamarin.Forms;

namespace RalreRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmDeleteSessionPage : ContentPage
    {
        private ConfirmDeleteSessionViewModel ViewModel;

        public event SessionRemovedEventHandler SessionRemoved;

        public ConfirmDeleteSessionPage(OneSession parSessionToRemove)
        {
            BindingContext = ViewModel = new ConfirmDeleteSessionViewModel( parSessionToRemove );

            this.InitializeComponent();

            // This must come after InitializeComponent, which creates the named label from the
            // XAML.
            this.LabelConfirmDeleteSession.Text = String.Format( Localisation.ConfirmDeleteSession, parSessionToRemove.title );
        }

        private async void ButtonConfirm_Clicked(object parSender, EventArgs parArgs)
        {
            await ViewModel.RequestRemoveSession();

            await this.Navigation.PopAsync();

            this.SessionRemoved?.Invoke( this, ViewModel.SessionToRemove );
        }

        private async void ButtonCancel_Clicked(object parSender, EventArgs parArgs)
        {
            await this.Navigation.PopAsync();
        }
    }
}
