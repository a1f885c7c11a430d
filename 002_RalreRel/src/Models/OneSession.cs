using CallaDex;
using RalreRel.Helpers;
using RalreRel.Services;
using RalreRel.ViewModels;
using LiteDB;
using Xamarin.Forms;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RalreRel.Models {

    public class OneSession {
        public ObjectId _id { get; set; }

        // id of the event in calendar
        public long calendarEventId { get; set; } = -1;

        // title
        public string title { get; set; } = string.Empty;

        // description of the event
        public string description { get; set; } = string.Empty;

        // location
        public string location { get; set; } = string.Empty;

        // comment
        public string comment { get; set; } = string.Empty;

        // the type of session (i.e compet)
        public SessionType session_type { get; set; }

        // the sport
        public string sport { get; set; } = string.Empty;

        // begin date of the event
        public DateTime date { get; set; }

        [JsonIgnore]
        public string date_formated_month_and_day {
            get {
                // date has no default, so an unset session shows DateTime's default day and month.
                string month_translated = LocalisationHelper.LocaliseMonth(date.Month);
                string formated_string = string.Format(Localisation.MonthDaySessionFormated, date.Day, month_translated);
                return formated_string;
            }
        }

        // edition of the session contains one or several sections (i.e. for a competition, this could be the trial description)
        public List<OneSessionSection> sections { get; set; } = new List<OneSessionSection>();

        // custom properties are directly serialized
        public Dictionary<string, string> customProperties { get; set; } = new Dictionary<string, string>();

        [JsonIgnore]
        public string sport_texture_filename {
            get {
                // Throws if sport is null; an unknown sport logs and returns an empty icon name.
                if (sport.Length == 0) {
                    return string.Empty;
                }
                SportDataStore datastore = DependencyService.Get<SportDataStore>();
                var sport_for_compet = datastore.GetSportByName(sport);
                if (sport_for_compet == null) {
                    Console.WriteLine("Cannot find sport_texture_filename (OneSession) for sport {0} since it was not found in database", sport);
                    return string.Empty;
                }
                return sport_for_compet.texture;
            }
        }
    }
}
