/*
 * Lets a user change their password from an email, current password and new password. The validate
 * button is enabled only while both password entries are non-empty and the email passes the syntax
 * helper, and it is rechecked on every text change. On click, each password must be longer than
 * five characters before the view model sends the request. A failed status code shows a localised
 * error, and success pops the page.
 */
using RalreRel.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordPage : ContentPage
    {
        /// <summary>
        /// Supplied by the caller and used only to send the change request.
        /// </summary>
        NetworkViewModel NetViewModel;

        public ChangePasswordPage(NetworkViewModel parViewModel)
        {
            NetViewModel = parViewModel;
            InitializeComponent();
            // Runs after InitializeComponent because the entries and the button exist only from
            // then on; with empty entries the button starts disabled.
            ButtonValidate.IsEnabled = CanEnableChangePasswordButton();
        }

        void OnOneEntryTextChanged(object parSender, TextChangedEventArgs parArgs)
        {
            ButtonValidate.IsEnabled = CanEnableChangePasswordButton();
        }

        bool CanEnableChangePasswordButton()
        {
            return IsPasswordEntryNotEmpty() && AreEmailEntryNotEmpty() && IsNewPasswordEntryNotEmpty();
        }


        bool IsPasswordEntryNotEmpty()
        {
            return (EntryPassword.Text != null && EntryPassword.Text.Length > 0);
        }
        bool IsNewPasswordEntryNotEmpty()
        {
            return (EntryNewPassword.Text != null && EntryNewPassword.Text.Length > 0);
        }
        bool AreEmailEntryNotEmpty()
        {
            // The null check comes first, because only non-null text is passed to the syntax
            // helper.
            return (EntryEmail.Text != null && IsEmailSyntaxCorrect(EntryEmail.Text));
        }
        bool IsEmailSyntaxCorrect(string parEmail)
        {
            return RalreRel.Helpers.EmailValidator.IsEmailSyntaxValid(parEmail);
        }

        /// <summary>
        /// A length of 5 fails and 6 passes. Text is read without a null check, relying on the
        /// button being enabled only when both entries hold text.
        /// </summary>
        bool ValidateAllFields(out string outErrorMessage)
        {
            outErrorMessage = string.Empty;
            if (EntryPassword.Text.Length <= 5)
            {
                outErrorMessage = CallaDex.Localisation.PasswordTooShort;
                return false;
            }
            if (EntryNewPassword.Text.Length <= 5)
            {
                outErrorMessage = CallaDex.Localisation.NewPasswordTooShort;
                return false;
            }
            return true;
        }

        async void ButtonChangePassword_Clicked(object parSender, System.EventArgs parArgs)
        {
            // Clears any earlier message so a stale error is not left on screen.
            ErrorMessage.Text = string.Empty;
            string errorMessage;
            if (!ValidateAllFields(out errorMessage))
            {
                ErrorMessage.Text = errorMessage;
                return;
            }

            System.Net.HttpStatusCode result = await NetViewModel.RequestChangePassword(EntryEmail.Text, EntryPassword.Text, EntryNewPassword.Text);
            // In case of errors
            if (RalreRel.Helpers.HttpStatusCodeHelper.IsSuccessStatusCode(result) == false)
            {
                // A 412 status gets the unauthorized text, and every other failure gets the
                // helper's translation.
                if (result == System.Net.HttpStatusCode.PreconditionFailed)
                {
                    errorMessage = CallaDex.Localisation.ErrorUnauthorized;
                }
                else
                {
                    errorMessage = RalreRel.Helpers.HttpStatusCodeHelper.TranslateHttpResultCode(result);
                }
                ErrorMessage.Text = errorMessage;
                return;
            }

            // The page is left only on success, with animation.
            await this.Navigation.PopAsync(true);
        }

    }
}
