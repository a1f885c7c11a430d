// Stands in for Xamarin.Android's Android.OS (Bundle, Build.VERSION.SdkInt settable, Handler on the host main loop, Vibrator recorded)
// and Android.Runtime (attributes, ResourceIdManager).
using System;
using Stubs.Host;

namespace Android.OS
{
	public sealed class Bundle : Java.Lang.Object { }

	public enum BuildVersionCodes { O = 26, R = 30 }

	public static class Build
	{
		public static class VERSION
		{
			public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.R;
		}
	}

	public class Handler : Java.Lang.Object
	{
		public bool PostDelayed(Action action, long delayMillis)
		{
			MainLoop.Current.PostDelayed(action, delayMillis);
			return true;
		}
	}

	public class Vibrator : Java.Lang.Object
	{
		public void Vibrate(long milliseconds)
		{
			Recorder.Vibrations.Add(milliseconds);
			Recorder.Print($"vibrate {milliseconds} ms");
		}
	}
}

namespace Android.Runtime
{
	public static class ResourceIdManager
	{
		// No library resource ids to update on this host.
		public static void UpdateIdValues() { }
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class PreserveAttribute : Attribute
	{
		public bool AllMembers { get; set; }
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute { }
}
