// Stands in for Rg.Plugins.Popup: PopupPage, ScaleAnimation (carries its properties), PopupNavigation keeping the popup stack
// (popups get Appearing on push and Disappearing on removal, as the Android renderer gives them), Popup.Init and
// Popup.SendBackPressed (the top popup gets the back press first). Nothing is drawn; SendBackgroundClick plays a tap outside.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Stubs.Host;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
	public static class Popup
	{
		public static bool IsInitialized { get; private set; }

		public static void Init(Android.Content.Context context, Android.OS.Bundle bundle) => IsInitialized = true;

		public static bool SendBackPressed(Action backPressedHandler = null)
		{
			var stack = PopupNavigation.Instance.PopupStack;
			if (stack.Count > 0)
			{
				var last = stack[stack.Count - 1];
				if (!last.SendBackButtonPressed())
					Device.BeginInvokeOnMainThread(async () => await PopupNavigation.Instance.RemovePageAsync(last));
				return true;
			}
			backPressedHandler?.Invoke();
			return false;
		}
	}
}

namespace Rg.Plugins.Popup.Enums
{
	public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }
}

namespace Rg.Plugins.Popup.Interfaces.Animations
{
	public interface IPopupAnimation { }
}

namespace Rg.Plugins.Popup.Animations
{
	public class ScaleAnimation : IPopupAnimation
	{
		public MoveAnimationOptions PositionIn { get; set; }
		public MoveAnimationOptions PositionOut { get; set; }
		public double ScaleIn { get; set; }
		public double ScaleOut { get; set; }
		public uint DurationIn { get; set; }
		public uint DurationOut { get; set; }
		public Easing EasingIn { get; set; }
		public Easing EasingOut { get; set; }
		public bool HasBackgroundAnimation { get; set; }
	}
}

namespace Rg.Plugins.Popup.Pages
{
	public class PopupPage : ContentPage
	{
		public IPopupAnimation Animation { get; set; }

		// A tap outside the popup closes it unless this returns false.
		protected virtual bool OnBackgroundClicked() => true;

		// false: the back press closes the popup.
		protected override bool OnBackButtonPressed() => false;

		public async Task SendBackgroundClick()
		{
			if (OnBackgroundClicked()) await PopupNavigation.Instance.RemovePageAsync(this);
		}
	}
}

namespace Rg.Plugins.Popup.Contracts
{
	public interface IPopupNavigation
	{
		IReadOnlyList<PopupPage> PopupStack { get; }
		Task PushAsync(PopupPage page, bool animate = true);
		Task PopAsync(bool animate = true);
		Task RemovePageAsync(PopupPage page, bool animate = true);
	}
}

namespace Rg.Plugins.Popup.Services
{
	public static class PopupNavigation
	{
		public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();
	}

	sealed class PopupNavigationImpl : IPopupNavigation
	{
		readonly List<PopupPage> _stack = new List<PopupPage>();

		public IReadOnlyList<PopupPage> PopupStack => _stack;

		public Task PushAsync(PopupPage page, bool animate = true)
		{
			if (_stack.Contains(page)) throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
			_stack.Add(page);
			page.Parent = Application.Current;
			Recorder.Print("popup " + page.GetType().Name);
			page.SendAppearing();
			return Task.CompletedTask;
		}

		public Task PopAsync(bool animate = true) =>
			_stack.Count == 0 ? throw new IndexOutOfRangeException("No Page in PopupStack") : RemovePageAsync(_stack[_stack.Count - 1], animate);

		// As in the real plugin, the page leaves the stack after its Disappearing.
		public Task RemovePageAsync(PopupPage page, bool animate = true)
		{
			if (page == null) throw new InvalidOperationException("Page can not be null");
			if (!_stack.Contains(page)) throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
			Recorder.Print("popup closed " + page.GetType().Name);
			page.SendDisappearing();
			page.Parent = null;
			_stack.Remove(page);
			return Task.CompletedTask;
		}
	}
}
