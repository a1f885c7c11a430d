/*
 * Runs the competition form end to end: a test opens the form through the Competitions tab's + and
 * its login page, fills the common section and one section per trial, validates, then checks both
 * the detail page that follows and the competition the backend returns. FormTest supplies the two
 * lookups every form test uses: the edit controls of a section, and an item in a list of the top
 * popup. ContributeTests adds the steps around them, which are opening the form, picking a town,
 * writing GPX files, reading the backend and switching the time zone. UI changes go through
 * OnLoop, Tap, Raise and Type, while backend reads run on a task. Each test creates its own user
 * and ends with LogOut.
 */
using RalreRel.Models;
using RalreRel.Services;
using RalreRel.ViewModels;
using RalreRel.Views;
using RalreRel.Views.SportParams;
using Newtonsoft.Json;
using Stubs.Host;
using Xamarin.Forms;
using Xunit;

namespace RalreRel.Tests
{
    /// <summary>The forms of competitions and sessions: their fields and the popups' lists.</summary>
    public abstract class FormTest : AppTest
    {
        protected FormTest(AppFixture parFixture) : base(parFixture) { }

        /// <summary>The edit controls of a section, in order, by type.</summary>
        protected static List<T> Fields<T>(SessionSectionView parSection) =>
            Find<StackLayout>(parSection, "SessionSportParametersLayout").Children.Cast<OneSportParamTextView>().Select(v => v.GetFieldContentView()).OfType<T>().ToList();

        /// <summary>Taps the first item that fits in a list of the top popup.</summary>
        protected static void Pick(string parList, Func<object, bool> parItem) => OnLoop(() =>
        {
            // Only the top popup is searched, so the popup that owns the list must already be
            // open; Assert.IsType on TopPopup comes first in the callers.
            var list = TopPopup.FindByName<ListView>(parList);
            // Setting SelectedItem stands for a tap on the item. First throws when no item fits,
            // which fails the test at this point rather than later.
            list.SelectedItem = list.ItemsSource.Cast<object>().First(parItem);
        });
    }

    /// <summary>
    /// Contributing competitions (jobs 21, 22): the form reached through the Competitions tab's +,
    /// behind the login gate; its trials, popups and file picker; the save on the backend.
    /// </summary>
    public class ContributeTests : FormTest
    {
        public ContributeTests(AppFixture parFixture) : base(parFixture) { }

        /// <summary>
        /// The tab index as an int, the form SelectTab and Top take.
        /// </summary>
        const int CompetTab = (int)EPageStackType.CompetitionList;

        #region Form helpers
        /// <summary>
        /// Every child of the named StackLayout is cast to a section, so any other child type would
        /// throw. In a form, the common list holds one section (name, town, link) and the custom
        /// list holds one section per trial, in the order they were added.
        /// </summary>
        static List<SessionSectionView> Sections(Page parPage, string parList) => Find<StackLayout>(parPage, parList).Children.Cast<SessionSectionView>().ToList();

        /// <summary>+ on the Competitions tab, through the login page.</summary>
        static AddOrEditCompetitionPage OpenFormAndLogIn((string Email, string Password, string Nickname) parUser)
        {
            // The + is the first toolbar item of the page on top of the tab.
            SelectTab(CompetTab);
            Tap(Top(CompetTab).ToolbarItems[0]);
            // A user who is not logged in gets the login page first. Each step asserts the page
            // type, so a wrong screen fails where it appears.
            var login = Assert.IsType<LoginPage>(Top(CompetTab));
            Type(login, "EntryEmail", parUser.Email);
            Type(login, "EntryPassword", parUser.Password);
            Tap(login, "ButtonConnect");
            // After connecting, the form is on top of the same tab stack.
            return Assert.IsType<AddOrEditCompetitionPage>(Top(CompetTab));
        }

        /// <summary>Add trial, then the sport in the popup: the new section.</summary>
        static SessionSectionView AddTrial(Page parPage, string parSport, int parInDays = 40)
        {
            // The tap opens the sport popup; the section only exists once a sport is picked in it.
            Tap(parPage, "ButtonAddTrial");
            Assert.IsType<ChooseOneSportPopUp>(TopPopup);
            Pick("PossibleSportListView", i => ((CompetitionFiltersViewModel.CompetitionFiltersViewModelItem)i).Sport.name == parSport);
            // The new trial is the last section of the custom list.
            var trial = Sections(parPage, "CompetitionDetailCustomSectionListView").Last();
            // The first DateAndHourParameter of the section holds the start date. With the default
            // of 40 days a trial starts later than one added with 39.
            OnLoop(() => Find<DatePicker>(Fields<DateAndHourParameter>(trial)[0], "DatePicker").Date = DateTime.Today.AddDays(parInDays));
            return trial;
        }

