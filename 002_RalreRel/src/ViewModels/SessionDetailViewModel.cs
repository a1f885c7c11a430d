/*
 * Wraps one session for a detail view, exposing its title and whether it carries a competition id
 * among its custom properties.
 */
using Xamarin.Forms;
using CallaDex;
using System.Runtime.CompilerServices;
using RalreRel.Models;

namespace RalreRel.ViewModels {
    public class SessionDetailViewModel {

        public OneSession SessionInfo { get; private set; } = null;

        public SessionDetailViewModel( OneSession parSession) {

            SessionInfo = parSession;
        }

        public string TitleSession => SessionInfo.title;

        public bool HasCompetitionInfos {
            get {
                var is_compet = SessionInfo.customProperties.TryGetValue(SessionCustomProperties.CompetId, out string dc);
                return is_compet;
            }
        }

        public string CompetId {
            get {
                // The value is returned only when the CompetId key exists; otherwise an empty
                // string, which matches HasCompetitionInfos being false.
                var is_compet = SessionInfo.customProperties.TryGetValue(SessionCustomProperties.CompetId, out string dc);
                return is_compet ? dc : string.Empty;
            }
        }
    }
}
