/*
 * Receives the result of a Firebase token request and passes the token to a
 * PushNotificationManager's server-registration method. The manager is held through a weak
 * reference, so this listener does not keep it alive. If the manager has been collected, the token
 * is dropped.
 */
using System;
using Android.Gms.Tasks;
using RalreRel.Services;
using Xamarin.Forms;

namespace RalreRel.Droid.Services
{
    class FirebaseTokenSuccessListener : Java.Lang.Object, IOnSuccessListener
    {
        private readonly WeakReference<PushNotificationManager> PushNotificationManager;

        public FirebaseTokenSuccessListener(PushNotificationManager parPushNotificationManager)
        {
            PushNotificationManager = new WeakReference<PushNotificationManager>(parPushNotificationManager);
        }

        public async void OnSuccess(Java.Lang.Object parResult)
        {
            // Reads the token by calling getToken through Java reflection on the result object.
            var token = parResult.Class.GetMethod("getToken").Invoke(parResult).ToString();

            if( token != null )
            {
                if( PushNotificationManager.TryGetTarget(out PushNotificationManager notificationManager))
                {
                    await notificationManager.SendRegistrationTokenToServerIFN(token);
                }
            }
        }
    }

}
