/*
 * A Speed sport parameter holding a float that is exported with the invariant culture, shown
 * through a localised format and edited through a dedicated speed entry. AutoUpdateValueIFN
 * recomputes the displayed speed in km/h when the distance or duration of the same session
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CallaDex;
using RalreRel.Views.SportParams;
using Xamarin.Forms;

namespace RalreRel.Models.SportParams
{
    public class Speed : ISportParameter
    {
        public const string ParameterName = "Speed";

        public float Value { get; private set; }

        public Speed()
        {
            Value = 0.0f;
        }

        public Speed(float parValue)
        {
            Value = parValue;
        }

        public override string GetParameterName()
        {
            return ParameterName;
        }

        public override string GetParameterToExportData()
        {
            // The invariant culture keeps the decimal point, so 12.5 exports as "12.5" on any
            // device, and SetSessionParameterFromExportedData reads it back unchanged.
            return Value.ToString(CultureInfo.InvariantCulture);
        }

        public override void SetSessionParameterFromExportedData(string parValue)
        {
            Value = float.Parse(parValue, CultureInfo.InvariantCulture);
        }

        public override string GetParameterFormatedForInterface()
        {
            return String.Format(Localisation.SpeedFormated, Value);
        }

        public override bool CanShowParameterForSession()
        {
            return true;
        }

        public override bool CanShowParameterForTrial()
        {
            // Trials show speed only when it is positive, while sessions always show it.
            return Value > 0.0;
        }

        public override bool IsValueValidToExportFilter()
        {
            return false;
        }

        public override string GetParameterNameTranslated()
        {
            return Localisation.SpeedParam;
        }

        protected override View VirtualCreateViewToEditParam(int parSessionSectionId, string parFieldName)
        {
            // The label uses parFieldName; the entry itself is keyed by parSessionSectionId and
            // the constant name.
            OneSportParamTextView ret = new OneSportParamTextView(this, parFieldName, new SpeedSportParameter(parSessionSectionId, ParameterName, Value));
            return ret;
        }

        public override void FillFromViewToEditParam(View parView)
        {
            if (parView is OneSportParamTextView sportParamView)
            {
                SpeedSportParameter speedParamView = (SpeedSportParameter)sportParamView.GetFieldContentView();
                // Assumes the content is the SpeedSportParameter created above; any other content
                // type makes the cast throw InvalidCastException.
                Value = speedParamView.GetViewValue();
            }
        }

        public override void UpdateViewFromCurrentParamValue(View parView)
        {
            if (parView is OneSportParamTextView sportParamView)
            {
                SpeedSportParameter speedParamView = (SpeedSportParameter)sportParamView.GetFieldContentView();
                speedParamView.SetViewValue(Value);
            }
        }

        public override string GetTextureName()
        {
            return "Speed.png";
        }

        public override void AutoUpdateValueIFN(string parSportParameterUpdated, IOneSportParamView parView, Dictionary<string, string> parAllSportPropertiesValues)
        {
            // Only distance or duration updates trigger a recalculation; any other parameter name
            // leaves the view untouched.
            if (parSportParameterUpdated == Distance.ParameterName || parSportParameterUpdated == Duration.ParameterName)
            {
                OneSportParamTextView sportParamView = parView as OneSportParamTextView;

                if (sportParamView != null)
                {
                    string distanceInKmString = String.Empty;
                    string durationInMsString = String.Empty;
                    bool hasDistanceAndDuration = parAllSportPropertiesValues.TryGetValue(Distance.ParameterName, out distanceInKmString);
                    hasDistanceAndDuration = hasDistanceAndDuration && parAllSportPropertiesValues.TryGetValue(Duration.ParameterName, out durationInMsString);
                    // Both values must exist and be non-empty; otherwise the view keeps its
                    // current speed.
                    if (hasDistanceAndDuration && distanceInKmString.Length > 0 && durationInMsString.Length > 0)
                    {
                        float distanceInKm = float.Parse(distanceInKmString, CultureInfo.InvariantCulture);
                        // Distance is read as an invariant-culture float in km and duration as an
                        // integer count of milliseconds.
                        int durationInMS = Int32.Parse(durationInMsString);

                        // A zero or negative duration is skipped, which also avoids a division by
                        // zero.
                        if (durationInMS > 0)
                        {
                            // Milliseconds become hours: 1,800,000 / 3,600,000 = 0.5 h, so 5 km
                            // gives 5 / 0.5 = 10 km/h.
                            float durationInHs = (float)(durationInMS / (1000.0 * 60.0 * 60.0));
                            float speedInKmH = distanceInKm / durationInHs;

                            SpeedSportParameter speedParamView = (SpeedSportParameter)sportParamView.GetFieldContentView();
                            // Only the view is updated; Value changes when FillFromViewToEditParam
                            // later reads the view back.
                            speedParamView.SetValue(speedInKmH);
                        }
                    }
                }
            }
        }
    }
}
