using System;
using System.Net;
using System.Net.Http;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CallaDex;
using RalreRel.ViewModels;
using RalreRel.Helpers;


namespace RalreRel.Views {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class CreateAccountPage : ContentPage {
		
		private NetworkViewModel NetViewModel;

		/// <summary>
		/// The year picker starts at the current year minus 13 and goes down to 1901. Index 10 is
		/// preselected, so with a current year of 2030 the default is 2007. The picker always has
		/// an item selected, so parsing it later cannot meet a null.
		/// </summary>
		public CreateAccountPage (NetworkViewModel	parViewModel) {

			// Standard initialization
			InitializeComponent ();

			// The caller's view model is kept and used to send the create-account request; this
			// page does not create its own.
			NetViewModel = parViewModel;

			// Initial state of the button : Disabled if any entry is empty
			ButtonCreate.IsEnabled = CanEnableCreateAccountButton ();

			// Fill the year picker
			for (int zI = DateTime.Now.Year - 13; zI > 1900 ; zI--)
				PickerBirthYear.Items.Add (zI.ToString ());
			// Initialize
			PickerBirthYear.SelectedIndex = 10;

		}


		/// <summary>
		/// On button create clicked.
		/// </summary>
		/// <param name="parSender">Sender of event.</param>
		/// <param name="parArgs">Event arguments.</param>
		private async void OnCreateButtonClicked (Object parSender, EventArgs parArgs) {
			string		zErrorMessage;

			// Clear the current error message
			ErrorMessage.Text = string.Empty;
			
			// Validate all the fields before calling the server, and get the error message
			if (ValidateAllFields (out zErrorMessage) == false) {
				// Display the error message if there is one.
				ErrorMessage.Text = zErrorMessage;
				return;
			}

			// Get the values in the fields
			int			zYearOfBirth = Int32.Parse (PickerBirthYear.SelectedItem as string);
			// The switch is off for male and on for female, so the server only ever receives "M"
			// or "F".
			string		zGenderString = (SwitchGender.IsToggled) ? "F" : "M";

			// Call the server. We get a result code.
			var resultCode = await NetViewModel.RequestCreateAccount (EntryEmail.Text,
																	  EntryPassword.Text,
																	  EntryNickName.Text,
																	  zYearOfBirth,
																	  zGenderString
																	 );

			// Check if there is an error
			if (resultCode.IsSuccessStatusCode () == false) {
				// Convert the result code to a user readable error message.
				switch (resultCode) {
				
					// A conflict and a forbidden result get their own messages because they mean
					// an existing account and a banned device. Every other failure is given the
					// generic translation.
					case HttpStatusCode.Conflict:
						zErrorMessage = Localisation.ErrorConflictCreateAccount;
						break;

					case HttpStatusCode.Forbidden:
						zErrorMessage = Localisation.ErrorDeviceBanned;
						break;

					default:
						zErrorMessage = HttpStatusCodeHelper.TranslateHttpResultCode (resultCode);
						break;
				}

				// Display the error message
				ErrorMessage.Text = zErrorMessage;
				// On failure the page stays open so the user can correct the fields. It returns to
				// the previous page only on success.
				return;
			}

			// Account created successfully : Goes back to the login page ( the previous page).
			await Navigation.PopAsync (true);			
		}


		/// <summary>
		/// This only decides whether the button is enabled. Matching e-mails, password length and
		/// the two acceptance switches are checked on click in ValidateAllFields, so the button can
		/// be enabled while those are still unmet.
		/// </summary>
		private bool CanEnableCreateAccountButton () {

			// Check if the password entry is empty
			if (IsPasswordEntryNotEmpty () == false)
				return false;
			
			// Check if the both email entries are empty
			if (AreEmailEntriesNotEmpty () == false)
				return false;

			// Check if the nickname is valid
			if (IsNicknameValid () == false)
				return false;

			// All conditions are ok : The button can be enabled
			return true;
		}


		/// <summary>Checks if the email syntax is correct</summary>
		/// <returns>True if the email syntax is correct</returns>
		/// <param name="parEmail">Email to validate</param>
		private bool IsEmailSyntaxCorrect (string parEmail) {
			return EmailValidator.IsEmailSyntaxValid (parEmail);
		}


