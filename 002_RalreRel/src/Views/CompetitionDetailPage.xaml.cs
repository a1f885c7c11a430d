/*
 * Code-behind for a page that shows one competition, its trials and its comments. The constructor
 * builds the view model from the summary and binds it. OnAppearing awaits the competition load,
 * then decides which site links to show and subscribes to the four trial-cell messages, which
 * OnDisappearing removes again. The trial last picked in the list is kept in CurrentSelectedTrial,
 * and every cell action works on that trial, whatever cell sent the message. Comment text is
 * capped at 1000 characters, and sending needs a connected user; otherwise the login page opens
 * first.
 */
using System;
using System.Net.Http;
using CallaDex;
using RalreRel.Models;
using RalreRel.ViewModels;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompetitionDetailPage : ContentPage
    {
        /// <summary>
        /// This is also the page's BindingContext, so the XAML bindings and this code read the same
        /// instance.
        /// </summary>
        private CompetitionDetailViewModel ViewModel;

        /// <summary>
        /// Null until the user first picks a trial. The trial-cell message handlers use this rather
        /// than their sender argument.
        /// </summary>
        private OneTrialViewModel CurrentSelectedTrial;

        public CompetitionDetailPage(OneCompetitionSummary parCompetitionSummary)
        {
            this.BindingContext = ViewModel = new CompetitionDetailViewModel(parCompetitionSummary);

            InitializeComponent();

            CurrentSelectedTrial = null;

            // The comment entry starts empty, so sending is off until OnEntryCommentTextChanged
            // sees some text.
            this.SendCommentButton.IsEnabled = false;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Awaited so the URL fields below hold loaded values before their lengths are
            // compared.
            await ViewModel.RequestLoadCompetitionInfo();

            // The URLs of official and engagement sites
            // shouldn't be displayed when there are no existing url
            // or when the url of the official site and the engagement site are identical.
            if (ViewModel.url_official.Length == 0)
            {
                this.LabelOfficialSite.IsVisible = false;
            }
            else
            {
                this.LabelOfficialSite.IsVisible = true;
            }

            // Example: if both URLs are the same address, only the official label stays visible,
            // so one link is never shown twice.
            if (ViewModel.url_engagement.Length == 0 || ViewModel.url_official == ViewModel.url_engagement)
            {
                this.LabelEngagementSite.IsVisible = false;
            }
            else
            {
                this.LabelEngagementSite.IsVisible = true;
            }

            // The subscriptions are made after the load above finishes, so cell messages sent
            // during loading are not handled. Each subscription here is paired with an unsubscribe
            // in OnDisappearing, which keeps handlers from piling up when the page reappears.
            MessagingCenter.Subscribe<TrialDetailViewCell>(this, TrialDetailViewCell.MessageBeNoticedClicked, OnTrialBeNoticedClicked);
            MessagingCenter.Subscribe<TrialDetailViewCell>(this, TrialDetailViewCell.MessageAddToCalendarClicked, OnTrialAddOrRemoveFromCalendarClicked);
            MessagingCenter.Subscribe<TrialDetailViewCell>(this, TrialDetailViewCell.MessageAddToFacebookClicked, OnTrialAddToFacebookClicked);
            MessagingCenter.Subscribe<TrialDetailViewCell>(this, TrialDetailViewCell.MessageViewMapClicked, OnTrialViewMapClicked);
        }

        protected override void OnDisappearing()
        {
            // Remove any potential subscriber to avoid any side-effect.
            MessagingCenter.Unsubscribe<TrialDetailViewCell>(this, TrialDetailViewCell.MessageViewMapClicked);
            MessagingCenter.Unsubscribe<TrialDetailViewCell>(this, TrialDetailViewCell.MessageAddToFacebookClicked);
            MessagingCenter.Unsubscribe<TrialDetailViewCell>(this, TrialDetailViewCell.MessageAddToCalendarClicked);
            MessagingCenter.Unsubscribe<TrialDetailViewCell>(this, TrialDetailViewCell.MessageBeNoticedClicked);

            base.OnDisappearing();
        }

        private void OnOfficialURLTapGestureEvent(object parSender, EventArgs parArgs)
        {
            try
            {
                // A malformed address makes the Uri constructor throw UriFormatException, which is
                // passed to the view model instead of escaping this event handler.
                Device.OpenUri(new Uri(ViewModel.url_official));
            }
            catch (UriFormatException)
            {
                ViewModel.OnFailedToOpenURL(ViewModel.url_official);
            }
        }

        private void OnEngagementURLTapGestureEvent(object parSender, EventArgs parArgs)
        {
            try
            {
                // Handled the same way as the official link, but with the engagement address.
                Device.OpenUri(new Uri(ViewModel.url_engagement));
            }
            catch (UriFormatException)
            {
                ViewModel.OnFailedToOpenURL(ViewModel.url_engagement);
            }
        }

        private void OnTrialSelected(object parSender, SelectedItemChangedEventArgs parArgs)
        {
            // The `as` cast gives null for a cleared selection or a non-trial item; the previous
            // trial then stays expanded.
            OneTrialViewModel trialView = parArgs.SelectedItem as OneTrialViewModel;
            if (trialView != null)
            {
                if (CurrentSelectedTrial != null)
                {
                    // Collapsing the old trial first means this handler leaves at most one trial
                    // expanded. Picking the same trial again sets the flag false and then true, so
                    // it stays open.
                    CurrentSelectedTrial.MustShowExpandedView = false;
                }
                CurrentSelectedTrial = trialView;
                if (CurrentSelectedTrial != null)
                {
                    CurrentSelectedTrial.MustShowExpandedView = true;
                }
            }
        }

        private async void OnTrialBeNoticedClicked(TrialDetailViewCell parSenders)
        {
            // Unlike the other cell actions, this passes CurrentSelectedTrial without a null
            // check: it is null if no trial was selected, and the view model then does nothing.
            await ViewModel.RequestBeNoticedForTrial(CurrentSelectedTrial);
        }

        private async void OnTrialAddOrRemoveFromCalendarClicked(TrialDetailViewCell parSender)
        {
            // The handler ignores parSender and needs both a selected trial and its trial data
            // before calling the view model.
            if (CurrentSelectedTrial != null &&
                CurrentSelectedTrial.trial != null)
            {
                await ViewModel.RequestAddOrRemoveTrialFromCalendar(CurrentSelectedTrial);
            }
        }

        private async void OnTrialAddToFacebookClicked(TrialDetailViewCell parSender)
        {
            if (CurrentSelectedTrial != null &&
                CurrentSelectedTrial.trial != null)
            {
                // The competition's start day is the default. A trial start hour, when set,
                // replaces it, so a trial with a start hour is shared with that time rather than
                // with the day.
                DateTime trialStartTime = ViewModel.CurrentCompetition.day_start;
                if (CurrentSelectedTrial.trial.trial_start_hour.HasValue)
                {
                    trialStartTime = CurrentSelectedTrial.trial.trial_start_hour.Value;
                }
                // Arguments are given in the order start time, town, competition name; the
                // localised format string decides how they appear.
                string postFacebookContent = string.Format(Localisation.ShareParticipateCompet, trialStartTime, ViewModel.CurrentCompetition.address_town, ViewModel.CurrentCompetition.name);
                Page facebookPage = new ShareFacebookPage(postFacebookContent);
                await NavigationHelper.NavigateToPage(facebookPage, Navigation);
            }
        }

        private async void OnTrialViewMapClicked(TrialDetailViewCell parSender)
        {
            if (CurrentSelectedTrial != null &&
                CurrentSelectedTrial.trial != null)
            {
                DetailedMapPage detailedMapPage = new DetailedMapPage(CurrentSelectedTrial);
                // Pushed modally here, unlike the pages opened through NavigationHelper.
                await Navigation.PushModalAsync(detailedMapPage);
            }
        }

        /// <summary>
        /// User request to report the current competition.
        /// Move to a new page for that purpose.
        /// </summary>
        private async void ButtonReport_Clicked(object parSender, EventArgs parArgs)
        {
            Page reportPage = new ReportPage(ReportType.Competition, this.ViewModel.competition_id);
            await NavigationHelper.NavigateToPage(reportPage, Navigation);
        }

        /// <summary>
        /// User request to report a comment.
        /// </summary>
        private async void OnImageReportComment_Clicked(object parSender, EventArgs parArgs)
        {
            // Direct casts are used, so a sender that is not an Image, or one whose binding
            // context is not a OneComment, throws InvalidCastException.
            Image comSender = (Image)parSender;
            OneComment comment = (OneComment)comSender.BindingContext;
            Page reportPage = new ReportPage(ReportType.Comment, comment._id);
            await NavigationHelper.NavigateToPage(reportPage, Navigation);
        }

        private async void ButtonEditCompetition_Clicked(object parSender, EventArgs parArgs)
        {
            // The edit page needs the loaded competition, so nothing happens if it is still null.
            if( ViewModel.CurrentCompetition != null )
            {
                Page editCompetPage = new AddOrEditCompetitionPage(ViewModel.CurrentCompetition);
                await NavigationHelper.NavigateToPage(editCompetPage, Navigation);
            }
        }

        private async void SendCommentButton_Clicked(object parSender, EventArgs parArgs)
        {
            // Null or empty text does nothing, matching the disabled state of the button.
            if (this.EntryComment.Text != null && this.EntryComment.Text.Length > 0)
            {
                // Can't comment when not connected.
                // Prefer to request the user to connect himself before.
                if (ViewModel.IsConnected() == false)
                {
                    // The login page gets this page, and the early return leaves the typed comment
                    // in the entry so it can be sent after logging in.
                    Page LoginPage = new LoginPage(this);
                    await NavigationHelper.NavigateToPage(LoginPage, Navigation);
                    return;
                }

                bool IsSuccessed = await ViewModel.SendComment(this.EntryComment.Text);
                // On failure the text is kept, so the user can try again without retyping.
                if (IsSuccessed)
                {
                    // Empty the control after successful request.
                    this.EntryComment.Text = string.Empty;
                }
            }
        }

        private void OnEntryCommentTextChanged(object parSender, TextChangedEventArgs parArgs)
        {
            // Input longer than 1000 characters is undone by restoring the previous text. For
            // example, a paste that would give 1005 characters puts back the earlier value, which
            // then passes this check when TextChanged fires again.
            if ((parArgs.NewTextValue != null) && (parArgs.NewTextValue.Length > 1000))
            {
                this.EntryComment.Text = parArgs.OldTextValue;
            }
            // This reads the entry's current text, not NewTextValue, so after a rollback the
            // button reflects the restored text.
            this.SendCommentButton.IsEnabled = this.EntryComment.Text != null && this.EntryComment.Text.Length > 0;
        }

        private async void ButtonViewPosTownOnMap_Clicked(object parSender, EventArgs parArgs)
        {
            if (ViewModel.CurrentCompetition != null)
            {
                // The competition's address position is wrapped in a map view model so that the
                // same DetailedMapPage can show it as it shows a trial's map.
                var mapViewModel = new OneCompetitionMapPositionViewModel(ViewModel.CurrentCompetition.address_pos);
                DetailedMapPage detailedMapPage = new DetailedMapPage(mapViewModel);
                await Navigation.PushModalAsync(detailedMapPage);
            }
        }
    }
}
