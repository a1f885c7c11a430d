// Part of the stand-in host: a file of the app's data holding key/values as JSON, read and written whole; the shared preferences
// and SecureStorage stand-ins keep theirs in one.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Stubs.Host
{
	static class KeyValueFile
	{
		public static Dictionary<string, string> Load(string path) => File.Exists(path)
			? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
			: new Dictionary<string, string>();

		public static void Save(string path, Dictionary<string, string> values)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, JsonConvert.SerializeObject(values));
		}
	}
}
