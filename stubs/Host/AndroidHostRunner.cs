// Stands in for Android's side of the app process (the system, the launcher, ActivityThread, alarm and broadcast delivery): prepares
// the data folder (HOME holding Documents/), locale (and culture) and time zone, Application.Context, the calendar provider (one visible primary
// calendar) and the main loop; launches an activity and plays its lifecycle as Android does; DescribeScreen tells what is on screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Plugin.CurrentActivity;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Stubs.Host
{
	public static class AndroidHostRunner
	{
		public static MainLoop Loop { get; private set; }
		public static string DataDir { get; private set; }
		public static Activity Activity { get; private set; }

		// locale e.g. "fr_FR"; timeZone an IANA id, e.g. "Europe/Paris" (the process and Java.Util.TimeZone follow it).
		public static void Setup(string dataDir = null, string locale = null, string timeZone = null)
		{
			DataDir = Path.GetFullPath(dataDir ?? Path.Combine(Path.GetTempPath(), "ralrerel-" + Guid.NewGuid().ToString("N")));
			Directory.CreateDirectory(Path.Combine(DataDir, "Documents"));
			Environment.SetEnvironmentVariable("HOME", DataDir);
			if (timeZone != null)
			{
				Environment.SetEnvironmentVariable("TZ", timeZone);
				TimeZoneInfo.ClearCachedData();
			}
			SetLocale(locale);
			Loop = MainLoop.Install();
			Android.App.Application.Context = new Android.App.Application();
			ContentResolver.Tables["calendars"] = new List<ContentValues> { new ContentValues { ["_id"] = 1, ["visible"] = 1, ["isPrimary"] = 1, ["calendar_displayName"] = "Host" } };
		}

		// The device locale (null: the one Java.Util.Locale.Default derives); as Android's runtime does at the app's start, it also
		// becomes the process's current and UI culture, e.g. fr_FR gives fr-FR and the region FR.
		public static void SetLocale(string locale)
		{
			if (locale != null)
			{
				var parts = locale.Split('_', '-');
				Java.Util.Locale.Default = new Java.Util.Locale(parts[0], parts.Length > 1 ? parts[1] : "");
			}
			var culture = new CultureInfo(Java.Util.Locale.Default.ToString().Replace('_', '-'));
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = culture;
		}

		public static TActivity Launch<TActivity>(string competId = null) where TActivity : Activity, new()
		{
			if (Loop == null) Setup();
			var intent = new Intent(Intent.ActionMain);
			if (competId != null) intent.PutExtra("CompetId", competId);
			var activity = new TActivity { Intent = intent };
			Activity = activity;
			CrossCurrentActivity.Current.Activity = activity;
			Do(() => { activity.PerformCreate(null); activity.PerformStart(); activity.PerformResume(); });
			return activity;
		}

		// Runs Android's part on the main thread (the calling thread), then the loop until idle.
		static void Do(Action android)
		{
			Loop.Enter();
			android();
			Loop.RunUntilIdle();
		}

		// A launch or notification tap reaching the running (SingleInstance) activity.
		public static void NewIntent(Intent intent) => Do(() =>
		{
			if (Activity.State == "stopped") { Activity.PerformRestart(); Activity.PerformStart(); }
			else if (Activity.State == "resumed") Activity.PerformPause();
			Activity.PerformNewIntent(intent);
			Activity.PerformResume();
		});

		public static void BackPress() => Do(Activity.OnBackPressed);

		public static void Stop() => Do(() => { Pause(); Activity.PerformStop(); });

		public static void Restart() => Do(() => { Activity.PerformRestart(); Activity.PerformStart(); Activity.PerformResume(); });

		public static void Destroy() => Do(() => { Pause(); if (Activity.State == "paused") Activity.PerformStop(); Activity.PerformDestroy(); });

		static void Pause() { if (Activity.State == "resumed") Activity.PerformPause(); }

		// A due alarm: it leaves the alarm list and its intent goes to its receiver.
		public static void DeliverAlarm(Alarm alarm)
		{
			Recorder.Alarms.Remove(alarm);
			Broadcast(alarm.Operation.Intent);
		}

		public static void SendBootCompleted() => Broadcast(new Intent(Intent.ActionBootCompleted));

		// An explicit intent goes to its receiver class, an implicit one to the receivers whose [IntentFilter] names its action.
		public static void Broadcast(Intent intent) => Do(() =>
		{
			var receivers = intent.Component != null ? new[] { intent.Component } : AppDomain.CurrentDomain.GetAssemblies()
				.Where(a => a.GetReferencedAssemblies().Any(n => n.Name == "Stubs"))
				.SelectMany(a => a.GetTypes())
				.Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract
					&& t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)))
				.ToArray();
			foreach (var type in receivers)
			{
				Recorder.Print($"broadcast to {type.Name}: {intent}");
				((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(Android.App.Application.Context, intent);
			}
		});

		public static string DescribeScreen()
		{
			var text = new StringBuilder();
			var main = Xamarin.Forms.Application.Current?.MainPage;
			if (main is TabbedPage tabs)
				text.AppendLine("tabs: " + string.Join(" | ", tabs.Children.Select(c => c == tabs.CurrentPage ? "[" + c.Title + "]" : c.Title)));
			text.AppendLine("page: " + Describe(main));
			foreach (var modal in main?.Navigation.ModalStack ?? new List<Page>()) text.AppendLine("modal: " + Describe(modal));
			foreach (var popup in PopupNavigation.Instance.PopupStack) text.AppendLine("popup: " + Describe(popup));
			return text.ToString();
		}

		// The current page of a container; a navigation stack is shown root first.
		static string Describe(Page page)
		{
			while (page is IPageContainer<Page> container && !(page is NavigationPage) && container.CurrentPage != null) page = container.CurrentPage;
			if (page is NavigationPage navigation) return string.Join(" > ", navigation.Navigation.NavigationStack.Select(Describe));
			return page == null ? "(none)" : page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : $" \"{page.Title}\"");
		}
	}
}
