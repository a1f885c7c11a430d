/*
 * Drives the running app as a user would to check account handling. Each test makes its own
 * account on the backend with CreateUser, then types, taps and switches tabs through the AppTest
 * helpers, which run each step on the host main loop until it is idle. It then asserts on the page
 * at the top of a tab and on NetworkConnectionManager. All tests share one launched app, so each
 * ends logged out with the pages it pushed popped, either through LogOut or by popping a tab
 * itself; a leftover page or session would make the next test's FriendsLogin or ChooseMenu
 * assertion fail.
 */
using System.Net;
using CallaDex;
using Newtonsoft.Json;
using RalreRel.Droid;
using RalreRel.Helpers;
using RalreRel.Services;
using RalreRel.ViewModels;
using RalreRel.Views;
using RalreRel.WebRequest;
using Stubs.Host;
using Xamarin.Forms;
using Xunit;

namespace RalreRel.Tests
{
    /// <summary>
    /// Account jobs 1-6: log in, create an account, reset or change the password, log out, update the account.
    /// </summary>
    public class AccountTests : AppTest
    {
        public AccountTests(AppFixture parFixture) : base(parFixture) { }

        /// <summary>
        /// Tab and Top index Tabs.Children with these values, so the EPageStackType values must
        /// follow the order of the tabbed page's children.
        /// </summary>
        const int Competitions = (int)EPageStackType.CompetitionList, Friends = (int)EPageStackType.FriendList, More = (int)EPageStackType.More;

        /// <summary>The login page the Friends tab shows while logged out.</summary>
        internal static LoginPage FriendsLogin()
        {
            // Assert.IsType throws unless the Friends tab's top page is a LoginPage, so this only
            // succeeds while logged out with nothing pushed over the login page.
            SelectTab(Friends);
            return Assert.IsType<LoginPage>(Top(Friends));
        }

        internal static void LogIn(string parEmail, string parPassword) => Connect(FriendsLogin(), parEmail, parPassword);

        /// <summary>
        /// Both entries are filled before the tap so the page's checks see both values; the tap
        /// runs the log-in on the loop, so its result page or error is in place when Connect
        /// returns.
        /// </summary>
        static void Connect(LoginPage parLogin, string parEmail, string parPassword)
        {
            Type(parLogin, "EntryEmail", parEmail);
            Type(parLogin, "EntryPassword", parPassword);
            Tap(parLogin, "ButtonConnect");
        }

        /// <summary>More tab, then the menu entry of this action.</summary>
        internal static void ChooseMenu(MoreMenuAction parAction)
        {
            SelectTab(More);
            var menu = Assert.IsType<MoreMenuPage>(Top(More));
            // Single throws when the menu has no item for the action, or more than one, so asking
            // for Disconnect while logged out fails here (Job05 shows the entry goes away).
            var item = ((MoreMenuViewModel)menu.BindingContext).MainMenuItems.Single(i => i.Action == parAction);
            // Setting SelectedItem on the named ListView stands in for the user's tap on the
            // entry, and the navigation it starts finishes on the loop before return.
            OnLoop(() => Find<ListView>(menu, "MainMenuListView").SelectedItem = item);
        }

        static string Error(Page parPage) => Find<Label>(parPage, "ErrorMessage").Text;

        /// <summary>
        /// By default this starts from the Friends login page. With another tab, it taps
        /// ButtonCreateAccount on that tab's top page, which must be the login page that a gated
        /// action pushed there. The fixed password "secret1" and both agreements are filled in, so
        /// only the field a test changes afterwards can make creation fail.
        /// </summary>
        static CreateAccountPage FillCreateAccount(string parEmail, string parNickname, int parTab = Friends)
        {
            Tap(parTab == Friends ? FriendsLogin() : Top(parTab), "ButtonCreateAccount");
            var create = Assert.IsType<CreateAccountPage>(Top(parTab));
            Type(create, "EntryEmail", parEmail);
            Type(create, "EntryConfirmEmail", parEmail);
            Type(create, "EntryPassword", "secret1");
            Type(create, "EntryNickName", parNickname);
            // The chained assignment turns both switches on in one pass of the loop.
            OnLoop(() => Find<Switch>(create, "SwitchAcceptTos").IsToggled = Find<Switch>(create, "SwitchAcceptPP").IsToggled = true);
            return create;
        }

