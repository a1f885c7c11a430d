// Stands in for Firebase: Firebase.Iid.FirebaseInstanceId gives a token made once per install (kept in the data folder, settable),
// and counts the requests; Firebase.Messaging.FirebaseMessagingService is the base the host calls OnNewToken on.
using System;
using System.IO;

namespace Firebase.Iid
{
	public sealed class InstanceIdResult : Java.Lang.Object
	{
		public InstanceIdResult(string token) { Token = token; }
		public string Token { get; }
	}

	public sealed class FirebaseInstanceId : Java.Lang.Object
	{
		static string _token;

		public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();
		public static int Requests { get; private set; }

		public static string Token
		{
			get
			{
				if (_token != null) return _token;
				var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".firebase-token");
				if (!File.Exists(file)) File.WriteAllText(file, "fcm-" + Guid.NewGuid().ToString("N"));
				return _token = File.ReadAllText(file);
			}
			set => _token = value;
		}

		public Android.Gms.Tasks.Task GetInstanceId()
		{
			Requests++;
			return new Android.Gms.Tasks.Task(new InstanceIdResult(Token));
		}
	}
}

namespace Firebase.Messaging
{
	public class FirebaseMessagingService : Android.App.Service
	{
		public virtual void OnNewToken(string p0) { }
	}
}
