using RalreRel.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreRel.Views {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class PreferencesPage : ContentPage {
    public PreferencesPage() {
	    InitializeComponent();
	    // Replaces the view model the XAML already created, so two instances get constructed.
	    this.BindingContext = new PreferencesViewModel();
	  }
  }
}
