/*
 * Presents one start-up message. Its text is looked up in the localized resources by the message's
 * token. Each of the three user choices (validate, remind later, ignore) is forwarded to the
 * StartUpMessageManager from DependencyService.
 */
using System.Text;

using CallaDex;

using RalreRel.Models;
using RalreRel.Services;

using Xamarin.Forms;

namespace RalreRel.ViewModels
{
    public class StartUpMessageViewModel 
    {
        public OneStartUpMessage Message { get; private set; }

        public StartUpMessageViewModel(OneStartUpMessage parMessage)
        {
            Message = parMessage;
        }

        /// <summary>
        /// ResourceManager.GetString returns null when no resource matches the token.
        /// </summary>
        public string MessageTranslated { get { return Localisation.ResourceManager.GetString(Message.MessageToken); } }

        /// <summary>
        /// Because these handlers are async void, callers cannot await the manager call or observe
        /// its exceptions.
        /// </summary>
        public async void OnRequestValidateMessage()
        {
            StartUpMessageManager _mngr = DependencyService.Get<StartUpMessageManager>();
            await _mngr.RequestValidateForMessage(Message);
        }

        public async void OnRequestRemindMeLater()
        {
            StartUpMessageManager _mngr = DependencyService.Get<StartUpMessageManager>();
            await _mngr.RequestRemindMeLaterForMessage(Message);
        }

        public async void OnRequestIgnoreMessage()
        {
            StartUpMessageManager _mngr = DependencyService.Get<StartUpMessageManager>();
            await _mngr.RequestIgnoreForMessage(Message);
        }
    }
}
