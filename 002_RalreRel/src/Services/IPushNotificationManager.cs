/*
 * Base for platform push managers. It keeps the user's push opt-in as a preference and sends the
 * device token with that choice to the server only when the locally stored record shows the server
 * may not have it. Subclasses implement the token sending and can call
 * InternalSendRegistrationTokenToServerIFN. After each send, that method leaves the LiteDB
 * collection holding the one record the server accepted, or none when the send fails.
 */
using RalreRel.WebRequest;
using System;
using System.Threading.Tasks;
using RalreRel.Helpers;
using Xamarin.Forms;
using RalreRel.Services.Internal;
using LiteDB;
using System.Collections.Concurrent;

namespace RalreRel.Services
{
    public abstract class IPushNotificationManager
    {
        const string PushNotificationCollectionName = "PushNotification";
        const string PreferencesAllowPushNotifications = "AllowPushNotifications";

        public abstract Task InitializePushNotificationSystemIFP();

        public abstract Task SendRegistrationTokenToServerIFN();
        public abstract Task SendRegistrationTokenToServerIFN(string parToken);

        public bool AllowPushNotification
        {
            get
            {
                var tmpPreferenceManager = DependencyService.Get<PreferencesManager>();
                // Defaults to true when the preference was never saved.
                bool tmpAllowPushNotification = tmpPreferenceManager.GetPreference(PreferencesAllowPushNotifications, true);
                return tmpAllowPushNotification;
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await the server update. The preference is saved
        /// first so that the resend reads the new value.
        /// </summary>
        public async void SetAllowPushNotification(bool parValue)
        {
            var tmpPreferenceManager = DependencyService.Get<PreferencesManager>();
            tmpPreferenceManager.AddOrUpdatePreference(PreferencesAllowPushNotifications, parValue);

            await SendRegistrationTokenToServerIFN(); //send allow push notification to server
        }

        protected async Task InternalSendRegistrationTokenToServerIFN(string parToken)
        {
            var tmpDatabase = DependencyService.Get<LocalDatabaseStorageManager>();

            // Checked before GetCollection, so the index is only ensured when the collection is
            // new. The index on Token is unique.
            bool tmpNeedIndex = (tmpDatabase.CollectionExists(PushNotificationCollectionName) == false);
            var tmpPushNotificationCollection = tmpDatabase.GetCollection<LastTokenRegistered>(PushNotificationCollectionName);
            if (tmpNeedIndex)
            {
                tmpPushNotificationCollection.EnsureIndex(x => x.Token, true);
            }

            var tmpCurrentToken = tmpPushNotificationCollection.FindOne(x => x.Token == parToken);
            bool tmpMustSendToServer = false;
            bool tmpAllowPushNotification = AllowPushNotification;
            // A send is needed when the token is unknown, when the opt-in changed since the last
            // send, or when several records exist. Example: with {A, true} stored and the opt-in
            // now false, token A is sent again. A new token B finds no record and is sent too.
            if (tmpCurrentToken==null)
            {
                tmpMustSendToServer = true;
            }
            else if(tmpCurrentToken.AllowPushNotification!=tmpAllowPushNotification)
            {
                tmpMustSendToServer = true;
            }
            if(tmpPushNotificationCollection.Count() > 1)
            {
                Console.WriteLine("Error in SendRegistrationTokenToServerIFN, there is more that one token registered, erasing all ...");
                tmpMustSendToServer = true;
            }
            if (tmpMustSendToServer)
            {
                // Clearing before the request means a failed send leaves no record, so the next
                // call tries again.
                tmpPushNotificationCollection.DeleteAll();

                var tmpResult = await DeviceRequest.RegisterDevice(parToken, tmpAllowPushNotification);
                if (HttpStatusCodeHelper.IsSuccessStatusCode(tmpResult))
                {
                    LastTokenRegistered tmpLastToken = new LastTokenRegistered() { Token = parToken, AllowPushNotification = tmpAllowPushNotification };
                    tmpPushNotificationCollection.Insert(tmpLastToken);
                }
                else
                {
                    Console.WriteLine("Failed to send push registration token with error {0}", tmpResult);
                }
            }
        }

        private class LastTokenRegistered
        {
            public ObjectId _id { get; set; }
            public string Token { get; set; } = string.Empty;
            public bool AllowPushNotification { get; set; }
        }
    }
}
