/*
 * Holds one sport's configuration as read from JSON: its name, texture, translation token, the
 * parameter lists for training and competition sessions, and named formatters that other code
 * selects by key.
 */
using CallaDex;
using RalreRel.Helpers;
using RalreRel.Services;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Dynamic;
using System.Text;

namespace RalreRel.Models {
    // SPORT CONFIG DEFINITIONS
    public class OneSportConfiguration {
        public class OneSportConfigurationFormatter {
            public string token_format;
            public List<string> format_parameters;
        }

        public string name { get; set; }

        public string texture {
            get; set;
        }

        public string token_translation { get; set; }
        /// <summary>
        /// The translation is looked up in the localisation resources by the stored token on every
        /// read.
        /// </summary>
        [JsonIgnoreAttribute]
        public string sport_name_translated => Localisation.ResourceManager.GetString(token_translation);

        public List<string> training_session_params;
        public List<string> training_default_session_params;

        public List<string> compet_session_params;
        public List<string> compet_default_session_params;

        /// <summary>
        /// Returns the same list instance as compet_default_session_params, so changes made through
        /// either name are shared.
        /// </summary>
        [JsonIgnoreAttribute]
        public List<string> compet_default_filter_params => compet_default_session_params;

        // configuration for competitions events
        public List<string> compet_trial_description_params;
        public Dictionary<string, OneSportConfigurationFormatter> sport_formatters;
    }
}
