/*
 * Lets the user edit their nickname and gender. Each time the page appears, it asks the view model
 * for the stored account info and copies it into the nickname entry and the gender switch; if none
 * is available, it shows a toast translated from the HTTP status. Nickname edits enable the update
 * button only while the nickname passes validation. On update, a request goes through the view
 * model only when a field differs from the loaded info, and the resulting status chooses the toast
 * message.
 */
using System.Net;
using System.Threading.Tasks;
using CallaDex;
using RalreRel.Helpers;
using RalreRel.Services;
using RalreRel.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreRel.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UpdateUserAccountPage : ContentPage
	{
		#region Fields

		private UpdateUserAccountViewModel ViewModel;

		#endregion

		#region Constructors

		public UpdateUserAccountPage()
		{
			// The same instance serves as binding context and as the source the code-behind reads
			// from below.
			BindingContext = ViewModel = new UpdateUserAccountViewModel();

			InitializeComponent();
        }

		#endregion

		#region Methods

		protected override async void OnAppearing ()
		{
			base.OnAppearing ();

			await RetrieveLocalUserInfo ();
        }

        private async Task RetrieveLocalUserInfo()
        {
            var HttpStatusResult = await ViewModel.RequestRetrieveLocalUserInfo();

            if (ViewModel.HasLocalUserInfo)
            {
                EntryNickName.Text = ViewModel.LocalUserInfo.nickname;
                // Any gender other than "M", including a missing one, turns the switch on, which
                // GetGenderFromComponent reads back as "F".
                SwitchGender.IsToggled = ViewModel.LocalUserInfo.gender != "M";
            }
            else
            {
                // Display Error
                string MessageToShow = HttpStatusCodeHelper.TranslateHttpResultCode(HttpStatusResult);
                IToastManager ToastManager = DependencyService.Get<IToastManager>();
                ToastManager.LongAlert(MessageToShow);
            }
        }

		private void OnOneEntryTextChanged(object parSender,TextChangedEventArgs parArgs)
		{
			ButtonUpdate.IsEnabled = CanEnableUpdateAccountButton();
		}

		private bool IsNicknameValid()
		{
			// Null text fails here without reaching the validator.
			return EntryNickName.Text != null && AccountPropertiesValidation.IsNicknameValid(EntryNickName.Text);
		}

		private bool CanEnableUpdateAccountButton()
		{
			return IsNicknameValid();
		}
		#endregion

		private void OnMaleImageTapGestureEvent(object parSender,System.EventArgs parArgs)
		{
			SwitchGender.IsToggled = false;
		}

		private void OnFemaleImageTapGestureEvent(object parSender, System.EventArgs parArgs)
		{
			SwitchGender.IsToggled = true;
		}

		private bool HasChangedSomeAccountDatas()
		{
			// Returns false when no info was loaded, so an update click then sends no request.
			return ViewModel.HasLocalUserInfo && (ViewModel.LocalUserInfo.gender != GetGenderFromComponent() || ViewModel.LocalUserInfo.nickname != EntryNickName.Text);
		}

		private async void ButtonRefresh_Clicked(object parSender,System.EventArgs parArgs)
		{
			await RetrieveLocalUserInfo();
        }

		private string GetGenderFromComponent()
		{
			if (SwitchGender.IsToggled)
			{
                return "F";
			}
            return "M";
		}

		private async void OnUpdateAccountButtonClicked(object parSender,System.EventArgs parArgs)
		{
            string MessageToShow = string.Empty;
			// Starts as OK, so when nothing changed no request is sent, yet the success message
			// shows and the page is popped.
			HttpStatusCode HttpStatusResult = HttpStatusCode.OK;
            if (HasChangedSomeAccountDatas())
			{
				string	GenderAsString = GetGenderFromComponent();


				// Use Web Service to update the user account on the Web Server
				HttpStatusResult = await ViewModel.RequestUpdateUserAccount(EntryNickName.Text, GenderAsString);
            }
			// Display the return
			if (HttpStatusCodeHelper.IsSuccessStatusCode(HttpStatusResult))
			{
				MessageToShow = Localisation.UserAccountSuccessfullyUpdated;
				// The toast below is still shown after the page is popped.
				await Navigation.PopAsync();
            }
			else
			{
				// Forbidden gets its own banned-device message instead of the generic translation.
				if (HttpStatusResult == HttpStatusCode.Forbidden)
				{
                    MessageToShow = Localisation.ErrorDeviceBanned;
				}
				else
				{
					MessageToShow = HttpStatusCodeHelper.TranslateHttpResultCode(HttpStatusResult);
                }
			}
			// Display toast
			IToastManager ToastManager = DependencyService.Get<IToastManager>();
			ToastManager.LongAlert(MessageToShow);
        }
	}
}