        static void SetTown(AutoCompleteView parTown, string parText)
        {
            // Both real time and loop time must pass. The sleep covers the delay the box measures
            // on the clock, and Advance lets its timer fire and fill the suggestions.
            OnLoop(() => parTown.Text = parText);
            Thread.Sleep(600);   // the search starts 500 ms after the last keystroke
            AndroidHostRunner.Loop.Advance(1000);
            // The first suggestion is taken as a tap would. First throws if the search gave none.
            OnLoop(() => parTown.SuggestionsListView.SelectedItem = parTown.SuggestionsListView.ItemsSource.Cast<OneLocation>().First());
        }

        static string WriteGpx(string parName = "route.gpx", int parPoints = 2)
        {
            // Files go to the host's data directory, where the stubbed document picker can hand
            // them back.
            string file = Path.Combine(AndroidHostRunner.DataDir, parName);
            // Each point's decimals come from i % 1000: point 0 is at 46.4000, 6.5900 and point 1
            // at 46.4001, 6.5901, and point 1000 repeats point 0. With 15000 points the file
            // passes 512000 bytes, as the route test asserts.
            File.WriteAllText(file, "<?xml version=\"1.0\"?><gpx version=\"1.1\" creator=\"test\" xmlns=\"http://www.topografix.com/GPX/1/1\"><trk><name>r</name><trkseg>"
                + string.Concat(Enumerable.Range(0, parPoints).Select(i => $"<trkpt lat=\"46.{4000 + i % 1000}\" lon=\"6.{5900 + i % 1000}\"/>")) + "</trkseg></trk></gpx>");
            return file;
        }

        /// <summary>A GET on the backend, off the main loop (whose thread the test holds).</summary>
        string ServerGet(string parPath) => Task.Run(async () => await (await Send(HttpMethod.Get, parPath)).Content.ReadAsStringAsync()).Result;

        /// <summary>
        /// The backend's copy of one competition, deserialised into the app's own model so fields
        /// compare directly.
        /// </summary>
        OneCompetition ServerCompetition(string parId) => JsonConvert.DeserializeObject<OneCompetition>(ServerGet("compet?_id=" + parId));

