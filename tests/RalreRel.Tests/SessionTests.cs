/*
 * Tests the training calendar. Sessions live in SessionDataStore, and future ones also get a row
 * in the stub ContentResolver's "events" table. The helpers either drive the UI (the + button, the
 * sport and type pickers, the form fields, the list selection) or call the store directly, and the
 * tests check both the lists and the stored data. OpenAddSession and OpenDetail act on whatever
 * page is on top of the given tab, so a tab must show a session list first. Each test removes the
 * sessions it made, pops its tab to the root and selects tab 1. The next test then starts from the
 * competitions tab with no leftover sessions of its own.
 */
using Android.Content;
using RalreRel.Helpers;
using RalreRel.Models;
using RalreRel.Services;
using RalreRel.ViewModels;
using RalreRel.Views;
using RalreRel.Views.SportParams;
using Stubs.Host;
using Xamarin.Forms;
using Xunit;

namespace RalreRel.Tests
{
    /// <summary>
    /// The training calendar (jobs 23-28): sessions kept on the phone and, for future ones, in the
    /// device calendar; the Calendar tab and More → History lists; detail, edit and delete.
    /// </summary>
    public class SessionTests : FormTest
    {
        public SessionTests(AppFixture parFixture) : base(parFixture) { }

        const int CalendarTab = (int)EPageStackType.Calendar;
        const int MoreTab = (int)EPageStackType.More;

        #region Helpers
        static SessionDataStore Store => Get<SessionDataStore>();

        /// <summary>
        /// Empty until the first calendar event creates the table, so Count works from the start.
        /// </summary>
        static List<ContentValues> Events => ContentResolver.Tables.TryGetValue("events", out var rows) ? rows : new List<ContentValues>();

        /// <summary>
        /// The row _id is converted to long before comparing with calendarEventId. This returns
        /// null when the session has no event or its event was deleted.
        /// </summary>
        static ContentValues EventOf(OneSession parSession) => Events.SingleOrDefault(e => Convert.ToInt64(e["_id"]) == parSession.calendarEventId);

        static List<OneSession> Listed(Page parPage) => ((SessionListViewModel)parPage.BindingContext).SessionItems.ToList();

        /// <summary>
        /// A section is the child at that index of the named StackLayout. This throws if the index
        /// is past the last section.
        /// </summary>
        static SessionSectionView Section(Page parPage, string parList, int parIndex) => (SessionSectionView)Find<StackLayout>(parPage, parList).Children[parIndex];

        /// <summary>+ on a session list, then the sport and the session type.</summary>
        static AddOrEditSessionPage OpenAddSession(int parTab, string parSport, SessionType parType)
        {
            // ToolbarItems[0] is the + of a session list. Picking the sport opens the session type
            // popup, and picking a type pushes the form onto the same tab.
            Tap(Top(parTab).ToolbarItems[0]);
            Pick("PossibleSportListView", i => ((CompetitionFiltersViewModel.CompetitionFiltersViewModelItem)i).Sport.name == parSport);
            Assert.IsType<ChooseSessionTypePopUp>(TopPopup);
            Pick("SessionTypeListView", i => ((ChooseSessionTypeViewModel.ChooseSessionTypeModelItem)i).Value == parType);
            return Assert.IsType<AddOrEditSessionPage>(Top(parTab));
        }

        /// <summary>Title, date and location in the form's first section.</summary>
        static void FillCommon(Page parPage, string parTitle, DateTime parDate, string parLocation = "")
        {
            // In the first section, entry 0 is the title and entry 1 the location. The first
            // DateAndHourParameter holds separate date and time pickers.
            var common = Section(parPage, "SessionDetailCommonSectionListView", 0);
            var date = Fields<DateAndHourParameter>(common)[0];
            // The values are set on the UI loop. Date and time are split from parDate: 18:00 three
            // days ahead sets that day's date and 18:00.
            OnLoop(() =>
            {
                Fields<EntrySportParameter>(common)[0].Text = parTitle;
                Fields<EntrySportParameter>(common)[1].Text = parLocation;
                Find<DatePicker>(date, "DatePicker").Date = parDate.Date;
                Find<TimePicker>(date, "TimePicker").Time = parDate.TimeOfDay;
            });
        }

