/*
 * Runs the Friends tab with two fresh accounts per test. Invitations and registrations are set up
 * straight on the backend (Invite and PUT compet_participant), and what each account sees is
 * checked on its FriendListPage after logging in through the tab's login page. Rows are matched by
 * the friend's nickname, and their invitation_status is read. A row's buttons are reached by
 * selecting the row first and then raising the button's handler. Every LogIn is followed by
 * LogOut, so the next LogIn finds the login page again.
 */
using CallaDex;
using Newtonsoft.Json;
using RalreRel.Models;
using RalreRel.Services;
using RalreRel.ViewModels;
using RalreRel.Views;
using Stubs.Host;
using Xamarin.Forms;
using Xunit;

namespace RalreRel.Tests
{
    /// <summary>
    /// Friends (jobs 29-31), with two accounts A and B: invitations by nickname, accepting, removing, a friend's next
    /// competitions.
    /// </summary>
    public class FriendsTests : AppTest
    {
        public FriendsTests(AppFixture parFixture) : base(parFixture) { }

        const int FriendsTab = (int)EPageStackType.FriendList;

        static void LogIn((string Email, string Password, string Nickname) parUser)
        {
            // The tab selected again 200 ms after a start (TabbedPageRendererFixScrollIssue) is behind us
            AndroidHostRunner.Loop.Advance(200);
            SelectTab(FriendsTab);
            // The tab shows the login page while nobody is logged in.
            var login = Assert.IsType<LoginPage>(Top(FriendsTab));
            Type(login, "EntryEmail", parUser.Email);
            Type(login, "EntryPassword", parUser.Password);
            Tap(login, "ButtonConnect");
            // A successful connect leaves the friend list on top.
            Assert.IsType<FriendListPage>(Top(FriendsTab));
        }

        /// <summary>
        /// Rows are read from whatever page is on top of the Friends tab.
        /// </summary>
        static List<OneFriendViewModel> Rows => Find<ListView>(Top(FriendsTab), "FriendListView").ItemsSource.Cast<OneFriendViewModel>().ToList();

        /// <summary>
        /// The result is null when no row has the nickname, which is how a removed friend is
        /// checked.
        /// </summary>
        static FriendStatus? StatusOf((string Email, string Password, string Nickname) parUser) =>
            Rows.FirstOrDefault(r => r.friend.shared_infos.nickname == parUser.Nickname)?.friend.invitation_status;

        /// <summary>Taps a row (it expands), then one of its buttons.</summary>
        static void TapRowButton((string Email, string Password, string Nickname) parUser, string parHandler)
        {
            var page = Top(FriendsTab);
            // Selecting the row expands it so its buttons act on that friend.
            OnLoop(() => Find<ListView>(page, "FriendListView").SelectedItem = Rows.First(r => r.friend.shared_infos.nickname == parUser.Nickname));
            Raise(page, parHandler);
        }

        /// <summary>
        /// The user id is read from the auth_token reply, requested with that user's credentials.
        /// </summary>
        string UserId((string Email, string Password, string Nickname) parUser) => JsonConvert.DeserializeAnonymousType(
            Send(HttpMethod.Get, "auth_token", null, parUser.Email, parUser.Password).Result.Content.ReadAsStringAsync().Result, new { user_id = "" }).user_id;

        /// <summary>
        /// The invitation is sent with the inviter's credentials.
        /// </summary>
        void Invite((string Email, string Password, string Nickname) parFrom, (string Email, string Password, string Nickname) parTo) =>
            Assert.True(Send(HttpMethod.Put, "friend", new { friend_id = UserId(parTo) }, parFrom.Email, parFrom.Password).Result.IsSuccessStatusCode);

        /// <summary>Types in an autocomplete box and lets the suggestion delay pass (real time for its clock check, then the timer).</summary>
        static void TypeAndWait(AutoCompleteView parBox, string parText)
        {
            OnLoop(() => parBox.Text = parText);
            // The sleep covers the clock check and Advance then fires the timer.
            Thread.Sleep(500);
            AndroidHostRunner.Loop.Advance(1000);
        }