        /// <summary>Runs with the device in another time zone.</summary>
        static void InZone(string parZone, Action parAction)
        {
            // The previous TZ is kept so it can be put back. A null value passed back to
            // SetEnvironmentVariable removes the variable again.
            string zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", parZone);
            // TimeZoneInfo caches the local zone; clearing the cache makes the new TZ take effect
            // inside parAction.
            TimeZoneInfo.ClearCachedData();
            try { parAction(); }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        #endregion

        [Fact]
        public void Job21_a_competition_with_a_route_and_a_price_is_saved_then_shown()
        {
            var user = CreateUser();
            var page = OpenFormAndLogIn(user);
            var common = Sections(page, "CompetitionDetailCommonSectionListView")[0];
            string name = Unique("Lake trail ");
            // The first text entry of the common section is the competition's name here, as the
            // check on saved.name shows.
            OnLoop(() => Fields<EntrySportParameter>(common)[0].Text = name);
            // "Evian" is only the typed text; the town saved is the suggestion's full name,
            // checked below.
            SetTown(Fields<TownSelectorParameter>(common)[0], "Evian");

            // Trial 1: a route picked in the document picker
            var route = AddTrial(page, "Running");
            OnLoop(() => Fields<EntrySportParameter>(route)[0].Text = "Lake 10 km");
            // The stubbed picker returns PickedDocument when the browse handler runs. It is reset
            // right after so later browses don't pick the same file.
            Android.App.Activity.PickedDocument = WriteGpx();
            Raise(Fields<FilePickerParameter>(route)[0], "ButtonBrowse_Clicked");
            Android.App.Activity.PickedDocument = null;

            // Trial 2: a price in €
            var priced = AddTrial(page, "Cycling", 39);
            OnLoop(() => Fields<EntrySportParameter>(priced)[0].Text = "Lake 60 km");
            var price = Fields<PriceSportParameter>(priced)[0];
            OnLoop(() => Find<NumericalEntrySportParameter>(price, "EntryValue").Text = "25");
            Tap(price, "ButtonChooseCurrency");
            // The currency is chosen by its symbol in the popup's list.
            Pick("CurrencyListView", i => ((RalreRel.ViewModels.SportParams.ChooseCurrencyViewModel.ChooseCurrencyItemViewModel)i).CurrencySymbol == "€");

            Tap(page, "ButtonValidateCompetition");
            // Saving a new competition shows the XP popup before anything else.
            var xp = Assert.IsType<WinXpPopUp>(TopPopup);
            // A new competition is worth 50 XP in the message.
            Assert.Equal(string.Format(CallaDex.Localisation.CurrentXp, 50), ((WinXpViewModel)xp.BindingContext).CurrentXpMessage);
            // Tapping the popup closes it and leaves the detail page on top.
            Raise(xp, "OnPopUpTapped");

            var detail = Assert.IsType<CompetitionDetailPage>(Top(CompetTab));
            var shown = (CompetitionDetailViewModel)detail.BindingContext;
            // The detail page lists the trials in the order they were added.
            Assert.Equal(new[] { "Lake 10 km", "Lake 60 km" }, shown.TrialViewModels.Select(t => t.trial.trial_name));
            var saved = ServerCompetition(shown.competition_id);
            Assert.Equal((name, "Évian-les-Bains"), (saved.name, saved.address_town));
            // The saved route is served under the static path named in attached_files["RouteMap"],
            // and it still holds the track points written above.
            Assert.Contains("<trkpt", ServerGet("../static/" + saved.trials[0].attached_files["RouteMap"]));
            // The price is stored as value and symbol joined by "|".
            Assert.Equal("25|€", saved.trials[1].properties["Price"]);
            // The competition spans its trials: from the earliest start to the latest
            Assert.Equal((saved.trials[1].trial_start_hour, saved.trials[0].trial_start_hour), (saved.day_start, saved.day_end));
            LogOut();
        }

        [Fact]
        public void Job22_editing_a_competition_changes_its_link_and_adds_a_trial()
        {
            var user = CreateUser();
            // The competition is made on the backend, not through the form.
            string id = CreateCompetition(user, Unique("Hill race "));
            // The start hour is read before the edit so it can be compared after a save done in
            // another zone.
            DateTime? start = ServerCompetition(id).trials[0].trial_start_hour;
            // The login goes through the network manager directly instead of a login page.
            Run(() => Get<NetworkConnectionManager>().RequestConnect(user.Email, user.Password));
            // An intent carrying CompetId opens that competition's detail page on the Competitions
            // tab.
            AndroidHostRunner.NewIntent(new Android.Content.Intent().PutExtra("CompetId", id));
            var detail = Assert.IsType<CompetitionDetailPage>(Top(CompetTab));

            InZone("Europe/Paris", () =>   // a user in France: the trials keep their start hours
            {
                // Raising the handler opens the same form used for new competitions, filled with
                // this competition.
                Raise(detail, "ButtonEditCompetition_Clicked");
                var page = Assert.IsType<AddOrEditCompetitionPage>(Top(CompetTab));
                var common = Sections(page, "CompetitionDetailCommonSectionListView")[0];
                OnLoop(() => Fields<EntrySportParameter>(common)[0].Text = "https://hill.example/");
                // The trial sent by the backend helper has no name yet: the form asks for one
                OnLoop(() => Fields<EntrySportParameter>(Sections(page, "CompetitionDetailCustomSectionListView")[0])[0].Text = "Hill 10 km");
                var added = AddTrial(page, "Swimming");
                OnLoop(() => Fields<EntrySportParameter>(added)[0].Text = "Hill swim");
                // The save happens inside the zone, so the start hours are sent from the Paris
                // time zone.
                Tap(page, "ButtonValidateCompetition");
            });
            var xp = Assert.IsType<WinXpPopUp>(TopPopup);
            // An edit is worth 40 XP, against 50 for a new competition.
            Assert.Equal(string.Format(CallaDex.Localisation.CurrentXp, 40), ((WinXpViewModel)xp.BindingContext).CurrentXpMessage);
            Raise(xp, "OnPopUpTapped");

            // After an edit the existing detail page stays on top and is refreshed; no new page is
            // pushed.
            Assert.Same(detail, Top(CompetTab));
            var shown = (CompetitionDetailViewModel)detail.BindingContext;
            Assert.Equal("https://hill.example/", shown.url_official);
            Assert.Equal(new[] { "Running", "Swimming" }, shown.TrialViewModels.Select(t => t.trial.sport));
            var saved = ServerCompetition(id);
            // The trial's start hour is compared with the one read before the edit, so a shift
            // caused by the zone would fail here.
            Assert.Equal(("https://hill.example/", "Hill 10 km", start, "Hill swim"), (saved.url_official, saved.trials[0].trial_name, saved.trials[0].trial_start_hour, saved.trials[1].trial_name));
            LogOut();
        }

        [Fact]
        public void A_competition_without_name_or_trial_is_refused_with_its_message()
        {
            var user = CreateUser();
            var page = OpenFormAndLogIn(user);
            var common = Sections(page, "CompetitionDetailCommonSectionListView")[0];
            // The sport popup closed without a choice adds no trial
            Tap(page, "ButtonAddTrial");
            // A tap outside closes the sport popup without a choice.
            Run(() => TopPopup.SendBackgroundClick());
            Assert.Empty(Sections(page, "CompetitionDetailCustomSectionListView"));

            SetTown(Fields<TownSelectorParameter>(common)[0], "Annecy");
            Tap(page, "ButtonValidateCompetition");
            // With the town set but no name, the fields error is shown.
            Assert.Equal(CallaDex.Localisation.ErrorFieldsValueNotValid, Find<Label>(page, "ErrorMessage").Text);

            OnLoop(() => Fields<EntrySportParameter>(common)[0].Text = Unique("Lonely race "));
            // The toast count is taken so the check below can show that a refused save raises
            // none.
            int toasts = Recorder.Toasts.Count;
            Tap(page, "ButtonValidateCompetition");
            // With a name but no trial, the specific no-trial message replaces the fields error.
            Assert.Equal(CallaDex.Localisation.ErrorNoTrialAdded, Find<Label>(page, "ErrorMessage").Text);
            // The refused save leaves the form open on the tab.
            Assert.Same(page, Top(CompetTab));
            Assert.Equal(toasts, Recorder.Toasts.Count);
            LogOut();
        }

        [Fact]
        public void The_route_must_be_a_gpx_file_under_500_kB_that_parses()
        {
            var user = CreateUser();
            var page = OpenFormAndLogIn(user);
            // The trial's first file picker is the route picker.
            var route = Fields<FilePickerParameter>(AddTrial(page, "TrailRunning"))[0];
            // This local Pick hides FormTest.Pick inside the method. It browses one file through
            // the stubbed picker, clears the pick, and returns whether the picker's value is now
            // valid.
            bool Pick(string parFile)
            {
                Android.App.Activity.PickedDocument = parFile;
                Raise(route, "ButtonBrowse_Clicked");
                Android.App.Activity.PickedDocument = null;
                return route.IsViewValueValid();
            }
            // The name ends in .gpx but the content is not XML, so only parsing can refuse it.
            string notes = Path.Combine(AndroidHostRunner.DataDir, "notes.gpx");
            File.WriteAllText(notes, "not a route");

            Assert.False(Pick(notes));
            // This is valid GPX content under a .txt name, so the extension alone must refuse it.
            Assert.False(Pick(WriteGpx("route.txt")));
            Assert.False(Pick(WriteGpx("long.gpx", 15000)));
            // The long file has the same shape as a good one, and its size is checked to lie
            // between 512000 and 600000 bytes, so the refusal above comes from the 500 kB limit.
            Assert.InRange(new FileInfo(Path.Combine(AndroidHostRunner.DataDir, "long.gpx")).Length, 512000, 600000);
            string good = WriteGpx();
            Assert.True(Pick(good));
            // A cancelled picker keeps the file chosen before
            Assert.True(Pick(null));
            // After a cancelled pick the picker still holds the path of the good file.
            Assert.Equal(good, route.GetViewValue());
            LogOut();
        }
    }
}
