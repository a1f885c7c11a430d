/*
 * Shows given text in an editable message box, enables sharing while text exists, and on share
 * hands the text to the view model before closing the page.
 */
using RalreRel.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreRel.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ShareFacebookPage : ContentPage
	{
		private ShareFacebookViewModel ViewModel;

		public ShareFacebookPage (string parText)
		{
			BindingContext = ViewModel = new ShareFacebookViewModel();
			
			InitializeComponent ();

			this.EditorMessageFacebook.Text = parText;
			// Subscribing after the initial text is set keeps that assignment from running the
			// handler, so the starting button state stays as the XAML defines it.
			this.EditorMessageFacebook.TextChanged += EditorMessageFacebook_TextChanged;

			return;
		}

		private void EditorMessageFacebook_TextChanged(object parSender, TextChangedEventArgs parArgs)
		{
			// Null and empty text both disable the button.
			ShareButton.IsEnabled = ((parArgs.NewTextValue != null) && (parArgs.NewTextValue.Length > 0));
			return;
		}

		private async void ShareButton_Clicked(object parSender, EventArgs parArgs)
		{
			await this.ViewModel.RequestShareOnFacebook(this.EditorMessageFacebook.Text);
			// The page is popped only after the share request finishes.
			await Navigation.PopAsync();

			return;
		}
	}
}
