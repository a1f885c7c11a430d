/*
 * Contact page whose device id entry is kept showing the view model's formatted device id after
 * each edit.
 */
using CallaDex;
using RalreRel.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactPage : ContentPage
    {
        public ContactPage()
        {
            InitializeComponent();
        }
        void EntryDeviceId_TextChanged(object parSender, TextChangedEventArgs parArgs)
        {
            ContactViewModel vContactViewModel = (ContactViewModel)BindingContext;
            // Assigning Text below raises TextChanged again, and this comparison ends that repeat
            // call without another assignment.
            if (parArgs.NewTextValue != vContactViewModel.DeviceIdFormated)
            {
                EntryDeviceId.Text = vContactViewModel.DeviceIdFormated;
            }
        }
    }
}
