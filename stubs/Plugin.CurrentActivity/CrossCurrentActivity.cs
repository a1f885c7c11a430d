// Stands in for Plugin.CurrentActivity: a settable holder of the current activity (the host sets it, as a MainApplication's
// lifecycle callbacks would).
namespace Plugin.CurrentActivity
{
	public interface ICurrentActivity
	{
		Android.App.Activity Activity { get; set; }
	}

	public static class CrossCurrentActivity
	{
		public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
	}

	public class CurrentActivityImplementation : ICurrentActivity
	{
		public Android.App.Activity Activity { get; set; }
	}
}
