using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using RalreRel.Droid;
using RalreRel.Server;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Stubs.Host;
using Xamarin.Forms;
using Xunit;

namespace RalreRel.Tests
{
    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture> { }

    /// <summary>
    /// The backend replacement on a free loopback port, and the app started through MainActivity
    /// on the stand-in host pointed at it, as stubs/AndroidHost does.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        public WebApplication Server { get; }
        public Store Store => Server.GetStore();
        public string RootUrl { get; }

        public AppFixture()
        {
            Server = ServerHost.Start("http://127.0.0.1:0");
            RootUrl = Server.RootUrl();
            Environment.SetEnvironmentVariable("RALREREL_ROOT_URL", RootUrl);
            Environment.SetEnvironmentVariable("RALREREL_STATIC_URL", RootUrl + "static/");
            Recorder.Quiet = true;
            AndroidHostRunner.Setup(locale: "en_US");
            AndroidHostRunner.Launch<MainActivity>();
            // The tab renderer selects the start tab again 200 ms after a launch
            AndroidHostRunner.Loop.Advance(200);
        }

        public void Dispose() => Server.StopAsync().GetAwaiter().GetResult();
    }

    /// <summary>
    /// What a test does as the user and the device would: taps, typing, tab changes, on the
    /// host's main loop; and the data it puts on the backend beforehand.
    /// </summary>
    [Collection("App")]
    public abstract class AppTest
    {
        protected readonly AppFixture Fixture;
        static readonly HttpClient Http = new HttpClient();

        protected AppTest(AppFixture parFixture) { Fixture = parFixture; }

        protected static App App => (App)Xamarin.Forms.Application.Current;
        protected static TabbedPage Tabs => (TabbedPage)App.MainPage;
        protected static NavigationPage Tab(int parIndex) => (NavigationPage)Tabs.Children[parIndex];
        protected static Page Top(int parIndex) => Tab(parIndex).CurrentPage;
        protected static PopupPage TopPopup => PopupNavigation.Instance.PopupStack.LastOrDefault();

        /// <summary>Runs on the main loop until the app is idle again.</summary>
        protected static void OnLoop(Action parAction)
        {
            AndroidHostRunner.Loop.Enter();
            AndroidHostRunner.Loop.Post(parAction);
            AndroidHostRunner.Loop.RunUntilIdle();
        }

        protected static T Run<T>(Func<Task<T>> parAction)
        {
            Task<T> task = null;
            OnLoop(() => task = parAction());
            AndroidHostRunner.Loop.RunUntil(() => task.IsCompleted);
            return task.GetAwaiter().GetResult();
        }

        protected static void Run(Func<Task> parAction) => Run(async () => { await parAction(); return true; });

        protected static void SelectTab(int parIndex) => OnLoop(() => Tabs.CurrentPage = Tabs.Children[parIndex]);

        protected static T Find<T>(Element parPage, string parName) where T : Element => parPage.FindByName<T>(parName);

        protected static void Tap(Element parPage, string parButton) => OnLoop(() => Find<Button>(parPage, parButton).SendClicked());

        protected static void Type(Element parPage, string parEntry, string parText) => OnLoop(() => Find<InputView>(parPage, parEntry).Text = parText);

        /// <summary>A private handler of a page, called as its control would.</summary>
        protected static void Raise(object parPage, string parHandler, object parSender = null, EventArgs parArgs = null) =>
            OnLoop(() => parPage.GetType().GetMethod(parHandler, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Invoke(parPage, new[] { parSender ?? parPage, parArgs ?? EventArgs.Empty }));

        protected static void Tap(ToolbarItem parItem) => OnLoop(() => ((IMenuItemController)parItem).Activate());

        protected static T Get<T>() where T : class => DependencyService.Get<T>();

        /// <summary>Logged out (as More → Disconnect does), every tab at its root, the Competitions tab shown.</summary>
        protected static void LogOut()
        {
            OnLoop(() => Get<RalreRel.Services.NetworkConnectionManager>().RequestDisconnect());
            foreach (var tab in Tabs.Children.Cast<NavigationPage>())
                Run(() => tab.PopToRootAsync());
            SelectTab(1);
        }

        #region Backend data
        protected static int Counter;
        protected static string Unique(string parPrefix) => $"{parPrefix}{Interlocked.Increment(ref Counter)}{Environment.TickCount % 10000}";

        /// <summary>Not awaited here, so that waiting on it never needs the main loop.</summary>
        protected Task<HttpResponseMessage> Send(HttpMethod parMethod, string parPath, object parBody = null, string parEmail = null, string parPassword = null)
        {
            var request = new HttpRequestMessage(parMethod, Fixture.RootUrl + "api/" + parPath);
            if (parBody != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(parBody), Encoding.UTF8, "application/json");
            if (parEmail != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes(parEmail + ":" + parPassword)));
            return Http.SendAsync(request);
        }

        /// <summary>An account on the backend; gives its e-mail, password and nickname.</summary>
        protected (string Email, string Password, string Nickname) CreateUser()
        {
            string nickname = Unique("runner");
            var user = (Email: nickname + "@example.org", Password: "secret1", Nickname: nickname);
            var reply = Send(HttpMethod.Put, "users", new { mail = user.Email, password = user.Password, nickname, year_birthdate = "1990", gender = "M", device_id = "test-device", language_code = "en" }).Result;
            Assert.True(reply.IsSuccessStatusCode);
            return user;
        }

        /// <summary>A competition near Evian with one trial per sport given, made by the user; gives its id.</summary>
        protected string CreateCompetition((string Email, string Password, string Nickname) parUser, string parName, double parLatitude = 46.4, double parLongitude = 6.59, string parTown = "Evian-les-Bains", string parCounty = "74", params (string Sport, string Distance)[] parTrials)
        {
            if (parTrials.Length == 0)
                parTrials = new[] { ("Running", "10") };
            DateTime start = DateTime.UtcNow.Date.AddDays(30).AddHours(9);
            var body = new
            {
                _id = "", name = parName, url_official = "https://race.example/", url_engagement = "https://race.example/register",
                address_town = parTown, address_county = parCounty, address_pos = new[] { parLongitude, parLatitude },
                day_start = start, day_end = start, last_contributor = "",
                trials = parTrials.Select((t, i) => new { _id = "", sport = t.Sport, trial_start_hour = start, properties = new Dictionary<string, string> { ["TrialName"] = $"{parName} {t.Distance} km", ["Distance"] = t.Distance }, attached_files = new Dictionary<string, string>() }).ToArray()
            };
            var reply = Send(HttpMethod.Put, "compet", body, parUser.Email, parUser.Password).Result;
            Assert.True(reply.IsSuccessStatusCode);
            return JsonConvert.DeserializeAnonymousType(reply.Content.ReadAsStringAsync().Result, new { compet_id = "" }).compet_id;
        }
        #endregion
    }
}