        static SessionListPage OpenHistory()
        {
            SelectTab(MoreTab);
            // The first More menu item opens History.
            OnLoop(() => Find<ListView>(Top(MoreTab), "MainMenuListView").SelectedItem = ((MoreMenuViewModel)Top(MoreTab).BindingContext).MainMenuItems[0]);
            return Assert.IsType<SessionListPage>(Top(MoreTab));
        }

        static SessionDetailPage OpenDetail(int parTab, OneSession parSession)
        {
            // The session must already be in the tab's list. Selecting it pushes its detail page.
            OnLoop(() => Find<ListView>(Top(parTab), "SessionsListView").SelectedItem = Listed(Top(parTab)).Single(s => s._id == parSession._id));
            return Assert.IsType<SessionDetailPage>(Top(parTab));
        }

        /// <summary>A session stored the way another screen does (a trial added to the calendar).</summary>
        static OneSession AddStored(string parTitle, DateTime parDate, SessionType parType = SessionType.Training)
        {
            var session = new OneSession { title = parTitle, sport = "Running", date = parDate, session_type = parType };
            // This skips the form, so the type, sport and date go to the store exactly as given.
            Run(() => Store.RequestAddNewSession(session));
            return session;
        }

        /// <summary>A competition's first trial put in the calendar from its detail page: the session made.</summary>
        static OneSession AddCompetitionSession(string parCompetId)
        {
            // The intent's CompetId extra opens that competition's detail on tab 1. This returns
            // the one session the store links to it, and Single fails if there is none or more.
            AndroidHostRunner.NewIntent(new Intent().PutExtra("CompetId", parCompetId));
            var competition = (CompetitionDetailViewModel)Top(1).BindingContext;
            Run(() => competition.RequestAddOrRemoveTrialFromCalendar(competition.TrialViewModels.First()));
            Run(() => Tab(1).PopToRootAsync());
            return Run(() => Store.GetSessionsCreatedFromCompetition(parCompetId)).Single();
        }

        static void RemoveAll(params OneSession[] parSessions)
        {
            foreach (var session in parSessions)
                Run(() => Store.RequestRemoveSession(session));
        }

        static OneSession StoredByTitle(string parTitle) =>
            Run(() => Store.GetSessionListSinceDate(DateTime.MinValue, 0, 10000)).SingleOrDefault(s => s.title == parTitle);
        #endregion

        [Fact]
        public void Job23_the_calendar_tab_lists_the_coming_sessions_soonest_first_and_a_pull_refreshes_it()
        {
            var later = AddStored(Unique("Long run "), DateTime.Now.AddDays(9));
            var sooner = AddStored(Unique("Intervals "), DateTime.Now.AddDays(2));
            var past = AddStored(Unique("Old run "), DateTime.Now.AddDays(-2));
            SelectTab(CalendarTab);
            var list = Listed(Top(CalendarTab));
            // The filter ignores sessions from elsewhere. The session two days ahead must come
            // before the one nine days ahead, and the past one must not appear.
            Assert.Equal(new[] { sooner._id, later._id }, list.Select(s => s._id).Where(i => i == sooner._id || i == later._id));
            Assert.DoesNotContain(list, s => s._id == past._id);

            // Added from another screen while the list shows: a pull brings it in
            var added = AddStored(Unique("Tempo "), DateTime.Now.AddDays(4));
            var view = Find<ListView>(Top(CalendarTab), "SessionsListView");
            // After the pull, the new session is listed and IsRefreshing is back to false, so the
            // refresh has completed.
            OnLoop(view.BeginRefresh);
            Assert.Contains(Listed(Top(CalendarTab)), s => s._id == added._id);
            Assert.False(view.IsRefreshing);
            RemoveAll(later, sooner, past, added);
            SelectTab(1);
        }

