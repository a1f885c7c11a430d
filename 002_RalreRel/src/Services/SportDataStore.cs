/*
 * Loads the sport configurations from a bundled JSON file at construction and tracks which sports
 * the user last chose, saving their names through the preferences manager. The last choice is
 * restored by matching names against the loaded list, so sports missing from the current
 * configuration are dropped. Saved names are used only when the stored version string matches the
 * current one. Otherwise the new version is written and, when the list is not empty, every sport
 * becomes the default choice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CallaDex;
using RalreRel.Models;
using Xamarin.Forms;
using Newtonsoft.Json;

[assembly: Xamarin.Forms.Dependency(typeof(RalreRel.Services.SportDataStore))]
namespace RalreRel.Services
{
    public class SportDataStore
    {
        private const string LastChoosenSportsPreferenceName = "LastChoosenSportsPreferenceName";
        private const string LastChoosenSportsPreferenceNameVersion = "LastChoosenSportsPreferenceNameVersion";
        /// <summary>
        /// Changing this value makes saved choices be ignored on the next Initialize, which then
        /// stores the new version.
        /// </summary>
        private const string CurrentSportsPreferenceNameVersion = "1.0";

        public List<OneSportConfiguration> LastChoosenSports { get; private set; }

        private List<OneSportConfiguration> SportList;

        public SportDataStore() : base()
        {
            LastChoosenSports = new List<OneSportConfiguration>();

            Initialize();
        }

        public OneSportConfiguration GetSportByName(string parName)
        {
            return SportList.FirstOrDefault(s => s.name == parName);
        }

        public IEnumerable<OneSportConfiguration> GetSports()
        {
            return SportList;
        }

        /// <summary>
        /// Keeps the given list itself, not a copy, and saves only the names; they are matched back
        /// to configurations by name on the next load.
        /// </summary>
        public void SetLastChoosenSports(List<OneSportConfiguration> parChoosenSports)
        {
            LastChoosenSports = parChoosenSports;

            List<string> sportNames = new List<string>(parChoosenSports.Count);
            foreach(var oneSport in parChoosenSports)
            {
                sportNames.Add(oneSport.name);
            }

            PreferencesManager preferencesManager = DependencyService.Get<PreferencesManager>();
            preferencesManager.AddOrUpdatePreference(LastChoosenSportsPreferenceName, sportNames);
        }

        public void Initialize()
        {
            var stream = CommonDataAccesser.OpenFile("SportConfiguration.json");
            using (var reader_jsonFile = new StreamReader(stream))
            {
                var json_jsonFile = string.Empty;
                 try
                {
                    json_jsonFile = reader_jsonFile.ReadToEnd();
                }
                catch(Exception excJsonRead)
                {
                    System.Console.WriteLine("Exception thrown while reading sport configuration file for SportDataStore, exception message is : {0}", excJsonRead.Message);
                }

                try
                {
                    SportList = JsonConvert.DeserializeObject<List<OneSportConfiguration>>(json_jsonFile);
                }
                catch
                {
                    System.Console.WriteLine("Exception thrown while deserializing jsonRead for SportDataStore, json was : {0}", json_jsonFile);   
                }
             }

             // Initialize is public; when it is called again with a choice already set, the
             // preferences are not read again.
             if(LastChoosenSports.Count == 0)
             {
                // If last choosen sports was't initialized by createActivityPage initialize it with saved sports on last exit of the app
                InitializeLastChoosenSportsFromPreferences();
             }
             if(LastChoosenSports.Count == 0 && SportList.Count > 0)
             {
                 // If last choosen sports is still empty add all available sports
                LastChoosenSports.AddRange(SportList);
             }
        }

        private void InitializeLastChoosenSportsFromPreferences()
        {
            LastChoosenSports.Clear();

            PreferencesManager preferencesManager = DependencyService.Get<PreferencesManager>();

            // In case sports configuration has changed we want to invalidate user preferences
            var sportsPreferenceVersion = preferencesManager.GetPreference<string>(LastChoosenSportsPreferenceNameVersion);
            // A missing version counts as a mismatch. Example: stored "1.0" equal to the current
            // "1.0" reads the names, while stored null writes "1.0" and leaves the choice empty.
            if(sportsPreferenceVersion != null && sportsPreferenceVersion == CurrentSportsPreferenceNameVersion)
            {
                // Get user preferences
                var sportNamesFromPreferences = preferencesManager.GetPreference<List<string>>(LastChoosenSportsPreferenceName);

                if(sportNamesFromPreferences != null)
                {
                    // Capacity is only ever raised, never lowered, so it can hold every saved name
                    // at once.
                    if(LastChoosenSports.Capacity < sportNamesFromPreferences.Count)
                    {
                        LastChoosenSports.Capacity = sportNamesFromPreferences.Count;
                    }

                    foreach(var oneSportName in sportNamesFromPreferences)
                    {
                        var oneSport = GetSportByName(oneSportName);
                        // Names no longer in the configuration are skipped silently, so the
                        // restored list can be shorter than the saved one, or empty.
                        if(oneSport != null)
                        {
                            LastChoosenSports.Add(oneSport);
                        }
                    }
                }
            }
            else
            {
                // Sports configuration has changed, invalidate old version
                preferencesManager.AddOrUpdatePreference(LastChoosenSportsPreferenceNameVersion, CurrentSportsPreferenceNameVersion);                
            }
        }
    }
}
