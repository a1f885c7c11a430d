/*
 * Holds one process-wide INotifications instance, created lazily as NotificationsImpl unless one
 * has been assigned.
 */
using RalreRel.Services.Notifications;
using System.Runtime.CompilerServices;

namespace RalreRel.Services.Notifications
{
    public static class CrossNotifications
    {
        static INotifications current;

        public static INotifications Current
        {
            get
            {
                current = current ?? new NotificationsImpl();
                return current;
            }
            // Assigning null makes the next read create a fresh NotificationsImpl.
            set => current = value;
        }
    }
}
