/*
 * Android entry activity that hosts the Xamarin.Forms app. It initializes the plugins and Forms,
 * then creates and loads App. If the launching intent carries a non-empty compet id extra, it
 * opens that competition screen; otherwise it calls InitFirstScreenIFN. After that it sets up
 * network credentials and then push notifications. Later intents delivered to this single instance
 * get the same extra check, and permission results, file-pick results and back presses are passed
 * on to the plugins.
 */
using System;


using RalreRel.Services;
using RalreRel.Services.Notifications;

using Android.App;
using Android.Content.PM;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

using Xamarin.Forms;
using Plugin.Permissions;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace RalreRel.Droid
{
	[Activity(Theme = "@style/MyTheme", 
		MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, LaunchMode = LaunchMode.SingleInstance)]
	public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
	{
		object PermissionLocker;
		App MainApp;

		protected override async void OnCreate(Bundle bundle)
		{
			TabLayoutResource = Resource.Layout.Tabbar;
			ToolbarResource = Resource.Layout.Toolbar;
			// Created before base.OnCreate, because OnRequestPermissionsResult locks on it and a
			// null lock object would throw.
			PermissionLocker = new object();

			base.OnCreate(bundle);
			Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this, bundle);

			Rg.Plugins.Popup.Popup.Init(this, bundle);
			Forms.Init(this, bundle);

			MainApp = new App();
            global::RalreRel.Services.Notifications.Services.Repository.RequestLoadNotifications();
			LoadApplication(MainApp);


            bool startScreenInit = false;
			if (Intent != null)
			{
				// Stays false when there is no intent, so the default first screen is used.
				startScreenInit = await RequestShowCompetScreenFromIntentIFN(Intent);
			}
			if (!startScreenInit)
			{
				await MainApp.InitFirstScreenIFN();
			}

			await MainApp.InitializeNetworkCredential();
			await MainApp.InitializePushNotificationIFP();
		}

		protected override void OnDestroy()
		{
			MainApp = null;

			base.OnDestroy();
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
		{
			lock (PermissionLocker)
			{
				base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
				// Hands the result to Plugin.Permissions so its pending permission requests can
				// complete.
				PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			}
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			if (requestCode == Services.FilePicker.PickFileRequestCode)
				Services.FilePicker.OnFilePicked(resultCode == Result.Ok ? data?.Data : null);
		}

		protected override async void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);
			await RequestShowCompetScreenFromIntentIFN(intent);
		}

		private async Task<bool> RequestShowCompetScreenFromIntentIFN(Intent parIntent)
		{
			string competId = parIntent.GetStringExtra(NotificationParameters.NotificationCompetIdMetaDataKey);
			// An empty id is treated the same as a missing one.
			if (competId != null && competId.Length > 0)
			{
				await MainApp.ShowOneCompetScreen(competId);
				return true;
			}
			else
			{
				return false;
			}
		}

		public override void OnBackPressed()
		{
			// The popup plugin handles the press first and gets base.OnBackPressed to call when no
			// popup consumes it.
			Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);
		}
	}
}