        [Fact]
        public void Job01_log_in_refuses_a_wrong_password_and_comes_back_after_a_restart()
        {
            var user = CreateUser();
            var login = FriendsLogin();
            // An e-mail without the expected form keeps ButtonConnect disabled, even with the
            // right password.
            Type(login, "EntryEmail", "not-an-email");
            Type(login, "EntryPassword", user.Password);
            Assert.False(Find<Button>(login, "ButtonConnect").IsEnabled);

            LogIn(user.Email, "wrong-password");
            // The server's refusal shows on the same login page as HttpStatusCodeHelper's text for
            // Unauthorized, and the app still has no client credentials.
            Assert.Equal(HttpStatusCodeHelper.TranslateHttpResultCode(HttpStatusCode.Unauthorized), Error(login));
            Assert.True(Get<NetworkConnectionManager>().NeedClientCredentials());

            LogIn(user.Email, user.Password);
            Assert.IsType<FriendListPage>(Top(Friends));

            // A restart: a new process reads the saved credentials
            DependencyService.RegisterSingleton(new WebRequestManager());
            // The MainActivity is destroyed and launched again with a new WebRequestManager
            // registered, so only stored data can carry the session; IsConnected being true
            // afterwards shows the credentials were saved.
            AndroidHostRunner.Destroy();
            AndroidHostRunner.Launch<MainActivity>();
            Assert.True(Get<NetworkConnectionManager>().IsConnected());
            SelectTab(Friends);
            Assert.IsType<FriendListPage>(Top(Friends));
            LogOut();
        }

        [Fact]
        public void Job02_an_account_is_created_once_and_not_with_a_one_letter_nickname()
        {
            string nickname = Unique("new");
            var create = FillCreateAccount(nickname + "@example.org", "A");
            // A one-letter nickname keeps ButtonCreate disabled; the full nickname typed next
            // enables it, and creating the account also logs the user in.
            Assert.False(Find<Button>(create, "ButtonCreate").IsEnabled);

            Type(create, "EntryNickName", nickname);
            Tap(create, "ButtonCreate");
            Assert.True(Get<NetworkConnectionManager>().IsConnected());
            Assert.IsType<FriendListPage>(Top(Friends));
            LogOut();

            // The same e-mail with a new nickname is refused with the conflict message, and no
            // session is started.
            create = FillCreateAccount(nickname + "@example.org", Unique("other"));
            Tap(create, "ButtonCreate");
            Assert.Equal(Localisation.ErrorConflictCreateAccount, Error(create));
            Assert.True(Get<NetworkConnectionManager>().NeedClientCredentials());
            // Already logged out, so the test only pops the Friends tab and shows the Competitions
            // tab instead of calling LogOut.
            Run(() => Tab(Friends).PopToRootAsync());
            SelectTab((int)EPageStackType.CompetitionList);
        }

        [Fact]
        public void Job03_a_lost_password_is_reset_with_the_mailed_code_not_an_expired_one()
        {
            var user = CreateUser();
            Tap(FriendsLogin(), "ButtonPasswordLost");
            var lost = Assert.IsType<PasswordLostPage>(Top(Friends));
            Type(lost, "EntryEmail", user.Email);
            Type(lost, "EntryNewPassword", "newsecret");

            // With a negative lifetime, the code the store issues has expired by the time it is
            // used. The lifetime is restored right after the tap, so the second code stays valid.
            // LastResetCode gives the code issued for that e-mail, as if read from the mail.
            Fixture.Store.ResetCodeLifetime = TimeSpan.FromMinutes(-1);
            Tap(lost, "ButtonSendReInitCode");
            Fixture.Store.ResetCodeLifetime = TimeSpan.FromMinutes(15);
            Type(lost, "EntryPasswordCode", Fixture.Store.LastResetCode(user.Email));
            Tap(lost, "ButtonSetNewPasswd");
            // An expired code gets ErrorResetCodeNoMoreValid, while a code that was never issued
            // gets ErrorResetCodeNotValid (Password_lost_tells_an_unknown_email_and_a_wrong_code).
            Assert.Equal(Localisation.ErrorResetCodeNoMoreValid, Error(lost));

            Tap(lost, "ButtonSendReInitCode");
            Type(lost, "EntryPasswordCode", Fixture.Store.LastResetCode(user.Email));
            Tap(lost, "ButtonSetNewPasswd");
            // A successful reset returns to the login page, where the new password then logs in.
            Assert.IsType<LoginPage>(Top(Friends));

            LogIn(user.Email, "newsecret");
            Assert.IsType<FriendListPage>(Top(Friends));
            LogOut();
        }