        [Fact]
        public void Job24_history_lists_the_past_sessions_newest_first_fifty_at_a_time()
        {
            // Session i is i days in the past, so sessions[0], yesterday, is the newest and heads
            // the list.
            var sessions = Enumerable.Range(1, 55).Select(i => AddStored(Unique("Past "), DateTime.Now.AddDays(-i))).ToArray();
            var history = OpenHistory();
            Assert.Equal(CallaDex.Localisation.History, history.Title);
            var list = Listed(history);
            Assert.Equal(50, list.Count);
            Assert.Equal(sessions[0]._id, list[0]._id);

            // Showing item 49, the last of the first 50, loads the remaining 5.
            Raise(history, "OnSessionItemAppearing", null, new ItemVisibilityEventArgs(list[49], 49));
            Assert.Equal(55, Listed(history).Count);
            RemoveAll(sessions);
            Run(() => Tab(MoreTab).PopToRootAsync());
            SelectTab(1);
        }

        [Fact]
        public void Job25_a_future_training_goes_to_the_calendar_and_the_device_calendar_a_past_one_to_history()
        {
            SelectTab(CalendarTab);
            var form = OpenAddSession(CalendarTab, "Running", SessionType.Training);
            string title = Unique("Hill repeats ");
            // Three days ahead at 18:00, a future date, so the Calendar tab takes it.
            DateTime when = DateTime.Today.AddDays(3).AddHours(18);
            FillCommon(form, title, when, "Stadium");
            // Distance is the first field of the custom section. Its value is stored as the text
            // typed, "12".
            var distance = Fields<DistanceSportParameter>(Section(form, "SessionDetailCustomSectionListView", 0))[0];
            OnLoop(() => Find<NumericalEntrySportParameter>(distance, "EntryValue").Text = "12");
            Tap(form, "ButtonAddSession");

            Assert.Equal(CallaDex.Localisation.SessionAddedToCalendar, Recorder.Toasts.Last());
            var session = Assert.Single(Listed(Top(CalendarTab)), s => s.title == title);
            Assert.Equal((when, "Stadium", "12"), (session.date, session.location, session.sections[0].properties["Distance"]));
            var calendarEvent = EventOf(session);
            // The device calendar row copies the title and location.
            Assert.Equal((title, "Stadium"), ((string)calendarEvent["title"], (string)calendarEvent["eventLocation"]));

            // A past one: in History, not in the device calendar
            var history = OpenHistory();
            var pastForm = OpenAddSession(MoreTab, "Cycling", SessionType.Training);
            string pastTitle = Unique("Ride ");
            // Yesterday at 08:00 goes to History with a different toast, and calendarEventId stays
            // -1 because no event is made.
            FillCommon(pastForm, pastTitle, DateTime.Today.AddDays(-1).AddHours(8));
            Tap(pastForm, "ButtonAddSession");
            Assert.Equal(CallaDex.Localisation.SessionAddedToHistoric, Recorder.Toasts.Last());
            var past = Assert.Single(Listed(history), s => s.title == pastTitle);
            Assert.Equal(-1, past.calendarEventId);
            RemoveAll(session, past);
            Run(() => Tab(MoreTab).PopToRootAsync());
            SelectTab(1);
        }