		/// <summary>Checks if the email entries are filled with a correct syntax</summary>
		/// <returns>True if the 2 email entries are not empty</returns>
		private bool AreEmailEntriesNotEmpty () {
			// Both addresses must be non-null and have valid syntax. Whether they are equal is
			// checked later.
			return EntryEmail.Text != null 
				&& IsEmailSyntaxCorrect (EntryEmail.Text)
				&& EntryConfirmEmail.Text != null
				&& IsEmailSyntaxCorrect (EntryConfirmEmail.Text);
		}


		private bool IsPasswordEntryNotEmpty () {
			// An empty string is rejected here, but a one-character password passes. The stricter
			// length rule is applied on click.
			return EntryPassword.Text != null && EntryPassword.Text.Length > 0;
		}


		private bool IsNicknameValid () {
			return EntryNickName.Text != null 
				   && AccountPropertiesValidation.IsNicknameValid (EntryNickName.Text);
		}



		/// <summary>
		/// On one entry text changed.
		/// Check each time a entry content is changed to validate or not the creation button.
		/// </summary>
		/// <param name="parSender">Sender.</param>
		/// <param name="parArgs">Arguments</param>
		private void OnOneEntryTextChanged (Object parSender, TextChangedEventArgs parArgs) {
			ButtonCreate.IsEnabled = CanEnableCreateAccountButton ();
		}


		/// <summary>
		/// Validates that all fields are filled and identical.
		/// </summary>
		/// <returns><c>true</c>, if all fields was validated, <c>false</c> otherwise.</returns>
		/// <param name="outErrorMessage">Eventual error message.</param>
		private bool ValidateAllFields (out String outErrorMessage) {

			// This runs only after the button was enabled, so the password text is non-null here.
			// Six characters is the shortest password accepted, since a length of 5 or less fails.
			outErrorMessage = string.Empty;

			// Check the both emails
			if (EntryEmail.Text != EntryConfirmEmail.Text) {
				outErrorMessage = Localisation.EmailsDontMatch;
				return false;
			}

			// Check the password
			if (EntryPassword.Text.Length <= 5) {
				outErrorMessage = Localisation.PasswordTooShort;
				return false;
			}

			// Check ToS confirmation
			if (SwitchAcceptTos.IsToggled == false) {
				outErrorMessage = Localisation.ErrorTosNotAccepted;
				return false;
			}

			// Check Privacy policy confirmation
			if (SwitchAcceptPP.IsToggled == false) {
				outErrorMessage = Localisation.ErrorPPNotAccepted;
				return false;
			}

			// Everything ok
			return true;
		}


		/// <summary>
		/// De select the male gender switch.
		/// </summary>
		/// <param name="parSender">Sender object</param>
		/// <param name="parArgs">Event arguments</param>
		private void OnMaleImageTapGestureEvent (Object parSender, EventArgs parArgs) {
			SwitchGender.IsToggled = false;
		}


		/// <summary>
		/// Select the female gender switch.
		/// </summary>
		/// <param name="parSender">Sender object</param>
		/// <param name="parArgs">Event arguments</param>
		private void OnFemaleImageTapGestureEvent (Object parSender, EventArgs parArgs) {
			SwitchGender.IsToggled = true;
		}


		/// <summary>
		/// Opens a browser on the page containg the Terms of Services.
		/// </summary>
		/// <param name="parSender">Sender object</param>
		/// <param name="parArgs">Event arguments</param>
		private void OnTermsOfServiceTapGestureEvent (Object parSender, EventArgs parArgs) {
			
			// A malformed address in the localised text is ignored, so tapping the link does
			// nothing instead of crashing.
			try {
				Device.OpenUri (new Uri (Localisation.TermsOfServiceURL));
			}
			catch (UriFormatException) {
				// Exception : The uri might be ill formated. Do nothing.
			}
		}


		/// <summary>
		/// Opens a browser on the page containing the Privacy Policy Page.
		/// </summary>
		/// <param name="parSender">Sender object</param>
		/// <param name="parArgs">Event arguments</param>
		private void OnPrivacyPolicyTapGestureEvent (Object parSender, EventArgs parArgs) {

			try {
				Device.OpenUri (new Uri (Localisation.PrivacyPolicyURL));
			}
			catch (UriFormatException) {
				// Exception : The uri might be ill formated. Do nothing.
			}
		}

	}
}
