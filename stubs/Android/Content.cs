// Stands in for Xamarin.Android's Android.Content (+ .PM, Android.Net.Uri, Android.Database.ICursor, Android.Provider.CalendarContract,
// Android.Preferences): Context (StartActivity recorded and printed, system services), Intent with extras, BroadcastReceiver, an
// in-memory calendar provider behind ContentResolver (rows in ContentResolver.Tables, seeded by the host), shared preferences in a file of the data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using Stubs.Host;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string NotificationService = "notification";
		public const string AlarmService = "alarm";
		public const string VibratorService = "vibrator";

		static readonly NotificationManager Notifications = new NotificationManager();
		static readonly AlarmManager Alarms = new AlarmManager();
		static readonly Android.OS.Vibrator Vibrator = new Android.OS.Vibrator();

		public ContentResolver ContentResolver => ContentResolver.Instance;

		/// <summary>
		/// No activity is started, unlike Android: the intent is only recorded, printed and handed
		/// to OAuth2Authenticator.Show.
		/// </summary>
		public virtual void StartActivity(Intent intent)
		{
			Recorder.StartedActivities.Add(intent);
			Recorder.Print("StartActivity " + intent);
			Xamarin.Auth.OAuth2Authenticator.Show(intent);
		}

		/// <summary>
		/// Only these three services exist here; any other name gives null, where Android would
		/// return the matching manager.
		/// </summary>
		public Java.Lang.Object GetSystemService(string name) => name switch
		{
			NotificationService => Notifications,
			AlarmService => Alarms,
			VibratorService => Vibrator,
			_ => null,
		};
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
		public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
		public const string CategoryOpenable = "android.intent.category.OPENABLE";

		readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

		public Intent() { }
		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		public Intent(Context context, Type type) { Component = type; }

		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		// The class an explicit intent is for (Android: a ComponentName).
		public Type Component { get; set; }

		public string Type { get; private set; }
		public Intent SetType(string type) { Type = type; return this; }
		/// <summary>
		/// The category is dropped, unlike Android, which stores it on the intent and compares it
		/// in FilterEquals.
		/// </summary>
		public Intent AddCategory(string category) => this;
		public Intent PutExtra(string name, string value) { _extras[name] = value; return this; }
		public Intent PutExtra(string name, int value) { _extras[name] = value; return this; }
		public string GetStringExtra(string name) => _extras.TryGetValue(name, out var v) ? v as string : null;
		public int GetIntExtra(string name, int defaultValue) => _extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;

		/// <summary>
		/// Unlike Android's filterEquals, type and categories are not compared, and data is
		/// compared as text.
		/// </summary>
		public bool FilterEquals(Intent other) => other != null && Action == other.Action && Data?.ToString() == other.Data?.ToString() && Component == other.Component;

		public override string ToString() =>
			$"Intent {{ act={Action} dat={Data} cmp={Component?.Name} extras={{{string.Join(", ", _extras.Select(e => e.Key + "=" + e.Value))}}} }}";
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	public sealed class ContentValues : Dictionary<string, object>
	{
		public void Put(string key, string value) => this[key] = value;
		public void Put(string key, int value) => this[key] = value;
		public void Put(string key, long value) => this[key] = value;
	}

	public static class ContentUris
	{
		public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id) => Android.Net.Uri.Parse(contentUri + "/" + id);
	}

	public sealed class ContentResolver
	{
		internal static readonly ContentResolver Instance = new ContentResolver();
		const string Calendar = "content://com.android.calendar/";

		// The calendar provider's tables ("calendars", "events"): rows of column → value.
		public static readonly Dictionary<string, List<ContentValues>> Tables = new Dictionary<string, List<ContentValues>>();

		static (List<ContentValues> Rows, string Id) Target(Android.Net.Uri uri)
		{
			var text = uri.ToString();
			if (!text.StartsWith(Calendar)) return (null, null);
			var path = text.Substring(Calendar.Length).Split('?')[0].Split('/');
			if (!Tables.TryGetValue(path[0], out var rows)) Tables[path[0]] = rows = new List<ContentValues>();
			return (rows, path.Length > 1 ? path[1] : null);
		}

		static (List<ContentValues> Rows, string Id) Known(Android.Net.Uri uri) => Target(uri) is var t && t.Rows != null ? t : throw new ArgumentException("Unknown URL " + uri);

		static string Text(ContentValues row, string column) => row.TryGetValue(column, out var v) ? Convert.ToString(v, CultureInfo.InvariantCulture) : null;

		// Selections of the form "col = value [AND col = ?]".
		static List<ContentValues> Match(List<ContentValues> rows, string id, string where, string[] args)
		{
			// Unlike SQL, only equalities joined by AND are understood, and each '?' takes the
			// next selection argument in order. A row without the column reads as null, so it
			// never matches.
			var conditions = (string.IsNullOrWhiteSpace(where) ? new string[0] : Regex.Split(where.Trim(), @"\s+AND\s+", RegexOptions.IgnoreCase))
				.Select(c => c.Split('=')).Select(kv => (Column: kv[0].Trim(), Value: kv[1].Trim().Trim('\''))).ToList();
			int next = 0;
			for (int i = 0; i < conditions.Count; i++)
				if (conditions[i].Value == "?") conditions[i] = (conditions[i].Column, args[next++]);
			return rows.Where(r => (id == null || Text(r, "_id") == id) && conditions.All(c => Text(r, c.Column) == c.Value)).ToList();
		}

		public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
		{
			var (rows, id) = Target(uri);
			if (rows == null) return null;
			var found = Match(rows, id, selection, selectionArgs);
			if (sortOrder != null)
			{
				var order = sortOrder.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				// Unlike SQL ORDER BY, only the first column counts, and it is compared as a
				// number, with text that doesn't parse counting as 0. For example, "dtstart DESC"
				// puts the latest start first.
				Func<ContentValues, double> key = r => double.TryParse(Text(r, order[0]), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
				found = (order.Length > 1 && order[1].Equals("DESC", StringComparison.OrdinalIgnoreCase) ? found.OrderByDescending(key) : found.OrderBy(key)).ToList();
			}
			return new Android.Database.Cursor(projection ?? found.SelectMany(r => r.Keys).Distinct().ToArray(), found);
		}

		public Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values)
		{
			var (rows, _) = Known(url);
			long id = rows.Count == 0 ? 1 : rows.Max(r => Convert.ToInt64(r["_id"])) + 1;
			var row = new ContentValues();
			foreach (var kv in values) row[kv.Key] = kv.Value;
			row["_id"] = id;
			rows.Add(row);
			return ContentUris.WithAppendedId(url, id);
		}

		public int Update(Android.Net.Uri uri, ContentValues values, string where, string[] selectionArgs)
		{
			var (rows, id) = Known(uri);
			var found = Match(rows, id, where, selectionArgs);
			foreach (var row in found)
				foreach (var kv in values) row[kv.Key] = kv.Value;
			return found.Count;
		}

		public int Delete(Android.Net.Uri url, string where, string[] selectionArgs)
		{
			var (rows, id) = Known(url);
			var found = Match(rows, id, where, selectionArgs);
			rows.RemoveAll(found.Contains);
			return found.Count;
		}
	}

	public interface ISharedPreferences
	{
		string GetString(string key, string defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutString(string key, string value);
		void Apply();
	}

	// Kept in a file of the host's data folder, as Android keeps them with the app's data; edits are staged until Apply, which writes it.
	sealed class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
	{
		readonly string _file;
		readonly Dictionary<string, string> _values, _staged = new Dictionary<string, string>();

		public SharedPreferences(string file) { _file = file; _values = KeyValueFile.Load(file); }

		public string GetString(string key, string defValue) => _values.TryGetValue(key, out var v) ? v : defValue;
		/// <summary>
		/// Every Edit returns this same object, so puts from separate editors are staged together
		/// and one Apply writes them all. On Android, each editor keeps its own changes.
		/// </summary>
		public ISharedPreferencesEditor Edit() => this;
		public ISharedPreferencesEditor PutString(string key, string value) { _staged[key] = value; return this; }
		public void Apply()
		{
			foreach (var kv in _staged) _values[kv.Key] = kv.Value;
			_staged.Clear();
			KeyValueFile.Save(_file, _values);
		}
	}
}