        [Fact]
        public void Job26_a_session_detail_shows_its_fields_and_a_competition_session_opens_its_competition()
        {
            string competId = CreateCompetition(CreateUser(), Unique("Lake race "));   // before the loop holds this thread
            var training = new OneSession { title = Unique("Track "), sport = "Running", date = DateTime.Today.AddDays(5).AddHours(7), session_type = SessionType.Training,
                                            location = "Stadium", comment = "6 x 800 m", sections = { new OneSessionSection { properties = { ["Distance"] = "8" } } } };
            Run(() => Store.RequestAddNewSession(training));
            var compet = AddCompetitionSession(competId);

            SelectTab(CalendarTab);
            var detail = OpenDetail(CalendarTab, training);
            Assert.Equal(training.title, Find<Label>(detail, "TitleLabel").Text);
            var shown = Section(detail, "SessionDetailCommonSectionListView", 0);
            // The common section shows, in order, the formatted date and hour, the type, the
            // location and the comment.
            Assert.Equal(new[] { LocalisationHelper.FormatDateWithDayMonthYearHourAndMinutes(training.date), CallaDex.Localisation.SessionTypeTraining, "Stadium", "6 x 800 m" },
                         Fields<LabelSportParameter>(shown).Select(l => l.Text));
            // The distance is shown in the local unit, so 8 reads as 8 km or its miles form
            // depending on preferences.
            Assert.Equal(LocalisationHelper.FormatDistanceWithLocalDistanceUnit(8), Fields<LabelSportParameter>(Section(detail, "SessionDetailCustomSectionListView", 0))[0].Text);
            // The info button is hidden for a plain training.
            Assert.False(Find<Button>(detail, "ButtonInfoSession").IsVisible);
            Run(() => Tab(CalendarTab).PopToRootAsync());

            detail = OpenDetail(CalendarTab, compet);
            // For a competition session, the info button switches to tab 1 and opens that
            // competition.
            Tap(detail, "ButtonInfoSession");
            Assert.Same(Tab(1), Tabs.CurrentPage);
            Assert.Equal(competId, ((CompetitionDetailViewModel)Assert.IsType<CompetitionDetailPage>(Top(1)).BindingContext).competition_id);
            RemoveAll(training, compet);
            Run(() => Tab(CalendarTab).PopToRootAsync());
            Run(() => Tab(1).PopToRootAsync());
        }

        [Fact]
        public void Job27_editing_a_session_changes_it_and_its_calendar_event()
        {
            var session = new OneSession { title = Unique("Easy run "), sport = "Running", date = DateTime.Today.AddDays(6).AddHours(7), session_type = SessionType.Training,
                                           sections = { new OneSessionSection { properties = { ["Duration"] = "93600000" } } } };   // 26 h
            Run(() => Store.RequestAddNewSession(session));
            SelectTab(CalendarTab);
            var detail = OpenDetail(CalendarTab, session);
            Tap(detail, "ButtonEditSession");
            var form = Assert.IsType<AddOrEditSessionPage>(Top(CalendarTab));
            string title = Unique("Long run ");
            DateTime when = DateTime.Today.AddDays(7).AddHours(9);
            FillCommon(form, title, when, "Forest");
            // Validating keeps the same detail page on top and refreshes its title.
            Tap(form, "ButtonValidateEditSession");

            Assert.Same(detail, Top(CalendarTab));
            Assert.Equal(title, Find<Label>(detail, "TitleLabel").Text);
            // The session is found by its new title. The Duration entered at creation, 93600000
            // ms, survives the edit unchanged.
            var stored = StoredByTitle(title);
            Assert.Equal((when, "Forest", "93600000"), (stored.date, stored.location, stored.sections.Single().properties["Duration"]));
            var calendarEvent = EventOf(stored);
            // The event's dtstart is the new local date and hour as Unix milliseconds.
            Assert.Equal((title, "Forest", new DateTimeOffset(when).ToUnixTimeMilliseconds()), ((string)calendarEvent["title"], (string)calendarEvent["eventLocation"], (long)calendarEvent["dtstart"]));
            RemoveAll(stored);
            Run(() => Tab(CalendarTab).PopToRootAsync());
            SelectTab(1);
        }

