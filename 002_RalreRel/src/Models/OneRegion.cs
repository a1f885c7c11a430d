/*
 * Describes a region and the counties it contains, with suggestion text and a colour taken from
 * app resources.
 */
using CallaDex;
using Newtonsoft.Json;
using System.Collections.Generic;
using Xamarin.Forms;

namespace RalreRel.Models {
    public class OneRegion {
        public string region_name { get; set; } = string.Empty;
        public string country { get; set; } = string.Empty;


        public List<string> counties { get; set; }

        [JsonIgnore]
        public string formated_for_suggestions {
            get {
                // If either the name or the country is empty only the region name is shown, so a
                // nameless region gives an empty string.
                if (region_name.Length == 0 || country.Length == 0) {
                    return region_name;
                } else {
                    return string.Format(Localisation.LocationWithCountryFormated, region_name, country);
                }
            }
        }

        public Color color_for_suggestions => (Color)Application.Current.Resources["RegionTextColor"];
    }
}
