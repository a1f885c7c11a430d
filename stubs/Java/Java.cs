// Stands in for Xamarin.Android's Java interop: Java.Lang.Object/Class/String, Java.Lang.Reflect.Method (over .NET reflection),
// Java.Util.Locale (default from the process culture, settable) and Java.Util.TimeZone (default from the process time zone, settable).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Java.Lang
{
	public class Object
	{
		public Class Class => new Class(GetType());
	}

	public sealed class Class : Object
	{
		readonly Type _type;
		internal Class(Type type) { _type = type; }

		// Java names a getter getX: the .NET object has that method, or a property X.
		public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
		{
			var method = _type.GetMethod(name, parameterTypes.Select(c => c._type).ToArray())
				?? _type.GetProperty(name.StartsWith("get") ? name.Substring(3) : name)?.GetMethod
				?? throw new MissingMethodException(_type.FullName, name);
			return new Reflect.Method(method);
		}

		public override string ToString() => "class " + _type.FullName;
	}

	public sealed class String : Object
	{
		readonly string _value;
		public String(string value) { _value = value; }
		public override string ToString() => _value;
	}
}

namespace Java.Lang.Reflect
{
	public sealed class Method : Java.Lang.Object
	{
		readonly MethodInfo _method;
		internal Method(MethodInfo method) { _method = method; }

		public Java.Lang.Object Invoke(Java.Lang.Object obj, params Java.Lang.Object[] args)
		{
			var result = _method.Invoke(obj, args);
			// Only strings are wrapped; any other result is cast as it is, so an int throws
			// InvalidCastException, where Java returns an Integer.
			return result is string s ? new Java.Lang.String(s) : (Java.Lang.Object)result;
		}
	}
}

namespace Java.Util
{
	public sealed class Locale : Java.Lang.Object
	{
		static Locale _default;

		public Locale(string language, string country) { Language = language; Country = country; }

		public string Language { get; }
		public string Country { get; }

		public static Locale Default
		{
			get
			{
				if (_default != null) return _default;
				var parts = CultureInfo.CurrentCulture.Name.Split('-');
				return parts[0].Length == 0 ? new Locale("en", "US") : new Locale(parts[0], parts.Length > 1 ? parts[parts.Length - 1] : "");
			}
			set => _default = value;
		}

		public override string ToString() => Country.Length > 0 ? Language + "_" + Country : Language;
	}

	public sealed class TimeZone : Java.Lang.Object
	{
		static TimeZone _default;

		public TimeZone(string id) { ID = id; }

		public string ID { get; }

		public static TimeZone Default
		{
			get => _default ?? new TimeZone(TimeZoneInfo.Local.Id);
			set => _default = value;
		}
	}
}