        [Fact]
        public void Job28_deleting_a_session_once_confirmed_removes_it_and_its_calendar_event()
        {
            var session = AddStored(Unique("Recovery "), DateTime.Today.AddDays(8).AddHours(7));
            SelectTab(CalendarTab);
            var detail = OpenDetail(CalendarTab, session);

            Tap(detail, "ButtonRemoveSession");
            // Cancel leaves the detail page on top and the session stored.
            Tap(Assert.IsType<ConfirmDeleteSessionPage>(Top(CalendarTab)), "ButtonCancel");
            Assert.Same(detail, Top(CalendarTab));
            Assert.NotNull(StoredByTitle(session.title));

            Tap(detail, "ButtonRemoveSession");
            // Confirm returns to the list, and the session, its stored copy and its calendar row
            // are all gone.
            Tap(Assert.IsType<ConfirmDeleteSessionPage>(Top(CalendarTab)), "ButtonConfirm");
            Assert.IsType<SessionListPage>(Top(CalendarTab));
            Assert.DoesNotContain(Listed(Top(CalendarTab)), s => s._id == session._id);
            Assert.Null(StoredByTitle(session.title));
            Assert.Null(EventOf(session));
            SelectTab(1);
        }

        [Fact]
        public void A_session_form_refuses_an_empty_title_or_a_date_on_the_other_side_of_now()
        {
            SelectTab(CalendarTab);
            // The type popup closed without a choice opens no form
            Tap(Top(CalendarTab).ToolbarItems[0]);
            Pick("PossibleSportListView", i => true);
            Run(() => TopPopup.SendBackgroundClick());
            Assert.Null(TopPopup);
            Assert.IsType<SessionListPage>(Top(CalendarTab));

            var form = OpenAddSession(CalendarTab, "Swimming", SessionType.Training);
            string title = Unique("Pool ");
            // The first attempt has an empty title.
            FillCommon(form, "", DateTime.Today.AddDays(2));
            Tap(form, "ButtonAddSession");
            Assert.Equal(CallaDex.Localisation.ErrorFieldsValueNotValid, Find<Label>(form, "ErrorMessage").Text);
            // The calendar takes coming sessions only
            FillCommon(form, title, DateTime.Today.AddDays(-2));
            Tap(form, "ButtonAddSession");
            Assert.Equal(CallaDex.Localisation.ErrorFieldsValueNotValid, Find<Label>(form, "ErrorMessage").Text);
            // A distance that is no number
            FillCommon(form, title, DateTime.Today.AddDays(2));
            var distance = Fields<DistanceSportParameter>(Section(form, "SessionDetailCustomSectionListView", 0))[0];
            // Text that is not a number is refused as a distance.
            OnLoop(() => Find<NumericalEntrySportParameter>(distance, "EntryValue").Text = "ten");
            Tap(form, "ButtonAddSession");
            Assert.Equal(CallaDex.Localisation.ErrorFieldsValueNotValid, Find<Label>(form, "ErrorMessage").Text);
            // After three refusals the form is still on top and nothing was stored under the
            // title.
            Assert.Same(form, Top(CalendarTab));
            Assert.Null(StoredByTitle(title));
            Run(() => Tab(CalendarTab).PopToRootAsync());
            SelectTab(1);
        }

