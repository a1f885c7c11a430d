using Android.App;
using Android.Content;

namespace RalreRel.Services.Notifications
{
    [BroadcastReceiver(Enabled = true, Label = "Notifications Broadcast Receiver")]
    public class AlarmBroadcastReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Runs when a scheduled alarm is due and sends the notification rebuilt from the intent
        /// extras; an intent that yields no notification is ignored.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            //Create the notification, all the contents are included with the intent
            var notification = Helpers.NotificationInstance(intent);
                        
            if (notification == null)
                return;

            // One timers don't have scheduledTime
            notification.Date = null;

            //Tell the notification manager to start/update the notification
            CrossNotifications.Current.Send(notification);
        }
    }
}
