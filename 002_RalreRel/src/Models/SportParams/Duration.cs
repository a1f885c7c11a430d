using CallaDex;
using RalreRel.Models.SportParams;
using RalreRel.Views.SportParams;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RalreRel.Models.SportParams
{
    /// <summary>
    /// Duration stored as whole milliseconds in an int, which caps it at about 24.8 days.
    /// </summary>
    public class Duration : ISportParameter
    {
        /* duration in Millisecond - why not TimeSpan, not usable in SQLite */
        public const string ParameterName = "Duration";

        public int Value
        {
            get;
            private set;
        }


        public Duration()
            : base()
        {
            /* set the default value */
            Value = 0;
        }


        public Duration(int parValue)
            :base()
        {
            /* set the default value */
            Value = parValue;
        }


        /* Retrieve the parameter name */
        public override string GetParameterName()
        {
            return ParameterName;
        }


        /* Obtain a string to export the parameter content */
        public override string GetParameterToExportData()
        {
            // Uses the current culture while import parses with the invariant culture; plain
            // integers read back the same.
            return Value.ToString();
        }


        /* Retrieve the parameter data from which export has been done before */
        public override void SetSessionParameterFromExportedData(string parValue)
        {
            // Throws on null, empty or non-integer text.
            Value = int.Parse(parValue, CultureInfo.InvariantCulture.NumberFormat);
        }


        /* Extract a timespan from the current value in Milliseconds */
        private void ExtractTimeSpan(out TimeSpan outTimeSpan)
        {
            // Splits the milliseconds into day, hour, minute, second and ms parts. Example:
            // 3,723,500 gives 0 d, 1 h, 2 min, 3 s, 500 ms.
            int lMilliseconds = Value % 1000;
            int lSeconds = Value / 1000;
            int lMinutes = lSeconds / 60;
            lSeconds = lSeconds % 60;
            int lHours = lMinutes / 60;
            lMinutes = lMinutes % 60;
            int lDays = lHours / 24;
            lHours = lHours % 24;
            outTimeSpan = new TimeSpan(lDays, lHours, lMinutes, lSeconds, lMilliseconds);
        }


        /* Obtain the string to show on the UI (no graphical content) */
        public override string GetParameterFormatedForInterface()
        {
            /* create the string */
            TimeSpan lTimeSpan;
            ExtractTimeSpan(out lTimeSpan);

            // Seconds are dropped from display. Example: 26 h 5 min is shown as 26 hours, not as 1
            // day.
            if (lTimeSpan.Hours > 0 || lTimeSpan.Days > 0)
            {
                /* in case of more than 24hour, only done for info - nothing dynamic in formated string */
                return string.Format(Localisation.DurationWithHourFormated, (lTimeSpan.Days * 24) + lTimeSpan.Hours, lTimeSpan.Minutes);
            }

            // Under one hour only minutes are shown, so 45 s displays as 0 minutes.
            return string.Format(Localisation.DurationWithoutHourFormated, lTimeSpan.Minutes);
        }


        /* Helper function to decide if we can show this parameter in a session detail */
        public override bool CanShowParameterForSession()
        {
            return true;
        }


        /* Helper function to decide if we can show this parameter in a trial detail */
        public override bool CanShowParameterForTrial()
        {
            return Value > 0; /* > 0 by default */
        }


        /* Check if we can export this parameter as a filter for a trial query */
        public override bool IsValueValidToExportFilter()
        {
            return Value > 0;
        }


        /* Retrieve the name of the parameter - translated */
        public override string GetParameterNameTranslated()
        {
            return Localisation.DurationParam;
        }


        /* Create a view to show on an edit composite view */
        protected override View VirtualCreateViewToEditParam(int parSessionSectionId, string parFieldName)
        {
            TimeSpan lTimeSpan;
            ExtractTimeSpan(out lTimeSpan);
            RalreRel.Views.SportParams.OneSportParamTextView lView = new RalreRel.Views.SportParams.OneSportParamTextView(this, parFieldName,
                                                                       new DurationSportParameter(parSessionSectionId, Duration.ParameterName, lTimeSpan));
            return lView;
        }


        /* Fill the current instance from values edited by user in the view */
        public override void FillFromViewToEditParam(View parView)
        {
            OneSportParamTextView lOneView = parView as OneSportParamTextView;
            if (lOneView != null)
            {
                DurationSportParameter lFieldView = (DurationSportParameter)lOneView.GetFieldContentView();
                TimeSpan lTimeSpan = lFieldView.GetViewValue();
                Value = (lTimeSpan.Days * 24 * 3600 * 1000) + (lTimeSpan.Hours * 3600 * 1000) + (lTimeSpan.Minutes * 60 * 1000) + (lTimeSpan.Seconds * 1000) + lTimeSpan.Milliseconds;
            }
        }


        /* Update the view shown to edit the current instance*/
        public override void UpdateViewFromCurrentParamValue(View parView)
        {
            OneSportParamTextView lOneView = parView as OneSportParamTextView;
            if (lOneView != null)
            {
                /* create the string */
                TimeSpan lTimeSpan;
                ExtractTimeSpan(out lTimeSpan);

                DurationSportParameter lFieldView = (DurationSportParameter)lOneView.GetFieldContentView();
                lFieldView.SetViewValue(lTimeSpan);
            }
        }


        /* Get the name of the texture used for this parameter */
        public override string GetTextureName()
        {
            return "Time.png";
        }
    }
}
