/*
 * Send routes an alert by its Date; Cancel undoes both paths by disarming the alarm, removing the
 * posted alert and deleting the stored copy. Services.Repository holds the future alerts, hands
 * out ids and feeds GetScheduledNotifications. The notification id keys everything: the repository
 * entry, the posted alert, and the request code of both pending intents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Newtonsoft.Json;
using RalreRel.Droid;
using RalreRel.Droid.Services;

namespace RalreRel.Services.Notifications
{
    /// <summary>
    /// Android local notifications: a future alert is stored and armed with an alarm whose intent
    /// carries the whole notification; an alert without date is posted at once, and a tap on it
    /// opens MainActivity with the metadata as extras.
    /// </summary>
    public class NotificationsImpl : AbstractNotificationsImpl
    {
        public override Task Send(Notification notification)
        {
            // An Id of 0 counts as unset, so an id the caller chose is kept.
            if (notification.Id == 0)
                notification.Id = Services.Repository.NextNotificationId;

            // Example: a Date one hour ahead is stored and armed; a null or past Date is posted at
            // once.
            if (notification.Date != null && notification.Date > DateTime.Now)
            {
                Services.Repository.Insert(notification);
                SetAlarm(notification);
            }
            else
            {
                var context = Application.Context;
                var launchIntent = new Intent(context, typeof(MainActivity));
                foreach (var metadata in notification.Metadata)
                    launchIntent.PutExtra(metadata.Key, metadata.Value);

                // The Id is the request code, so each alert gets its own pending intent, and
                // UpdateCurrent refreshes the extras of an existing one with the same id.
                var builder = new NotificationCompat.Builder(context, PushNotificationManager.CHANNEL_ID)
                    .SetContentTitle(notification.Title)
                    .SetContentText(notification.Message)
                    .SetSmallIcon(Android.Resource.Drawable.IcDialogInfo)
                    .SetAutoCancel(true)
                    .SetContentIntent(PendingIntent.GetActivity(context, notification.Id, launchIntent, PendingIntentFlags.UpdateCurrent));
                NotificationManagerCompat.From(context).Notify(notification.Id, builder.Build());

                // Only alerts posted at once vibrate, for 300 ms.
                if (notification.Vibrate)
                    Vibrate(300);
            }

            return Task.CompletedTask;
        }

        public override Task Cancel(int notificationId)
        {
            var notification = Services.Repository.GetById(notificationId);
            // Only a stored alert has an alarm; GetAlarmIntent rebuilds an intent with the same
            // receiver and request code, which Android matches without comparing extras.
            if (notification != null)
                AlarmManager.Cancel(GetAlarmIntent(notification));

            // The posted alert and the stored copy are removed whether or not an alarm existed, so
            // this also clears alerts shown at once.
            NotificationManagerCompat.From(Application.Context).Cancel(notificationId);
            Services.Repository.Delete(notificationId);
            return Task.CompletedTask;
        }

        public override Task<IEnumerable<Notification>> GetScheduledNotifications() => Task.FromResult(Services.Repository.GetScheduled());

        /// <summary>
        /// No runtime prompt is made; permission is reported as granted.
        /// </summary>
        public override Task<bool> RequestPermission() => Task.FromResult(true);

        public override void Vibrate(int ms)
        {
            ((Vibrator)Application.Context.GetSystemService(Context.VibratorService)).Vibrate(ms);
        }

        /// <summary>
        /// Alarms are lost at reboot: the stored alerts still to come are armed again.
        /// </summary>
        public void ReScheduleAllNotificationsIFN()
        {
            foreach (var notification in Services.Repository.GetScheduled().Where(x => x.Date > DateTime.Now))
                SetAlarm(notification);
        }

        private static AlarmManager AlarmManager => (AlarmManager)Application.Context.GetSystemService(Context.AlarmService);

        private static void SetAlarm(Notification parNotification)
        {
            // Callers pass only alerts with a future Date. A local or unspecified Date takes the
            // device's offset: 10:00 local at UTC+2 becomes the epoch milliseconds of 08:00 UTC.
            long triggerAtMs = new DateTimeOffset(parNotification.Date.Value).ToUnixTimeMilliseconds();
            AlarmManager.Set(AlarmType.RtcWakeup, triggerAtMs, GetAlarmIntent(parNotification));
        }

        private static PendingIntent GetAlarmIntent(Notification parNotification)
        {
            var intent = new Intent(Application.Context, typeof(AlarmBroadcastReceiver));
            // The whole notification travels as JSON, which Helpers.NotificationInstance reads
            // back; SendTime stays out through its JsonIgnore.
            intent.PutExtra(Helpers.NotificationExtraKey, JsonConvert.SerializeObject(parNotification));
            return PendingIntent.GetBroadcast(Application.Context, parNotification.Id, intent, PendingIntentFlags.UpdateCurrent);
        }
    }

    public static class Helpers
    {
        internal const string NotificationExtraKey = "Notification";

        /// <summary>
        /// The notification an alarm intent carries, or null.
        /// </summary>
        public static Notification NotificationInstance(Intent parIntent)
        {
            string json = parIntent.GetStringExtra(NotificationExtraKey);
            return json == null ? null : JsonConvert.DeserializeObject<Notification>(json);
        }
    }
}
