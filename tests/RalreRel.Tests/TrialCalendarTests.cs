/*
 * These tests cover the two trial buttons of a competition detail. The calendar button adds a
 * session, a device calendar event and a server participant, and takes all three away when pressed
 * again. The bell schedules a notification and an alarm one day before the trial; after boot the
 * alarm is armed again, and its notification's intent opens the competition. A last test loads an
 * old notification store twice and checks that only the future entry survives and the id counter
 * moves past it.
 */
using Android.Content;
using RalreRel.Models;
using RalreRel.Services;
using RalreRel.Services.Internal;
using RalreRel.Services.Notifications;
using RalreRel.Services.Notifications.Infrastructure;
using RalreRel.Views;
using Stubs.Host;
using Xunit;

namespace RalreRel.Tests
{
    /// <summary>
    /// A trial in my calendar, and a reminder before it (jobs 17, 18).
    /// </summary>
    public class TrialCalendarTests : DetailTest
    {
        public TrialCalendarTests(AppFixture parFixture) : base(parFixture) { }

        // The device calendar's events (the table comes with the first one)
        static List<ContentValues> Events => ContentResolver.Tables.GetValueOrDefault("events") ?? new List<ContentValues>();

        /// <summary>
        /// Unix milliseconds, the unit of the event's dtstart and the alarm's trigger time.
        /// </summary>
        static long Ms(DateTime parUtc) => new DateTimeOffset(parUtc).ToUnixTimeMilliseconds();

        static List<OneSession> SessionsOf(string parCompetId) =>
            Run(() => Get<SessionDataStore>().GetSessionsCreatedFromCompetition(parCompetId)).ToList();

        /// <summary>
        /// Null when the competition has no scheduled reminder; SingleOrDefault throws if it has
        /// two.
        /// </summary>
        static Notification ReminderOf(string parCompetId) =>
            Run(() => CrossNotifications.Current.GetScheduledNotifications()).SingleOrDefault(n => n.Metadata["CompetId"] == parCompetId);

        [Fact]
        public void Job17_the_calendar_button_adds_the_trial_session_event_and_participant_then_removes_them()
        {
            var user = CreateUser();
            string competId = CreateHere(user);
            var page = OpenFromList(competId);
            var trial = SelectTrial(page, 0);
            Assert.Equal("Plus.png", trial.TextureAddToCalendarButton);
            // The count before the tap, so the removal can be checked as a return to it.
            int events = Events.Count;

            TapTrialButton(page, 0, "ButtonAddToCalendar_Clicked");
            var session = Assert.Single(SessionsOf(competId));
            // The session is tied to the trial through its TrialId property and is of type
            // Competition.
            Assert.Equal((SessionType.Competition, trial.trial._id), (session.session_type, session.customProperties["TrialId"]));
            var calendarEvent = Assert.Single(Events, e => Convert.ToInt64(e["_id"]) == session.calendarEventId);
            Assert.Equal((Model(page).competition_name, Ms(trial.trial.trial_start_hour.Value)), ((string)calendarEvent["title"], (long)calendarEvent["dtstart"]));
            Assert.Equal(1, Fixture.Store.ParticipantCount(competId));
            Assert.Equal("Participants: 1", Model(page).NbParticipantsFormated);
            Assert.Equal("Minus.png", trial.TextureAddToCalendarButton);

            // Shown again, the trial knows it is in the calendar; pressed again, all three go
            page = OpenFromList(competId);
            trial = SelectTrial(page, 0);
            Assert.Equal("Minus.png", trial.TextureAddToCalendarButton);
            TapTrialButton(page, 0, "ButtonAddToCalendar_Clicked");
            Assert.Empty(SessionsOf(competId));
            // The count is back where it started, so the button removed the same event it added.
            Assert.Equal(events, Events.Count);
            Assert.Equal(0, Fixture.Store.ParticipantCount(competId));
            Assert.Equal(("Participants: 0", "Plus.png"), (Model(page).NbParticipantsFormated, trial.TextureAddToCalendarButton));
            Leave();
        }

