/*
 * After the device finishes booting, reloads the stored notifications through the repository, then
 * calls ReScheduleAllNotificationsIFN. Both casts throw InvalidCastException if other
 * implementations are registered.
 */
using Android.App;
using Android.Content;

namespace RalreRel.Services.Notifications
{
    [BroadcastReceiver(Enabled = true, Label = "Reboot Broadcast Receiver")]
    [IntentFilter(new[] { Intent.ActionBootCompleted })]
    public class RebootBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action == Intent.ActionBootCompleted)
            {
                ((RalreRel.Services.Notifications.Infrastructure.LiteDbNotificationRepository)Services.Repository).RequestLoadNotificationsForRebootReceiverOnly();
                ((NotificationsImpl)CrossNotifications.Current).ReScheduleAllNotificationsIFN();
            }
        }
    }
}
