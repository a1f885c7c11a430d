/*
 * Holds one session picked for deletion and, when RequestRemoveSession is awaited, asks the
 * session data store from the Xamarin.Forms dependency service to remove it.
 */
using System;
using RalreRel.Models;
using Xamarin.Forms;
namespace RalreRel.ViewModels
{
    public class ConfirmDeleteSessionViewModel
    {
        public readonly OneSession SessionToRemove;

        public ConfirmDeleteSessionViewModel(OneSession parSessionToRemove)
        {
            SessionToRemove = parSessionToRemove;
        }

        public async System.Threading.Tasks.Task RequestRemoveSession()
        {
            Services.SessionDataStore sessionDataStore = DependencyService.Get<Services.SessionDataStore>();
            bool isOkay = true;
            string message = string.Empty;
            (isOkay, message) = await sessionDataStore.RequestRemoveSession(SessionToRemove);
            // A failure is only written to the console, so the caller gets no result and cannot
            // tell success from failure.
            if (!isOkay)
            {
                System.Console.WriteLine(string.Format("Failed to remove session, error message is {0}", message));
                return;
            }
        }
    }
}
