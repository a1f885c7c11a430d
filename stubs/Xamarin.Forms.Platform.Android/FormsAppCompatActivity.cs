// Stands in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity and Platform: LoadApplication, the application's
// start/sleep/resume from the activity lifecycle, back press through Forms navigation, the MainPage renderer, and the
// Appearing/Disappearing a device's renderers send: XF core sends none when MainPage is set, on navigation push/pop, tab change
// or modal push/pop, so Platform sends them to the pages that become visible / hidden.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Stubs.Host;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : global::Android.App.Activity
	{
		Application _application;
		string _last;
		bool _shown;

		public static int TabLayoutResource { get; set; }
		public static int ToolbarResource { get; set; }

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			_last = "create";
		}

		protected void LoadApplication(Application application)
		{
			if (_last == null) throw new InvalidOperationException("base.OnCreate must be called before LoadApplication.");
			_application = application ?? throw new ArgumentNullException(nameof(application));
			Application.Current = application;
			Platform.Attach(this, application);
		}

		protected override void OnStart()
		{
			base.OnStart();
			if (_last == "create") _application?.SendStart();
			else if (_last == "restart") _application?.SendResume();
			_last = "start";
		}

		protected override void OnRestart() { base.OnRestart(); _last = "restart"; }

		protected override void OnResume()
		{
			base.OnResume();
			_last = "resume";
			// The page views attach to the window in the traversal after the first resume.
			if (!_shown && _application != null) { _shown = true; MainLoop.Current.Post(() => Platform.SetVisible(true)); }
		}

		protected override void OnPause() { base.OnPause(); _last = "pause"; }

		protected override void OnStop()
		{
			base.OnStop();
			if (_last == "pause") _application?.SendSleep();
			_last = "stop";
		}

		protected override void OnDestroy()
		{
			if (_application != null) Platform.SetVisible(false);
			base.OnDestroy();
		}

		public override void OnBackPressed()
		{
			var main = _application?.MainPage;
			var root = main?.Navigation.ModalStack.LastOrDefault() ?? main;
			if (root != null && root.SendBackButtonPressed()) return;
			base.OnBackPressed();
		}
	}

	static class Platform
	{
		static Application _application;
		static Context _context;
		static bool _visible;
		static List<Page> _shown = new List<Page>();
		static readonly HashSet<object> Hooked = new HashSet<object>();

		internal static void Attach(Context context, Application application)
		{
			_application = application;
			_context = context;
			if (Hooked.Add(application))
			{
				application.PropertyChanged += (s, e) =>
				{
					if (e.PropertyName != nameof(Application.MainPage) || s != _application) return;
					CreateRenderer(_application.MainPage);
					Refresh();
				};
				application.ModalPushed += (s, e) => Refresh();
				application.ModalPopped += (s, e) => Refresh();
			}
			CreateRenderer(application.MainPage);
			Refresh();
		}

		static void CreateRenderer(Page page)
		{
			if (!(page is TabbedPage tabbedPage)) return;
			var type = Registrar.Registered.GetHandlerType(page.GetType());
			if (type == null || !typeof(AppCompat.TabbedPageRenderer).IsAssignableFrom(type)) type = typeof(AppCompat.TabbedPageRenderer);
			((AppCompat.TabbedPageRenderer)Activator.CreateInstance(type, _context)).SetElement(tabbedPage);
		}

		internal static void SetVisible(bool visible)
		{
			_visible = visible;
			Refresh();
		}

		// The pages on screen: the top modal page (else MainPage), then the current page of each container.
		internal static List<Page> VisiblePages()
		{
			var pages = new List<Page>();
			var main = _application?.MainPage;
			for (var page = main?.Navigation.ModalStack.LastOrDefault() ?? main; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
				pages.Add(page);
			return pages;
		}

		internal static void Refresh()
		{
			var now = _visible ? VisiblePages() : new List<Page>();
			foreach (var page in now)
				if (page is IPageContainer<Page> && Hooked.Add(page))
				{
					page.PropertyChanged += (s, e) => { if (e.PropertyName == "CurrentPage") Refresh(); };
					// An animated pop hides the page's fragment before the animation ends, so while the page is still on the stack.
					if (page is INavigationPageController navigation)
						navigation.PopRequested += (s, e) => { if (e.Animated && _shown.Remove(e.Page)) e.Page.SendDisappearing(); };
				}
			var old = _shown;
			_shown = now;
			foreach (var page in old.Where(p => !now.Contains(p)))
				page.SendDisappearing();
			// A page's OnAppearing may navigate again; a nested Refresh then decides.
			foreach (var page in now.Where(p => !old.Contains(p)))
				if (_shown.Contains(page)) page.SendAppearing();
		}
	}
}