namespace Android.Content.PM
{
	public enum Permission { Denied = -1, Granted = 0 }

	[Flags]
	public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

	public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
}

namespace Android.Preferences
{
	public static class PreferenceManager
	{
		static Android.Content.ISharedPreferences _default;
		public static Android.Content.ISharedPreferences GetDefaultSharedPreferences(Android.Content.Context context) =>
			_default ??= new Android.Content.SharedPreferences(System.IO.Path.Combine(Stubs.Host.AndroidHostRunner.DataDir, "shared_prefs", "default.json"));
	}
}

namespace Android.Net
{
	public sealed class Uri : Java.Lang.Object
	{
		readonly string _text;
		Uri(string text) { _text = text; }

		public static Uri Parse(string uriString) => new Uri(uriString);

		public string Path => System.Uri.TryCreate(_text, UriKind.Absolute, out var uri) ? System.Uri.UnescapeDataString(uri.AbsolutePath) : null;

		public string LastPathSegment => _text.Split('?', '#')[0].Split('/')[^1] is var last && last.Length > 0 ? last : null;

		public override string ToString() => _text;
	}
}

namespace Android.Database
{
	public interface ICursor
	{
		int Count { get; }
		bool MoveToFirst();
		int GetInt(int columnIndex);
		int GetColumnIndex(string columnName);
		void Close();
	}

	sealed class Cursor : ICursor
	{
		readonly string[] _columns;
		readonly List<Android.Content.ContentValues> _rows;
		int _position = -1;

		public Cursor(string[] columns, List<Android.Content.ContentValues> rows) { _columns = columns; _rows = rows; }

		public int Count => _rows.Count;
		public bool MoveToFirst() => (_position = 0) < _rows.Count;
		public int GetInt(int columnIndex) => Convert.ToInt32(_rows[_position][_columns[columnIndex]]);
		public int GetColumnIndex(string columnName) => Array.IndexOf(_columns, columnName);
		public void Close() { }
	}
}

namespace Android.Provider
{
	public static class CalendarContract
	{
		public static class Calendars
		{
			public static Android.Net.Uri ContentUri => Android.Net.Uri.Parse("content://com.android.calendar/calendars");
			public static class InterfaceConsts { public const string Id = "_id"; }
		}

		public static class Events
		{
			public static Android.Net.Uri ContentUri => Android.Net.Uri.Parse("content://com.android.calendar/events");
			public static class InterfaceConsts
			{
				public const string CalendarId = "calendar_id";
				public const string Title = "title";
				public const string Description = "description";
				public const string Dtstart = "dtstart";
				public const string Dtend = "dtend";
				public const string EventLocation = "eventLocation";
				public const string EventTimezone = "eventTimezone";
				public const string EventEndTimezone = "eventEndTimezone";
			}
		}
	}
}