        [Fact]
        public void Job04_the_password_is_changed_with_the_right_old_one_only()
        {
            var user = CreateUser();
            Tap(FriendsLogin(), "ButtonChangePassword");
            var change = Assert.IsType<ChangePasswordPage>(Top(Friends));
            Type(change, "EntryEmail", user.Email);
            Type(change, "EntryPassword", "not-my-password");
            Type(change, "EntryNewPassword", "newsecret");
            Tap(change, "ButtonValidate");
            // A wrong old password gives ErrorUnauthorized and keeps the page and its entries, so
            // only EntryPassword is typed again.
            Assert.Equal(Localisation.ErrorUnauthorized, Error(change));

            Type(change, "EntryPassword", user.Password);
            Tap(change, "ButtonValidate");
            Assert.IsType<LoginPage>(Top(Friends));

            LogIn(user.Email, "newsecret");
            Assert.IsType<FriendListPage>(Top(Friends));
            LogOut();
        }

        [Fact]
        public void Job05_disconnect_logs_out_and_the_friends_tab_shows_the_login_page()
        {
            var user = CreateUser();
            LogIn(user.Email, user.Password);
            Assert.IsType<FriendListPage>(Top(Friends));

            // Disconnecting through the menu shows the toast, drops the credentials and takes the
            // Disconnect entry off the More menu. FriendsLogin then asserts that the Friends tab
            // is back on its login page.
            ChooseMenu(MoreMenuAction.Disconnect);
            Assert.Contains(Localisation.DisconnectSuccessful, Recorder.Toasts);
            Assert.True(Get<NetworkConnectionManager>().NeedClientCredentials());
            Assert.DoesNotContain(((MoreMenuViewModel)Top(More).BindingContext).MainMenuItems, i => i.Action == MoreMenuAction.Disconnect);
            FriendsLogin();
            SelectTab((int)EPageStackType.CompetitionList);
        }

        [Fact]
        public void Job06_account_info_shows_nickname_and_gender_and_a_change_reaches_the_server()
        {
            var user = CreateUser();
            LogIn(user.Email, user.Password);
            ChooseMenu(MoreMenuAction.ShowAccountInfos);
            var account = Assert.IsType<UpdateUserAccountPage>(Top(More));
            Assert.Equal(user.Nickname, Find<Entry>(account, "EntryNickName").Text);
            // CreateUser made the account with gender "M", shown as the switch off; turning it on
            // is sent as "F".
            Assert.False(Find<Switch>(account, "SwitchGender").IsToggled);

            string nickname = Unique("renamed");
            Type(account, "EntryNickName", nickname);
            OnLoop(() => Find<Switch>(account, "SwitchGender").IsToggled = true);
            // The password changed on another device: the token got at log-in still identifies the user
            Assert.True(Send(HttpMethod.Post, "users/change_password", new { mail = user.Email, old_password = user.Password, new_password = "elsewhere1" }).Result.IsSuccessStatusCode);
            // The update still goes through after the backend password changed, and the More tab
            // returns to its menu.
            Tap(account, "ButtonUpdate");
            Assert.IsType<MoreMenuPage>(Top(More));

            string userId = Get<NetworkConnectionManager>().GetLocalUserId();
            // The server is read directly, with the user id NetworkConnectionManager keeps, so the
            // check does not rest on what the app shows; Run waits on the loop until the request
            // task completes.
            var reply = Run(() => Send(HttpMethod.Get, "users/infos?userid=" + userId));
            // DeserializeAnonymousType takes the shape, string fields nickname and gender, from
            // the template object.
            var info = JsonConvert.DeserializeAnonymousType(reply.Content.ReadAsStringAsync().Result, new { nickname = "", gender = "" });
            Assert.Equal((nickname, "F"), (info.nickname, info.gender));
            LogOut();
        }

        [Fact]
        public void A_gated_page_shows_after_logging_in_or_creating_an_account_from_its_login_page()
        {
            var user = CreateUser();
            SelectTab(Competitions);
            var list = Assert.IsType<CompetitionListPage>(Top(Competitions));
            // Raise calls the page's AddCompetition_Activated handler as its toolbar item would;
            // while logged out, the tab gets a LoginPage pushed instead of the editor.
            Raise(list, "AddCompetition_Activated");
            Connect(Assert.IsType<LoginPage>(Top(Competitions)), user.Email, user.Password);
            // After logging in from that page, the login page is gone and the stack holds the list
            // with the competition editor on top, the page the gated action asked for.
            Assert.Equal(new[] { typeof(CompetitionListPage), typeof(AddOrEditCompetitionPage) }, Tab(Competitions).Navigation.NavigationStack.Select(p => p.GetType()));
            Run(() => Tab(Competitions).PopToRootAsync());
            LogOut();

            Raise(list, "AddCompetition_Activated");
            string nickname = Unique("gated");
            // The same gate is passed by creating an account: FillCreateAccount taps
            // ButtonCreateAccount on the Competitions tab's login page.
            Tap(FillCreateAccount(nickname + "@example.org", nickname, Competitions), "ButtonCreate");
            Assert.Equal(new[] { typeof(CompetitionListPage), typeof(AddOrEditCompetitionPage) }, Tab(Competitions).Navigation.NavigationStack.Select(p => p.GetType()));
            Run(() => Tab(Competitions).PopToRootAsync());
            LogOut();
        }

