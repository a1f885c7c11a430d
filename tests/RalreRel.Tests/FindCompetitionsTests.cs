/*
 * Drives the Competitions tab's list page and the More tab's lists against the backend. Each test
 * seeds competitions with unique names through Compet, then types a place in the autocomplete box,
 * taps the GPS icon or opens the filter popup, and reads the names bound to CompetsListView. Other
 * tests' competitions share the backend, so checks use Contains or DoesNotContain, or keep only
 * names with the test's own prefix. Delays the app measures on the clock are covered with
 * Thread.Sleep, and its timers are fired with Loop.Advance. Filters survive a relaunch, so both
 * tests that set filters reset them before they end.
 */
using CallaDex;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using RalreRel.Droid;
using RalreRel.Models;
using RalreRel.ViewModels;
using RalreRel.Views;
using RalreRel.Views.SportParams;
using Rg.Plugins.Popup.Services;
using Stubs.Host;
using Xamarin.Forms;
using Xunit;

namespace RalreRel.Tests
{
    /// <summary>
    /// Finding competitions (jobs 7-12): by place, by GPS, with filters, page by page; the upcoming ones and the
    /// latest registrations from the More tab.
    /// </summary>
    public class FindCompetitionsTests : AppTest
    {
        public FindCompetitionsTests(AppFixture parFixture) : base(parFixture) { }

        /// <summary>
        /// The list page is the root of the Competitions tab, whatever is pushed above it.
        /// </summary>
        static CompetitionListPage ListPage => (CompetitionListPage)Tab((int)EPageStackType.CompetitionList).RootPage;
        static AutoCompleteView PlaceBox => Find<AutoCompleteView>(ListPage, "LocationChooserAutoComplete");
        /// <summary>
        /// Only the names of the bound summaries are returned, in list order.
        /// </summary>
        static List<string> Listed(Page parPage) => Find<ListView>(parPage, "CompetsListView").ItemsSource.Cast<OneCompetitionSummary>().Select(c => c.name).ToList();

        /// <summary>Types in an autocomplete box and lets the suggestion delay pass (real time for its clock check, then the timer).</summary>
        static void TypeAndWait(AutoCompleteView parBox, string parText)
        {
            OnLoop(() => parBox.Text = parText);
            // The sleep covers the clock check and Advance then fires the timer; both are needed
            // before suggestions appear.
            Thread.Sleep(500);
            AndroidHostRunner.Loop.Advance(1000);
        }

        /// <summary>
        /// The suggestion is picked from Suggestions as a tap would. First throws if none matches.
        /// </summary>
        static void Pick(AutoCompleteView parBox, Func<OneLocation, bool> parWhich) =>
            OnLoop(() => parBox.SuggestionsListView.SelectedItem = parBox.Suggestions.Cast<OneLocation>().First(parWhich));

        /// <summary>A competition of one trial starting parDays from today (before those other tests make 30 days ahead), made by parUser; gives its id.</summary>
        string Compet((string Email, string Password, string Nickname) parUser, string parName, string parTown, string parCounty, double parLat, double parLon,
            int parDays = 1, string parSport = "Running", string parDistance = "10")
        {
            // Each start is at 09:00 UTC, parDays after today: parDays 0 gives today and 2 gives
            // the day after tomorrow.
            DateTime start = DateTime.UtcNow.Date.AddDays(parDays).AddHours(9);
            var body = new
            {
                _id = "", name = parName, url_official = "", url_engagement = "", address_town = parTown, address_county = parCounty,
                address_pos = new[] { parLon, parLat }, day_start = start, day_end = start, last_contributor = "",
                trials = new[] { new { _id = "", sport = parSport, trial_start_hour = start, properties = new Dictionary<string, string> { ["Distance"] = parDistance }, attached_files = new Dictionary<string, string>() } }
            };
            // The PUT carries the user's credentials, and .Result blocks until the reply comes.
            var reply = Send(HttpMethod.Put, "compet", body, parUser.Email, parUser.Password).Result;
            Assert.True(reply.IsSuccessStatusCode);
            // The reply's compet_id is the new competition's id.
            return JsonConvert.DeserializeAnonymousType(reply.Content.ReadAsStringAsync().Result, new { compet_id = "" }).compet_id;
        }

