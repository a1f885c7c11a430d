using RalreRel.Services;
using Android.App;
using Android.OS;
using Android.Gms.Extensions;
using Android.Gms.Common;
using Firebase.Iid;
using Firebase.Messaging;
using Xamarin.Essentials;
using System;
using System.Threading.Tasks;
using System.Diagnostics;
using Plugin.CurrentActivity;

[assembly: Xamarin.Forms.Dependency(typeof(RalreRel.Droid.Services.PushNotificationManager))]
namespace RalreRel.Droid.Services
{
    class PushNotificationManager : IPushNotificationManager
    {
        /// <summary>
        /// Must be the same id that notifications use when they are posted to this channel.
        /// </summary>
        internal static readonly string CHANNEL_ID = "NotificationChannel";
        internal static readonly int NOTIFICATION_ID = 100;

        /// <summary>
        /// indicate that this class has been initialized previously
        /// </summary>
        bool IsNotificationSystemRunning;

        /// <summary>
        /// Firebase token
        /// </summary>
        string FirebaseToken;
        /// <summary>
        /// Listener for Firebase Token (is set as a variable here to avoid automatic garbage collection)
        /// </summary>
        readonly FirebaseTokenSuccessListener FirebaseListener;

        public PushNotificationManager()
        {
            IsNotificationSystemRunning = false;
            FirebaseToken = string.Empty;
            FirebaseListener = new FirebaseTokenSuccessListener(this);
        }


        /// <summary>
        /// Generic initialization for push notifications
        /// </summary>
        /// <returns>Task</returns>
        public override async Task InitializePushNotificationSystemIFP()
        {
            // check availability of play services
            if (GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(CrossCurrentActivity.Current.Activity) != ConnectionResult.Success)
                return;     // this google service is not ready


            // Check if we already asked for listening principal topics (not done, we already registered in past or we need to initialize
            await FirebaseInstanceId.Instance.GetInstanceId().AddOnSuccessListener(CrossCurrentActivity.Current.Activity, FirebaseListener);
            // The success listener is attached on every call, before this guard, so the token is
            // refreshed even when the system was started earlier.
            if (IsNotificationSystemRunning)
                return;     // nothing more to do
            // Set before the awaits below, so a second call made while this one is still running
            // returns here and does not create the channel again.
            IsNotificationSystemRunning = true;

            // The channel only exists on Android O and later, where the CHANNEL_ID of each
            // notification must match it.
            CreateNotificationChannel();

            // Register firebase online token on the server if it has changed
            await this.SendRegistrationTokenToServerIFN();
        }

        /// <summary>
        /// Refresh registration token on RalreRel Server
        /// </summary>
        public override async Task SendRegistrationTokenToServerIFN()
        {
            // Nothing is sent before initialization or while no token has been received, because
            // the token starts as an empty string.
            if (IsNotificationSystemRunning && FirebaseToken.Length > 0)
                await InternalSendRegistrationTokenToServerIFN(FirebaseToken);
        }


        /// <summary>
        /// Refresh my Registration Token on RalreRel Server
        /// </summary>
        public override async Task SendRegistrationTokenToServerIFN(string parToken)
        {
            // An unchanged token is not sent again, so repeated listener callbacks cause no server
            // calls.
            if (parToken != this.FirebaseToken)
            {
                FirebaseToken = parToken;
                await SendRegistrationTokenToServerIFN();
            }
        }


        void CreateNotificationChannel()
        {
            // NotificationChannel exists only from API 26, so older devices skip it.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // Default importance makes sound but does not pop up on screen.
                var channel = new NotificationChannel(CHANNEL_ID, "FCM Notifications", NotificationImportance.Default)
                {
                    Description = "Firebase Cloud Messages"
                };
                var notificationManager = (NotificationManager)CrossCurrentActivity.Current.Activity.GetSystemService(Android.Content.Context.NotificationService);
                notificationManager.CreateNotificationChannel(channel);
            }
        }



    }
}
