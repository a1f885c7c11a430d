/*
 * Keeps preferences as a dictionary of key to JSON text and rewrites the whole file after every
 * change. RequestLoadPreferences should run before reads: until then the dictionary holds only
 * values set in this session, and a later load replaces them all.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(RalreRel.Services.PreferencesManager))]
namespace RalreRel.Services
{
    /// <summary>
    /// Typed key/value preferences, each value kept as JSON, saved in one file through
    /// LocalStorageManager and loaded once by RequestLoadPreferences.
    /// </summary>
    public class PreferencesManager
    {
        private const string PreferencesFileName = "Preferences.json";

        private Dictionary<string, string> Preferences = new Dictionary<string, string>();

        public void RequestLoadPreferences()
        {
            string json = DependencyService.Get<LocalStorageManager>().LoadText(PreferencesFileName);
            // An empty or missing file leaves the current dictionary as it is.
            if (json.Length != 0)
                Preferences = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
        }

        /// <summary>
        /// The default value when the key is missing.
        /// </summary>
        public T GetPreference<T>(string parKey, T parDefaultValue = default(T))
        {
            // Example: AddOrUpdatePreference("size", 3) stores the text 3, and
            // GetPreference<int>("size") parses it back to 3.
            return Preferences.TryGetValue(parKey, out string value) ? JsonConvert.DeserializeObject<T>(value) : parDefaultValue;
        }

        public void AddOrUpdatePreference<T>(string parKey, T parValue)
        {
            Preferences[parKey] = JsonConvert.SerializeObject(parValue);
            SavePreferences();
        }

        public void RemovePreference(string parKey)
        {
            Preferences.Remove(parKey);
            SavePreferences();
        }

        public void RemoveAllPreferencesStartingWith(string parPrefix)
        {
            // Keys are copied with ToList first, because removing entries while enumerating the
            // live Keys would throw.
            foreach (var key in Preferences.Keys.Where(x => x.StartsWith(parPrefix)).ToList())
                Preferences.Remove(key);
            SavePreferences();
        }

        private void SavePreferences()
        {
            DependencyService.Get<LocalStorageManager>().SaveText(PreferencesFileName, JsonConvert.SerializeObject(Preferences));
        }
    }
}
