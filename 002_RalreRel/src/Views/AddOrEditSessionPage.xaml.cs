/*
 * Lets the user create a new session or edit an existing one, built from one common section
 * (title, date, location, comment) and a stack of custom sections holding sport parameters. The
 * first constructor seeds a single custom section with the view model's default parameters and
 * hides the edit-validate button. The second rebuilds one custom section per stored section of the
 * session and hides the add button. Only the last custom section is subscribed to ContentChanged,
 * so the Add Section button follows that section's content; AddSectionView and RemoveSectionView
 * move this subscription as sections come and go. Saving validates every section, copies the
 * common fields and non-empty custom sections into a OneSession, awaits the view model request,
 * then pops the page.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RalreRel.Models;
using RalreRel.Models.SportParams;
using RalreRel.ViewModels;
using RalreRel.Views.SportParams;
using RalreRel.Helpers;

using static CallaDex.Localisation;

namespace RalreRel.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddOrEditSessionPage : ContentPage
	{
        // view model data
        AddOrEditSessionViewModel ViewModel;

        // session params
        List<ISportParameter> AllowedSportParams;

        // Session Common section params
        EntrySportParameter TitleParameters;
        /// <summary>
        /// The click handlers read these parameter objects and TitleParameters directly, through
        /// Text and GetDateTime, to fill the session's common fields.
        /// </summary>
        DateAndHourParameter DateParameters;
        EntrySportParameter LocationParameters;
        EntrySportParameter CommentParameters;

        /// <summary>
        /// Creation mode: the date widget starts at DateTime.Now, limited by parDateConstraint, and
        /// the text fields start empty.
        /// </summary>
        public AddOrEditSessionPage (OneSportConfiguration parSport, SessionType parSessionType, DateAndHourTimeConstraint parDateConstraint)
		{
            // create the view model
            this.BindingContext = ViewModel = new AddOrEditSessionViewModel(parSport, parSessionType);

            // init UI
            InitializeComponent ();

            // get the names of the parameters allowed to be used (all app parameters except reserved)
            AllowedSportParams = ViewModel.GetAllowedSportParams();

            // create the Section for Session Details
            var sessionTitleSection = new SessionSectionView();

            // create the edit widget for the session title
            TitleParameters = new EntrySportParameter(sessionTitleSection.SectionId, string.Empty, string.Empty, false);
            var viewSessionTitle = new OneSportParamTextView(SessionTitle, TitleParameters);
            sessionTitleSection.AddSportParamView(viewSessionTitle);

            DateParameters = new DateAndHourParameter(sessionTitleSection.SectionId, string.Empty, DateTime.Now, parDateConstraint);
            var viewSessionDate = new OneSportParamTextView(SessionDate, DateParameters);
            sessionTitleSection.AddSportParamView(viewSessionDate);

            LocationParameters = new EntrySportParameter(sessionTitleSection.SectionId, string.Empty, string.Empty, true);
            var viewSessionLocation = new OneSportParamTextView(LocationParam, LocationParameters);
            sessionTitleSection.AddSportParamView(viewSessionLocation);

            CommentParameters = new EntrySportParameter(sessionTitleSection.SectionId, string.Empty, string.Empty, true);
            var viewSessionComment = new OneSportParamTextView(CommentParam, CommentParameters);
            sessionTitleSection.AddSportParamView(viewSessionComment);
            // The common section lives in its own container. ValidateAllFields checks both
            // containers, but only the custom container is turned into OneSessionSection entries
            // on save.
            SessionDetailCommonSectionListView.Children.Add(sessionTitleSection);

            //create a new section with all the app parameters type as possible parameters to add
            var sectionView = new SessionSectionView(AllowedSportParams);
            // The section is registered before the defaults go in, so it is already the subscribed
            // last section while it is being filled.
            AddSectionView(sectionView);

            //add the default values
            List<ISportParameter> defaultSportParams = ViewModel.GetDefaultSportParamsFromAllowedSportParams(AllowedSportParams);

            // Every default parameter goes into this one custom section.
            foreach (ISportParameter sportParam in defaultSportParams)
            {
                sectionView.AddSportFieldFromSportParameter(sportParam);
            }

            // In creation mode only the add button stays visible; the edit constructor hides
            // ButtonAddSession instead.
            ButtonValidateEditSession.IsVisible = false;
        }
        /// <summary>
        /// Edit mode: the common fields are pre-filled from parSessionToEdit, and each of its
        /// stored sections is rebuilt as its own custom section view.
        /// </summary>
        public AddOrEditSessionPage(OneSession parSessionToEdit, DateAndHourTimeConstraint parDateConstraint)
        {
            // create the view model
            this.BindingContext = ViewModel = new AddOrEditSessionViewModel(parSessionToEdit);

            // init UI
            InitializeComponent();

            // get the names of the parameters allowed to be used (all app parameters except reserved)
            AllowedSportParams = ViewModel.GetAllowedSportParams();

            // create the Section for Session Details
            var sessionTitleSection = new SessionSectionView();

            // create the edit widget for the session title
            TitleParameters = new EntrySportParameter(sessionTitleSection.SectionId, string.Empty, parSessionToEdit.title, false);
            var viewSessionTitle = new OneSportParamTextView(SessionTitle, TitleParameters);
            sessionTitleSection.AddSportParamView(viewSessionTitle);

            DateParameters = new DateAndHourParameter(sessionTitleSection.SectionId, string.Empty, parSessionToEdit.date, parDateConstraint);
            var viewSessionDate = new OneSportParamTextView(SessionDate, DateParameters);
            sessionTitleSection.AddSportParamView(viewSessionDate);

            LocationParameters = new EntrySportParameter(sessionTitleSection.SectionId, string.Empty, parSessionToEdit.location, true);
            var viewSessionLocation = new OneSportParamTextView(LocationParam, LocationParameters);
            sessionTitleSection.AddSportParamView(viewSessionLocation);

            CommentParameters = new EntrySportParameter(sessionTitleSection.SectionId, string.Empty, parSessionToEdit.comment, true);
            var viewSessionComment = new OneSportParamTextView(CommentParam, CommentParameters);
            sessionTitleSection.AddSportParamView(viewSessionComment);
            SessionDetailCommonSectionListView.Children.Add(sessionTitleSection);

            // the session custom parameters
            foreach (OneSessionSection onSessionSection in parSessionToEdit.sections)
            {
                //create a new section with all the app parameters type as possible parameters to add
                var sectionView = new SessionSectionView(AllowedSportParams);
                // Each AddSectionView call moves the ContentChanged subscription to this section,
                // so after the loop only the last rebuilt section is subscribed. A session with no
                // sections gets no custom section at all.
                AddSectionView(sectionView);

                //add the section values
                SportGenericPropertiesHelper.GenerateParamsFromProperties(onSessionSection.properties, out List<ISportParameter> sessionSectionParams);

                // The stored properties are turned back into parameter objects. Each parameter
                // then builds its own edit view, tied to this section's id.
                if(sessionSectionParams.Count != 0)
                {
                    foreach(var sectionParam in sessionSectionParams)
                    {
                        var sectionParamView = sectionParam.CreateViewToEditParam(sectionView.SectionId);
                        sectionView.AddSportParamView( sectionParamView );
                    }
                }
            }

            ButtonAddSession.IsVisible = false;
        }
        /// <summary>
        /// Uses |= instead of returning early, so every section is still validated after an earlier
        /// one fails. Example: sections returning true, false, true give a flag of false, true,
        /// true, so the method returns false.
        /// </summary>
        private bool ValidateAllFields()
        {
            bool wasOneValueInvalid = false;

            // The foreach casts every child, so both containers must hold only SessionSectionView
            // instances, or the cast throws.
            foreach(SessionSectionView sectionView in SessionDetailCommonSectionListView.Children)
            {
                wasOneValueInvalid |= !sectionView.ValidateSectionProperties();
            }

            foreach (SessionSectionView sectionView in SessionDetailCustomSectionListView.Children)
            {
                wasOneValueInvalid |= !sectionView.ValidateSectionProperties();
            }

            return !wasOneValueInvalid;
        }

        async void ButtonAddSession_Clicked(object parSender, EventArgs parArgs)
        {
            // On failure the error text is shown and nothing is saved or popped; the page stays
            // open for correction.
            if (!ValidateAllFields()) {
                ErrorMessage.Text = ErrorFieldsValueNotValid;
                return;
            }
            else
            {
                ErrorMessage.Text = string.Empty;
            }

            //create first the session based on common fields
            string sessionTitle = TitleParameters.Text;
            DateTime sessionDate = DateParameters.GetDateTime();
            string sessionLocation = LocationParameters.Text;
            string sessionComment = CommentParameters.Text;

            // Both description and comment take the comment entry's text, and sport comes from the
            // view model's configuration name.
            OneSession oneSession = new OneSession { title = sessionTitle,
                                                     description = sessionComment,
                                                     sport = ViewModel.sport.name,
                                                     date = sessionDate,
                                                     session_type = ViewModel.SessionType,
                                                     location = sessionLocation,
                                                     comment = sessionComment };
            //adding each OneSessionSection accordingly
            foreach (SessionSectionView sectionView in SessionDetailCustomSectionListView.Children)
            {
                OneSessionSection section = new OneSessionSection();
                sectionView.FillSectionProperties(section);

                // Sections with no properties, such as a freshly added empty one, are left out of
                // the saved session.
                if(section.properties.Count > 0)
                {
                    oneSession.sections.Add(section);
                }
            }

            // save data to service and return session
            await ViewModel.RequestAddNewSession(oneSession);

            // The page is popped only after the view model's add request has completed.
            await Navigation.PopAsync();
        }
        /// <summary>
        /// Keeps the rule that only the last custom section is subscribed to ContentChanged, while
        /// every section is subscribed to RemoveSectionRequested. The closing direct call updates
        /// the Add Section button from the new section right away.
        /// </summary>
        private void AddSectionView(SessionSectionView parSectionView)
        {
            // first remove subscription to a change event to last section
            if (SessionDetailCustomSectionListView.Children.Count > 0)
            { 
                SessionSectionView lastSectionView = SessionDetailCustomSectionListView.Children[SessionDetailCustomSectionListView.Children.Count-1] as SessionSectionView;

                lastSectionView.ContentChanged -= OnSessionSectionContentChanged;
            }

            // and insert the new section
            SessionDetailCustomSectionListView.Children.Add(parSectionView);

            // finally subscribe to a change event for the new section
            parSectionView.ContentChanged += OnSessionSectionContentChanged;
            parSectionView.RemoveSectionRequested += OnRemoveSectionRequested;

            OnSessionSectionContentChanged(parSectionView);
        }
        /// <summary>
        /// If the removed section was last, the subscription passes to the new last section and the
        /// button is updated from it. Example: with sections A, B, C, removing C subscribes B and
        /// the button follows B.HasSportParams, while removing B leaves C subscribed and the button
        /// unchanged.
        /// </summary>
        private void RemoveSectionView(SessionSectionView parSectionView)
        {
            bool isLastInList = false;

            // first remove subscription to the change event if it is tha last one in the list
            if(parSectionView == SessionDetailCustomSectionListView.Children[SessionDetailCustomSectionListView.Children.Count-1])
            {
                // The sender comes from the list, so Count is at least 1 here and the last-index
                // lookup is valid.
                parSectionView.ContentChanged -= OnSessionSectionContentChanged;
                isLastInList = true;
            }

            // and remove the section
            parSectionView.RemoveSectionRequested -= OnRemoveSectionRequested;
            SessionDetailCustomSectionListView.Children.Remove(parSectionView);

            // reactivate the event handler if needed
            if (isLastInList && SessionDetailCustomSectionListView.Children.Count > 0)
            {
                SessionSectionView lastOneSectionView = SessionDetailCustomSectionListView.Children[SessionDetailCustomSectionListView.Children.Count - 1] as SessionSectionView;

                lastOneSectionView.ContentChanged += OnSessionSectionContentChanged;

                OnSessionSectionContentChanged(lastOneSectionView);
            }
            else if (isLastInList)
            {
                // No section is left, so a new one can be added
                ButtonAddSection.IsEnabled = true;
            }
        }
        /// <summary>
        /// The object exposed as SessionToEdit is changed in place and then handed back to the view
        /// model.
        /// </summary>
        async void ButtonValidateEditSession_Clicked(object parSender, EventArgs parArgs)
        {
            if (!ValidateAllFields())
            {
                ErrorMessage.Text = ErrorFieldsValueNotValid;
                return;
            }
            else
            {
                ErrorMessage.Text = string.Empty;
            }

            // get the session to edit
            OneSession editedSession = ViewModel.SessionToEdit;

            // update the session with sport params
            editedSession.title = TitleParameters.Text;
            editedSession.description = CommentParameters.Text;
            editedSession.date = DateParameters.GetDateTime();
            editedSession.location = LocationParameters.Text;
            editedSession.comment = CommentParameters.Text;

            // The sections are rebuilt from the on-screen views, so removed sections disappear and
            // the saved order follows the display order.
            editedSession.sections.Clear();

            foreach (SessionSectionView sectionView in SessionDetailCustomSectionListView.Children)
            {
                OneSessionSection section = new OneSessionSection();
                sectionView.FillSectionProperties(section);

                // Unlike the add handler, this one also guards against a null properties
                // collection.
                if (section.properties != null && section.properties.Count > 0)
                {
                    editedSession.sections.Add(section);
                }
            }

            // save data to service and return session
            await ViewModel.RequestValidateEditedSession(editedSession);

            // Like the add path, navigation waits for the save request to finish.
            await Navigation.PopAsync();
        }

        /// <summary>
        /// The new section offers every allowed parameter and becomes the subscribed last section,
        /// so the button state now depends on it.
        /// </summary>
        void ButtonAddSection_Clicked(object parSender, EventArgs parArgs)
        {
            var sectionview = new SessionSectionView(AllowedSportParams);
            AddSectionView(sectionview);
        }

        /// <summary>
        /// Fired only by the last section, or called directly after adding or removing a section.
        /// The button is enabled exactly when that section reports HasSportParams.
        /// </summary>
        void OnSessionSectionContentChanged(object parSender)
        {
            SessionSectionView sectionView = parSender as SessionSectionView;

            ButtonAddSection.IsEnabled = sectionView.HasSportParams;
        }

        /// <summary>
        /// Every section is subscribed to this event, not only the last one, so any section can be
        /// removed.
        /// </summary>
        void OnRemoveSectionRequested(object parSender)
        {
            SessionSectionView sectionView = parSender as SessionSectionView;

            RemoveSectionView(sectionView);
        }


    }
}
