using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RalreRel.Services.Notifications
{
    /// <summary>
    /// Represents a scheduled or active alert for the user; OldNotification is the previous
    /// shape, with a nullable Id.
    /// </summary>
    public class Notification
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public string Sound { get; set; }

        public string Message { get; set; }

        public bool Vibrate { get; set; }

        /// <summary>
        /// The date of the scheduled event; null for an alert shown at once.
        /// </summary>
        public DateTime? Date { get; set; }

        public IDictionary<string, string> Metadata { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Returns the scheduled date if set or the current local time
        /// </summary>
        [JsonIgnore]
        public DateTime SendTime => this.Date ?? DateTime.Now;
    }
}
