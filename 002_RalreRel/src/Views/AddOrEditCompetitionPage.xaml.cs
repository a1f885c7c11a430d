/*
 * Builds an add-or-edit form for a competition, assembles a OneCompetition from it and sends it
 * through the view model as an add or an update request. The form has one common section (name,
 * town, official URL, engagement URL) and a list of trial sections. In edit mode, name and town
 * are shown as read-only labels, their parameter fields are null and existing trials are
 * prefilled. Section signals are bound in OnAppearing and unbound in OnDisappearing, while trials
 * added later from the sport popup are bound as they are created. After a successful request,
 * custom properties are attached to each trial, a popup may be shown, and a new competition's
 * detail page is inserted before this page, which is then popped.
 */
using System;
using System.Collections.Generic;
using System.Net;

using Newtonsoft.Json;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;

using CallaDex;

using RalreRel.ViewModels;
using RalreRel.Models;
using RalreRel.Helpers;

namespace RalreRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddOrEditCompetitionPage : ContentPageWithNetworkConnection, IHintContainerHolder
    {
        /// <summary>
        /// Also the BindingContext; its IsEditingCompetition flag chooses between the add and edit
        /// paths, and it sends the requests.
        /// </summary>
        AddOrEditCompetitionViewModel ViewModel;
        
        /// <summary>
        /// Null in edit mode; it is read only in the add branch of
        /// ButtonValidateCompetition_Clicked.
        /// </summary>
        Views.SportParams.EntrySportParameter NameParameters;
        /// <summary>
        /// Null in edit mode; in add mode its SelectedTown supplies the town, position and county
        /// of the new competition.
        /// </summary>
        Views.SportParams.TownSelectorParameter TownParameters;
        Views.SportParams.EntrySportParameter OfficalUrlParameters;
        Views.SportParams.EntrySportParameter EngagementUrlParameters;

        public WeakReference HintContainer { get; set; }

        public AddOrEditCompetitionPage()
        {
            // The view model is assigned before InitializeComponent, so the XAML's bindings
            // already have it as their source when they are created.
            BindingContext = ViewModel = new AddOrEditCompetitionViewModel();
            InitializeComponent();

            // Every parameter below is given this section's SectionId, which ties it to this
            // common section.
            SessionSectionView commonSection = new SessionSectionView();

            // The name starts empty; the two URL parameters below are built the same way except
            // that their last flag is true.
            NameParameters = new Views.SportParams.EntrySportParameter(commonSection.SectionId, string.Empty, string.Empty, false);
            SportParams.OneSportParamTextView nameView = new SportParams.OneSportParamTextView(Localisation.CompetitionName, NameParameters);
            commonSection.AddSportParamView(nameView);

            TownParameters = new Views.SportParams.TownSelectorParameter(commonSection.SectionId, string.Empty);
            SportParams.OneSportParamTextView townView = new SportParams.OneSportParamTextView(Localisation.LocationParam, TownParameters);
            commonSection.AddSportParamView(townView);

            OfficalUrlParameters = new Views.SportParams.EntrySportParameter(commonSection.SectionId, string.Empty, string.Empty, true);
            SportParams.OneSportParamTextView officialUrlView = new SportParams.OneSportParamTextView(Localisation.OfficialUrlParam, OfficalUrlParameters);
            commonSection.AddSportParamView(officialUrlView);

            EngagementUrlParameters = new Views.SportParams.EntrySportParameter(commonSection.SectionId, string.Empty, string.Empty, true);
            SportParams.OneSportParamTextView engagementUrlView = new SportParams.OneSportParamTextView(Localisation.EngagementUrlParam, EngagementUrlParameters);
            commonSection.AddSportParamView(engagementUrlView);
            
            // The common section goes in the common list, and ValidateAllFields expects every
            // child of that list to be a SessionSectionView.
            CompetitionDetailCommonSectionListView.Children.Add(commonSection);
        }

        /// <summary>
        /// Edit mode: name and town become fixed labels, the URLs stay editable and are prefilled,
        /// and one trial view is built for each existing trial.
        /// </summary>
        public AddOrEditCompetitionPage(OneCompetition parCompetition)
        {
            BindingContext = ViewModel = new AddOrEditCompetitionViewModel(parCompetition);
            InitializeComponent();

            SessionSectionView commonSection = new SessionSectionView();
            
            // Left null because name and town can't change here; the validate handler reads them
            // only when not editing.
            NameParameters = null;
            Views.SportParams.LabelSportParameter nameSportView = new Views.SportParams.LabelSportParameter(parCompetition.name);
            SportParams.OneSportParamTextView nameView = new SportParams.OneSportParamTextView(Localisation.CompetitionName, nameSportView);
            commonSection.AddSportParamView(nameView);

            TownParameters = null;
            Views.SportParams.LabelSportParameter townSportView = new Views.SportParams.LabelSportParameter(parCompetition.address_town);
            SportParams.OneSportParamTextView townView = new SportParams.OneSportParamTextView(Localisation.LocationParam, townSportView);
            commonSection.AddSportParamView(townView);

            OfficalUrlParameters = new Views.SportParams.EntrySportParameter(commonSection.SectionId, string.Empty, parCompetition.url_official, true);
            SportParams.OneSportParamTextView officialUrlView = new SportParams.OneSportParamTextView(Localisation.OfficialUrlParam, OfficalUrlParameters);
            commonSection.AddSportParamView(officialUrlView);

            EngagementUrlParameters = new Views.SportParams.EntrySportParameter(commonSection.SectionId, string.Empty, parCompetition.url_engagement, true);
            SportParams.OneSportParamTextView engagementUrlView = new SportParams.OneSportParamTextView(Localisation.EngagementUrlParam, EngagementUrlParameters);
            commonSection.AddSportParamView(engagementUrlView);

            CompetitionDetailCommonSectionListView.Children.Add(commonSection);

            // Existing trials fill the custom list in their stored order, and that order is kept
            // when trials are rebuilt on validation.
            foreach(OneTrial trial in parCompetition.trials)
            {
                TrialSectionView trialView = new TrialSectionView(trial);
                CompetitionDetailCustomSectionListView.Children.Add(trialView);
            }
        }

        /// <summary>
        /// Only children that are SessionSectionView get BindSignals called; any other view in the
        /// list is skipped.
        /// </summary>
        void BindAllSignalsForViews(IList<View> parViews)
        {
            foreach (View sectionView in parViews)
            {
                if(sectionView is SessionSectionView sessionPropertiesViews)
                {
                    sessionPropertiesViews.BindSignals();
                }
            }
        }

        void UnbindAllSignalsForViews(IList<View> parViews)
        {
            foreach (View sectionView in parViews)
            {
                if (sectionView is SessionSectionView sessionPropertiesViews)
                {
                    sessionPropertiesViews.UnbindSignals();
                }
            }
        }

        /// <summary>
        /// Signals are bound each time the page appears and unbound when it disappears, so every
        /// appearance is paired with one unbind.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            BindAllSignalsForViews(CompetitionDetailCommonSectionListView.Children);
            BindAllSignalsForViews(CompetitionDetailCustomSectionListView.Children);
        }

        protected override void OnDisappearing()
        {
            // Unbinds the lists in the reverse order from OnAppearing.
            UnbindAllSignalsForViews(CompetitionDetailCustomSectionListView.Children);
            UnbindAllSignalsForViews(CompetitionDetailCommonSectionListView.Children);
            base.OnDisappearing();
        }

        async void ButtonAddTrial_Clicked(object parSender, EventArgs parArgs)
        {
            // The Disappearing handler is attached before the push, so the chosen sport is read
            // once the popup closes.
            ChooseOneSportPopUp popupAddTrial = new ChooseOneSportPopUp(Localisation.ChooseSessionSport);
            popupAddTrial.Disappearing += OnSelectSportPopUpDisappearing;
            await PopupNavigation.Instance.PushAsync(popupAddTrial);
        }

        void OnSelectSportPopUpDisappearing(object parSender, EventArgs parArgs)
        {
            ChooseOneSportPopUp popupAddTrial = parSender as ChooseOneSportPopUp;
            // Detached at once, so a given popup triggers this handler only one time.
            popupAddTrial.Disappearing -= OnSelectSportPopUpDisappearing;
            
            OneSportConfiguration chosenSport = popupAddTrial.GetSelectedSport();
            // A null selection adds no trial.
            if(chosenSport != null)
            {
                // The start is the later of now and the last trial's start. Example: at 10:00 with
                // a last trial at 14:00 the new trial starts at 14:00; if the last trial is at
                // 09:00 it starts at 10:00.
                DateTime startTrialHour = DateTime.Now;
                if(CompetitionDetailCustomSectionListView.Children.Count != 0)
                {
                    // This cast assumes every child of the custom list is a TrialSectionView.
                    TrialSectionView lastView = (TrialSectionView)CompetitionDetailCustomSectionListView.Children[CompetitionDetailCustomSectionListView.Children.Count - 1];
                    DateTime viewStartTime = lastView.GetTrialStartHour();
                    if(viewStartTime > startTrialHour)
                    {
                        startTrialHour = viewStartTime;
                    }
                }

                TrialSectionView newSection = new TrialSectionView(chosenSport, startTrialHour);
                CompetitionDetailCustomSectionListView.Children.Add(newSection);
                // Bound here because OnAppearing has already run for the views that existed
                // earlier.
                newSection.BindSignals();
            }
        }

        bool ValidateAllFields()
        {
            // The |= operator runs every section's validation even after one fails. Example:
            // results true, false, true set the flag to true, so the method returns false.
            bool wasOneValueInvalid = false;
            foreach (SessionSectionView commonOption in CompetitionDetailCommonSectionListView.Children)
            {
                wasOneValueInvalid |= !commonOption.ValidateSectionProperties();
            }

            foreach (TrialSectionView customOption in CompetitionDetailCustomSectionListView.Children)
            {
                wasOneValueInvalid |= !customOption.ValidateSectionProperties();
            }
            return !wasOneValueInvalid;
        }

        async void ButtonValidateCompetition_Clicked(object parSender, EventArgs parArgs)
        {
            // Field validation is checked before the trial count, so invalid fields are reported
            // first.
            if (!ValidateAllFields())
            {
                ErrorMessage.Text = Localisation.ErrorFieldsValueNotValid;
                return;
            }
            if(CompetitionDetailCustomSectionListView.Children.Count == 0)
            {
                ErrorMessage.Text = Localisation.ErrorNoTrialAdded;
                return;
            }
            ErrorMessage.Text = string.Empty;


            OneCompetition newCompetition;
            if (ViewModel.IsEditingCompetition)
            {
                // The JSON round trip gives a separate copy of the edited competition; its trials
                // are cleared because they are rebuilt from the views below.
                string serializeResult = JsonConvert.SerializeObject(ViewModel.CompetitionEdited);
                newCompetition = JsonConvert.DeserializeObject<OneCompetition>(serializeResult);
                newCompetition.trials.Clear();
            }
            else
            {
                // A new competition takes its name from the entry and its town, position and
                // county from the selected town.
                newCompetition = new OneCompetition()
                {
                    name = NameParameters.GetViewValue(),
                    address_town = TownParameters.SelectedTown.town,
                    address_pos = TownParameters.SelectedTown.pos,
                    address_county = TownParameters.SelectedTown.county,
                    trials = new List<OneTrial>()
                };
            }
            newCompetition.url_official = OfficalUrlParameters.GetViewValue();
            newCompetition.url_engagement = EngagementUrlParameters.GetViewValue();
            // These flags make the first trial seed day_start and day_end, overriding any values
            // copied from the edited competition.
            bool wasFirstStartHourSet = false;
            bool wasLastEndHourSet = false;

            foreach (TrialSectionView trialView in CompetitionDetailCustomSectionListView.Children)
            {
                OneTrial newTrial = new OneTrial();
                trialView.FillTrial(newTrial);
                newCompetition.trials.Add(newTrial); // Add in all case for index consistency

                // day_start and day_end both come from trial start hours. Example: trials at
                // 09:00, 14:00 and 11:00 give day_start 09:00 and day_end 14:00.
                if (!wasFirstStartHourSet || (newTrial.trial_start_hour < newCompetition.day_start))
                {
                    newCompetition.day_start = newTrial.trial_start_hour.Value;
                    wasFirstStartHourSet = true;
                }
                if(!wasLastEndHourSet || (newTrial.trial_start_hour > newCompetition.day_end))
                {
                    newCompetition.day_end = newTrial.trial_start_hour.Value;
                    wasLastEndHourSet = true;
                }
            }

            // The indicator shows and the button is disabled while the request runs; both are
            // restored once the awaited request returns.
            ActivityIndicatorIsRunning.IsVisible = true;
            ButtonValidateCompetition.IsEnabled = false;
            (HttpStatusCode, string) resultAddCompetitionAndCompetId = (HttpStatusCode.OK, string.Empty);
            if (ViewModel.IsEditingCompetition)
            {
                // Item1 of the result is the HTTP status and Item2 is a competition id, which is
                // used only when adding.
                resultAddCompetitionAndCompetId = await ViewModel.RequestUpdateCompetition(newCompetition);
            }
            else
            {
                resultAddCompetitionAndCompetId = await ViewModel.RequestAddCompetition(newCompetition);
            }
            ActivityIndicatorIsRunning.IsVisible = false;
            ButtonValidateCompetition.IsEnabled = true;

            if (HttpStatusCodeHelper.IsSuccessStatusCode(resultAddCompetitionAndCompetId.Item1))
            {
                // create a customProperties in each trial with all custom properties
                foreach(OneTrial trial in newCompetition.trials)
                {
                    // Custom properties are attached only after the server accepts the
                    // competition.
                    TrialCustomProperties.AddCustomPropertiesToTrial(trial, newCompetition);
                }

                // The popup built from local user info is shown only when a connection exists and
                // user info is found.
                if (ViewModel.IsConnected())
                {
                    OneUserInfo userInfos = await ViewModel.GetLocalUserInfos();
                    if (userInfos != null)
                    {
                        WinXpPopUp winXpPopUp = new WinXpPopUp(userInfos);
                        await PopupNavigation.Instance.PushAsync(winXpPopUp);
                    }
                }

                if (!ViewModel.IsEditingCompetition)
                {
                    // A new competition takes the id returned by the add request before its
                    // summary is created.
                    newCompetition._id = resultAddCompetitionAndCompetId.Item2;

                    OneCompetitionSummary newCompetitionSummary = newCompetition.CreateSummary();

                    // The detail page is inserted below this page, so popping this page lands on
                    // the new competition's details.
                    Navigation.InsertPageBefore(new CompetitionDetailPage(newCompetitionSummary), this);
                }

                await Navigation.PopAsync();
            }
            else
            {
                // On failure the page stays open and shows the translated status code.
                ErrorMessage.Text = HttpStatusCodeHelper.TranslateHttpResultCode(resultAddCompetitionAndCompetId.Item1);
            }
        }
    }
}
