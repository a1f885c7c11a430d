/*
 * Metadata keys under which notifications store competition and trial identifiers.
 */
namespace RalreRel.Services.Notifications
{
    public static class NotificationParameters
    {
        public const string NotificationCompetIdMetaDataKey = "CompetId";
        public const string NotificationTrialIdMetaDataKey = "TrialId";
    }
}
