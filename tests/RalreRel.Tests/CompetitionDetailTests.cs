/*
 * Checks the competition detail page of the running app. DetailTest makes competitions on the
 * backend at fixed Strasbourg coordinates and reaches them as a user does, by searching the list
 * at the same point and selecting the item. It can also change a stored competition behind the
 * app's back. The tests read the detail view model and named controls, tap links, buttons and
 * gesture targets through the AppTest helpers, and watch Recorder for opened URIs and toasts.
 * Leave closes modal pages and pops the Competitions tab, so the next test starts from the list.
 */
using Newtonsoft.Json.Linq;
using RalreRel.Services;
using RalreRel.ViewModels;
using RalreRel.Views;
using Stubs.Host;
using Xamarin.Forms;
using Xunit;

namespace RalreRel.Tests
{
    /// <summary>
    /// What the competition detail tests share: competitions in Strasbourg (a place no other test
    /// uses, so the list search finds them on its first page), opened from the list.
    /// </summary>
    public abstract class DetailTest : AppTest
    {
        /// <summary>
        /// Used both when creating and when searching, so the search point is the competitions' own
        /// position.
        /// </summary>
        protected const double Latitude = 48.573, Longitude = 7.752;

        protected DetailTest(AppFixture parFixture) : base(parFixture) { }

        /// <summary>
        /// Unique appends a counter to "Alsace trail ", so every name differs but starts with the
        /// prefix Job13 checks.
        /// </summary>
        protected string CreateHere((string Email, string Password, string Nickname) parUser, params (string Sport, string Distance)[] parTrials) =>
            CreateCompetition(parUser, Unique("Alsace trail "), Latitude, Longitude, "Strasbourg", "67", parTrials);

        /// <summary>
        /// The author changes the competition on the backend (the stored one, changed, sent back),
        /// off the main loop the test thread may have become.
        /// </summary>
        protected void Change((string Email, string Password, string Nickname) parUser, string parCompetId, Action<JObject> parChange) => Task.Run(async () =>
        {
            // The whole stored JSON is sent back with only the changes applied, so untouched
            // fields keep their values, and the PUT carries the author's credentials; the awaits
            // run on the thread pool while Wait blocks the test thread.
            var compet = JObject.Parse(await (await Send(HttpMethod.Get, "compet?_id=" + parCompetId)).Content.ReadAsStringAsync());
            parChange(compet);
            Assert.True((await Send(HttpMethod.Put, "compet", compet, parUser.Email, parUser.Password)).IsSuccessStatusCode);
        }).Wait();

        /// <summary>The competitions around Strasbourg in the list, then a tap on one.</summary>
        protected static CompetitionDetailPage OpenFromList(string parCompetId)
        {
            // Selecting the tab and popping it to its root puts the list page on top, even if a
            // detail page was left open.
            SelectTab((int)EPageStackType.CompetitionList);
            Run(() => Tab((int)EPageStackType.CompetitionList).PopToRootAsync());
            var list = (CompetitionListPage)Top((int)EPageStackType.CompetitionList);
            var search = (CompetitionListViewModel)list.BindingContext;
            // The search uses the view model's chosen sports at these coordinates and is awaited
            // through Run, so CompetitionItems is filled before the lookup.
            Run(() => search.RequestLoadCompetitionAtPosition(search.SportsChoosenName, Latitude, Longitude, 0));
            // First throws if the competition did not come back from the search; selecting it
            // pushes the detail page.
            OnLoop(() => Find<ListView>(list, "CompetsListView").SelectedItem = search.CompetitionItems.First(c => c._id == parCompetId));
            return Assert.IsType<CompetitionDetailPage>(Top((int)EPageStackType.CompetitionList));
        }

        protected static CompetitionDetailViewModel Model(Page parPage) => (CompetitionDetailViewModel)parPage.BindingContext;

        protected static OneTrialViewModel SelectTrial(CompetitionDetailPage parPage, int parIndex)
        {
            // The index follows TrialViewModels order. The page's Content is its ListView, and
            // selecting the trial's view model there is what a tap on its row does.
            OneTrialViewModel trial = Model(parPage).TrialViewModels.ElementAt(parIndex);
            OnLoop(() => ((ListView)parPage.Content).SelectedItem = trial);
            return trial;
        }

        /// <summary>A button of the trial's cell, as the list makes it.</summary>
        protected static void TapTrialButton(CompetitionDetailPage parPage, int parIndex, string parHandler) =>
            Raise(((ITemplatedItemsView<Cell>)parPage.Content).TemplatedItems[parIndex], parHandler);

        /// <summary>
        /// Single throws unless the view has exactly one tap recognizer; SendTapped fires it with
        /// the view as sender.
        /// </summary>
        protected static void TapView(View parView) =>
            OnLoop(() => parView.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(parView));

        /// <summary>
        /// Pre-order, depth first: each child comes before its own descendants. For children B
        /// (holding C) and D, it gives B, C, D.
        /// </summary>
        protected static IEnumerable<Element> Descendants(Element parElement) =>
            ((IElementController)parElement).LogicalChildren.SelectMany(c => Descendants(c).Prepend(c));


        protected static void Leave()
        {
            // Pops modal pages one at a time until none remain, then resets the tab.
            while (App.MainPage.Navigation.ModalStack.Count > 0)
                Run(() => App.MainPage.Navigation.PopModalAsync());
            Run(() => Tab((int)EPageStackType.CompetitionList).PopToRootAsync());
            SelectTab((int)EPageStackType.CompetitionList);
        }
    }