        [Fact]
        public void Job30_a_nickname_typed_from_four_letters_suggests_users_and_the_one_picked_is_invited()
        {
            var a = CreateUser();
            var b = CreateUser();
            LogIn(a);
            Tap(Top(FriendsTab).ToolbarItems[0]);
            var page = Assert.IsType<AddFriendPage>(Top(FriendsTab));
            var box = Find<AutoCompleteView>(page, "NicknameAutoComplete");
            var button = Find<Button>(page, "ButtonAddFriend");

            // Three letters ask for nothing, so there are no suggestions.
            TypeAndWait(box, b.Nickname.Substring(0, 3));
            Assert.Empty(box.Suggestions);

            TypeAndWait(box, "nobody" + b.Nickname);
            // An unmatched name gives one placeholder suggestion carrying the no-match text.
            var none = Assert.Single(box.Suggestions.Cast<OneUserByNickname>());
            Assert.Equal(Localisation.NoNicknameMatch, none.shared_info.nickname);
            OnLoop(() => box.SuggestionsListView.SelectedItem = none);
            // Picking the placeholder leaves the add button disabled.
            Assert.False(button.IsEnabled);

            TypeAndWait(box, b.Nickname);
            OnLoop(() => box.SuggestionsListView.SelectedItem = box.Suggestions.Cast<OneUserByNickname>().First(u => u.shared_info.nickname == b.Nickname));
            Assert.True(button.IsEnabled);
            Tap(page, "ButtonAddFriend");
            Assert.IsType<FriendListPage>(Top(FriendsTab));
            // The invited user now shows as invitation sent.
            Assert.Equal(FriendStatus.InvitationSent, StatusOf(b));
            LogOut();
        }

        [Fact]
        public void Job29_an_invitation_is_listed_on_both_sides_accepted_then_removed()
        {
            var a = CreateUser();
            var b = CreateUser();
            // The invitation is made on the backend, then checked from both sides.
            Invite(a, b);

            LogIn(a);
            Assert.Equal(FriendStatus.InvitationSent, StatusOf(b));
            LogOut();

            LogIn(b);
            Assert.Equal(FriendStatus.InvitationReceived, StatusOf(a));
            // Only the receiver can confirm; confirming turns the row into a friend.
            TapRowButton(a, "ButtonConfirmFriend_Clicked");
            Assert.Equal(FriendStatus.Friends, StatusOf(a));
            LogOut();

            LogIn(a);
            Assert.Equal(FriendStatus.Friends, StatusOf(b));
            Recorder.Toasts.Clear();
            TapRowButton(b, "ButtonRemoveFriend_Clicked");
            // Removing shows one toast naming the friend.
            Assert.Equal(new[] { string.Format(Localisation.FriendRemoved, b.Nickname) }, Recorder.Toasts);
            Assert.Null(StatusOf(b));
            LogOut();
        }

        [Fact]
        public void Job31_a_friend_s_next_competitions_list_those_the_friend_registered_to()
        {
            var a = CreateUser();
            var b = CreateUser();
            // Each user invites the other on the backend before a's list is read.
            Invite(a, b);
            Invite(b, a);
            string name = Unique("Friend race ");
            string competId = CreateCompetition(a, name);
            // b registers to a's competition with b's credentials.
            Assert.True(Send(HttpMethod.Put, "compet_participant", new { compet_id = competId, device_id = Unique("device") }, b.Email, b.Password).Result.IsSuccessStatusCode);

            LogIn(a);
            TapRowButton(b, "ButtonViewFriendCompetList_Clicked");
            var page = Assert.IsType<CompetitionListNoFiltersPage>(Top(FriendsTab));
            Assert.Equal(string.Format(Localisation.UserNextCompetList, b.Nickname), page.Title);
            var listed = Find<ListView>(page, "CompetsListView").ItemsSource.Cast<OneCompetitionSummary>();
            // Only the competition b registered to is listed.
            Assert.Equal(new[] { name }, listed.Select(c => c.name));
            LogOut();
        }
    }
}
