/*
 * Keeps scheduled notifications in a LiteDB collection from LocalDatabaseStorageManager and hands
 * out increasing notification ids. One of the load requests must run before the query and write
 * methods, because they all use the collection it opens. On a first load it adds a unique index on
 * Id, moves still-pending entries from the older collection and drops that collection. On later
 * loads it purges entries whose send time has passed. The id counter then continues after the
 * highest stored key.
 */
using RalreRel.Services.Internal;
using LiteDB;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace RalreRel.Services.Notifications.Infrastructure
{
    public class LiteDbNotificationRepository : INotificationRepository
    {
        private const string OldNotificationsCollectionName = "Notifications";
        private const string NotificationsCollectionName = "Notifications2";

        private ILiteCollection<Notification> NotificationsCollection;

        public LiteDbNotificationRepository()
        {
            InternalNextNotificationId = 1;
        }

        public void RequestLoadNotifications()
        {
            var databaseManager = DependencyService.Get<LocalDatabaseStorageManager>();
            RequestLoadNotifications(databaseManager);
        }

        public void RequestLoadNotifications(LocalDatabaseStorageManager parDatabaseManager)
        {
            // Loading happens only once per instance, and later requests do nothing.
            if (null == NotificationsCollection)
            {
                // Existence is read before the collection is opened, so a collection not yet
                // present counts as a first load.
                bool isFirstLoad = !parDatabaseManager.CollectionExists(NotificationsCollectionName);

                NotificationsCollection = parDatabaseManager.GetCollection<Notification>(NotificationsCollectionName);

                if (isFirstLoad)
                {
                    // Performance: an Index will be created on the key value upon construction
                    NotificationsCollection.EnsureIndex(x => x.Id, unique: true);

                    if (parDatabaseManager.CollectionExists(OldNotificationsCollectionName))
                    {
                        var oldCollection = parDatabaseManager.GetCollection<OldNotification>(OldNotificationsCollectionName);
                        // Only old entries due now or later are carried over, and int.MaxValue
                        // lifts the result limit.
                        var oldNotifications = oldCollection.Find(x => x.SendTime >= DateTime.Now, limit: int.MaxValue);
                        foreach (var element in oldNotifications)
                        {
                            // Id.Value throws if an old entry was stored without an id.
                            var notification = new Notification
                            {
                                Id = element.Id.Value,
                                Title = element.Title,
                                Message = element.Message,
                                Sound = element.Sound,
                                Metadata = element.Metadata,
                                Vibrate = element.Vibrate,
                                Date = element.Date
                            };
                            Insert(notification);
                        }

                        // the old notification collection can be deleted as soon as notifications were migrated
                        parDatabaseManager.DropCollection(OldNotificationsCollectionName);
                    }
                }
                else
                {
                    // Entries whose SendTime is already past are removed on every load after the
                    // first.
                    NotificationsCollection.DeleteMany(x => x.SendTime < DateTime.Now);
                }

                if (NotificationsCollection.Count() > 0)
                {
                    // For example, stored ids 3, 7 and 12 set the next id to 13. An empty
                    // collection keeps the starting value of 1.
                    InternalNextNotificationId = NotificationsCollection.Max("_id").AsInt32 + 1;
                }
            }
        }

        public void RequestLoadNotificationsForRebootReceiverOnly()
        {
            // Creates the storage manager directly instead of resolving it through
            // DependencyService.
            LocalDatabaseStorageManager databaseManager = new LocalDatabaseStorageManager();
            RequestLoadNotifications(databaseManager);
        }

        public Notification GetById(int parId)
        {
            var result = NotificationsCollection.FindOne(x => x.Id == parId);
            return result;
        }

        public IEnumerable<Notification> GetScheduled()
        {
            var result = NotificationsCollection.FindAll();
            return result;
        }

        public void Insert(Notification parNotification)
        {
            try
            {
                // Upsert replaces any record with the same Id instead of adding a duplicate.
                // Failures are only written to the console and are not rethrown, so the caller is
                // not told.
                NotificationsCollection.Upsert(parNotification);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Exception thrown in LiteDbNotificationRepository.Insert for title {0}, message is {1}"
                                        , parNotification.Title
                                        , ex.Message);
            }
        }

        public void Delete(int parId)
        {
            // Deleting an id that is not stored removes nothing.
            NotificationsCollection.DeleteMany(x => x.Id == parId);
        }

        public void DeleteAll()
        {
            NotificationsCollection.DeleteAll();
        }

        private int InternalNextNotificationId = 1;

        public int NextNotificationId
        {
            get
            {
                // The post-increment returns the current value and then advances it, so successive
                // reads give 13, then 14, and so on.
                return InternalNextNotificationId++;
            }
        }
    }
}
