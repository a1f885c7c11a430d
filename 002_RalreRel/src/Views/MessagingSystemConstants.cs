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
}
