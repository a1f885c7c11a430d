/*
 * Wraps one HttpClient to call a JSON web API under a configurable root URL, using Basic
 * authentication with either an email/password pair or a token issued by the server. Public GET,
 * POST_Json, PUT_Json and DELETE_Json calls go through GET or Send_Json. These may first fetch a
 * token with RequestUpdateClientAuthToken, then run ExecuteGET or ExecuteSend_Json over
 * ReadServerResponse, and retry once after a 401. The login, the token held in
 * ClientHandler.Credentials and the client's default Authorization header are shared state that
 * the credential methods rewrite together. Login details can be saved to a local JSON file with
 * the password encrypted, depending on a stored preference. LocationRequest uses the instance
 * registered with DependencyService to search locations by name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using RalreRel.Droid;
using RalreRel.Helpers;
using RalreRel.Models;
using RalreRel.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Debug = System.Diagnostics.Debug;

[assembly: Xamarin.Forms.Dependency(typeof(RalreRel.WebRequest.WebRequestManager))]
namespace RalreRel.WebRequest
{
    /// <summary>
    /// Registered through the assembly Dependency attribute, so DependencyService.Get returns a
    /// shared instance whose credential state every caller sees.
    /// </summary>
    public class WebRequestManager
    {
#region STATIC
        /// <summary>
        /// Static readonly initializers run once when the type is initialized, so this copies
        /// RootUrl at that moment; later changes to the environment variable do not reach this
        /// value.
        /// </summary>
        public static readonly string UrlForWebRequest = $"{RootUrl}api/";
        public static readonly string UrlForStaticFileWebRequest = $"{RootUrl}static/";
#endregion

#region CONST
        private const string CredentialFileName = "Credentials.json";
        private const string PreferencesKeepAuthCredentialsKey = "KeepAuthCredentials";
        /// <summary>
        /// Read from an environment variable on every access, with a fixed default when the
        /// variable is not set.
        /// </summary>
        public static string RootUrl => Environment.GetEnvironmentVariable("RALREREL_ROOT_URL") ?? "https://service.example/";
#endregion

#region INSTANCE MEMBERS
        /// <summary>
        /// Encrypts the password before it is written to the credential file and decrypts it when
        /// the file is loaded.
        /// </summary>
        private SimpleAES AESEncryption;

        /// <summary>
        /// All requests go through this client; its default Authorization header carries either the
        /// login or the token.
        /// </summary>
        private HttpClient   Client;
        /// <summary>
        /// Its Credentials property marks whether a token is currently held: null before any token
        /// request succeeds and after a reset or a failed refresh.
        /// </summary>
        private HttpClientHandler ClientHandler;

        /// <summary>
        /// 20000 ms becomes a 20 second HttpClient timeout in the constructor.
        /// </summary>
        const int DefaultTimeoutInMS = 20000;
        /// <summary>
        /// 30*1024 evaluates to 30720.
        /// </summary>
        const int SizeLargeRequest   = 30*1024;

        /// <summary>
        /// Set from the auth_token response and cleared to empty on every credential reset.
        /// </summary>
        public string LocalUserId { get; private set; }

        /// <summary>
        /// JSON shape of the saved credential file; the password property holds the encrypted text,
        /// not the plain password.
        /// </summary>
        class CredentialSaveLoad
        {
            public string email    { get; set; } = string.Empty;
            public string password { get; set; } = string.Empty;
        }

        /// <summary>
        /// Property names match the JSON keys read from the auth_token response; a key that is
        /// missing keeps the empty default.
        /// </summary>
        class AuthTokenResult
        {
            public string token   { get; set; } = string.Empty;
            public string user_id { get; set; } = string.Empty;
        }

        // Retains login and password credentials, needed to update AuthToken
        ICredentials LoginPasswordCredential;

        // Flag to know when a new login password has to be memorized
        bool ClientCredentialsHaveChanged;
#endregion

#region CTOR / DTOR
        /// <summary>
        /// The client must exist before InternalResetClientCredentials runs, because the reset
        /// writes to its headers; false keeps any saved credential file on disk at startup.
        /// </summary>
        public WebRequestManager()
        {
            // Sets TLS 1.2 for the whole process through ServicePointManager, not only for this
            // client.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            AESEncryption = new SimpleAES();
            ClientCredentialsHaveChanged = false;

            // Handler
            ClientHandler = new HttpClientHandler();

            // Client
            Client = new HttpClient()
            {
                Timeout = new TimeSpan(0,0,0,0,DefaultTimeoutInMS)
            };
            InternalResetClientCredentials(false);
        }
#endregion

#region GET/SET
        /// <summary>
        /// Backed by a stored preference that reads as true when it has never been set.
        /// </summary>
        public bool MustSaveAuthCredential
        {
            get 
            {
                PreferencesManager pref = DependencyService.Get<PreferencesManager>();
                bool mustSaveAuthCredential = pref.GetPreference(PreferencesKeepAuthCredentialsKey, true);
                return mustSaveAuthCredential;
            }

            // Turning the preference on saves the login only when a login and a token are both
            // held; turning it off deletes the saved file at once.
            set
            {
                PreferencesManager pref = DependencyService.Get<PreferencesManager>();
                pref.AddOrUpdatePreference<bool>(PreferencesKeepAuthCredentialsKey, value);

                // If authCredentials are valid, then change saved login/password success
                if (value == true)
                {
                    if (HasClientCredentials() && HasValidAuthToken())
                        SaveLoginCredentials();
                }
                else
                {
                    // If not, remove
                    DeleteLoginCredentials();
                }
            }
        }
#endregion

#region PUBLIC METHODS
        
        // Autofill login/password ifN
        public void FillSavedLoginAndPassword(out string outLogin, out string outPassword)
        {
            outLogin    = string.Empty;
            outPassword = string.Empty;

            if (MustSaveAuthCredential && HasClientCredentials())
            {
                // BEWARE : force to Network credential
                NetworkCredential loginPasswordCredentials = LoginPasswordCredential as NetworkCredential;
                if (loginPasswordCredentials != null)
                {
                    outLogin    = loginPasswordCredentials.UserName;
                    outPassword = loginPasswordCredentials.Password;
                }
            }
        }
#endregion

#region CLIENT CREDENTIALS
        /// <summary>
        /// True once any login has been set, whether or not the server has accepted it.
        /// </summary>
        public bool HasClientCredentials()
        {
            return (LoginPasswordCredential != null);
        }

        public bool HasValidAuthToken()
        {
            // The token is kept in ClientHandler.Credentials and sent in the Authorization header,
            // so this reports whether a token request succeeded since the last reset.
            return ClientHandler.Credentials != null;
        }

        /// <summary>
        /// The public overloads mark the credentials as changed, so the next successful token
        /// request saves them when saving is enabled.
        /// </summary>
        public void SetClientCredentials(string parEmail, string parPassword)
        {
            SetClientCredentials(parEmail, parPassword, null, true);
        }

        public void SetClientCredentials(string parEmail, string parPassword, string parAuthToken)
        {
            SetClientCredentials(parEmail, parPassword, parAuthToken, true);
        }

        /// <summary>
        /// A null or empty token sends "email:password" in the Basic header; otherwise it sends
        /// "token:" with an empty password. Internal callers pass false, so refreshing the token or
        /// loading a saved file does not trigger another save.
        /// </summary>
        void SetClientCredentials(string parEmail, string parPassword, string parAuthToken, bool parMustConsiderClientCredentialsAsChanged)
        {
            LoginPasswordCredential = new NetworkCredential(parEmail, parPassword);

            if ((parAuthToken != null) && (parAuthToken != string.Empty))
            {
                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(ASCIIEncoding.ASCII.GetBytes($"{parAuthToken}:{string.Empty}")));
            }
            else
            {
                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(ASCIIEncoding.ASCII.GetBytes($"{parEmail}:{parPassword}")));
            }

            if (parMustConsiderClientCredentialsAsChanged)
                ClientCredentialsHaveChanged = true;
        }

        /// <summary>
        /// Also deletes the saved credential file, unlike the reset done by the constructor.
        /// </summary>
        public void ResetClientCredentials()
        {
            // Memorized credential must be erased
            InternalResetClientCredentials(true);
        }

        /// <summary>
        /// Clears the header, the login, the token and the user id together, so
        /// HasClientCredentials and HasValidAuthToken both become false.
        /// </summary>
        void InternalResetClientCredentials(bool parDeleteLoginCredential)
        {
            Client.DefaultRequestHeaders.Authorization = null;
            LoginPasswordCredential            = null;
            ClientHandler.Credentials          = null;

            LocalUserId      = string.Empty;

            if (parDeleteLoginCredential)
                DeleteLoginCredentials();
        }
#endregion

#region Web requests

        /// <summary>
        /// Without a login there is nothing to authenticate with, so the method returns 401 without
        /// contacting the server.
        /// </summary>
        public async Task<HttpStatusCode> RequestUpdateClientAuthToken()
        {
            // Valid Login/Password credentials are needed
            if (LoginPasswordCredential == null)
            {
                Console.WriteLine($"Error in RequestUpdateClientAuthToken : ClientCredential not set ...");
                return HttpStatusCode.Unauthorized;
            }

            // Set up login/password for this particular request
            ClientHandler.Credentials = LoginPasswordCredential;
            // The header is switched back to email/password before the call, so auth_token is
            // requested with the login and not with an older token.
            NetworkCredential loginPassword = (NetworkCredential)LoginPasswordCredential;
            SetClientCredentials(loginPassword.UserName, loginPassword.Password, null, false);

            string getUrl = $"{UrlForWebRequest}auth_token";

            // Stays 503 unless ExecuteGET reports a status.
            HttpStatusCode    lHttpStatusCode = HttpStatusCode.ServiceUnavailable;

        	// Execution
            string jsonRead;
			(lHttpStatusCode, jsonRead) = await ExecuteGET(getUrl);

            // On success the token replaces email/password in the Authorization header for all
            // later requests, and the returned user id becomes LocalUserId.
            if (lHttpStatusCode.IsSuccessStatusCode())
            {
                try
                {
                    // A "null" body deserializes to null and the next line then throws; that
                    // exception, like any parse error, is caught below and reported as 406
                    // NotAcceptable.
                    AuthTokenResult authTokenResult = JsonConvert.DeserializeObject<AuthTokenResult>(jsonRead);

                    // The token is stored with an empty password, matching the "token:" form it
                    // takes in the Authorization header.
                    ClientHandler.Credentials = new NetworkCredential(authTokenResult.token, string.Empty);
                    SetClientCredentials(loginPassword.UserName, loginPassword.Password, authTokenResult.token, false);
                    LocalUserId = authTokenResult.user_id;

                    // Save login/password ifN
                    if (MustSaveAuthCredential && ClientCredentialsHaveChanged)
                    {
                        SaveLoginCredentials();
                        ClientCredentialsHaveChanged = false;
                    }
                }
                catch
                {
                    // Failure on auth_token request
                    Console.WriteLine($"Exception thrown while deserializing jsonRead for {nameof(RequestUpdateClientAuthToken)}, json was : {{0}}", jsonRead);
                    lHttpStatusCode = HttpStatusCode.NotAcceptable;
                }
            }
            else
            {
                // No password saved
                ClientHandler.Credentials = null;
            }

            return lHttpStatusCode;
        }

#region CREDENTIAL SAVE/LOAD
        /// <summary>
        /// With no login held, this writes an object with empty email and password. The email is
        /// stored as plain text and only the password is encrypted; any existing file is
        /// overwritten.
        /// </summary>
        void SaveLoginCredentials()
        {
            // Convert to Json
            CredentialSaveLoad saveCrendential = new CredentialSaveLoad();

            if (LoginPasswordCredential != null)
            {
                // BEWARE : force to Network credential
                NetworkCredential loginPasswordCredentials = LoginPasswordCredential as NetworkCredential;
                saveCrendential.email    = loginPasswordCredentials.UserName;
                saveCrendential.password = AESEncryption.EncryptToString(loginPasswordCredentials.Password);
            }

            string json = JsonConvert.SerializeObject(saveCrendential);

            // Write
            LocalStorageManager storage = DependencyService.Get<LocalStorageManager>();
            storage.SaveText(CredentialFileName, json);
        }

        /// <summary>
        /// Loads the login only, without contacting the server. The Authorization header uses
        /// email/password until RequestUpdateClientAuthToken gets a token, and the credentials are
        /// not marked as changed, so they are not saved again.
        /// </summary>
        public void LoadLoginCredentials()
        {
            CredentialSaveLoad loadCrendential = null;

            // Read
            LocalStorageManager storage = DependencyService.Get<LocalStorageManager>();
            string json = storage.LoadText(CredentialFileName);

            // An empty file content means nothing was saved, so the current credentials stay as
            // they are.
            if (json.Length != 0)
            { 
                // Convert from json
                try
                { 
                    loadCrendential = JsonConvert.DeserializeObject<CredentialSaveLoad>(json);
                }
                catch
                {
                    Console.WriteLine("Exception thrown while deserializing jsonRead for LoadLoginCredentialsAndConnectIFN, json was : {0}", json);
                }

                // Stays null after a parse error, which leaves the current credentials untouched.
                if (loadCrendential != null)
                {
                    string password = AESEncryption.DecryptString(loadCrendential.password);
                    
                    // Connection
                    this.SetClientCredentials(loadCrendential.email, password, null, false);
                }
            }
        }

        public void DeleteLoginCredentials()
        {
            LocalStorageManager storage = DependencyService.Get<LocalStorageManager>();
            storage.DeleteFileIFP(CredentialFileName);
        }
#endregion

#region WEB REQUEST METHODS
        /// <summary>
        /// Reads the body only for 200, 201 and 202; any other status, such as 204 or 401, is
        /// logged and returned with an empty body. The response is disposed before the method
        /// returns.
        /// </summary>
        private async Task<(HttpStatusCode, string)> ReadServerResponse(HttpRequestMessage parRequest)
        {   
            string         result           = string.Empty;
            HttpStatusCode lHttpStatusCode  = System.Net.HttpStatusCode.ServiceUnavailable;

            using (HttpResponseMessage response = await Client.SendAsync(parRequest))
            {
                // Handle code
                if ((response.StatusCode == HttpStatusCode.OK) || (response.StatusCode == HttpStatusCode.Created) || (response.StatusCode == HttpStatusCode.Accepted)) // 200
                {
                    using (var ns = await response.Content.ReadAsStreamAsync())
                    using (var sr = new StreamReader(ns, Encoding.UTF8))
                    {
                        result = sr.ReadToEnd();
                    }
                }
                else
                {
                    Console.WriteLine($"Error in web request {parRequest.RequestUri.ToString()}, HttpWebResponse is {response.StatusCode}");
                }

                lHttpStatusCode = response.StatusCode;
            }
           
            return (lHttpStatusCode, result);                
        }

        /// <summary>
        /// Turns exceptions into status codes so callers always get a tuple. A WebException
        /// carrying an HttpWebResponse gives that response's status, a TaskCanceledException (as
        /// raised when the 20 second timeout expires) gives 408, and any other error gives 503. The
        /// body is empty in all these cases.
        /// </summary>
        private async Task<(HttpStatusCode, string)> ExecuteGET(string parUrl)
        {
            string         result           = string.Empty;
            HttpStatusCode statusCodeResult = System.Net.HttpStatusCode.ServiceUnavailable;

            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Get, parUrl))
                {
                    return await ReadServerResponse(request);
                }
            }
            catch(WebException ex)
            {
                Console.WriteLine($"Error in GET web request {parUrl}, web exception message is {ex.Message}");
                HttpWebResponse response;
                if ((response = ex.Response as HttpWebResponse) != null)
                {
                    statusCodeResult = response.StatusCode;
                }
                
                return (statusCodeResult, result);
            }
            catch(TaskCanceledException ex)
            {
                Console.WriteLine($"Error in GET web request {parUrl}, error message is {ex.Message} (canceled exception)");
                statusCodeResult = HttpStatusCode.RequestTimeout;
                return (statusCodeResult, result);
            }    
            catch(Exception ex)
            {
                Console.WriteLine($"Error in GET web request {parUrl}, error message is {ex.Message}");
                return (statusCodeResult, result);
            }
        }

        /// <summary>
        /// Same mapping as ExecuteGET, but it has no separate TaskCanceledException handler, so a
        /// timeout here falls into the general catch and returns 503.
        /// </summary>
        private async Task<(HttpStatusCode, string)> ExecuteSend_Json(string parUrl, HttpMethod parMethod, string parJsonContent)
        {
            string         result           = string.Empty;
            HttpStatusCode statusCodeResult = System.Net.HttpStatusCode.ServiceUnavailable;

            try
            {
                using (var request = new HttpRequestMessage(parMethod, parUrl))
                {
                    {
                        request.Content = new StringContent(parJsonContent,
                                                            Encoding.UTF8,
                                                            "application/json");

                        return await ReadServerResponse(request);
                    }
                }
            }
            catch(WebException ex)
            {
                Console.WriteLine($"Error in {parMethod} web request {parUrl}, web exception message is {ex.Message}");

                HttpWebResponse response;
                if ((response = ex.Response as HttpWebResponse) != null)
                {
                    statusCodeResult = response.StatusCode;
                }

                return (statusCodeResult, result);
            }
            catch(Exception ex)
            {
                Console.WriteLine($"Error in {parMethod} web request {parUrl}, error message is {ex.Message}");
                return (statusCodeResult, result);
            }
        }

        /// <summary>
        /// The authentication type only decides whether a token is fetched first; the client's
        /// default Authorization header goes out with every request. LoginNeeded fetches a token
        /// when none is held and returns the failure status if that fails. LoginPossible and
        /// NoAuthentificationRequired send the request as it stands.
        /// </summary>
        public async Task<(HttpStatusCode, string)> GET(string parUrl, EAuthentificationType parAuthentificationType)
        {
            string         result = string.Empty;
            HttpStatusCode lHttpStatusCode;

            // Get update AuthToken ifN
            ICredentials authToken = null;
            // For example, with LoginNeeded and no token held, a 401 from auth_token is returned
            // at once and the URL is never requested.
            if (parAuthentificationType == EAuthentificationType.LoginPossible ||
                parAuthentificationType == EAuthentificationType.LoginNeeded
            )
            {
                if (parAuthentificationType == EAuthentificationType.LoginNeeded)
                {
                    if (ClientHandler.Credentials == null)
                    {
                        lHttpStatusCode = await RequestUpdateClientAuthToken();
                        if (!lHttpStatusCode.IsSuccessStatusCode())
                            return (lHttpStatusCode, result);
                    }
                }

                // Affect either unknown, or potentially retrieved authToken
                authToken = ClientHandler.Credentials;
            }

            // Execution - potentially with retry
            string jsonRead;
			(lHttpStatusCode, jsonRead) = await ExecuteGET(parUrl);

            // Check validity
            if (!lHttpStatusCode.IsSuccessStatusCode() &&
                parAuthentificationType == EAuthentificationType.LoginNeeded &&
                (lHttpStatusCode == HttpStatusCode.Unauthorized)
            )
            {
                // Retry by updating authToken
                lHttpStatusCode = await RequestUpdateClientAuthToken();
                // The retry happens once: if the repeated request also returns 401, that status is
                // returned to the caller.
                if (!lHttpStatusCode.IsSuccessStatusCode())
                    return (lHttpStatusCode, result);

                // If update AuthToken was successfull: retry
                result = string.Empty;
                (lHttpStatusCode, jsonRead) = await ExecuteGET(parUrl);
            }

            // Return, test on OK has to be handled upon return
            return (lHttpStatusCode, jsonRead);
        }

        /// <summary>
        /// Same flow as GET, except that LoginPossible also tries to fetch a token when none is
        /// held; if that fetch fails, the request is still sent. Only LoginNeeded stops on a failed
        /// fetch.
        /// </summary>
        private async Task<(HttpStatusCode, string)> Send_Json(string parUrl, HttpMethod parMethod, string parJsonContent, EAuthentificationType parAuthentificationType)
        {
            string         result = string.Empty;
            HttpStatusCode lHttpStatusCode;

            // Get update AuthToken ifN
            ICredentials authToken = null;
            if (parAuthentificationType == EAuthentificationType.LoginPossible ||
                parAuthentificationType == EAuthentificationType.LoginNeeded
            )
            {
                if (ClientHandler.Credentials == null)
                {
                    lHttpStatusCode = await RequestUpdateClientAuthToken();

                    // Forbidden if LoginNeeded only
                    if (parAuthentificationType == EAuthentificationType.LoginNeeded)
                    {
                        if (!lHttpStatusCode.IsSuccessStatusCode())
                            return (lHttpStatusCode, result);
                    }
                }

                // Affect either unknown, or potentially retrieved authToken
                authToken = ClientHandler.Credentials;
            }
 
            // Execution - potentially with retry
            string jsonRead;
			(lHttpStatusCode, jsonRead) = await ExecuteSend_Json(parUrl, parMethod, parJsonContent);

            // Check validity
            if (!lHttpStatusCode.IsSuccessStatusCode() &&
                parAuthentificationType == EAuthentificationType.LoginNeeded &&
                (lHttpStatusCode == HttpStatusCode.Unauthorized)
            )
            {
                // Retry by updating authToken
                lHttpStatusCode = await RequestUpdateClientAuthToken();
                // As in GET, a 401 on the second attempt is returned without a further refresh.
                if (!lHttpStatusCode.IsSuccessStatusCode())
                    return (lHttpStatusCode, result);

                // If update AuthToken was successfull: retry
                result = string.Empty;
                (lHttpStatusCode, jsonRead) = await ExecuteSend_Json(parUrl, parMethod, parJsonContent);
            }

            // Return, test on OK has to be handled upon return
            return (lHttpStatusCode, jsonRead);
        }

        public async Task<(HttpStatusCode, string)> POST_Json(string parUrl, string parJsonContent, EAuthentificationType parAuthentificationType)
        {
            (HttpStatusCode, string) result = await Send_Json(parUrl, HttpMethod.Post, parJsonContent, parAuthentificationType);
            return result;
        }

        public async Task<(HttpStatusCode, string)> PUT_Json(string parUrl, string parJsonContent, EAuthentificationType parAuthentificationType)
        {
            (HttpStatusCode, string) result = await Send_Json(parUrl, HttpMethod.Put, parJsonContent, parAuthentificationType);
            return result;
        }

        /// <summary>
        /// Sends the JSON body with the DELETE request, like POST_Json and PUT_Json do.
        /// </summary>
        public async Task<(HttpStatusCode, string)> DELETE_Json(string parUrl, string parJsonContent, EAuthentificationType parAuthentificationType)
        {
            (HttpStatusCode, string) result = await Send_Json(parUrl, HttpMethod.Delete, parJsonContent, parAuthentificationType);
            return result;
        }
#endregion
#endregion
    }

    // Locations
    public static class LocationRequest
    {
        /// <summary>
        /// Names shorter than 3 characters send no request and return 400 BadRequest with an empty
        /// list. Every path returns a non-null list, and a status that is not a success comes back
        /// with an empty list.
        /// </summary>
        public static async Task<KeyValuePair<HttpStatusCode, List<OneLocation>>> GetPossibleLocations(string parLocationName, List<LocationType> parFilters)
        {
            List<OneLocation> result     = null;
            HttpStatusCode    statusCode = HttpStatusCode.BadRequest;

            // For example, "Ly" returns 400 at once, while "Lyon" is sent.
            if (parLocationName.Length >= 3)
            {
                string jsonRead = string.Empty;

                // Accents are removed and the text is upper-cased, so "Évian" is sent as "EVIAN".
                // The value is URL-encoded in the query string.
                string searchFilter = Uri.EscapeDataString(StringHelper.RemoveDiacritics(parLocationName).ToUpper());
                string filtersAsArgument = string.Empty;
                // Each filter adds its integer enum value as a repeated query parameter; filters
                // with values 2 and 5 give "&filter_type=2&filter_type=5". A null or empty filter
                // list adds nothing.
                if ((parFilters != null) && (parFilters.Count > 0))
                {
                    StringBuilder concat = new StringBuilder();
                    
                    foreach (LocationType lt in parFilters)
                    {
                        int jsonValue = (int)lt;
                        concat.Append($"&filter_type={jsonValue}");
                    }

                    filtersAsArgument = concat.ToString();
                }

                (statusCode, jsonRead) = await DependencyService.Get<WebRequestManager>().GET($"{WebRequestManager.UrlForWebRequest}locations?filter={searchFilter}{filtersAsArgument}",
                                                                                              EAuthentificationType.NoAuthentificationRequired);
                // The search is sent without authentication, so it does not depend on a login
                // being set.
                if (statusCode.IsSuccessStatusCode())
                {
                    try
                    { 
                        result = JsonConvert.DeserializeObject<List<OneLocation>>(jsonRead);
                    }
                    catch
                    {
                        string errorMessage = $"Exception thrown while deserializing jsonRead for {nameof(GetPossibleLocations)}, location was {parLocationName}, json was : {jsonRead}";
                        Console.WriteLine(errorMessage);
                        // A body that does not parse is reported as 406 and also sent to the error
                        // reporting service before an empty list is returned.
                        statusCode = HttpStatusCode.NotAcceptable;

                        await ErrorReportingRequest.ReportMessage(errorMessage);
                    }
                }
            }

            // Covers requests that were not sent, non-success statuses, parse failures and a
            // "null" body.
            if (result == null)
                result = new List<OneLocation>();

            return new KeyValuePair<HttpStatusCode, List<OneLocation>>(statusCode, result);
        }
    }
}
