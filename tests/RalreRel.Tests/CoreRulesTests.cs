/*
 * Checks the services the UI tests rest on, called directly rather than through pages: the
 * credentials WebRequestManager saves to disk, the preferences PreferencesManager keeps by key,
 * and the sports SportDataStore reads and remembers. A new instance of a service stands for a
 * restart and reads back what an earlier one wrote. Tests that change shared state put it back
 * before they end: credential saving is switched on again, the shared preferences are reloaded,
 * and all sports are chosen again.
 */
using RalreRel.Models;
using RalreRel.Services;
using RalreRel.WebRequest;
using Stubs.Host;
using Xunit;

namespace RalreRel.Tests
{
    /// <summary>
    /// The rules the jobs rest on: saved credentials, preferences, the sport configuration.
    /// </summary>
    public class CoreRulesTests : AppTest
    {
        public CoreRulesTests(AppFixture parFixture) : base(parFixture) { }

        /// <summary>
        /// The file the credentials are saved to, under the host's data directory.
        /// </summary>
        static string CredentialsFile => Path.Combine(AndroidHostRunner.DataDir, "Documents", "Credentials.json");

        [Fact]
        public void Credentials_are_saved_encrypted_read_back_after_a_restart_and_deleted_when_not_kept()
        {
            var user = CreateUser();
            var manager = new WebRequestManager();
            manager.SetClientCredentials(user.Email, user.Password);
            // A successful token request is what writes the file read on the next line.
            Assert.True(Run(() => manager.RequestUpdateClientAuthToken()) == System.Net.HttpStatusCode.OK);

            string saved = File.ReadAllText(CredentialsFile);
            // The email is stored readable, while the password must not appear in plain text.
            Assert.Contains(user.Email, saved);
            Assert.DoesNotContain(user.Password, saved);

            // A fresh manager has only the file, so a match below proves the password decrypts
            // back.
            var restarted = new WebRequestManager();
            restarted.LoadLoginCredentials();
            restarted.FillSavedLoginAndPassword(out string login, out string password);
            Assert.Equal((user.Email, user.Password), (login, password));

            // Turning saving off deletes the file at once. It is switched back on so other tests
            // keep saving.
            restarted.MustSaveAuthCredential = false;
            Assert.False(File.Exists(CredentialsFile));
            restarted.MustSaveAuthCredential = true;
        }

        [Fact]
        public void Credentials_that_do_not_decrypt_make_the_loading_fail()
        {
            // The password here is plain text, so decrypting it must throw during loading.
            File.WriteAllText(CredentialsFile, "{\"email\":\"a@example.org\",\"password\":\"not encrypted\"}");
            var restarted = new WebRequestManager();
            Assert.ThrowsAny<Exception>(restarted.LoadLoginCredentials);
            // The bad file is removed so it can't break later logins.
            restarted.DeleteLoginCredentials();
        }

        [Fact]
        public void Preferences_survive_a_reload_and_go_by_prefix()
        {
            var preferences = new PreferencesManager();
            preferences.RequestLoadPreferences();
            // Each value is saved under its own key: a list, a float and a string.
            preferences.AddOrUpdatePreference("Test/Sports", new List<string> { "Running", "Cycling" });
            preferences.AddOrUpdatePreference("Test/Radius", 25f);
            preferences.AddOrUpdatePreference("Kept/Value", "yes");

            var reloaded = new PreferencesManager();
            reloaded.RequestLoadPreferences();
            Assert.Equal(new List<string> { "Running", "Cycling" }, reloaded.GetPreference<List<string>>("Test/Sports"));
            // 25f comes back rather than the default 50f, since the value survived the reload.
            Assert.Equal(25f, reloaded.GetPreference("Test/Radius", 50f));

            // This removes both "Test/" keys but not "Kept/Value", which goes on the next line.
            reloaded.RemoveAllPreferencesStartingWith("Test/");
            reloaded.RemovePreference("Kept/Value");
            var again = new PreferencesManager();
            again.RequestLoadPreferences();
            Assert.Null(again.GetPreference<List<string>>("Test/Sports"));
            // A removed key gives the default passed in, 50f here.
            Assert.Equal(50f, again.GetPreference("Test/Radius", 50f));
            Assert.Null(again.GetPreference<string>("Kept/Value"));
            // The shared manager reloads so it matches the file after these removals.
            Get<PreferencesManager>().RequestLoadPreferences();
        }

        [Fact]
        public void Sport_configuration_is_read_and_the_last_chosen_sports_are_restored()
        {
            var sports = Get<SportDataStore>();
            List<OneSportConfiguration> all = sports.GetSports().ToList();
            // At least two sports are needed because all[1] is used below.
            Assert.True(all.Count >= 2);
            Assert.All(all, s => Assert.NotNull(s.sport_formatters));

            sports.SetLastChoosenSports(new List<OneSportConfiguration> { all[1] });
            var restarted = new SportDataStore();
            // A new store restores the last chosen sports from storage, here just all[1].
            Assert.Equal(new[] { all[1].name }, restarted.LastChoosenSports.Select(s => s.name));

            // All sports are chosen again for the tests that follow.
            sports.SetLastChoosenSports(all);
        }
    }
}
