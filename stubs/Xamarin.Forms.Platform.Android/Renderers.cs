// Stands in for the Xamarin.Forms.Platform.Android renderer types the app derives from or calls: PlatformEffect,
// ElementChangedEventArgs, ColorExtensions.ToAndroid and the AppCompat TabbedPageRenderer, which lays out a pager (child 0) and
// a TabLayout (child 1) with one tab per page, as the real one does, and keeps tab and CurrentPage in step. Nothing is drawn.
using System;
using Android.Content;
using Android.Support.Design.Widget;

namespace Xamarin.Forms.Platform.Android
{
	public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, global::Android.Views.View> { }

	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
		public TElement OldElement { get; }
		public TElement NewElement { get; }
	}

	public static class ColorExtensions
	{
		public static global::Android.Graphics.Color ToAndroid(this Color self) =>
			new global::Android.Graphics.Color((byte)(byte.MaxValue * self.R), (byte)(byte.MaxValue * self.G), (byte)(byte.MaxValue * self.B), (byte)(byte.MaxValue * self.A));
	}
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
	public class TabbedPageRenderer : global::Android.Views.ViewGroup
	{
		public TabbedPageRenderer(Context context) : base(context) { }

		public TabbedPage Element { get; private set; }

		public void SetElement(TabbedPage element)
		{
			var old = Element;
			Element = element;
			var tabs = new TabLayout(Context);
			AddView(new global::Android.Views.ViewGroup(Context));
			AddView(tabs);
			foreach (var page in element.Children) tabs.AddTab(page.Title);
			tabs.SelectedTabPosition = element.Children.IndexOf(element.CurrentPage);
			tabs.TabSelected = position => element.CurrentPage = element.Children[position];
			element.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == "CurrentPage") tabs.SelectedTabPosition = element.Children.IndexOf(element.CurrentPage);
			};
			OnElementChanged(new ElementChangedEventArgs<TabbedPage>(old, element));
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TabbedPage> e) { }
	}
}
