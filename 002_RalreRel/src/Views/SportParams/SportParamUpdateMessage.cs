using Xamarin.Forms;

namespace RalreRel.Views.SportParams {
	public class SportParamUpdateMessage {
        /// <summary>
        /// Subscribers must use this name, which carries the section id, so only listeners for that
        /// section receive it.
        /// </summary>
        public static string GetMessageNameForSessionSectionId(int parSessionSectionId) {
			if (parSessionSectionId == SessionSectionId.InvalidSectionId) {
				return string.Empty;
			}

			return string.Format("SessionSportUpdate_{0}", parSessionSectionId);
		}

		public static void SendMessageFromSessionSectionIdIFN(IViewSportParameter parView) {
			// An invalid section id or an empty parameter name means the view is not tied to a
			// section, so nothing is sent.
			if (parView.SessionSectionId != SessionSectionId.InvalidSectionId && parView.SportParameterName.Length != 0) {
				MessagingCenter.Send<IViewSportParameter>(parView, GetMessageNameForSessionSectionId(parView.SessionSectionId));
			}
		}
	}
}
