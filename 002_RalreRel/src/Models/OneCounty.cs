/*
 * Describes a county returned by location search and builds its suggestion text and colour.
 */
using CallaDex;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace RalreRel.Models {
    public class OneCounty {

        public OneCounty() {
        }

        public string county_name { get; set; } = string.Empty;
        public string country { get; set; } = string.Empty;
        public string county { get; set; } = string.Empty;
        [JsonIgnore]
        public string formated_for_suggestions {
            get {
                // With neither country nor county the bare name is shown; a county selects the
                // county format with name, country and county, otherwise the country format with
                // name and country is used.
                if (country.Length == 0 && county.Length == 0) {
                    return county_name;
                } else if (county.Length != 0) {
                    string format_string = Localisation.LocationWithCountyFormated;
                    return string.Format(format_string, county_name, country, county);
                } else {
                    return string.Format(Localisation.LocationWithCountryFormated, county_name, country);
                }
            }
        }

        public Color color_for_suggestions => (Color)Application.Current.Resources["CountyTextColor"];
    }
}
