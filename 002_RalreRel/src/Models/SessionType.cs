/*
 * Lists session types and maps them to localised labels for selection lists.
 */
using System;
using System.Collections.Generic;

namespace RalreRel.Models {
    public enum SessionType {
        Training = 1,
        Competition = 2,
        PersonalRecord = 3,
        JobRun = 4
    }

    public class SessionTypeHelper {
        public static string GetTranslation(SessionType parSessionType) {
            switch (parSessionType) {
                case SessionType.Training:
                    return CallaDex.Localisation.SessionTypeTraining;
                case SessionType.Competition:
                    return CallaDex.Localisation.SessionTypeCompetition;
                // Only Training and Competition have labels; PersonalRecord, JobRun and any other
                // value give an empty string.
                default:
                    return string.Empty;
            }
        }

        public static List<KeyValuePair<string, object>> GetSessionTypeTranslationToSessionType() {
            List<KeyValuePair<string, object>> session_types;
            // The capacity is the number of enum values, four, while only the Training and
            // Competition pairs are added, each pairing a label with the boxed enum value.
            session_types = new List<KeyValuePair<string, object>>(Enum.GetValues(typeof(SessionType)).Length) {
                new KeyValuePair<string, object>(GetTranslation(SessionType.Training), SessionType.Training),
                new KeyValuePair<string, object>(GetTranslation(SessionType.Competition), SessionType.Competition),
            };
            return session_types;
        }

    }
}