        [Fact]
        public void Session_fields_are_added_through_their_popup_and_removed_and_an_empty_section_can_go()
        {
            SelectTab(CalendarTab);
            var form = OpenAddSession(CalendarTab, "Running", SessionType.Training);
            var first = Section(form, "SessionDetailCustomSectionListView", 0);
            Tap(first, "ButtonAddSportParameter");
            var offered = ((ChooseSportParameterViewModel)Assert.IsType<ChooseOneSportParameterPopUp>(TopPopup).BindingContext).SportParametersItems;
            // The stored keys below show the section starting with Distance and Duration. Neither
            // is offered again, only the missing Speed, ElevationGain and ElevationLoss.
            Assert.Equal(new[] { "Speed", "ElevationGain", "ElevationLoss" }, offered.Select(p => p.GetParameterName()));
            Pick("SportParameterListView", i => ((RalreRel.Models.SportParams.ISportParameter)i).GetParameterName() == "Speed");
            // Distance is removed, so Duration stays and Speed follows it.
            var distance = Find<StackLayout>(first, "SessionSportParametersLayout").Children.Cast<OneSportParamTextView>().First(v => v.GetSportParams().GetParameterName() == "Distance");
            Raise(distance, "OnRemoveSportParameter_TapGestureEvent");

            // A new section once the last one has fields; an empty one can be removed
            Tap(form, "ButtonAddSection");
            // The new section is empty, so adding another is disabled until it has a field or is
            // removed.
            Assert.False(Find<Button>(form, "ButtonAddSection").IsEnabled);
            Tap(Section(form, "SessionDetailCustomSectionListView", 1), "ButtonRemoveSection");
            Assert.Single(Find<StackLayout>(form, "SessionDetailCustomSectionListView").Children);
            Assert.True(Find<Button>(form, "ButtonAddSection").IsEnabled);

            string title = Unique("Fartlek ");
            FillCommon(form, title, DateTime.Today.AddDays(3));
            Tap(form, "ButtonAddSession");
            var stored = StoredByTitle(title);
            // The key order shows Speed appended after Duration.
            Assert.Equal(new[] { "Duration", "Speed" }, stored.sections.Single().properties.Keys);
            RemoveAll(stored);

            // The only section emptied, then removed: a new one can still be added
            form = OpenAddSession(CalendarTab, "Running", SessionType.Training);
            first = Section(form, "SessionDetailCustomSectionListView", 0);
            // ToList takes a snapshot, because each removal changes Children during the loop.
            foreach (var field in Find<StackLayout>(first, "SessionSportParametersLayout").Children.ToList())
                Raise(field, "OnRemoveSportParameter_TapGestureEvent");
            // Emptying the only section also disables adding a section.
            Assert.False(Find<Button>(form, "ButtonAddSection").IsEnabled);
            Tap(first, "ButtonRemoveSection");
            // With zero sections, adding one is enabled again.
            Assert.Empty(Find<StackLayout>(form, "SessionDetailCustomSectionListView").Children);
            Assert.True(Find<Button>(form, "ButtonAddSection").IsEnabled);
            Run(() => Tab(CalendarTab).PopToRootAsync());
            SelectTab(1);
        }

        [Fact]
        public void A_competition_session_registers_the_device_as_participant_and_its_deletion_unregisters_it()
        {
            string competId = CreateCompetition(CreateUser(), Unique("Canal race "));
            var session = AddCompetitionSession(competId);
            // Adding the session registers the device, so the participant count goes from 0 to 1,
            // and it makes a calendar row.
            Assert.Equal(1, Fixture.Store.ParticipantCount(competId));
            Assert.NotNull(EventOf(session));

            SelectTab(CalendarTab);
            Tap(OpenDetail(CalendarTab, session), "ButtonRemoveSession");
            // The confirm page is on top. Confirming brings the count back to 0 and removes the
            // row.
            Tap(Top(CalendarTab), "ButtonConfirm");
            Assert.Equal(0, Fixture.Store.ParticipantCount(competId));
            Assert.Null(EventOf(session));
            SelectTab(1);
        }

        [Fact]
        public void Editing_a_past_session_touches_no_calendar_event()
        {
            var past = AddStored(Unique("Old ride "), DateTime.Now.AddDays(-3));
            // The row count is taken before the edit, so any new or changed event would show as a
            // difference.
            int events = Events.Count;

            OpenHistory();
            Tap(OpenDetail(MoreTab, past), "ButtonEditSession");
            // Only the location changes. The title and past date are kept, so the session stays in
            // History.
            FillCommon(Top(MoreTab), past.title, past.date, "Hills");
            Tap(Top(MoreTab), "ButtonValidateEditSession");
            Assert.Equal("Hills", StoredByTitle(past.title).location);
            Assert.Equal(events, Events.Count);
            RemoveAll(past);
            Run(() => Tab(MoreTab).PopToRootAsync());
            SelectTab(1);
        }
    }
}
