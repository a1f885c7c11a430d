/*
 * Drives the competition detail page: it starts from the summary's id and name, loads the full
 * competition from CompetitionDataStore, then builds a view model per trial and fetches the last
 * contributor, the participant count and the comments, raising PropertyChanged so bindings
 * refresh. Per-trial actions add or remove a calendar session through SessionDataStore and set or
 * cancel a reminder through CrossNotifications, each finding the existing entry by ids stored on
 * it. A failed main load, comment or session add shows a long toast; the secondary loads fall back
 * quietly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CallaDex;
using RalreRel.Helpers;
using RalreRel.Models;
using RalreRel.Services;
using RalreRel.Services.Notifications;
using Xamarin.Forms;

namespace RalreRel.ViewModels
{
    /// <summary>
    /// One competition shown in detail: loaded from the summary's id, with its trials, participant
    /// count, last contributor and comments.
    /// </summary>
    public class CompetitionDetailViewModel : INotifyPropertyChanged
    {
        #region Attributs

        /// <summary>
        /// Set at construction; gives the id every request uses and the name shown before the
        /// detail arrives.
        /// </summary>
        private readonly OneCompetitionSummary CompetitionSummary;

        // Null until the detail is loaded
        public OneCompetition CurrentCompetition { get; private set; }

        /// <summary>
        /// Replaced as a whole list, never edited in place; empty until the detail loads.
        /// </summary>
        public IEnumerable<OneTrialViewModel> TrialViewModels { get; private set; } = new List<OneTrialViewModel>();

        /// <summary>
        /// Kept unchanged when a reload fails.
        /// </summary>
        public IList<OneComment> Comments { get; private set; } = new List<OneComment>();

        public bool IsWaitingForCompetition { get; private set; }

        /// <summary>
        /// Reset to empty whenever the count request fails.
        /// </summary>
        public string NbParticipantsFormated { get; private set; } = string.Empty;

        public string LastContributor { get; private set; } = string.Empty;

        public string LastContributorRankTexture { get; private set; } = string.Empty;

        #endregion

        #region Bindable Attributs

        public string competition_id => CompetitionSummary._id;

        /// <summary>
        /// Before the detail loads, or when it fails, the summary's name is shown.
        /// </summary>
        public string competition_name => CurrentCompetition != null ? CurrentCompetition.name : CompetitionSummary.name;

        public string url_official => CurrentCompetition != null ? CurrentCompetition.url_official : string.Empty;

        public string url_engagement => CurrentCompetition != null ? CurrentCompetition.url_engagement : string.Empty;

        public bool NeedSomeCompetitionInfo => CurrentCompetition == null;

        /// <summary>
        /// Editing needs both the loaded detail and held client credentials.
        /// </summary>
        public bool CanEditCompetitionInfo => !NeedSomeCompetitionInfo && IsConnected();

        public bool CanShowCommentInfo => !NeedSomeCompetitionInfo;

        #endregion

        #region Constructeur

        public CompetitionDetailViewModel(OneCompetitionSummary parCompetitionSummary)
        {
            CompetitionSummary = parCompetitionSummary;
            CurrentCompetition = null;
            IsWaitingForCompetition = false;
        }

        #endregion

        #region Fonction requête

        public async Task RequestLoadCompetitionInfo()
        {
            // Raised first so the page can show progress through all the awaits below.
            SetIsWaitingForCompetition(true);

            (HttpStatusCode resultCode, OneCompetition competition) = await DependencyService.Get<CompetitionDataStore>().RequestGetCompetitionDetail(competition_id);
            // A success code with no competition is handled as a failure and also shows the
            // translated code.
            if (resultCode.IsSuccessStatusCode() && competition != null)
            {
                CurrentCompetition = competition;
                await RequestLoadTrialViewModels();
                await RequestLoadLastContributor();
            }
            else
            {
                DependencyService.Get<IToastManager>().LongAlert(resultCode.TranslateHttpResultCode());
            }

            // Count and comments depend only on competition_id, so they load even when the detail
            // failed.
            await RequestLoadNbParticipants();
            await RequestLoadComments();

            // The computed properties all read CurrentCompetition, so they are announced once it
            // is final, and the waiting flag drops last.
            OnPropertyChanged("CurrentCompetition");
            OnPropertyChanged("competition_name");
            OnPropertyChanged("url_official");
            OnPropertyChanged("url_engagement");
            OnPropertyChanged("NeedSomeCompetitionInfo");
            OnPropertyChanged("CanEditCompetitionInfo");
            OnPropertyChanged("CanShowCommentInfo");
            SetIsWaitingForCompetition(false);
        }

        /// <summary>
        /// Here connected means client credentials are held, not the valid auth token that
        /// NetworkConnectionManager.IsConnected checks.
        /// </summary>
        public bool IsConnected()
        {
            NetworkConnectionManager networkConnectionManager = DependencyService.Get<NetworkConnectionManager>();
            return !networkConnectionManager.NeedClientCredentials();
        }

        public void OnFailedToOpenURL(string parUrl)
        {
            DependencyService.Get<IToastManager>().LongAlert(string.Format(Localisation.ErrorFailedToOpenURL, parUrl));
        }

        /// <summary>
        /// True only when the server accepted the comment; the list is then reloaded so the comment
        /// shows, and a failed reload still returns true.
        /// </summary>
        public async Task<bool> SendComment(string parMessage)
        {
            HttpStatusCode resultCode = await DependencyService.Get<CommentDataStore>().RequestSendCommentForCompetition(competition_id, parMessage);
            if (!resultCode.IsSuccessStatusCode())
            {
                DependencyService.Get<IToastManager>().LongAlert(resultCode.TranslateHttpResultCode());
                return false;
            }

            await RequestLoadComments();
            return true;
        }

        /// <summary>
        /// A trial already in the calendar is removed from it, otherwise it is added as a Competition
        /// session; the session store registers or unregisters the user as a participant.
        /// </summary>
        public async Task RequestAddOrRemoveTrialFromCalendar(OneTrialViewModel parTrial)
        {
            SessionDataStore sessionDataStore = DependencyService.Get<SessionDataStore>();
            // The calendar state is read from the session store rather than from the trial's flag,
            // so the action follows what is actually stored.
            OneSession existingSession = await GetSessionForTrial(parTrial.trial);

            bool isSuccess;
            string errorMessage;
            if (existingSession != null)
            {
                (isSuccess, errorMessage) = await sessionDataStore.RequestRemoveSession(existingSession);
                // The flag is cleared whatever the outcome; a failure is only written to the
                // console.
                parTrial.IsAlreadyAddedToCalendar = false;
                if (!isSuccess)
                {
                    Console.WriteLine(string.Format("Failed to remove session, error message is {0}", errorMessage));
                }
            }
            else
            {
                // Reads CurrentCompetition, which only a successful load sets; the date comes from
                // GetTrialStartTime.
                OneSession session = new OneSession { title = CurrentCompetition.name,
                                                      sport = parTrial.trial.sport,
                                                      date = GetTrialStartTime(parTrial.trial),
                                                      session_type = SessionType.Competition,
                                                      location = CurrentCompetition.address_town };
                // The trial id lets SessionForTrial find this session again; the competition id is
                // stored beside it.
                session.customProperties[SessionCustomProperties.CompetId] = competition_id;
                session.customProperties[SessionCustomProperties.TrialId] = parTrial.trial._id;

                (isSuccess, errorMessage) = await sessionDataStore.RequestAddNewSession(session);
                // The session is stored locally even when the device calendar fails
                parTrial.IsAlreadyAddedToCalendar = true;
                DependencyService.Get<IToastManager>().LongAlert(isSuccess ? Localisation.SessionAddedToCalendar : string.Format(Localisation.ErrorFailedToAddNewSessionFormat, errorMessage));
            }

            // The participant count is fetched again after the session changed.
            await RequestLoadNbParticipants();
        }

        /// <summary>
        /// Schedules a local reminder one day before the trial, or cancels the one already set.
        /// </summary>
        public async Task RequestBeNoticedForTrial(OneTrialViewModel parTrial)
        {
            if (parTrial == null)
            {
                return;
            }

            // Found among the scheduled notifications by the competition and trial ids in their
            // metadata.
            Notification existingNotification = await GetNotificationForTrial(parTrial.trial);
            if (existingNotification != null)
            {
                await CrossNotifications.Current.Cancel(existingNotification.Id);
                parTrial.IsRegisteredToBeNoticed = false;
            }
            else
            {
                DateTime trialStartTime = GetTrialStartTime(parTrial.trial);
                // Example: a trial starting Sunday 09:00 gets a reminder dated Saturday 09:00; if
                // that moment has passed, NotificationsImpl.Send posts it at once instead of
                // arming an alarm. The metadata ids are what NotificationForTrial matches later.
                await CrossNotifications.Current.Send(new Notification
                {
                    Id = Services.Notifications.Services.Repository.NextNotificationId,
                    Title = CurrentCompetition.name,
                    Message = string.Format(Localisation.TrialReminderMessage, trialStartTime, CurrentCompetition.address_town),
                    Date = trialStartTime.AddDays(-1),
                    Metadata = { [NotificationParameters.NotificationCompetIdMetaDataKey] = competition_id,
                                 [NotificationParameters.NotificationTrialIdMetaDataKey] = parTrial.trial._id }
                });
                parTrial.IsRegisteredToBeNoticed = true;
            }
        }

        #endregion

        #region Fonction utilitaire

        private async Task RequestLoadTrialViewModels()
        {
            // The sessions and reminders are read once for all the trials
            List<OneSession> sessions = (await DependencyService.Get<SessionDataStore>().GetSessionsCreatedFromCompetition(competition_id)).ToList();
            List<Notification> notifications = (await CrossNotifications.Current.GetScheduledNotifications()).ToList();
            // Each trial gets the competition's first day. ToList builds the view models once; a
            // deferred Select would make new ones on each enumeration and lose flags set by the
            // per-trial actions.
            TrialViewModels = CurrentCompetition.trials.Select(trial => new OneTrialViewModel(trial, CurrentCompetition.day_start)
            {
                IsAlreadyAddedToCalendar = SessionForTrial(sessions, trial) != null,
                IsRegisteredToBeNoticed = NotificationForTrial(notifications, trial) != null
            }).ToList();
            OnPropertyChanged("TrialViewModels");
        }

        /// <summary>
        /// last_contributor holds the contributor's user id: the public profile gives the nickname
        /// and the rank medal. Without a profile the value is shown as it is.
        /// </summary>
        private async Task RequestLoadLastContributor()
        {
            // Example: with a profile whose nickname is Jo, Jo is formatted and its level texture
            // shown; an empty id skips the profile request.
            string nickname = CurrentCompetition.last_contributor;
            LastContributorRankTexture = string.Empty;
            if (nickname.Length > 0)
            {
                (OneUserInfo userInfo, _) = await DependencyService.Get<UserInfoDataStore>().GetUserInfo(CurrentCompetition.last_contributor, false);
                if (userInfo != null)
                {
                    nickname = userInfo.nickname;
                    LastContributorRankTexture = userInfo.level_texture;
                }
            }
            // An empty name leaves the label empty rather than formatting an empty string.
            LastContributor = nickname.Length > 0 ? string.Format(Localisation.LastContributorFormated, nickname) : string.Empty;
            OnPropertyChanged("LastContributor");
            OnPropertyChanged("LastContributorRankTexture");
        }

        private async Task RequestLoadNbParticipants()
        {
            (HttpStatusCode resultCode, int nbParticipants) = await DependencyService.Get<CompetitionParticipantsDataStore>().RequestGetNbParticipantsForCompetition(competition_id);
            // Example: success with 12 participants formats 12 into the text; any failure status
            // gives empty text.
            NbParticipantsFormated = resultCode.IsSuccessStatusCode() ? string.Format(Localisation.NbParticipantsFormated, nbParticipants) : string.Empty;
            OnPropertyChanged("NbParticipantsFormated");
        }

        private async Task RequestLoadComments()
        {
            (HttpStatusCode resultCode, List<OneComment> comments) = await DependencyService.Get<CommentDataStore>().RequestGetCommentsForCompetition(competition_id);
            // A failed or null reply keeps the comments already shown.
            if (resultCode.IsSuccessStatusCode() && comments != null)
            {
                Comments = comments;
                OnPropertyChanged("Comments");
            }
        }

        /// <summary>
        /// Reads the store afresh on each call, where RequestLoadTrialViewModels reads once for all
        /// trials.
        /// </summary>
        private async Task<OneSession> GetSessionForTrial(OneTrial parTrial) =>
            SessionForTrial(await DependencyService.Get<SessionDataStore>().GetSessionsCreatedFromCompetition(competition_id), parTrial);

        private static OneSession SessionForTrial(IEnumerable<OneSession> parSessions, OneTrial parTrial)
        {
            // Matches on the trial id within the sessions created from this competition; the first
            // match wins.
            return parSessions.FirstOrDefault(x => x.customProperties.TryGetValue(SessionCustomProperties.TrialId, out string trialId) && trialId == parTrial._id);
        }

        private async Task<Notification> GetNotificationForTrial(OneTrial parTrial) =>
            NotificationForTrial(await CrossNotifications.Current.GetScheduledNotifications(), parTrial);

        private Notification NotificationForTrial(IEnumerable<Notification> parNotifications, OneTrial parTrial)
        {
            // Both ids must match, since the scheduled list holds reminders for every competition.
            return parNotifications.FirstOrDefault(x => x.Metadata.TryGetValue(NotificationParameters.NotificationCompetIdMetaDataKey, out string competId) && competId == competition_id
                                                  && x.Metadata.TryGetValue(NotificationParameters.NotificationTrialIdMetaDataKey, out string trialId) && trialId == parTrial._id);
        }

        // The trial's own start hour (sent in UTC), else the competition's first day
        private DateTime GetTrialStartTime(OneTrial parTrial)
        {
            // Example: a trial_start_hour of 07:00 UTC shows as 09:00 on a device at UTC+2;
            // without an hour, day_start is used unchanged.
            return parTrial.trial_start_hour.HasValue ? parTrial.trial_start_hour.Value.ToLocalTime() : CurrentCompetition.day_start;
        }

        /// <summary>
        /// Goes through OnPropertyChanged so bindings see the flag change.
        /// </summary>
        private void SetIsWaitingForCompetition(bool parIsWaiting)
        {
            IsWaitingForCompetition = parIsWaiting;
            OnPropertyChanged("IsWaitingForCompetition");
        }

        #endregion

        #region Event

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Names are plain strings and must match the property names exactly, or bindings are not
        /// refreshed.
        /// </summary>
        protected virtual void OnPropertyChanged(string parPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(parPropertyName));
        }

        #endregion
    }
}
