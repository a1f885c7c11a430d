using System.Collections.Generic;

namespace RalreRel.Services.Notifications
{
    public interface INotificationRepository
    {
        /// <summary>
        /// Start request to load all Local Notifications (ready to be retrieved with <see cref="GetById(int)"/> and <see cref="GetScheduled()"/>
        /// </summary>
        void RequestLoadNotifications();
        /// <summary>
        /// Results are only valid after RequestLoadNotifications has loaded the data.
        /// </summary>
        Notification GetById(int parId);
        IEnumerable<Notification> GetScheduled();
        void Insert(Notification parNotification);
        void Delete(int parId);
        void DeleteAll();
        /// <summary>
        /// Gives the next free id for a new notification.
        /// </summary>
        int NextNotificationId { get; }
    }
}
