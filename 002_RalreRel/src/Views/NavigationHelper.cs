/*
 * Pushes a page onto a navigation stack, routing first through a login page when the page is a
 * network-connected page that reports needing client credentials.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RalreRel.Views
{
    public static class NavigationHelper
    {
        public static async Task NavigateToPage(Page parPageToShow, INavigation parNavigation, bool parAnimated = true) {

            if (parPageToShow is ContentPageWithNetworkConnection contentPageWithNetworkConnection &&
                contentPageWithNetworkConnection.NeedClientCredentials()) {
                // The target page goes to the login page instead of being pushed directly, and
                // parAnimated is not passed on here.
                await parNavigation.PushAsync(new LoginPage(parPageToShow));
            }
            else {
                await parNavigation.PushAsync(parPageToShow, parAnimated);
            }
        }
    }
}
