/*
 * These tests drive the app's More tab (preferences, contact and credits) and the trial
 * share-to-Facebook flow. They check effects beyond the screen: the fixture's server store, a
 * credentials file, the secure account store, and recorded URIs and OAuth requests. Switches and
 * labels are found by walking logical children depth-first, so switch indexes 0 to 3 follow the
 * preferences page layout. Each test that changes state puts it back, with switches restored,
 * stacks popped to root, the competitions tab selected and the user logged out, so later tests
 * start from the same screen.
 */
using RalreRel.Helpers;
using RalreRel.Services;
using RalreRel.ViewModels;
using RalreRel.Views;
using Stubs.Host;
using Xamarin.Auth;
using Xamarin.Forms;
using Xunit;
using static RalreRel.Tests.AccountTests;

namespace RalreRel.Tests
{
    /// <summary>
    /// Preferences (32), contact (33), credits (34) and sharing a trial on Facebook (19).
    /// </summary>
    public class SettingsTests : AppTest
    {
        public SettingsTests(AppFixture parFixture) : base(parFixture) { }

        /// <summary>
        /// Tab positions as ints, the form the Top, Tab and SelectTab helpers take.
        /// </summary>
        const int Competitions = (int)EPageStackType.CompetitionList, More = (int)EPageStackType.More;

        /// <summary>
        /// Switch 1 of the preferences decides whether this file exists, so its presence is the
        /// observable effect of that switch.
        /// </summary>
        static string CredentialsFile => Path.Combine(AndroidHostRunner.DataDir, "Documents", "Credentials.json");

        /// <summary>The elements of a page, in the order of its layout.</summary>
        static IEnumerable<Element> Descendants(Element parElement) =>
            ((IElementController)parElement).LogicalChildren.SelectMany(c => new[] { c }.Concat(Descendants(c)));

        /// <summary>
        /// The change is made on the UI loop, so the switch's toggled handlers run there before the
        /// test reads their effects.
        /// </summary>
        static void Toggle(Switch parSwitch, bool parOn) => OnLoop(() => parSwitch.IsToggled = parOn);

        /// <summary>
        /// Result blocks until the store answers; a null result becomes an empty list so Empty and
        /// Any work on it.
        /// </summary>
        static List<Account> FacebookAccounts() => SecureStorageAccountStore.FindAccountsForServiceAsync("Facebook").Result ?? new List<Account>();

        /// <summary>Opens the competition's detail and expands its first trial; gives the trial's cell.</summary>
        static Cell OpenFirstTrial(string parCompetId)
        {
            // Opens the detail from outside the tab, so Top(Competitions) is the detail page
            // afterwards.
            Run(() => App.ShowOneCompetScreen(parCompetId));
            var detail = Assert.IsType<CompetitionDetailPage>(Top(Competitions));
            var list = (ListView)detail.Content;
            var trial = ((CompetitionDetailViewModel)detail.BindingContext).TrialViewModels.First();
            // Selecting the first trial view model expands its row; the row at index 0 is the cell
            // of that same trial.
            OnLoop(() => list.SelectedItem = trial);
            return ((ITemplatedItemsView<Cell>)list).TemplatedItems[0];
        }

        /// <summary>More → Preferences, then the switch of this rank set, and back.</summary>
        static void SetPreference(int parSwitch, bool parOn)
        {
            // The switch is picked by its position among all switches of the page, in layout
            // order.
            ChooseMenu(MoreMenuAction.ShowPreferences);
            Toggle(Descendants(Top(More)).OfType<Switch>().ElementAt(parSwitch), parOn);
            // Back to the root of More and onto the competitions tab, so OpenFirstTrial next finds
            // its page on top of that stack.
            Run(() => Tab(More).PopToRootAsync());
            SelectTab(Competitions);
        }

        static void CloseDetail()
        {
            Run(() => Tab(Competitions).PopToRootAsync());
        }

