// Stands in for Xamarin.Android's Android.App: manifest attributes, Application.Context (set by the host), the Activity lifecycle
// (public Perform* hooks the host calls, running the protected callbacks), notification channels and NotificationManager,
// AlarmManager and PendingIntent; what they are asked to do is recorded in Stubs.Host.Recorder and printed.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Stubs.Host;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
		public Android.Content.PM.LaunchMode LaunchMode { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class BroadcastReceiverAttribute : Attribute
	{
		public bool Enabled { get; set; }
		public string Label { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }
		public string[] Actions { get; }
	}

	public class Application : Context
	{
		public static Context Context { get; set; }
	}

	public class Service : Context { }

	public class Activity : Context
	{
		public Intent Intent { get; set; }
		public bool IsFinishing { get; private set; }
		// created, started, resumed, paused, stopped or destroyed
		public string State { get; private set; }

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnRestart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnNewIntent(Intent intent) { }
		public virtual void OnBackPressed() => Finish();
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults) { }

		// As on Android, a finishing activity is paused, stopped and destroyed by the main loop afterwards.
		public void Finish()
		{
			if (IsFinishing) return;
			IsFinishing = true;
			Recorder.Print("Finish " + GetType().Name);
			MainLoop.Current.Post(() =>
			{
				if (State == "resumed") PerformPause();
				if (State == "paused") PerformStop();
				if (State != "destroyed") PerformDestroy();
			});
		}

		public void PerformCreate(Bundle savedInstanceState) { OnCreate(savedInstanceState); State = "created"; }
		public void PerformStart() { OnStart(); State = "started"; }
		public void PerformRestart() => OnRestart();
		public void PerformResume() { OnResume(); State = "resumed"; }
		public void PerformPause() { OnPause(); State = "paused"; }
		public void PerformStop() { OnStop(); State = "stopped"; }
		public void PerformDestroy() { OnDestroy(); State = "destroyed"; }
		public void PerformNewIntent(Intent intent) => OnNewIntent(intent);
	}

	public enum NotificationImportance { Low = 2, Default = 3, High = 4 }

	public class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
		public string Id { get; }
		public string Name { get; }
		public NotificationImportance Importance { get; }
		public string Description { get; set; }
		public override string ToString() => $"{Id} / \"{Name}\" / {Importance} / {Description}";
	}

	public class Notification : Java.Lang.Object
	{
		public string ChannelId { get; set; }
		public string ContentTitle { get; set; }
		public string ContentText { get; set; }
		public int SmallIcon { get; set; }
		public bool AutoCancel { get; set; }
		public PendingIntent ContentIntent { get; set; }
		public override string ToString() => $"[{ChannelId}] {ContentTitle}: {ContentText}";
	}

	public class NotificationManager : Java.Lang.Object
	{
		public void CreateNotificationChannel(NotificationChannel channel)
		{
			Recorder.Channels[channel.Id] = channel;
			Recorder.Print("notification channel " + channel);
		}

		public void Notify(int id, Notification notification)
		{
			Recorder.Notifications[id] = notification;
			Recorder.Print($"notification {id}: {notification}");
		}

		public void Cancel(int id)
		{
			if (Recorder.Notifications.Remove(id)) Recorder.Print($"notification {id} cancelled");
		}
	}

	public enum AlarmType { RtcWakeup = 0, Rtc = 1, ElapsedRealtimeWakeup = 2, ElapsedRealtime = 3 }

	public class AlarmManager : Java.Lang.Object
	{
		// As on Android, an alarm set with an equal PendingIntent replaces the earlier one.
		public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
		{
			Recorder.Alarms.RemoveAll(a => a.Operation == operation);
			Recorder.Alarms.Add(new Alarm(type, triggerAtMillis, operation));
			Recorder.Print($"alarm {type} at {DateTimeOffset.FromUnixTimeMilliseconds(triggerAtMillis):u}: {operation.Intent}");
		}

		public void Cancel(PendingIntent operation)
		{
			if (Recorder.Alarms.RemoveAll(a => a.Operation == operation) > 0) Recorder.Print("alarm cancelled: " + operation.Intent);
		}
	}

	[Flags]
	public enum PendingIntentFlags { Immutable = 0x04000000, UpdateCurrent = 0x08000000, NoCreate = 0x20000000 }

	// One PendingIntent per kind, request code and target (Intent.FilterEquals), as Android identifies them.
	public sealed class PendingIntent : Java.Lang.Object
	{
		static readonly List<PendingIntent> All = new List<PendingIntent>();

		public string Kind { get; private set; }
		public int RequestCode { get; private set; }
		public Intent Intent { get; private set; }

		public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get("broadcast", requestCode, intent, flags);
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get("activity", requestCode, intent, flags);

		static PendingIntent Get(string kind, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			var found = All.FirstOrDefault(p => p.Kind == kind && p.RequestCode == requestCode && p.Intent.FilterEquals(intent));
			if (found == null)
			{
				if (flags.HasFlag(PendingIntentFlags.NoCreate)) return null;
				All.Add(found = new PendingIntent { Kind = kind, RequestCode = requestCode, Intent = intent });
			}
			else if (flags.HasFlag(PendingIntentFlags.UpdateCurrent)) found.Intent = intent;
			return found;
		}

		public void Cancel() => All.Remove(this);
	}
}
