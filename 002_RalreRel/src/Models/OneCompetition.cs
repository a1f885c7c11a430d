/*
 * Models competitions, their trials, session sections and user info as received as JSON, with
 * JSON-ignored computed properties that produce display text. Sport-dependent values come from
 * looking up the sport name in the SportDataStore service obtained through Xamarin.Forms
 * DependencyService, and they fall back to empty strings when the name is blank or unknown. A full
 * competition produces its summary through a JSON round trip, and the summary keeps only the first
 * trial's sport so its texture can still be found. TrialCustomProperties adds the trial and
 * competition names to a trial's property dictionary under keys that are also listed as special.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RalreRel.Models {
    // for lists of competitions, we only need to save a subset of the data
    public class OneCompetitionSummary {

        public OneCompetitionSummary() {
        }

        public string _id { get; set; } = string.Empty;
        public string name { get; set; } = string.Empty;
        public DateTime day_start { get; set; } = DateTime.MinValue;
        public string address_town { get; set; } = string.Empty;
        public string address_county { get; set; } = string.Empty;

        // for one sport competition, we can also store the name of the sport for searching locally
        public string one_sport; 


        [JsonIgnore]
        public string address_town_with_county {
            get {
                // An empty county yields the town alone; otherwise the localised format receives
                // the town as argument 0 and the county as argument 1.
                if (address_county.Length == 0)
                {
                    return address_town;
                }
                return string.Format(CallaDex.Localisation.TownWithOnlyCountyFormated, address_town, address_county);
            }
        }

        [JsonIgnore]
        public string start_date_month_and_day {
            get {
                // MinValue is the unset default, so an unset start day gives an empty string
                // rather than a date.
                if (day_start == DateTime.MinValue) {
                    return string.Empty;
                }
                int month = day_start.Month;
                int day = day_start.Day;
                string month_translated = Helpers.LocalisationHelper.LocaliseMonth(month);

                // Day is argument 0 and the translated month is argument 1; for 14 March, day 14
                // and the localised name of month 3 are passed.
                string formated_string = string.Format(CallaDex.Localisation.MonthDayStartCompetFormated, day, month_translated);
                return formated_string;
            }
        }

        [JsonIgnore]
        public string sport_texture_filename {
            get {
                // one_sport can be null because the field has no initializer and OneCompetition
                // has no member of that name to fill it during the summary round trip.
                if( one_sport == null)
                {
                    return string.Empty;
                }
                if( one_sport.Length == 0) {
                    return string.Empty;
                }
                Services.SportDataStore datastore = Xamarin.Forms.DependencyService.Get<Services.SportDataStore>();
                // An unknown sport name comes back as null from the store, which is logged and
                // turned into an empty texture name.
                var sport_for_compet = datastore.GetSportByName(one_sport);
                if (sport_for_compet == null) {
                    System.Console.WriteLine("Cannot find sport_texture_filename (OneCompetitionInCompetList) for sport {0} since it was not found in database", one_sport);
                    return string.Empty;
                }
                return sport_for_compet.texture;
            }
        }

    }

    /// <summary>
    /// Properties start as an empty dictionary, so new or deserialized sections can be read without
    /// a null check; attached_files is excluded from JSON and stays null until the UI sets it.
    /// </summary>
    public class OneSessionSection : ISportParamPropertyContainer {
        // for deserialization from server
        public Dictionary<string, string> properties { get; set; } = new Dictionary<string, string>();

        // content of the section, this is only used for transferring data from and to the ui
        [JsonIgnore]
        public Dictionary<string, string> attached_files { get; set; }

    }

    /// <summary>
    /// A trial keeps its sport-specific parameters in properties and any file references in
    /// attached_files, and the computed members below use the sport name to find its configuration.
    /// </summary>
    public class OneTrial : ISportParamPropertyContainer {
        public Dictionary<string, string> properties { get; set; }

        public Dictionary<string, string> attached_files { get; set; }

        public string _id { get; set; } = string.Empty;
        public string sport { get; set; } = string.Empty;
        /// <summary>
        /// Nullable yet defaults to MinValue, so HasValue is true unless null is assigned
        /// explicitly; MinValue is then not shown as a date.
        /// </summary>
        public DateTime? trial_start_hour { get; set; } = DateTime.MinValue;
        public string trial_name { get; set; } = string.Empty;
        [JsonIgnore]
        public string trial_route_filename {
            get {
                if (attached_files != null)
                {
                    // Only the entry under the route map parameter name counts; a missing or null
                    // entry gives an empty string.
                    bool contains_map = attached_files.TryGetValue(SportParams.RouteMap.ParameterName, out string map_entry);
                    if (contains_map && map_entry != null )
                    {
                        // The base from RALREREL_STATIC_URL, or the built-in default base when
                        // that variable is unset, is joined to the entry with no separator, so the
                        // base must end with a slash.
                        return string.Format("{0}{1}", Environment.GetEnvironmentVariable("RALREREL_STATIC_URL") ?? "https://sportapp.example/", map_entry );
                    }
                }
                return string.Empty;
            }
        }

        [JsonIgnore]
        public string trial_date_and_hour_formated {
            get {
                // Both null and the MinValue default mean there is no start hour, so either case
                // gives an empty string.
                if (trial_start_hour.HasValue && trial_start_hour.Value != DateTime.MinValue) {
                    // The stored value is converted to local time before formatting, so day and
                    // hour follow the device time zone.
                    DateTime date = trial_start_hour.Value.ToLocalTime();
                    return RalreRel.Helpers.LocalisationHelper.FormatDateWithDayMonthHourAndMinutes(date);
                }
                return string.Empty;
            }
        }

        [JsonIgnore]
        public string trial_infos_formated {
            get {

                Services.SportDataStore datastore = Xamarin.Forms.DependencyService.Get<Services.SportDataStore>();
                var sport_config = datastore.GetSportByName(sport);
                // The sport's "compet_trial_info_formatter" formatter is applied to this trial's
                // properties; when it yields an empty string, the trial name is shown instead.
                string config_details = Helpers.SportGenericPropertiesHelper.FormatSportInfos(sport_config, "compet_trial_info_formatter", properties);
                if (config_details == string.Empty) {
                    config_details = trial_name;
                }
                return config_details;
            }
        }

        [JsonIgnore]
        public string sport_texture_filename {
            get {
                // An empty sport gives no texture and does not query the store.
                if (sport.Length == 0) {
                    return string.Empty;
                }
                Services.SportDataStore datastore = Xamarin.Forms.DependencyService.Get<Services.SportDataStore>();
                var sport_for_compet = datastore.GetSportByName(sport);
                if (sport_for_compet == null) {
                    System.Console.WriteLine("Cannot find sport_texture_filename (OneCompetition) for sport {0} since it was not found in database", sport);
                    return string.Empty;
                }
                return sport_for_compet.texture;
            }
        }

        [JsonIgnore]
        public OneSportConfiguration trial_sport_configuration {
            get {
                Services.SportDataStore datastore = Xamarin.Forms.DependencyService.Get<Services.SportDataStore>();
                // The store returns null for unknown names, as the texture getters check, so
                // callers must handle a null configuration.
                var sport_for_compet = datastore.GetSportByName(sport);
                return sport_for_compet;
            }
        }
    }


    public class OneUserInfo {
        public OneUserInfo() {
        }

        public string gender { get; set; } = string.Empty;
        public string nickname { get; set; } = string.Empty;

        public int xp { get; set; } = 0;


        [JsonIgnore]
        public int current_level => Helpers.XpHelper.GetLevelForXp(xp);

        /// <summary>
        /// The medal image number is one above the level, so level 0 maps to Medal1.png and level 3
        /// to Medal4.png.
        /// </summary>
        [JsonIgnore]
        public string level_texture => string.Format("Medal{0}.png", current_level + 1);

    }

    /// <summary>
    /// Key names for entries in a session's customProperties; SessionDetailViewModel reads CompetId
    /// to decide whether a session belongs to a competition.
    /// </summary>
    public class SessionCustomProperties {
        public const string CompetId = "CompetId";
        public const string TrialId = "TrialId";
    }

    public static class TrialCustomProperties {
        // trial custom properties
        public static readonly string TrialNameProperty;
        public static readonly string CompetitionNameProperty;

        // strings that can be used as property name to be hidden
        public static readonly HashSet<string> SpecialProperties;

        /// <summary>
        /// Dictionary.Add throws when a key already exists, so the names cannot be added twice to
        /// the same trial, and the trial's properties must not be null.
        /// </summary>
        public static void AddCustomPropertiesToTrial(OneTrial parTrial, OneCompetition parCompetition) {
            parTrial.properties.Add(TrialNameProperty, parTrial.trial_name);
            parTrial.properties.Add(CompetitionNameProperty, parCompetition.name);
        }

        /// <summary>
        /// The static constructor sets both names before building SpecialProperties, so the set
        /// holds both keys by the time any member is used.
        /// </summary>
        static TrialCustomProperties() {
            TrialNameProperty = "TrialName";
            CompetitionNameProperty = "CompetitionName";

            SpecialProperties = new HashSet<string>();
            SpecialProperties.Add(TrialNameProperty);
            SpecialProperties.Add(CompetitionNameProperty);
        }

    }


    // Handling competition and children for competitions and trials
    public class OneCompetition {
        public string _id { get; set; } = string.Empty;
        public string name { get; set; } = string.Empty;
        public string url_official { get; set; } = string.Empty;
        public string url_engagement { get; set; } = string.Empty;
        public string address_town { get; set; } = string.Empty;
        public string address_county { get; set; } = string.Empty;
        public List<float> address_pos { get; set; }
        public DateTime day_start { get; set; } = DateTime.MinValue;
        public DateTime day_end { get; set; } = DateTime.MinValue;
        public string last_contributor { get; set; } = string.Empty;

        public List<OneTrial> trials { get; set; }

        /// <summary>
        /// Serialising this competition and reading the JSON back as a summary copies each property
        /// with a matching name (_id, name, day_start, address_town, address_county) and drops the
        /// rest.
        /// </summary>
        public OneCompetitionSummary CreateSummary() {
            var serialized_string = Newtonsoft.Json.JsonConvert.SerializeObject(this);
            OneCompetitionSummary o = null;
            try {
                o = Newtonsoft.Json.JsonConvert.DeserializeObject<OneCompetitionSummary>(serialized_string);
            } catch {
                System.Console.WriteLine(string.Format("OneCompetition::CreateSummary failed to deserialize compet with id {0}", _id));
            }

            if (o != null) {
                // Only the first trial's sport is kept; with no trials the summary gets an empty
                // sport and therefore no texture.
                o.one_sport = trials.Count > 0 ? trials[0].sport : string.Empty;
            }

            return o;
        }

        [JsonIgnore]
        public string sport_texture_filename {
            get {
                if (trials.Count == 0) {
                    return string.Empty;
                }
                // Trials are tried in order and the first non-empty texture wins, so a first trial
                // with an unknown sport is skipped in favour of a later one whose sport is known.
                for (int i = 0; i < trials.Count; ++i) {
                    string tex_name = trials[i].sport_texture_filename;
                    if (tex_name.Length != 0) {
                        return tex_name;
                    }
                }
                return string.Empty;
            }
        }
    }
}