        [Fact]
        public void Job18_the_bell_schedules_and_cancels_a_reminder_armed_again_at_boot_whose_notification_opens_the_competition()
        {
            var user = CreateUser();
            string competId = CreateHere(user);
            var page = OpenFromList(competId);
            var trial = SelectTrial(page, 0);
            Assert.True(trial.CanShowBeNoticedButton);

            TapTrialButton(page, 0, "ButtonBeNoticed_Clicked");
            var reminder = ReminderOf(competId);
            Assert.Equal("BellCrossed.png", trial.TextureBeNoticedButton);
            // The alarm is matched to the reminder by request code, its notification id, and fires
            // one day before the trial starts.
            Assert.Equal(Ms(trial.trial.trial_start_hour.Value.AddDays(-1)), Assert.Single(Recorder.Alarms, a => a.Operation.RequestCode == reminder.Id).TriggerAtMillis);
            TapTrialButton(page, 0, "ButtonBeNoticed_Clicked");
            Assert.Null(ReminderOf(competId));
            Assert.DoesNotContain(Recorder.Alarms, a => a.Operation.RequestCode == reminder.Id);
            Assert.Equal("Bell.png", trial.TextureBeNoticedButton);

            // Set again; a reboot loses the alarms and the stored reminder is armed again
            TapTrialButton(page, 0, "ButtonBeNoticed_Clicked");
            reminder = ReminderOf(competId);
            Recorder.Alarms.Clear();
            AndroidHostRunner.SendBootCompleted();
            // The boot broadcast arms the stored reminder again, and exactly once.
            var alarm = Assert.Single(Recorder.Alarms, a => a.Operation.RequestCode == reminder.Id);

            // The alarm goes off: a notification, whose tap opens the competition
            Leave();
            // Leaving the competitions tab makes the later Same check show that the notification's
            // intent switches back to it.
            SelectTab((int)EPageStackType.More);
            AndroidHostRunner.DeliverAlarm(alarm);
            var posted = Recorder.Notifications[reminder.Id];
            Assert.Equal(Model(page).competition_name, posted.ContentTitle);
            AndroidHostRunner.NewIntent(posted.ContentIntent.Intent);
            Assert.Same(Tab((int)EPageStackType.CompetitionList), Tabs.CurrentPage);
            Assert.Equal(competId, Model(Assert.IsType<CompetitionDetailPage>(Top((int)EPageStackType.CompetitionList))).competition_id);

            // Cancels the reminder so no scheduled notification carries over to other tests.
            Run(() => CrossNotifications.Current.Cancel(reminder.Id));
            Leave();
        }

        [Fact]
        public void A_future_reminder_migrated_from_the_old_store_survives_the_next_load()
        {
            // A phone that still has the old notification store, in a folder of its own
            string home = Environment.GetEnvironmentVariable("HOME");
            // HOME is changed only while the storage manager is built, so its database lands in
            // the new folder; finally puts HOME back even if the constructor throws.
            LocalDatabaseStorageManager database;
            try
            {
                string oldPhone = Path.Combine(AndroidHostRunner.DataDir, Unique("old-phone"));
                Directory.CreateDirectory(Path.Combine(oldPhone, "Documents"));
                Environment.SetEnvironmentVariable("HOME", oldPhone);
                database = new LocalDatabaseStorageManager();
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", home);
            }
            // One entry lies three days ahead and the other a day past, so the load must keep one
            // and drop one.
            DateTime future = DateTime.Now.AddDays(3);
            database.GetCollection<OldNotification>("Notifications").Insert(new[]
            {
                new OldNotification { Id = 4, Title = "Coming", Date = future },
                new OldNotification { Id = 5, Title = "Gone", Date = DateTime.Now.AddDays(-1) },
            });

            // The first repository loads the old entries; a second load on the same database then
            // shows what the first one persisted.
            new LiteDbNotificationRepository().RequestLoadNotifications(database);
            var reloaded = new LiteDbNotificationRepository();
            reloaded.RequestLoadNotifications(database);
            var kept = Assert.Single(reloaded.GetScheduled());
            // Dates are compared in the u format, to the second.
            Assert.Equal((4, "Coming", future.ToString("u")), (kept.Id, kept.Title, kept.Date?.ToString("u")));
            // After ids 4 and 5 were seen, the next id is 5.
            Assert.Equal(5, reloaded.NextNotificationId);
        }
    }
}
