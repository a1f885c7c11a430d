/*
 * These tests start, stop and feed the Android MainActivity through AndroidHostRunner, then read
 * the tab stacks, popups, activity state and recorded URIs. Relaunch destroys the running activity
 * before launching a new one, so each call counts as a fresh app start, optionally carrying a
 * competition id. A test that leaves the app on another tab or without an activity restores it at
 * the end, so later tests find the competitions tab on a running activity.
 */
using RalreRel.Droid;
using RalreRel.Views;
using Stubs.Host;
using Xamarin.Forms;
using Xunit;

namespace RalreRel.Tests
{
    /// <summary>
    /// The start on the stand-in host and the jobs it runs by itself (35, 36, 37), and back presses.
    /// </summary>
    public class StartTests : AppTest
    {
        public StartTests(AppFixture parFixture) : base(parFixture) { }

        static void Relaunch(string parCompetId = null)
        {
            // Destroying first makes the launch a new start, which the start-up message counts.
            AndroidHostRunner.Destroy();
            AndroidHostRunner.Launch<MainActivity>(parCompetId);
        }

        [Fact]
        public void Start_shows_the_four_tabs_with_the_competition_tab()
        {
            string screen = AndroidHostRunner.DescribeScreen();
            // The selected tab appears in brackets, so this checks both the tab order and that
            // Competitions is the one shown.
            Assert.Contains("tabs: Calendar | [Competitions] | Friends | More", screen);
            Assert.Contains("page: CompetitionListPage", screen);
        }

        [Fact]
        public void Job35_switching_tabs_refreshes_the_tab_shown()
        {
            var stacks = Get<CurrentStackPageManager>();
            SelectTab((int)EPageStackType.More);
            Assert.Equal(EPageStackType.More, stacks.CurrentPageStack);
            // Logged out: the friends tab gives way to the login page
            SelectTab((int)EPageStackType.FriendList);
            Assert.Equal(EPageStackType.FriendList, stacks.CurrentPageStack);
            Assert.IsType<LoginPage>(Top((int)EPageStackType.FriendList));
            SelectTab((int)EPageStackType.CompetitionList);
        }

        [Fact]
        public void Job36_the_start_up_message_shows_from_the_third_launch_again_three_launches_after_remind_me_later_and_lets_go_to_the_store()
        {
            // As on a fresh install: the message first shows at the third launch
            Get<RalreRel.Services.Internal.LocalDatabaseStorageManager>().DropCollection("StartUpMessage");
            // With the collection dropped, launches one and two show nothing and launch three
            // shows the message.
            Relaunch();
            Relaunch();
            Assert.Null(TopPopup);
            Relaunch();
            Assert.IsType<StartUpMessagePopUp>(TopPopup);
            // Remind me later starts the count again: two more launches without the message, the
            // third with it.
            Raise(TopPopup, "ButtonRemindMeLater_Clicked");
            Relaunch();
            Relaunch();
            Assert.Null(TopPopup);
            Relaunch();
            Assert.IsType<StartUpMessagePopUp>(TopPopup);
            // Accepting closes the popup, leaving the stack empty, and opens the Play Store
            // address.
            Raise(TopPopup, "ButtonValidate_Clicked");
            Assert.Empty(Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack);
            Assert.Contains(Recorder.OpenedUris, u => u.ToString() == CallaDex.Localisation.PlayStoreURL);

            // Accepted: not shown again
            Relaunch();
            Assert.Null(TopPopup);
        }

        [Fact]
        public void Job37_a_launch_or_a_new_intent_with_a_competition_opens_it()
        {
            var user = CreateUser();
            string competId = CreateCompetition(user, "Deep link trail");
            SelectTab((int)EPageStackType.More);

            // The intent arrives while More is selected, so the assertions show it switching to
            // the competitions tab and pushing the detail.
            AndroidHostRunner.NewIntent(new Android.Content.Intent().PutExtra("CompetId", competId));
            Assert.Same(Tab((int)EPageStackType.CompetitionList), Tabs.CurrentPage);
            var detail = Assert.IsType<CompetitionDetailPage>(Top((int)EPageStackType.CompetitionList));
            Assert.Equal("Deep link trail", ((RalreRel.ViewModels.CompetitionDetailViewModel)detail.BindingContext).competition_name);

            // A cold launch with the id opens the same detail; one back press then pops it to the
            // list.
            Relaunch(competId);
            Assert.IsType<CompetitionDetailPage>(Top((int)EPageStackType.CompetitionList));
            AndroidHostRunner.BackPress();
            Assert.IsType<CompetitionListPage>(Top((int)EPageStackType.CompetitionList));
        }

        [Fact]
        public void Back_press_closes_a_popup_first_then_finishes_the_activity()
        {
            Run(() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new ChooseSessionTypePopUp()));
            // The first press only closes the popup and the activity stays resumed; the second
            // press finishes it.
            AndroidHostRunner.BackPress();
            Assert.Null(TopPopup);
            Assert.Equal("resumed", AndroidHostRunner.Activity.State);

            AndroidHostRunner.BackPress();
            Assert.Equal("destroyed", AndroidHostRunner.Activity.State);
            // Launches again so the tests after this one have a running activity.
            AndroidHostRunner.Launch<MainActivity>();
        }
    }
}