    /// <summary>
    /// The competition detail: what it shows, its links, comments and reports (jobs 13, 14, 20).
    /// </summary>
    public class CompetitionDetailTests : DetailTest
    {
        public CompetitionDetailTests(AppFixture parFixture) : base(parFixture) { }

        [Fact]
        public void Job13_a_competition_from_the_list_shows_name_links_participants_trials_and_comments()
        {
            var user = CreateUser();
            string competId = CreateHere(user, ("Running", "10"), ("Running", "21"));
            // The comment is posted on the backend before the page opens, so it must appear
            // through the page's own load.
            Assert.True(Send(HttpMethod.Put, "comments/compet", new { compet_id = competId, message = "Great views" }, user.Email, user.Password).Result.IsSuccessStatusCode);

            var page = OpenFromList(competId);
            var model = Model(page);
            Assert.StartsWith("Alsace trail", model.competition_name);
            Assert.Equal(("https://race.example/", true), (Find<Label>(page, "LabelOfficialSite").Text, Find<Label>(page, "LabelOfficialSite").IsVisible));
            Assert.Equal(("https://race.example/register", true), (Find<Label>(page, "LabelEngagementSite").Text, Find<Label>(page, "LabelEngagementSite").IsVisible));
            Assert.Equal("Participants: 0", model.NbParticipantsFormated);
            Assert.Equal("Last update by " + user.Nickname, model.LastContributor);
            Assert.Equal(new[] { "10", "21" }, model.TrialViewModels.Select(t => t.trial.properties["Distance"]));
            Assert.Equal(("Great views", user.Nickname), (Assert.Single(model.Comments).message, model.Comments[0].author.nickname));

            // Selecting the first trial and then the second leaves only the second expanded.
            SelectTrial(page, 0);
            SelectTrial(page, 1);
            Assert.Equal(new[] { false, true }, model.TrialViewModels.Select(t => t.MustShowExpandedView));
            Leave();
        }

        [Fact]
        public void Job14_the_official_and_registration_links_open_and_a_malformed_one_shows_the_toast()
        {
            var user = CreateUser();
            string competId = CreateHere(user);
            var page = OpenFromList(competId);
            TapView(Find<Label>(page, "LabelOfficialSite"));
            TapView(Find<Label>(page, "LabelEngagementSite"));
            // Each tap on a link label records the opened URI, so the last two recorded are the
            // two addresses in tap order.
            Assert.Equal(new[] { "https://race.example/", "https://race.example/register" }, Recorder.OpenedUris.TakeLast(2).Select(u => u.ToString()));

            // A malformed address, and a registration link equal to it, which is hidden
            Change(user, competId, c => c["url_official"] = c["url_engagement"] = "race dot example");
            // Reopened from the list so the page loads the changed competition.
            page = OpenFromList(competId);
            Assert.False(Find<Label>(page, "LabelEngagementSite").IsVisible);
            // Comparing the count before and after shows that nothing opened for the malformed
            // address; the toast quotes it instead.
            int opened = Recorder.OpenedUris.Count;
            TapView(Find<Label>(page, "LabelOfficialSite"));
            Assert.Equal(opened, Recorder.OpenedUris.Count);
            Assert.Equal("Cannot open the address race dot example", Recorder.Toasts.Last());
            Leave();
        }

        [Fact]
        public void Job20_a_comment_after_the_login_page_then_reports_of_it_and_of_the_competition()
        {
            var user = CreateUser();
            string competId = CreateHere(user);
            var page = OpenFromList(competId);

            Type(page, "EntryComment", "See you at the start");
            // Sending while logged out pushes the login page. After the log-in, the tab returns to
            // the same detail page, and the comment has to be sent again.
            Tap(page, "SendCommentButton");
            var login = Assert.IsType<LoginPage>(Top((int)EPageStackType.CompetitionList));
            Type(login, "EntryEmail", user.Email);
            Type(login, "EntryPassword", user.Password);
            Tap(login, "ButtonConnect");
            Assert.Same(page, Top((int)EPageStackType.CompetitionList));
            Tap(page, "SendCommentButton");
            var comment = Assert.Single(Model(page).Comments);
            Assert.Equal(("See you at the start", user.Nickname), (comment.message, comment.author.nickname));
            // A sent comment empties the entry.
            Assert.Equal(string.Empty, Find<Entry>(page, "EntryComment").Text);

            // The comment's warning icon, then the page's: each report twice
            var commentIcon = Descendants(((ListView)page.Content).Footer as Element).OfType<Image>().Single(i => i.BindingContext == comment);
            // Each opener runs twice: the first report is accepted and the second for the same
            // item is refused, as the two expected toasts show.
            foreach (Action openReport in new Action[] { () => TapView(commentIcon), () => Raise(page, "ButtonReport_Clicked") })
                foreach (string expected in new[] { "Your report has been sent.", "You have already sent a report." })
                {
                    openReport();
                    var report = Assert.IsType<ReportPage>(Top((int)EPageStackType.CompetitionList));
                    Type(report, "ReasonEntry", new string('x', 301));   // pasted, too long: refused
                    Assert.False(Find<Button>(report, "ButtonReport").IsEnabled);
                    Type(report, "ReasonEntry", "Not a race");
                    Tap(report, "ButtonReport");
                    Assert.Equal(expected, Recorder.Toasts.Last());
                    // After each report, the report page is gone and the detail page is back on
                    // top.
                    Assert.Same(page, Top((int)EPageStackType.CompetitionList));
                }
            // LogOut ends the session, and Leave still clears any modal pages, which LogOut does
            // not touch.
            LogOut();
            Leave();
        }
    }
}