        [Fact]
        public void Create_account_checks_the_emails_the_password_and_both_agreements_before_sending()
        {
            var create = FillCreateAccount(Unique("check") + "@example.org", Unique("check"));
            // Taps create and returns the error shown. Each check below breaks one rule after
            // restoring the one before, so the error names only that rule.
            string Refused()
            {
                Tap(create, "ButtonCreate");
                return Error(create);
            }
            Type(create, "EntryConfirmEmail", "other@example.org");
            Assert.Equal(Localisation.EmailsDontMatch, Refused());
            Type(create, "EntryConfirmEmail", Find<Entry>(create, "EntryEmail").Text);
            // "abcde" (5 characters) is refused as too short and "abcdef" (6) passes on to the
            // next check.
            Type(create, "EntryPassword", "abcde");
            Assert.Equal(Localisation.PasswordTooShort, Refused());
            Type(create, "EntryPassword", "abcdef");
            OnLoop(() => Find<Switch>(create, "SwitchAcceptTos").IsToggled = false);
            Assert.Equal(Localisation.ErrorTosNotAccepted, Refused());
            // Tuple assignment sets both switches in one loop pass: terms accepted, privacy
            // agreement refused.
            OnLoop(() => (Find<Switch>(create, "SwitchAcceptTos").IsToggled, Find<Switch>(create, "SwitchAcceptPP").IsToggled) = (true, false));
            Assert.Equal(Localisation.ErrorPPNotAccepted, Refused());
            // None of the refused attempts left the app with credentials.
            Assert.True(Get<NetworkConnectionManager>().NeedClientCredentials());
            Run(() => Tab(Friends).PopToRootAsync());
            SelectTab(Competitions);
        }

        [Fact]
        public void Password_lost_tells_an_unknown_email_and_a_wrong_code()
        {
            var user = CreateUser();
            Tap(FriendsLogin(), "ButtonPasswordLost");
            var lost = Assert.IsType<PasswordLostPage>(Top(Friends));
            // A fresh unique address has no account, so sending a code is refused with
            // ErrorEmailNotFound.
            Type(lost, "EntryEmail", Unique("nobody") + "@example.org");
            Tap(lost, "ButtonSendReInitCode");
            Assert.Equal(Localisation.ErrorEmailNotFound, Error(lost));

            Type(lost, "EntryEmail", user.Email);
            Tap(lost, "ButtonSendReInitCode");
            // For a known e-mail, sending the code empties the error label.
            Assert.Equal(string.Empty, Error(lost));
            // This code is typed by hand, not taken from the store, so the server rejects it.
            Type(lost, "EntryPasswordCode", "1234567");
            Type(lost, "EntryNewPassword", "newsecret");
            Tap(lost, "ButtonSetNewPasswd");
            Assert.Equal(Localisation.ErrorResetCodeNotValid, Error(lost));
            Run(() => Tab(Friends).PopToRootAsync());
            SelectTab(Competitions);
        }

        [Fact]
        public void Account_info_keeps_the_page_and_tells_why_when_the_nickname_is_taken()
        {
            var other = CreateUser();
            var user = CreateUser();
            LogIn(user.Email, user.Password);
            ChooseMenu(MoreMenuAction.ShowAccountInfos);
            var account = Assert.IsType<UpdateUserAccountPage>(Top(More));
            // Another account's nickname is refused: the conflict text comes as a toast, and the
            // same account page stays on top.
            Type(account, "EntryNickName", other.Nickname);
            Tap(account, "ButtonUpdate");
            Assert.Equal(HttpStatusCodeHelper.TranslateHttpResultCode(HttpStatusCode.Conflict), Recorder.Toasts.Last());
            Assert.Same(account, Top(More));
            Run(() => Tab(More).PopToRootAsync());
            LogOut();
        }
    }
}
