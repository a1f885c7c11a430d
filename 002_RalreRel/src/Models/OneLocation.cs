/*
 * Wraps one search result that may be a town, county or region and forwards display text and
 * colour to whichever is set.
 */
using Newtonsoft.Json;
using Xamarin.Forms;

namespace RalreRel.Models {

    public class OneLocation {

        public OneLocation() {
        }

        public OneTown town { get; set; }
        public OneCounty county { get; set; }
        public OneRegion region { get; set; }

        [JsonIgnore]
        public string location_formated_for_suggestions {
            get {
                // Town takes precedence, then county, then region; with all three null the result
                // is an empty string.
                if (town != null) {
                    return town.formated_for_suggestions;
                }
                if (county != null) {
                    return county.formated_for_suggestions;
                }
                if (region != null) {
                    return region.formated_for_suggestions;
                }
                return string.Empty;
            }
        }

        [JsonIgnore]
        public string location_formated_for_selection {
            get {
                // Selection uses the bare name of the chosen level, without the country or county
                // qualifiers of the suggestion text.
                if (town != null) {
                    return town.town;
                }
                if (county != null) {
                    return county.county_name;
                }
                if (region != null) {
                    return region.region_name;
                }
                return string.Empty;
            }
        }

        public Color color_for_suggestions {
            get {
                if (town != null) {
                    return town.color_for_suggestions;
                }
                if (county != null) {
                    return county.color_for_suggestions;
                }
                if (region != null) {
                    return region.color_for_suggestions;
                }
                // White is the fallback colour when the location holds none of the three levels.
                return Color.White;
            }
        }
    }

}
