/*
 * Shows one training session and offers edit, delete and competition-info actions. The constructor
 * wraps the session in a view model, binds it and builds the display; UpdatePageContent clears and
 * rebuilds both section containers from the view model's SessionInfo, so it can run again after an
 * edit. Editing pushes an edit page and rebuilds when that page disappears, deleting pushes a
 * confirmation page whose SessionRemoved event pops the navigation stack, and the info button
 * sends a MessagingCenter message instead of navigating itself.
 */
using CallaDex;
using RalreRel.Helpers;
using RalreRel.Models;
using RalreRel.Models.SportParams;
using RalreRel.ViewModels;
using RalreRel.Views.SportParams;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SessionDetailPage : ContentPage, IGenericMessageSender
    {
        public SessionDetailPage(OneSession parSession)
        {
            InitializeComponent();

            // The view model has to exist before UpdatePageContent runs, because every row it
            // builds reads ViewModel.SessionInfo.
            ViewModel = new SessionDetailViewModel(parSession);
            BindingContext = ViewModel;

            UpdatePageContent(); 
        }

        SessionDetailViewModel ViewModel;
         

        async void ButtonEditSession_Clicked(object parSender, EventArgs parArgs)
        {
            // The date and time constraint passed to the edit page comes from the session's own
            // date.
            AddOrEditSessionPage editSessionPage = new AddOrEditSessionPage(
                ViewModel.SessionInfo,
                DateAndHourTimeConstraintHelper.GetDateTimeConstraintForDate(ViewModel.SessionInfo.date));

            // Subscribing before navigating means the Disappearing event is caught when the edit
            // page leaves, which is what triggers the rebuild.
            editSessionPage.Disappearing += AddOrEditSessionPage_Disappearing;

            await NavigationHelper.NavigateToPage(editSessionPage, Navigation, true);
        }

        void AddOrEditSessionPage_Disappearing(object parSender, EventArgs parArgs)
        {
            AddOrEditSessionPage editPage = parSender as AddOrEditSessionPage;

            // The count check keeps the index from becoming -1 on an empty stack. The page
            // rebuilds only when the edit page is still the last entry of the stack at the moment
            // it disappears.
            if(Navigation.NavigationStack.Count > 0 &&
                Navigation.NavigationStack[Navigation.NavigationStack.Count - 1] == editPage)
            {
                UpdatePageContent();
            }
        }



        void UpdatePageContent()
        {
            //Remove all
            SessionDetailCommonSectionListView.Children.Clear();
            // Both containers are emptied first so a rebuild after editing replaces the old rows
            // instead of adding to them.
            SessionDetailCustomSectionListView.Children.Clear();

            TitleLabel.Text = ViewModel.TitleSession;

            //Standard session params
            var commonSessionSection = new SessionSectionView();
            LabelSportParameter labelSessionDate = new LabelSportParameter(LocalisationHelper.FormatDateWithDayMonthYearHourAndMinutes(ViewModel.SessionInfo.date));
            var oneTextSessionDateParam = new OneSportParamTextView(Localisation.SessionDate, labelSessionDate);
            commonSessionSection.AddSportParamView(oneTextSessionDateParam);

            LabelSportParameter labelSessionType = new LabelSportParameter(SessionTypeHelper.GetTranslation(ViewModel.SessionInfo.session_type));
            var oneTextSessionTypeParam = new OneSportParamTextView(Localisation.SessionType, labelSessionType);
            commonSessionSection.AddSportParamView(oneTextSessionTypeParam);


            // Location and comment rows are added only when their text is non-empty, so an empty
            // value leaves no blank row.
            if(ViewModel.SessionInfo.location.Length > 0)
            {
                LabelSportParameter labelSessionLocation = new LabelSportParameter(ViewModel.SessionInfo.location);
                var oneLabelSessionLocationParam = new OneSportParamTextView(Localisation.LocationParam, labelSessionLocation);
                commonSessionSection.AddSportParamView(oneLabelSessionLocationParam);
            }

            if(ViewModel.SessionInfo.comment.Length > 0)
            {
                LabelSportParameter labelSessionComment = new LabelSportParameter(ViewModel.SessionInfo.comment);
                var oneLabelSessionCommentParam = new OneSportParamTextView(Localisation.CommentParam, labelSessionComment);
                commonSessionSection.AddSportParamView(oneLabelSessionCommentParam);
            }

            SessionDetailCommonSectionListView.Children.Add(commonSessionSection);
             
            //Added sections
            foreach(OneSessionSection oneSection in ViewModel.SessionInfo.sections)
            {
                // Each section's stored properties are turned into a list of parameter objects,
                // and each object yields one row.
                SportGenericPropertiesHelper.GenerateParamsFromProperties(oneSection.properties, out System.Collections.Generic.List<ISportParameter> sectionParams);
                if (sectionParams.Count != 0)
                {
                    SessionSectionView sessionSection = new SessionSectionView();
                    foreach (var oneParam in sectionParams)
                    {
                        // A parameter that reports it cannot be shown for a session is skipped.
                        // For example, a section with three parameters where two return false
                        // shows a single row, and one where all three return false adds no view at
                        // all.
                        if(!oneParam.CanShowParameterForSession())
                        {
                            continue;
                        }

                        var oneTextParamView = new OneSportParamTextView(oneParam, oneParam.ParameterNameFormated);
                        sessionSection.AddSportParamView(oneTextParamView);
                    }

                    if (sessionSection.HasSportParams)
                    {
                        //Add it only if it contains params
                        SessionDetailCustomSectionListView.Children.Add(sessionSection);
                    }
                }
            }
        }

        async void ButtonRemoveSession_Clicked(object parSender, EventArgs parArgs)
        {
            ConfirmDeleteSessionPage confirmDelete = new ConfirmDeleteSessionPage(ViewModel.SessionInfo);
            confirmDelete.SessionRemoved += OnSessionRemoved;

            await NavigationHelper.NavigateToPage(confirmDelete, Navigation, true);
        }

        void ButtonInfoSession_Clicked(object parSender, EventArgs parArgs)
        {
            // With an empty competition id no message is sent, so the button does nothing.
            if (ViewModel.CompetId.Length > 0)
            {
                MessagingCenter.Send<IGenericMessageSender, string>(this, MessagingSystemConstants.MessageShowCompetDetail, ViewModel.CompetId);
            }
        }

        async void OnSessionRemoved(object parSender, OneSession parSessionRemoved)
        {
            ConfirmDeleteSessionPage confirmDelete = parSender as ConfirmDeleteSessionPage;
            // The handler detaches itself from the confirmation page that raised the event before
            // popping the top page off the navigation stack.
            confirmDelete.SessionRemoved -= OnSessionRemoved;

            await Navigation.PopAsync();
        }
    }
}