        [Fact]
        public void Job07_a_town_lists_the_competitions_around_it_and_a_county_those_in_it()
        {
            var user = CreateUser();
            string evian = Unique("Evian swim "), thonon = Unique("Thonon run "), annecy = Unique("Annecy run "), brest = Unique("Brest run ");
            // Three competitions are in county 74 near or far from Evian, and one is in county 29.
            Compet(user, evian, "Évian-les-Bains", "74", 46.401, 6.590, parSport: "Swimming");
            Compet(user, thonon, "Thonon-les-Bains", "74", 46.371, 6.479);
            Compet(user, annecy, "Annecy", "74", 45.899, 6.129);
            Compet(user, brest, "Brest", "29", 48.390, -4.486);

            // Three letters ask for nothing
            var before = PlaceBox.Suggestions.Cast<OneLocation>().ToList();
            TypeAndWait(PlaceBox, "Evi");
            // The suggestions after three letters are the same as before typing.
            Assert.Equal(before, PlaceBox.Suggestions.Cast<OneLocation>());

            TypeAndWait(PlaceBox, "Evian");
            Assert.True(PlaceBox.SuggestionsListView.IsVisible);
            // Picking a town fills the box with its full name, hides the suggestions and lists
            // within the radius.
            Pick(PlaceBox, l => l.town?.town == "Évian-les-Bains");
            Assert.Equal("Évian-les-Bains", PlaceBox.Text);
            Assert.False(PlaceBox.SuggestionsListView.IsVisible);
            var listed = Listed(ListPage);
            Assert.Contains(evian, listed);
            Assert.Contains(thonon, listed);       // 9 km away
            Assert.DoesNotContain(annecy, listed); // 58 km away, the radius is 50 km
            Assert.DoesNotContain(brest, listed);

            // Picking a county lists by county, not by distance, so Brest appears and Evian does
            // not.
            TypeAndWait(PlaceBox, "Finis");
            Pick(PlaceBox, l => l.county?.county == "29");
            listed = Listed(ListPage);
            Assert.Contains(brest, listed);
            Assert.DoesNotContain(evian, listed);
        }

        [Fact]
        public void Job08_the_gps_icon_lists_the_competitions_around_the_device_or_says_the_gps_is_not_available()
        {
            var user = CreateUser();
            string gap = Unique("Gap trail "), briancon = Unique("Briancon trail ");
            Compet(user, gap, "Gap", "05", 44.559, 6.079);
            Compet(user, briancon, "Briançon", "05", 44.898, 6.643);
            var gpsIcon = Find<Image>(ListPage, "GpsLocalisationImage");

            // HostPosition is the position the stubbed geolocator reports.
            CrossGeolocator.HostPosition = new Position(44.56, 6.08);
            // The tap handler is raised with the icon as its sender.
            Raise(ListPage, "OnGpsLocalisationImageTapGestureEvent", gpsIcon);
            Assert.Equal(Localisation.MyPosition, PlaceBox.Text);
            var listed = Listed(ListPage);
            Assert.Contains(gap, listed);
            Assert.DoesNotContain(briancon, listed); // 58 km away
            // A position found shows the OK icon.
            Assert.Equal("GpsOk.png", ((FileImageSource)gpsIcon.Source).File);

            // Within 5 s a second tap keeps the list
            Raise(ListPage, "OnGpsLocalisationImageTapGestureEvent", gpsIcon);
            Assert.Contains(gap, Listed(ListPage));

            // Just over 5 s of real time passes, so the next tap asks the GPS again.
            Thread.Sleep(5100);
            // A null position stands for no GPS.
            CrossGeolocator.HostPosition = null;
            Recorder.Toasts.Clear();
            Raise(ListPage, "OnGpsLocalisationImageTapGestureEvent", gpsIcon);
            // Exactly one toast appears, the not-available message.
            Assert.Equal(new[] { Localisation.GpsNotAvailable }, Recorder.Toasts);
            Assert.Empty(Listed(ListPage));
            // 15 s of loop time lets the status poll run and switch the icon.
            AndroidHostRunner.Loop.Advance(15000);
            Assert.Equal("GpsNotOk.png", ((FileImageSource)gpsIcon.Source).File);

            // The GPS status polling, ended while the app is away, starts again when it comes back
            AndroidHostRunner.Stop();
            // Loop time passes while the app is stopped.
            AndroidHostRunner.Loop.Advance(15000);
            CrossGeolocator.HostPosition = new Position(44.56, 6.08);
            // The position is set before the restart, so the OK icon right after it shows the
            // polling ran again.
            AndroidHostRunner.Restart();
            Assert.Equal("GpsOk.png", ((FileImageSource)gpsIcon.Source).File);
            // The GPS goes back to unavailable for later tests.
            CrossGeolocator.HostPosition = null;
        }

