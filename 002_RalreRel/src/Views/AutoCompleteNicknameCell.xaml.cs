using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreRel.Views
{
    /// <summary>
    /// The auto complete nickname cell view (item: OneUserByNickname)
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutoCompleteNicknameCell : ViewCell
    {
        public AutoCompleteNicknameCell()
        {
            InitializeComponent();
        }
    }
}
