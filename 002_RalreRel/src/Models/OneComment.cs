/*
 * Holds one comment with its author and message, plus a display string built from the stored post
 * date.
 */
using Newtonsoft.Json;
using System;

namespace RalreRel.Models {

    public class OneComment {
        public OneComment() {
        }

        public string _id { get; set; } = string.Empty;

        public OneUserInfo author { get; set; }

        public string message { get; set; } = string.Empty;

        public DateTime post_date { get; set; } = DateTime.MinValue;

        [JsonIgnore]
        public string post_date_converted_in_local_time {
            get {
                var dt = post_date;
                // The date is converted to the device time zone before formatting, and ToString
                // uses the current culture's date format.
                dt = dt.ToLocalTime();
                var formed_date = dt.ToString();
                return formed_date;
            }

        }
    }
}
