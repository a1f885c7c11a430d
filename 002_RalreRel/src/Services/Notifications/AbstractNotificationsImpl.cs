/*
 * Base class for platform notification services that leaves sending, cancelling, listing,
 * permission and vibration to subclasses.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalreRel.Services.Notifications
{
    public abstract class AbstractNotificationsImpl : INotifications
    {
        public abstract Task Cancel(int notificationId);

        /// <summary>
        /// Awaits one Cancel per notification the subclass reports as scheduled. Subclasses can
        /// override this with a bulk operation.
        /// </summary>
        public virtual async Task CancelAll()
        {
            foreach (var n in await this.GetScheduledNotifications())
                await this.Cancel(n.Id);
        }

        public abstract Task Send(Notification notification);

        public abstract Task<IEnumerable<Notification>> GetScheduledNotifications();

        public abstract Task<bool> RequestPermission();

        public abstract void Vibrate(int ms);
    }
}