        [Fact]
        public void Job32_each_preference_switch_does_what_it_says()
        {
            var user = CreateUser();
            string competId = CreateCompetition(user, Unique("Unit trail"));
            LogIn(user.Email, user.Password);
            // A Facebook account is stored first, so switch 2 turned off can be seen removing it.
            OnLoop(() => SecureStorageAccountStore.SaveAsync(new Account("fb-user", new Dictionary<string, string>()), "Facebook"));
            Assert.NotEmpty(FacebookAccounts());
            string deviceId = Get<IDeviceIdManager>().GetUniqueId();
            // Baseline: the server's device record starts with notifications accepted, so the
            // later false reading comes from switch 3.
            Assert.True(Fixture.Store.GetDevice(deviceId).accept_notification);

            ChooseMenu(MoreMenuAction.ShowPreferences);
            var switches = Descendants(Assert.IsType<PreferencesPage>(Top(More))).OfType<Switch>().ToList();
            // Switch 0 on makes trial distances show in miles, checked at the trial cell below.
            Toggle(switches[0], true);
            Toggle(switches[1], false);
            Assert.False(File.Exists(CredentialsFile));
            // Switch 2 off drops the stored Facebook accounts at once, not at the next share.
            Toggle(switches[2], false);
            Assert.Empty(FacebookAccounts());
            // Switch 3 reaches the server: the device record's accept_notification follows it.
            Toggle(switches[3], false);
            Assert.False(Fixture.Store.GetDevice(deviceId).accept_notification);

            Assert.Contains("6.21 miles", Descendants(OpenFirstTrial(competId)).OfType<Label>().Select(l => l.Text));
            CloseDetail();

            // Same four switches back to their start values, each with its effect checked again.
            Toggle(switches[0], false);
            Toggle(switches[1], true);
            Assert.True(File.Exists(CredentialsFile));
            Toggle(switches[2], true);
            Toggle(switches[3], true);
            Assert.True(Fixture.Store.GetDevice(deviceId).accept_notification);
            Run(() => Tab(More).PopToRootAsync());
            LogOut();
        }

        [Fact]
        public void Job33_contact_shows_the_device_id_the_server_received()
        {
            ChooseMenu(MoreMenuAction.ShowContact);
            // The contact page shows the device id in an entry; a server record under that text
            // proves it is the id the server received.
            string shown = Find<Entry>(Assert.IsType<ContactPage>(Top(More)), "EntryDeviceId").Text;
            Assert.NotNull(Fixture.Store.GetDevice(shown));
            Run(() => Tab(More).PopToRootAsync());
            SelectTab(Competitions);
        }

        [Fact]
        public void Job34_credits_list_categories_and_people_and_a_contact_opens()
        {
            ChooseMenu(MoreMenuAction.ShowCredits);
            var credits = Assert.IsType<CreditsPage>(Top(More));
            var labels = Descendants(credits).OfType<Label>().Select(l => l.Text).ToList();
            // The category title is read from the resources, so the check holds in any language.
            Assert.Contains(CallaDex.Localisation.ResourceManager.GetString("CreditCategoryDevelopment"), labels);
            Assert.Contains("Alex Martin", labels);

            var contacts = Descendants(credits).OfType<Label>().Where(l => l.GestureRecognizers.Count > 0).ToList();
            var mail = contacts.First(l => l.Text.Contains('@'));
            var site = contacts.First(l => l.Text.StartsWith("https://"));
            OnLoop(() => ((TapGestureRecognizer)mail.GestureRecognizers[0]).SendTapped(mail));
            OnLoop(() => ((TapGestureRecognizer)site.GestureRecognizers[0]).SendTapped(site));
            // The mail label opens as a mailto: URI of its text and the site label as its own
            // text; TakeLast(2) expects them in tap order.
            Assert.Equal(new[] { new Uri("mailto:" + mail.Text), new Uri(site.Text) }, Recorder.OpenedUris.TakeLast(2));
            Run(() => Tab(More).PopToRootAsync());
            SelectTab(Competitions);
        }

        [Fact]
        public void Job19_sharing_a_trial_posts_the_text_shown_and_keeps_the_account_only_when_asked()
        {
            var user = CreateUser();
            string name = Unique("Shared trail");
            string competId = CreateCompetition(user, name);
            // Runs first keeping the account, then not, so both settings of switch 2 are checked
            // on a real share.
            foreach (bool keep in new[] { true, false })
            {
                SetPreference(2, keep);
                var cell = OpenFirstTrial(competId);
                // The share button has no name to find it by, so it is picked by its image file.
                var facebook = Descendants(cell).OfType<Button>().Single(b => b.ImageSource is FileImageSource f && f.File == "Facebook.png");
                OnLoop(() => facebook.SendClicked());
                var share = Assert.IsType<ShareFacebookPage>(Top(Competitions));
                string text = Find<Editor>(share, "EditorMessageFacebook").Text;
                Assert.Contains(name, text);

                // Requests are counted before the share, so Skip gives exactly the one this tap
                // posted.
                int posted = Recorder.OAuthRequests.Count;
                Tap(share, "ShareButton");
                var request = Recorder.OAuthRequests.Skip(posted).Single();
                Assert.Equal(text, request.Parameters["message"]);
                // The account under HostUser is still stored only when switch 2 was on.
                Assert.Equal(keep, FacebookAccounts().Any(a => a.Username == OAuth2Authenticator.HostUser));
                CloseDetail();
            }
            // Leaves switch 2 on, the start value other tests rely on.
            SetPreference(2, true);
        }
    }
}
