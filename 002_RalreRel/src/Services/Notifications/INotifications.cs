/*
 * Local notification contract covering permission, sending, listing scheduled items, cancelling
 * and vibration.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalreRel.Services.Notifications
{
    public interface INotifications
    {
        Task<bool> RequestPermission();

        Task<IEnumerable<Notification>> GetScheduledNotifications();

        Task CancelAll();

        Task Cancel(int notificationId);
        Task Send(Notification notification);
        /// <summary>
        /// A caller that omits the argument vibrates for 300.
        /// </summary>
        void Vibrate(int ms = 300);
    }
}