        /// <summary>
        /// Depth first over logical children, root first, so controls nested in templates are
        /// found.
        /// </summary>
        static IEnumerable<Element> Tree(Element parRoot) => new[] { parRoot }.Concat(((IElementController)parRoot).LogicalChildren.SelectMany(Tree));

        static string FilterIcon => ((FileImageSource)Find<Image>(ListPage, "FilterSportImage").Source).File;

        static CompetitionFiltersPopUp OpenFilters()
        {
            Raise(ListPage, "OnFilterSportImageTapGestureEvent", Find<Image>(ListPage, "FilterSportImage"));
            return Assert.IsType<CompetitionFiltersPopUp>(TopPopup);
        }

        /// <summary>
        /// Each switch's binding item names its sport; the first switch for parSport is taken.
        /// </summary>
        static Switch SportSwitch(CompetitionFiltersPopUp parPopup, string parSport) => Tree(parPopup).OfType<Switch>()
            .First(s => ((CompetitionFiltersViewModel.CompetitionFiltersViewModelItem)s.BindingContext).Sport.name == parSport);

        /// <summary>
        /// Filter fields are found by their localised label within the specific filters layout.
        /// </summary>
        static OneSportParamTextView Filter(CompetitionFiltersPopUp parPopup, string parLabel) => Tree(Find<StackLayout>(parPopup, "SpecificFiltersListView"))
            .OfType<OneSportParamTextView>().First(v => ((OneSessionTextFieldViewModel)v.BindingContext).SessionFieldName == parLabel);

        static void SetFilter(CompetitionFiltersPopUp parPopup, string parLabel, string parValue) =>
            OnLoop(() => Filter(parPopup, parLabel).GetFieldContentView().FindByName<Entry>("EntryValue").Text = parValue);

