/*
 * A Xamarin.Forms page base that gives each page its own network view model and passes the
 * client-credentials check to it.
 */
namespace RalreRel.Views
{
    using RalreRel.ViewModels;
    using Xamarin.Forms;

    public class ContentPageWithNetworkConnection : ContentPage
    {
        readonly NetworkViewModel NetViewModel;

        public ContentPageWithNetworkConnection()
        {
            NetViewModel = new NetworkViewModel();
        }

        public bool NeedClientCredentials()
        {
            // The answer comes entirely from the view model.
            return NetViewModel.NeedClientCredentials();
        }
    }
}
