using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreRel.Views
{
    /// <summary>
    /// The auto complete location cell view
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutoCompleteLocationCell : ViewCell
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AutoCompleteLocationCell"/> class.
        /// </summary>
        public AutoCompleteLocationCell()
        {
            // Builds the compiled layout; ListViewBorderColor must exist in reachable resources,
            // otherwise loading this cell throws.
            InitializeComponent();
        }
    }
}
