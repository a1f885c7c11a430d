using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CallaDex;
using RalreRel.ViewModels;
using RalreRel.Helpers;

namespace RalreRel.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoginPage : ContentPage
	{
		public Page PageToShowWhenConnected { get; private set; }

		public const int MinPasswordLength = 6;

		private readonly NetworkViewModel NetViewModel = null;

		/// <summary>
		/// Page de connexion
		/// </summary>
		/// <param name="parPageToShowWhenConnected">Page à aficher une fois connecté</param>
		public LoginPage(Page parPageToShowWhenConnected)
		{
			InitializeComponent();

			NetViewModel = new NetworkViewModel();

			PageToShowWhenConnected = parPageToShowWhenConnected;

			String LoginSaved;
			String PasswordSaved;
			NetViewModel.FillSavedLoginAndPassword(out LoginSaved, out PasswordSaved);
			EntryEmail.Text = LoginSaved;
			EntryPassword.Text = PasswordSaved;

			// Setting the saved values above raises TextChanged, but the button state is still set
			// here so it reflects the pre-filled fields.
			ButtonConnect.IsEnabled = CanEnableConnectButton();
		}

		/// <summary>
		/// On Button Connect Clicked
		/// </summary>
		/// <param name="parSender">Sender</param>
		/// <param name="parArgs">Arguments</param>
		private async void OnConnectButtonClicked(object parSender, EventArgs parArgs)
		{
			ButtonConnect.IsEnabled = false;
			EntryEmail.IsEnabled = false;
			EntryPassword.IsEnabled = false;

			ErrorMessage.Text = string.Empty;

			// Entries stay disabled for the whole request, so the e-mail and password sent cannot
			// change while waiting for the reply.
			HttpStatusCode ResultCode = await NetViewModel.RequestConnect(EntryEmail.Text, EntryPassword.Text);
			if (!HttpStatusCodeHelper.IsSuccessStatusCode(ResultCode))
			{
				// A Forbidden reply means the device is banned, so it gets its own message instead
				// of the generic text for the status code.
				if (ResultCode == HttpStatusCode.Forbidden)
					ErrorMessage.Text = Localisation.ErrorDeviceBanned;
				else
					ErrorMessage.Text = HttpStatusCodeHelper.TranslateHttpResultCode(ResultCode);
				// Controls are re-enabled only on failure; on success they stay locked and the
				// page shows no error.
				ButtonConnect.IsEnabled = true;
				EntryEmail.IsEnabled = true;
				EntryPassword.IsEnabled = true;
			}
		}

		/// <summary>
		/// On Button Create account Clicked
		/// </summary>
		/// <param name="parSender">Sender</param>
		/// <param name="parArgs">Arguments</param>
		private async void OnCreateAccountButtonClicked(object parSender, EventArgs parArgs)
		{
			// The same view model is shared with child pages, so state they change is seen here.
			CreateAccountPage SonPage = new CreateAccountPage(NetViewModel);

			// Subscribed before the push so the handler sees the created page leaving the
			// navigation stack.
			SonPage.Disappearing += OnCreateAccountPageDisappearing;
			await Navigation.PushAsync(SonPage);
		}


		/// <summary>
		/// On Create Account Page Disappearing
		/// </summary>
		/// <param name="parSender">Sender</param>
		/// <param name="parArgs">Arguments</param>
		private async void OnCreateAccountPageDisappearing(object parSender, EventArgs parArgs)
		{
			// When account creation leaves no credentials needed, this login page gives way to the
			// page it stands for (the connect event came while the creation page was on top).
			if (!NetViewModel.NeedClientCredentials())
			{
				if (PageToShowWhenConnected != null && !Navigation.NavigationStack.Contains(PageToShowWhenConnected))
					Navigation.InsertPageBefore(PageToShowWhenConnected, this);
				await Navigation.PopAsync();
			}
		}

		/// <summary>
		/// Premier Email ou Premier Mot De Passe change
		/// </summary>
		/// <param name="parSender">Objet</param>
		/// <param name="parArgs">Evenement</param>
		private void OnOneEntryTextChanged(object parSender, TextChangedEventArgs parArgs)
		{
			ButtonConnect.IsEnabled = CanEnableConnectButton();
		}

		/// <summary>
		/// Test si l'email est syntaxiquement valide
		/// </summary>
		/// <returns>true si l'email est syntaxiquement valide</returns>
		private bool IsEmailValid()
		{
			// A null Text is treated as invalid before the syntax check is called.
			return (EntryEmail.Text != null) && EmailValidator.IsEmailSyntaxValid(EntryEmail.Text);
		}

		/// <summary>
		/// Si le mot de passe à la longueur minimum
		/// </summary>
		/// <returns>true si le mot de passe à la longueur minimum</returns>
		private bool IsPasswordValid()
		{
			// Length counts UTF-16 characters, so "abcde" (5) keeps the button disabled and
			// "abcdef" (6) enables it.
			return (EntryPassword.Text != null) && (EntryPassword.Text.Length >= MinPasswordLength);
		}

		/// <summary>
		/// Test si le bouton de connexion peut être Enabled
		/// </summary>
		/// <returns>true si le bouton de connexion peut être Enabled</returns>
		private bool CanEnableConnectButton()
		{
			return IsPasswordValid() && IsEmailValid();
		}

		/// <summary>
		/// On Password Lost Clicked
		/// </summary>
		/// <param name="parSender">Sender</param>
		/// <param name="parArgs">Arguments</param>
		private async void OnButtonPasswordLostClicked(object parSender, EventArgs parArgs)
		{
			PasswordLostPage SonPage = new PasswordLostPage(NetViewModel);

			await Navigation.PushAsync(SonPage);
		}

		/// <summary>
		/// On Change Password Button Clicked
		/// </summary>
		/// <param name="parSender">Sender</param>
		/// <param name="parArgs">Arguments</param>
		private async void OnChangePasswordButtonClicked(object parSender, EventArgs parArgs)
		{
			ChangePasswordPage SonPage = new ChangePasswordPage(NetViewModel);

			await Navigation.PushAsync(SonPage);
		}
	}
}
