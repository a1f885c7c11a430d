// Stands in for Plugin.CurrentActivity: a settable holder of the current activity, set by Init from the activity.
namespace Plugin.CurrentActivity
{
	public interface ICurrentActivity
	{
		Android.App.Activity Activity { get; set; }
		void Init(Android.App.Activity activity, Android.OS.Bundle bundle);
	}

	public static class CrossCurrentActivity
	{
		public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
	}

	public class CurrentActivityImplementation : ICurrentActivity
	{
		public Android.App.Activity Activity { get; set; }
		public void Init(Android.App.Activity activity, Android.OS.Bundle bundle) => Activity = activity;
	}
}
