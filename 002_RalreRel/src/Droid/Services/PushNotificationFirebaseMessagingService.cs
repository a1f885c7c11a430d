/*
 * Android service that Firebase calls when the device's registration token changes. It passes the
 * new token to the shared push-notification manager's server-registration method, then runs the
 * base handling.
 */
using System;
using System.Dynamic;
using System.Net.Sockets;
using Android.App;
using Android.Content;
using Android.Gms.Extensions;
using Android.OS;
using Android.Runtime;
using Firebase.Messaging;
using Xamarin.Forms;

namespace RalreRel.Droid.Services
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class PushNotificationFirebaseMessagingService : FirebaseMessagingService
    {

        public override async void OnNewToken(string p0)
        {
            var notificationManager = DependencyService.Get<RalreRel.Services.IPushNotificationManager>();

            await notificationManager.SendRegistrationTokenToServerIFN(p0);

            base.OnNewToken(p0);
        }
    }
}
