using Newtonsoft.Json;
using System;
using System.Collections.Generic;


namespace RalreRel.Services.Notifications
{
    /// <summary>
    /// Represents a scheduled or active alert for the user
    /// </summary>
    public class OldNotification
    {
        /// <summary>
        /// The default title that will show up in the notification area or in the alerts
        /// </summary>
        public static string DefaultTitle { get; set; }

        /// <summary>
        /// The default sound of the notification that will trigger, if null, then the
        /// default will be used
        /// </summary>
        public static string DefaultSound { get; set; }

        /// <summary>
        /// Title and Sound copy DefaultTitle and DefaultSound as they stand when the object is
        /// built; changing a default later leaves existing objects unchanged.
        /// </summary>
        public OldNotification()
        {

        }

        /// <summary>
        /// The id of the notification
        /// </summary>
        public int? Id { get; set; }

        /// <summary>
        /// The title of the alert
        /// </summary>
        public string Title { get; set; } = DefaultTitle;

        /// <summary>
        /// The sound of the notification that will trigger, if null, then the
        /// default will be used
        /// </summary>
        public string Sound { get; set; } = DefaultSound;

        /// <summary>
        /// The body of the message
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// If the alert should vibrate if possible
        /// </summary>
        public bool Vibrate { get; set; }

        /// <summary>
        /// The timespan in which the alert will show
        /// </summary>
        [JsonIgnore]
        public TimeSpan When
        {
            // Write-only: only the resulting Date is kept and serialized, never the span itself.
            set
            {
                // Local time, so Date is local too, and the span counts from the moment of
                // assignment, not from sending.
                var today = DateTime.Now;

                // A 30-minute span assigned at 10:00 gives a Date of 10:30.
                this.Date = today.Add(value);
            }
        }

        /// <summary>
        /// The date the of the scheduled event
        /// </summary>
        public DateTime? Date { get; set; }

        /// <summary>
        /// Additional meta data in a Key vs Value pair
        /// </summary>
        public IDictionary<string, string> Metadata { get; set; } = new Dictionary<string, string>();


        /// <summary>
        /// If the notification has been scheduled or not
        /// </summary>
        [JsonIgnore]
        public bool IsScheduled => this.Date != null;


        /// <summary>
        /// Returns the scheduled date if set or the current local time
        /// </summary>
        [JsonIgnore]
        public DateTime SendTime => this.Date ?? DateTime.Now;
    }
}
