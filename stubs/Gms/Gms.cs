// Stands in for Google Play services: Android.Gms.Common (availability, settable, Success by default), Android.Gms.Tasks (a completed
// task whose success listeners run on the main loop) and Android.Gms.Extensions (awaiting a task).
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Stubs.Host;

namespace Android.Gms.Common
{
	public static class ConnectionResult
	{
		public const int Success = 0;
	}

	public class GoogleApiAvailability : Java.Lang.Object
	{
		public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
		public static int Status { get; set; } = ConnectionResult.Success;

		public int IsGooglePlayServicesAvailable(Android.Content.Context context)
		{
			if (context == null) throw new NullReferenceException("context is null");
			// Gives the settable Status, which is Success unless changed, without checking any
			// device, unlike Play services, which reports what the device has installed.
			return Status;
		}
	}
}

namespace Android.Gms.Tasks
{
	public interface IOnSuccessListener
	{
		void OnSuccess(Java.Lang.Object result);
	}

	public class Task : Java.Lang.Object
	{
		public Task(Java.Lang.Object result) { Result = result; }

		public Java.Lang.Object Result { get; }

		public Task AddOnSuccessListener(Android.App.Activity activity, IOnSuccessListener listener)
		{
			MainLoop.Current.Post(() => listener.OnSuccess(Result));
			return this;
		}
	}
}

namespace Android.Gms.Extensions
{
	public static class TasksExtensions
	{
		public static TaskAwaiter<Java.Lang.Object> GetAwaiter(this Android.Gms.Tasks.Task task)
		{
			var completion = new TaskCompletionSource<Java.Lang.Object>();
			MainLoop.Current.Post(() => completion.SetResult(task.Result));
			return completion.Task.GetAwaiter();
		}
	}
}
