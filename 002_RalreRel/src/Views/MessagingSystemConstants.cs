using Xamarin.Forms;

namespace RalreRel.Views
{
    public static class MessagingSystemConstants
    {
        /// <summary>
        /// MessagingCenter message name; senders and subscribers must use the same string.
        /// </summary>
        public const string MessageShowCompetDetail = "ShowCompetDetails";
    }

    /// <summary>
    /// Sender type of the app-wide messages, such as "ShowCompetDetails".
    /// </summary>
    public interface IGenericMessageSender
    {
    }
}
