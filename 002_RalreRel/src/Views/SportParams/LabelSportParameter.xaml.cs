/*
 * Shows a caption label whose text is given at construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreRel.Views.SportParams
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabelSportParameter : Label
    {
        public LabelSportParameter(string parText)
        {
            InitializeComponent();

            // Set after InitializeComponent, so it replaces any text the markup sets.
            Text = parText;
        }
    }
}
