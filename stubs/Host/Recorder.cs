// Stands in for what a tester would see on the phone: the Android stand-ins record (and print) the activities started, URIs
// opened, toasts, notification channels, posted notifications, alarms, vibrations, permission answers and Xamarin.Auth requests.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Stubs.Host
{
	public sealed record Alarm(AlarmType Type, long TriggerAtMillis, PendingIntent Operation);

	public static class Recorder
	{
		public static readonly List<Intent> StartedActivities = new List<Intent>();
		public static readonly List<Uri> OpenedUris = new List<Uri>();
		public static readonly List<string> Toasts = new List<string>();
		public static readonly Dictionary<string, NotificationChannel> Channels = new Dictionary<string, NotificationChannel>();
		public static readonly Dictionary<int, Notification> Notifications = new Dictionary<int, Notification>();
		public static readonly List<Alarm> Alarms = new List<Alarm>();
		public static readonly List<long> Vibrations = new List<long>();
		public static readonly List<(int RequestCode, string[] Permissions, Android.Content.PM.Permission[] GrantResults)> PermissionResults = new List<(int, string[], Android.Content.PM.Permission[])>();
		public static readonly List<Xamarin.Auth.OAuth2Request> OAuthRequests = new List<Xamarin.Auth.OAuth2Request>();
		public static bool Quiet { get; set; }

		public static void Print(string line)
		{
			if (!Quiet) Console.WriteLine("[android] " + line);
		}
	}
}
