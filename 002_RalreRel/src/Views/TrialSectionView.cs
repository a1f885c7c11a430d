using System;
using System.Collections.Generic;
using CallaDex;
using RalreRel.Helpers;
using RalreRel.Models;
using RalreRel.Models.SportParams;
using RalreRel.Views.SportParams;

namespace RalreRel.Views
{
    /// <summary>
    /// This view shows a section for the sport's trial creation or modification.
    /// </summary>
    public class TrialSectionView:SessionSectionView
    {
        #region Fields & properties

        /// <summary>
        /// A sport param for the start date.
        /// </summary>
        private DateAndHourParameter StartDateParameter;

        /// <summary>
        /// A sport param for the trial name.
        /// </summary>
        private EntrySportParameter TrialNameParameter;

        public OneSportConfiguration Sport { get; private set; }

        private OneTrial TrialToEdit{ get; set; }
        #endregion
        #region Initialisation
        /// <summary>
        /// Creation form: the name starts empty and every trial description parameter of the sport
        /// gets a default field.
        /// </summary>
        public TrialSectionView(OneSportConfiguration parSportConfiguration, DateTime parStartHour) :
                   base()
        {
            Sport = parSportConfiguration;
            // Fills the base list that the loop below turns into fields, so it must run before
            // that loop.
            SportGenericPropertiesHelper.GenerateDefaultParamsFromProperties(parSportConfiguration.compet_trial_description_params, out AllowedSportParamsForEditMode);
            var sportNameLabel = new LabelSportParameter(Sport.sport_name_translated);

            var sportNameView = new OneSportParamTextView(Localisation.SportParameterName, sportNameLabel);

            AddSportParamView(sportNameView);

            TrialNameParameter = new EntrySportParameter(SectionId, string.Empty, string.Empty, false);
            var trialNameView = new OneSportParamTextView(Localisation.TrialNameParam, TrialNameParameter);

            AddSportParamView(trialNameView);

            StartDateParameter = new DateAndHourParameter(SectionId, string.Empty, parStartHour, DateAndHourTimeConstraint.FutureDate);
            var startDateView = new OneSportParamTextView(Localisation.SessionDate, StartDateParameter);

            AddSportParamView(startDateView);


            foreach (var onePropertyFld in AllowedSportParamsForEditMode)
            {
                AddSportFieldFromSportParameter(onePropertyFld);
            }

        }

        /// <summary>
        /// Edit form: fields start from the trial's stored name, start hour and properties.
        /// </summary>
        public TrialSectionView(OneTrial parTrial) :
           base()
        {
            TrialToEdit = parTrial;
            Sport = parTrial.trial_sport_configuration;
            var sportNameLabel = new LabelSportParameter(Sport.sport_name_translated);

            var sportNameView = new OneSportParamTextView(Localisation.SportParameterName, sportNameLabel);

            AddSportParamView(sportNameView);

            TrialNameParameter = new EntrySportParameter(SectionId, string.Empty, parTrial.trial_name, false);
            var trialNameView = new OneSportParamTextView(Localisation.TrialNameParam, TrialNameParameter);

            AddSportParamView(trialNameView);

            // A missing start hour falls back to now, so an edited trial with no stored hour opens
            // on the current time rather than a fixed date. The stored hour is in UTC, the field
            // shows and gives back local time.
            StartDateParameter = new DateAndHourParameter(SectionId, string.Empty, parTrial.trial_start_hour?.ToLocalTime() ?? DateTime.Now, DateAndHourTimeConstraint.FutureDate);
            var startDateView = new OneSportParamTextView(Localisation.SessionDate, StartDateParameter);

            AddSportParamView(startDateView);

            // predefined parameters to add
            List<ISportParameter> AllParams;
            // Stored properties are turned into fields first, keeping their saved values; the
            // special trial properties are passed separately to this conversion.
            SportGenericPropertiesHelper.GenerateParamsFromProperties(parTrial.properties, TrialCustomProperties.SpecialProperties, out AllParams);
            foreach (var onePropertyFld in AllParams)
            {
                AddSportFieldFromSportParameter(onePropertyFld);
            }

            // sport predefined params not in current entry's properties
            var sportSpecificParams = new List<string>();
            foreach (var paramName in Sport.compet_trial_description_params)
            {
                if (!parTrial.properties.ContainsKey(paramName))
                {
                    sportSpecificParams.Add(paramName);
                }
            }
            SportGenericPropertiesHelper.GenerateDefaultParamsFromProperties(sportSpecificParams, out List<ISportParameter> SpecificSportParams);
            foreach (var onePropertyFld in SpecificSportParams)
            {
                AddSportFieldFromSportParameter(onePropertyFld);
            }

        }

        #endregion

        #region Management


        /// <summary>
        /// Method to get the start hour for the trial.
        /// </summary>
        /// <returns>The start hour in the dat section.</returns>
        public DateTime GetTrialStartHour()
        {
            // Reads the value currently shown in the date field, not the one given at
            // construction.
            return this.StartDateParameter.GetDateTime();
        }

        public void FillTrial(OneTrial parTrial)
        {
            // Only the edit constructor sets TrialToEdit, so a trial built from the creation form
            // keeps whatever _id it already had.
            if (TrialToEdit != null)
            {
                // s'il ne s'agit pas d'une création
                parTrial._id = TrialToEdit._id;
            }
            parTrial.sport = Sport.name;
            parTrial.trial_name = TrialNameParameter.GetViewValue();
            parTrial.trial_start_hour = this.StartDateParameter.GetDateTime();
            // Runs after the fixed fields are written; the extra sport fields go into the trial's
            // properties through the base section.
            FillSectionProperties(parTrial);
        }

        #endregion

    }
}
