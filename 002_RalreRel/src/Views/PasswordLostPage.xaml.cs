/*
 * Lets a user recover a lost password in two steps through the shared NetworkViewModel: first
 * request a reset code for an email, then send that email, the code and a new password. Each step
 * awaits an HTTP status, shows a localized message in ErrorMessage on failure, and clears it on
 * success. The text-changed handlers keep both buttons disabled until their inputs pass local
 * checks. A successful reset closes this page.
 */
using System;
using System.Net;
using CallaDex;
using RalreRel.Helpers;
using RalreRel.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordLostPage : ContentPage
    {
        NetworkViewModel NetViewModel;

        public PasswordLostPage(NetworkViewModel parNetworkViewModel)
        {
            NetViewModel = parNetworkViewModel;

            // Must run before the buttons are touched, because it creates the named controls from
            // the XAML.
            InitializeComponent();

            ButtonSetNewPasswd.IsEnabled = false; // Disable tant que vide ou non valide...
            ButtonSendReInitCode.IsEnabled = false;  // Disable tant que vide ou non valide...
        }

        private async void ButtonSendReInitCode_Clicked(object parSender, EventArgs parArgs)
        {
            // The email is sent as typed; this button is only enabled once its syntax is valid.
            HttpStatusCode lResultHttpCode = await NetViewModel.RequestGetReInitPasswordCode(EntryEmail.Text);

            if (!HttpStatusCodeHelper.IsSuccessStatusCode(lResultHttpCode))
            {
                string lErrorMessage = String.Empty;

                switch (lResultHttpCode)
                {
                    // NotFound gets its own message saying the email is unknown; any other failure
                    // falls back to the generic translation.
                    case HttpStatusCode.NotFound:
                        lErrorMessage = Localisation.ErrorEmailNotFound;
                        break;

                    default:
                        lErrorMessage = HttpStatusCodeHelper.TranslateHttpResultCode(lResultHttpCode);
                        break;
                }

                ErrorMessage.Text = lErrorMessage;
            }
            else
            {
                ErrorMessage.Text = String.Empty;
            }

        }

        private async void ButtonSetNewPasswd_Clicked(object parSender, EventArgs parArgs)
        {
            HttpStatusCode lResultHttpCode = await NetViewModel.RequestResetPassword(EntryEmail.Text, EntryPasswordCode.Text, EntryNewPassword.Text);

            if (!HttpStatusCodeHelper.IsSuccessStatusCode(lResultHttpCode))
            {
                string lErrorMessage = String.Empty;

                switch (lResultHttpCode)
                {
                    // The server's Gone status is shown as an expired code, while NotFound below
                    // is shown as a wrong code.
                    case HttpStatusCode.Gone:
                        lErrorMessage = Localisation.ErrorResetCodeNoMoreValid;
                        break;

                    case HttpStatusCode.NotFound:
                        lErrorMessage = Localisation.ErrorResetCodeNotValid;
                        break;

                    default:
                        lErrorMessage = HttpStatusCodeHelper.TranslateHttpResultCode(lResultHttpCode);
                        break;
                }

                ErrorMessage.Text = lErrorMessage;

            }
            else
            {
                ErrorMessage.Text = String.Empty;
                // Only after a successful reset does the page pop itself, with animation, back to
                // the previous page.
                await this.Navigation.PopAsync(true);
            }
        }

        /// <summary>
        /// The null checks come first so the Length calls cannot throw; a 5-character code fails
        /// and a 6-character one passes.
        /// </summary>
        bool CanEnableSetNewPasswordButton()
        {
            return
                    EntryEmail.Text != null && EntryPasswordCode.Text != null && EntryNewPassword.Text != null
                    && EmailValidator.IsEmailSyntaxValid(EntryEmail.Text)
                    && EntryPasswordCode.Text.Length > 5
                    && EntryNewPassword.Text.Length >= LoginPage.MinPasswordLength;
        }

        void EntryEmail_TextChanged(object parSender, TextChangedEventArgs parArgs)
        {
            // The email feeds both buttons, so both are recomputed here.
            ButtonSendReInitCode.IsEnabled = EmailValidator.IsEmailSyntaxValid(parArgs.NewTextValue);
            ButtonSetNewPasswd.IsEnabled = CanEnableSetNewPasswordButton();
        }

        void EntryPasswordCode_TextChanged(object parSender, TextChangedEventArgs parArgs)
        {
            // The code and the new password only affect the set-password button.
            ButtonSetNewPasswd.IsEnabled = CanEnableSetNewPasswordButton();
        }

        void EntryNewPassword_TextChanged(object parSender, TextChangedEventArgs parArgs)
        {
            ButtonSetNewPasswd.IsEnabled = CanEnableSetNewPasswordButton();
        }
    }
}
