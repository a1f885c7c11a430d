/*
 * Describes a town with its country, county and position, building suggestion text and a colour
 * taken from app resources.
 */
using CallaDex;
using Newtonsoft.Json;
using System.Collections.Generic;
using Xamarin.Forms;

namespace RalreRel.Models {
    public class OneTown {

        public OneTown() {
        }

        public string town { get; set; } = string.Empty;
        public string country { get; set; } = string.Empty;
        public string county { get; set; } = string.Empty;
        public List<float> pos { get; set; }
        [JsonIgnore]
        public string formated_for_suggestions {
            get {
                // The three cases mirror OneCounty: the bare name, then the county format with
                // town, country and county, otherwise the country format with town and country.
                if (country.Length == 0 && county.Length == 0) {
                    return town;
                } else if (county.Length != 0) {
                    string format_string = Localisation.LocationWithCountyFormated;
                    return string.Format(format_string, town, country, county);
                } else {
                    return string.Format(Localisation.LocationWithCountryFormated, town, country);
                }
            }
        }

        public Color color_for_suggestions => (Color)Application.Current.Resources["StandardTextColor"];

        /// <summary>
        /// ToString gives the bare town name, so a town shown as plain text displays just that
        /// name.
        /// </summary>
        public override string ToString() {
            return town;
        }
    }
}
