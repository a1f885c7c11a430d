/*
 * Binds a WinXpViewModel built from the given user info; the tap handler pops the topmost popup,
 * this page while on top, with animation.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms.Xaml;
using RalreRel.ViewModels;
using RalreRel.Models;

namespace RalreRel.Views
{
    /// <summary>
    /// Shows the user's level and experience; a tap anywhere closes it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WinXpPopUp : PopupPage
    {
        public WinXpPopUp(OneUserInfo parUserInfo)
        {
            BindingContext = new WinXpViewModel(parUserInfo);

            InitializeComponent();
        }

        private async void OnPopUpTapped(object parSender, EventArgs parArgs)
        {
            // Awaited inside async void, so a failure here never reaches whoever raised the tap.
            await PopupNavigation.Instance.PopAsync(true);
        }
    }
}
