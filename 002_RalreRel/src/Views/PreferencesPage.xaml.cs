/*
 * Loads the page's XAML layout, then keeps its binding context as a typed view model.
 */
using RalreRel.ViewModels;
using Xamarin.Essentials;
using Xamarin.Auth;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CallaDex;
using RalreRel.Services;

namespace RalreRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreferencesPage : ContentPage
    {
		PreferencesViewModel ViewModel;
		public PreferencesPage()
        {
            InitializeComponent();
			// Runs after InitializeComponent so any binding context assigned in XAML is already
			// set; a null context leaves ViewModel null.
			ViewModel = (PreferencesViewModel)BindingContext;
		}
	}							
}