        [Fact]
        public void Job09_a_sport_switched_off_and_a_minimum_distance_narrow_the_list_and_are_kept_until_reset()
        {
            var user = CreateUser();
            string run10 = Unique("Avignon 10k "), run42 = Unique("Avignon marathon "), ride = Unique("Avignon ride ");
            Compet(user, run10, "Avignon", "84", 43.949, 4.806);
            // All three are at Avignon: 10 km running, 42 km running, and 100 km cycling.
            Compet(user, run42, "Avignon", "84", 43.949, 4.806, parDistance: "42");
            Compet(user, ride, "Avignon", "84", 43.949, 4.806, parSport: "Cycling", parDistance: "100");
            TypeAndWait(PlaceBox, "Vaucl");
            Pick(PlaceBox, l => l.county?.county == "84");
            // Only this test's names are kept, in the order created.
            Assert.Equal(new[] { run10, run42, ride }, Listed(ListPage).Where(n => n.StartsWith("Avignon")));

            var popup = OpenFilters();
            // Cycling off and a 20 km minimum leave only the marathon: 10 is below 20 and the ride
            // is cycling.
            OnLoop(() => SportSwitch(popup, "Cycling").IsToggled = false);
            SetFilter(popup, Localisation.FilterDistanceMin, "20");
            // A tap outside closes the popup and applies the filters to the list.
            Run(() => popup.SendBackgroundClick());
            Assert.Null(TopPopup);
            Assert.Equal(new[] { run42 }, Listed(ListPage).Where(n => n.StartsWith("Avignon")));
            Assert.Equal("SportWithFilter.png", FilterIcon);

            // Kept for the next start
            AndroidHostRunner.Destroy();
            AndroidHostRunner.Launch<MainActivity>();
            // A start-up message popup may cover the page after a launch; it is removed so
            // TopPopup is the filter popup later.
            if (TopPopup is StartUpMessagePopUp startUpMessage)
                Run(() => PopupNavigation.Instance.RemovePageAsync(startUpMessage));
            Assert.Equal("SportWithFilter.png", FilterIcon);
            popup = OpenFilters();
            Assert.False(SportSwitch(popup, "Cycling").IsToggled);
            Assert.Equal("20", Filter(popup, Localisation.FilterDistanceMin).GetFieldContentView().FindByName<Entry>("EntryValue").Text);

            // The reset turns every sport on again while the popup is open.
            Raise(popup, "ButtonResetFilters_Clicked");
            Assert.True(SportSwitch(popup, "Cycling").IsToggled);
            Run(() => popup.SendBackgroundClick());
            Assert.Equal("SportNoFilter.png", FilterIcon);
            // The place is picked again so the list is reloaded without filters.
            TypeAndWait(PlaceBox, "Vaucl");
            Pick(PlaceBox, l => l.county?.county == "84");
            Assert.Equal(new[] { run10, run42, ride }, Listed(ListPage).Where(n => n.StartsWith("Avignon")));
        }

        [Fact]
        public void Job10_the_21st_result_comes_with_the_next_page_and_a_tapped_result_opens_its_detail()
        {
            var user = CreateUser();
            string prefix = Unique("Ajaccio race ") + " ";
            // 21 competitions start on days 1 to 21 at the same place.
            for (int i = 1; i <= 21; i++)
                Compet(user, prefix + i, "Ajaccio", "2A", 41.919, 8.738, parDays: i);
            TypeAndWait(PlaceBox, "Corse");
            Pick(PlaceBox, l => l.county?.county == "2A");
            var list = Find<ListView>(ListPage, "CompetsListView");
            var items = list.ItemsSource.Cast<OneCompetitionSummary>().ToList();
            // The first page holds 20 of them.
            Assert.Equal(20, items.Count(c => c.name.StartsWith(prefix)));

            // Raising the appearing event for item 19, the last one on the page, loads the next
            // page.
            Raise(ListPage, "OnCompetItemAppearing", list, new ItemVisibilityEventArgs(items[19], 19));
            items = list.ItemsSource.Cast<OneCompetitionSummary>().ToList();
            Assert.Equal(prefix + 21, items[20].name);

            // Selecting an item opens its detail page.
            OnLoop(() => list.SelectedItem = items[20]);
            var detail = Assert.IsType<CompetitionDetailPage>(Top((int)EPageStackType.CompetitionList));
            Assert.Equal(prefix + 21, ((CompetitionDetailViewModel)detail.BindingContext).competition_name);
            // The selection is cleared after opening, so the same item can be tapped again.
            Assert.Null(list.SelectedItem);
            Run(() => Tab((int)EPageStackType.CompetitionList).PopToRootAsync());
        }

        static Page OpenMore(MoreMenuAction parAction)
        {
            SelectTab((int)EPageStackType.More);
            var menu = (MoreMenuPage)Tab((int)EPageStackType.More).RootPage;
            // Selecting the menu item whose Action matches opens its page on the More tab.
            OnLoop(() => Find<ListView>(menu, "MainMenuListView").SelectedItem = ((MoreMenuViewModel)menu.BindingContext).MainMenuItems.First(i => i.Action == parAction));
            return Top((int)EPageStackType.More);
        }

