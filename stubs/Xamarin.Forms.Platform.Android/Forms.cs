// Stands in for Xamarin.Forms.Platform.Android's start-up: Forms.Init sets Device.PlatformServices (main-thread work and timers on
// the host main loop, OpenUri printed and recorded, animations end at once as with animations off), Device.Info, the system styles
// Application needs, and registers the [assembly: ExportRenderer] / [assembly: Dependency] types of the loaded assemblies.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Stubs.Host;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public static class Forms
	{
		public static bool IsInitialized { get; private set; }

		public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
		{
			Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
			Device.Info = new Platform.Android.AndroidDeviceInfo();
			Device.SetIdiom(TargetIdiom.Phone);
			Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
			DependencyService.Register<ISystemResourcesProvider, Platform.Android.ResourcesProvider>();
			IsInitialized = true;
		}
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
	}
}

namespace Xamarin.Forms.Platform.Android
{
	sealed class AndroidPlatformServices : IPlatformServices
	{
		public bool IsInvokeRequired => !MainLoop.Current.IsMainThread;
		/// <summary>
		/// Always Light here, while Xamarin.Forms on Android reads the system's night mode.
		/// </summary>
		public OSAppTheme RequestedTheme => OSAppTheme.Light;
		public string RuntimePlatform => Device.Android;

		public void BeginInvokeOnMainThread(Action action) => MainLoop.Current.Post(action);
		public Ticker CreateTicker() => new AnimationsOffTicker();
		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
		public string GetHash(string input) => GetMD5Hash(input);
		public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
		public Color GetNamedColor(string name) => Color.Default;
		public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
		/// <summary>
		/// Throws here, unlike Xamarin.Forms on Android, which returns an isolated-storage store
		/// for the app.
		/// </summary>
		public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
		/// <summary>
		/// Gives an empty size here, unlike Xamarin.Forms on Android, which measures the view's
		/// native renderer.
		/// </summary>
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
		public void QuitApplication() => Recorder.Print("QuitApplication");

		// Android's text appearance sizes (sp).
		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
			size switch { NamedSize.Micro => 10, NamedSize.Medium => 18, NamedSize.Large => 22, NamedSize.Body or NamedSize.Subtitle => 16, NamedSize.Caption => 12, NamedSize.Header => 96, NamedSize.Title => 24, _ => 14 };

		public void OpenUriAction(Uri uri)
		{
			Recorder.OpenedUris.Add(uri);
			Recorder.Print("OpenUri " + uri);
		}

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			long ms = (long)interval.TotalMilliseconds;
			void Tick() { if (callback()) MainLoop.Current.PostDelayed(Tick, ms); }
			MainLoop.Current.PostDelayed(Tick, ms);
		}
	}

	sealed class AnimationsOffTicker : Ticker
	{
		public override bool SystemEnabled => false;
		protected override void EnableTimer() { }
		protected override void DisableTimer() { }
	}

	sealed class AndroidDeviceInfo : DeviceInfo
	{
		/// <summary>
		/// The screen is fixed at 1080 by 1920 pixels with scale 3 here, instead of the device's
		/// real metrics.
		/// </summary>
		public override Size PixelScreenSize => new Size(1080, 1920);
		public override Size ScaledScreenSize => new Size(360, 640);
		public override double ScalingFactor => 3;
	}

	sealed class ResourcesProvider : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources()
		{
			var resources = new ResourceDictionary();
			void Add(string key, double size) => resources[key] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
			Add(Device.Styles.TitleStyleKey, 24);
			Add(Device.Styles.SubtitleStyleKey, 16);
			Add(Device.Styles.BodyStyleKey, 16);
			Add(Device.Styles.CaptionStyleKey, 12);
			Add(Device.Styles.ListItemTextStyleKey, 16);
			Add(Device.Styles.ListItemDetailTextStyleKey, 14);
			return resources;
		}
	}
}
