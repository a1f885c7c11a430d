/*
 * A shared, replaceable notification repository that defaults to a LiteDB-backed instance.
 */
namespace RalreRel.Services.Notifications
{
    public static class Services
    {
        public static INotificationRepository Repository { get; set; } = new Infrastructure.LiteDbNotificationRepository();
    }
}