        static void CloseMore()
        {
            // The More tab is popped back to its root and the Competitions tab is selected again
            // for the next test.
            Run(() => Tab((int)EPageStackType.More).PopToRootAsync());
            SelectTab((int)EPageStackType.CompetitionList);
        }

        [Fact]
        public void Job11_competitions_soon_lists_the_next_ones_of_the_device_country()
        {
            var user = CreateUser();
            string soon = Unique("Lille run "), later = Unique("Lille trail ");
            // The later competition is created first, so list order must come from start dates,
            // not from creation.
            Compet(user, later, "Lille", "59", 50.629, 3.057, parDays: 2);
            Compet(user, soon, "Lille", "59", 50.629, 3.057, parDays: 0);
            // A device in France
            AndroidHostRunner.SetLocale("fr_FR");
            try
            {
                var page = OpenMore(MoreMenuAction.ShowNextCompetitions);
                Assert.Equal(Localisation.CompetsSoon, page.Title);
                var listed = Listed(page);
                // The soon one must be listed, and before the later one.
                Assert.True(listed.IndexOf(soon) >= 0 && listed.IndexOf(soon) < listed.IndexOf(later));
            }
            finally
            {
                // The locale is restored even if an assertion fails.
                AndroidHostRunner.SetLocale("en_US");
                CloseMore();
            }
        }

        [Fact]
        public void Job12_last_registrations_lists_the_competitions_last_registered_to_first()
        {
            var user = CreateUser();
            string first = Unique("Nancy run "), last = Unique("Metz run ");
            string firstId = Compet(user, first, "Nancy", "54", 48.692, 6.184), lastId = Compet(user, last, "Metz", "57", 49.120, 6.176);
            // The registrations are sent without credentials, first one competition and then the
            // other.
            Assert.True(Send(HttpMethod.Put, "compet_participant", new { compet_id = firstId, device_id = Unique("device") }).Result.IsSuccessStatusCode);
            Assert.True(Send(HttpMethod.Put, "compet_participant", new { compet_id = lastId, device_id = Unique("device") }).Result.IsSuccessStatusCode);

            var page = OpenMore(MoreMenuAction.ShowLastCompetitionRegistrations);
            Assert.Equal(Localisation.LastRegistrations, page.Title);
            // The latest registration comes first.
            Assert.Equal(new[] { last, first }, Listed(page).Take(2));
            CloseMore();
        }

        [Fact]
        public void Filters_in_conflict_keep_the_filters_open_until_mended()
        {
            var popup = OpenFilters();
            // A minimum of 30 above a maximum of 10 is a conflict.
            SetFilter(popup, Localisation.FilterDistanceMin, "30");
            SetFilter(popup, Localisation.FilterDistanceMax, "10");
            // Neither a tap outside nor the back button closes the popup while the conflict stays.
            Run(() => popup.SendBackgroundClick());
            AndroidHostRunner.BackPress();
            Assert.Same(popup, TopPopup);
            // The maximum field's label turns to the error colour.
            Assert.Equal(App.Resources["ErrorTextColor"], Find<Label>(Filter(popup, Localisation.FilterDistanceMax), "SessionFieldNameLabel").TextColor);

            // A maximum equal to the minimum is accepted.
            SetFilter(popup, Localisation.FilterDistanceMax, "30");
            AndroidHostRunner.BackPress();
            Assert.Null(TopPopup);
            Assert.Equal("SportWithFilter.png", FilterIcon);

            popup = OpenFilters();
            // The filters are reset so later tests start without them.
            Raise(popup, "ButtonResetFilters_Clicked");
            Run(() => popup.SendBackgroundClick());
            Assert.Equal("SportNoFilter.png", FilterIcon);
        }
    }
}
