// Stands in for Xamarin.Android's views: Android.Views (View, ViewGroup), Android.Widget (CompoundButton, Toast recorded and printed),
// Android.Graphics (ARGB Color, PorterDuff.Mode, Drawable keeping its colour filter) and the Support library widgets the app casts to
// (V7 SwitchCompat, Design TabLayout) plus Support.V4.App's NotificationCompat / NotificationManagerCompat. Nothing is drawn.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Stubs.Host;

namespace Android.Views
{
	public class View : Java.Lang.Object
	{
		public View(Context context) { Context = context; }
		public Context Context { get; }
	}

	public class ViewGroup : View
	{
		readonly List<View> _children = new List<View>();
		public ViewGroup(Context context) : base(context) { }
		public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;
		public void AddView(View child) => _children.Add(child);
	}
}

namespace Android.Widget
{
	public class CompoundButton : Android.Views.View
	{
		bool _checked;
		public CompoundButton(Context context) : base(context) { }

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public bool Checked
		{
			get => _checked;
			set
			{
				if (_checked == value) return;
				_checked = value;
				CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
			}
		}

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
			public bool IsChecked { get; }
		}
	}

	public enum ToastLength { Short = 0, Long = 1 }

	public class Toast : Java.Lang.Object
	{
		string _text;
		ToastLength _duration;

		/// <summary>
		/// The context is ignored here, while Android's Toast uses it to show itself; this toast
		/// only keeps the text and length for Show.
		/// </summary>
		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { _text = text, _duration = duration };

		public void Show()
		{
			Recorder.Toasts.Add(_text);
			Recorder.Print($"toast ({_duration}): {_text}");
		}
	}
}

namespace Android.Graphics
{
	public readonly record struct Color(byte R, byte G, byte B, byte A)
	{
		public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
	}

	public class PorterDuff : Java.Lang.Object
	{
		public sealed class Mode : Java.Lang.Object
		{
			public static readonly Mode Multiply = new Mode("MULTIPLY");
			readonly string _name;
			Mode(string name) { _name = name; }
			public override string ToString() => _name;
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		public Color? FilterColor { get; private set; }
		public PorterDuff.Mode FilterMode { get; private set; }

		public void SetColorFilter(Color color, PorterDuff.Mode mode) { FilterColor = color; FilterMode = mode; }
	}
}

namespace Android.Support.V7.Widget
{
	public class SwitchCompat : Android.Widget.CompoundButton
	{
		public SwitchCompat(Context context) : base(context) { }
		public Drawable TrackDrawable { get; } = new Drawable();
		public Drawable ThumbDrawable { get; } = new Drawable();
	}
}

namespace Android.Support.Design.Widget
{
	// Top tabs as Xamarin.Forms' Tabbar layout makes them (fixed mode, fill gravity); selecting a tab tells the renderer.
	public class TabLayout : Android.Views.ViewGroup
	{
		public const int ModeScrollable = 0;
		public const int ModeFixed = 1;
		public const int GravityFill = 0;

		readonly List<Tab> _tabs = new List<Tab>();
		internal Action<int> TabSelected;

		public TabLayout(Context context) : base(context) { }

		public int TabMode { get; set; } = ModeFixed;
		public int TabGravity { get; set; } = GravityFill;
		public int SelectedTabPosition { get; internal set; } = -1;

		public Tab GetTabAt(int index) => index >= 0 && index < _tabs.Count ? _tabs[index] : null;

		internal void AddTab(string text) => _tabs.Add(new Tab(this) { Text = text });

		public sealed class Tab : Java.Lang.Object
		{
			readonly TabLayout _parent;
			internal Tab(TabLayout parent) { _parent = parent; }
			public string Text { get; set; }
			public int Position => _parent._tabs.IndexOf(this);

			// Selecting the selected tab again changes nothing (Android calls it a reselection).
			public void Select()
			{
				if (_parent.SelectedTabPosition == Position) return;
				_parent.SelectedTabPosition = Position;
				_parent.TabSelected?.Invoke(Position);
			}
		}
	}
}

namespace Android.Support.V4.App
{
	public class NotificationCompat : Java.Lang.Object
	{
		public class Builder : Java.Lang.Object
		{
			readonly Android.App.Notification _notification = new Android.App.Notification();

			public Builder(Context context, string channelId) { _notification.ChannelId = channelId; }

			public Builder SetContentTitle(string title) { _notification.ContentTitle = title; return this; }
			public Builder SetContentText(string text) { _notification.ContentText = text; return this; }
			public Builder SetSmallIcon(int icon) { _notification.SmallIcon = icon; return this; }
			public Builder SetAutoCancel(bool autoCancel) { _notification.AutoCancel = autoCancel; return this; }
			public Builder SetContentIntent(Android.App.PendingIntent intent) { _notification.ContentIntent = intent; return this; }
			/// <summary>
			/// Build hands back the builder's single Notification, so setters called afterwards
			/// also change the one already built, unlike Android's NotificationCompat.Builder,
			/// whose Build makes a new Notification on each call.
			/// </summary>
			public Android.App.Notification Build() => _notification;
		}
	}

	public class NotificationManagerCompat : Java.Lang.Object
	{
		readonly Android.App.NotificationManager _manager;
		NotificationManagerCompat(Android.App.NotificationManager manager) { _manager = manager; }

		public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat((Android.App.NotificationManager)context.GetSystemService(Context.NotificationService));

		public void Notify(int id, Android.App.Notification notification) => _manager.Notify(id, notification);
		public void Cancel(int id) => _manager.Cancel(id);
	}
}
