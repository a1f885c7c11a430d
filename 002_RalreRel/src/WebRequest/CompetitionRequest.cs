/*
 * Wraps the competition endpoints: lists of competitions by location, county, recent participation
 * or upcoming date, one competition's detail, creating or updating a competition with its attached
 * files inlined, device participation and participant counts, and reporting. Every call goes
 * through the WebRequestManager from DependencyService and returns the HTTP status together with
 * any parsed value. Local failures are coded as statuses: NotAcceptable for JSON errors and
 * PreconditionFailed for unreadable file URIs. JSON parse failures on the list and detail reads
 * are also forwarded to ErrorReportingRequest. List methods never return null, while the detail
 * method returns null when nothing could be parsed.
 */
using RalreRel.Helpers;
using RalreRel.Models;
using RalreRel.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RalreRel.WebRequest
{
    public static class CompetitionRequest
    {

        /// <summary>
        /// Shared fetch-and-parse step for GetAllCompetitionAround and GetAllCompetitionAtCounties.
        /// It sends an unauthenticated GET and parses a list of summaries. If parsing fails, it
        /// logs, reports the error and returns NotAcceptable. In every case the list it returns is
        /// non-null.
        /// </summary>
        private static async Task<(HttpStatusCode, List<OneCompetitionSummary>)> GetAllCompetitionUsingUrl(string parUrl)
        {
            List<OneCompetitionSummary> result = null;
            string jsonRead = string.Empty;
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;
            (statusCode, jsonRead) = await DependencyService.Get<WebRequestManager>().GET(parUrl, EAuthentificationType.NoAuthentificationRequired);
            if (HttpStatusCodeHelper.IsSuccessStatusCode(statusCode))
            {
                try
                {
                    result = JsonConvert.DeserializeObject<List<OneCompetitionSummary>>(jsonRead);
                }
                catch (Exception e)
                {
                    string errorMessage = string.Format("Exception thrown while deserializing jsonRead for GetAllCompetitionUsingUrl {0}, json was : {1} error is {2}", parUrl, jsonRead, e.Message);
                    Console.WriteLine(errorMessage);
                    statusCode = HttpStatusCode.NotAcceptable;
                    await ErrorReportingRequest.ReportMessage(errorMessage);
                }
            }

            if (null == result)
            {
                result = new List<OneCompetitionSummary>();
            }

            return (statusCode, result);
        }

        /// <summary>
        /// Builds the query string without a leading '?'. For example, sports ["run","swim"], page
        /// 2 and filters {distance: "10"} give
        /// "sport=run&amp;sport=swim&amp;distance=10&amp;page=2". Filter and page parts always
        /// start with '&amp;', so an empty sport list would produce a leading '&amp;'. Both list
        /// callers here skip the request when the sport list is empty. Values are inserted as
        /// given, with no encoding.
        /// </summary>
        public static string BuildUrlParameters( List<string> parSportList, int parPageToGet, Dictionary<string,string> parSportPropertyFilters )
        {
            var sb = new StringBuilder();
            foreach (var oneSport in parSportList)
            {
                // Adds a separator only between sport entries, so the first one starts the string.
                if (sb.Length != 0)
                {
                    sb.Append('&');
                }

                sb.AppendFormat("sport={0}", oneSport);
            }

            foreach(var oneSportProperty in parSportPropertyFilters)
            {
                sb.AppendFormat("&{0}={1}", oneSportProperty.Key, oneSportProperty.Value);
            }

            sb.AppendFormat("&page={0}", parPageToGet);

            return sb.ToString();
        }

        /// <summary>
        /// Makes no request when the sport list is empty; it then returns BadRequest and an empty
        /// list.
        /// </summary>
        public static async Task<(HttpStatusCode, List<OneCompetitionSummary>)> GetAllCompetitionAround(List<string> parSportList, double parLatitude, double parLongitude, int parPageToGet, float parSearchRadius, Dictionary<string, string> parSportPropertyFilters)
        {
            List<OneCompetitionSummary> result = null;
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;

            if (parSportList.Count != 0)
            {
                string urlParameters = BuildUrlParameters(parSportList, parPageToGet, parSportPropertyFilters);
                // Invariant culture keeps '.' as the decimal separator whatever the device locale.
                // For example, lat 48.5, lon 2.25 and radius 10 are appended as
                // "&lat=48.5&lon=2.25&search_radius=10".
                string url = string.Format("{0}compets?{1}&lat={2}&lon={3}&search_radius={4}", WebRequestManager.UrlForWebRequest, urlParameters, Convert.ToString(parLatitude, CultureInfo.InvariantCulture), Convert.ToString(parLongitude, CultureInfo.InvariantCulture), Convert.ToString(parSearchRadius, CultureInfo.InvariantCulture));
                (statusCode, result) = await GetAllCompetitionUsingUrl(url);
            }

            // Only matters when the request was skipped, because GetAllCompetitionUsingUrl never
            // returns null.
            if( null == result)
            {
                result = new List<OneCompetitionSummary>();
            }

            return (statusCode, result);
        }

        /// <summary>
        /// Needs at least one sport and at least one county; otherwise it returns BadRequest and an
        /// empty list without calling the server.
        /// </summary>
        public static async Task<(HttpStatusCode, List<OneCompetitionSummary>)> GetAllCompetitionAtCounties(List<string> parSportList, List<string> parCounties, int parPageToGet, Dictionary<string, string> parSportPropertyFilters)
        {
            List<OneCompetitionSummary> result = null;
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;

            if (parSportList.Count != 0 && parCounties.Count != 0)
            {
                string urlParameters = BuildUrlParameters(parSportList, parPageToGet, parSportPropertyFilters);
                var sb = new StringBuilder();
                foreach (var oneCounty in parCounties)
                {
                    // Each county becomes its own repeated parameter. For example, counties A and
                    // B give "...&page=1&county=A&county=B".
                    sb.AppendFormat("&county={0}", oneCounty);
                }
                string url = string.Format("{0}compets?{1}{2}", WebRequestManager.UrlForWebRequest, urlParameters, sb.ToString());
                (statusCode, result) = await GetAllCompetitionUsingUrl(url);
            }

            if (null == result)
            {
                result = new List<OneCompetitionSummary>();
            }

            return (statusCode, result);
        }

        /// <summary>
        /// Fetches one competition by its _id query parameter. Unlike the list methods, it returns
        /// a null competition when the request fails or the body cannot be parsed, so callers must
        /// test for null.
        /// </summary>
        public static async Task<(HttpStatusCode, OneCompetition)> GetOneCompetitionDetail(string parCompetId)
        {
            OneCompetition result = null;
            string jsonRead = string.Empty;
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;
            (statusCode, jsonRead) = await DependencyService.Get<WebRequestManager>().GET(string.Format("{0}compet?_id={1}", WebRequestManager.UrlForWebRequest, parCompetId), EAuthentificationType.NoAuthentificationRequired);
            if (HttpStatusCodeHelper.IsSuccessStatusCode(statusCode))
            {
                try
                {
                    result = JsonConvert.DeserializeObject<OneCompetition>(jsonRead);
                }
                catch( Exception e)
                {
                    string erroMessage = string.Format("Exception thrown while deserializing jsonRead for GetOneCompetitionDetail {0}, json was : {1}, error is {2}", parCompetId, jsonRead, e.Message);
                    Console.WriteLine(erroMessage);
                    statusCode = HttpStatusCode.NotAcceptable;
                    await ErrorReportingRequest.ReportMessage(erroMessage);
                }
            }

            // The post-processing runs only when a competition was parsed. Each trial is passed to
            // TrialCustomProperties together with its parent competition, and its start hour is
            // marked as UTC.
            if (null != result)
            {
                foreach(OneTrial oneTrial in result.trials)
                {
                    TrialCustomProperties.AddCustomPropertiesToTrial(oneTrial, result);

                    //c# conversion from json to datetime does not keep the datetime kind information, so as serialaized datetime are in UTC we must specify it here
                    //so that the conversion to local time works fine
                    if (oneTrial.trial_start_hour.HasValue)
                    {
                        oneTrial.trial_start_hour = DateTime.SpecifyKind(oneTrial.trial_start_hour.Value, DateTimeKind.Utc);
                    }
                }
            }

            return (statusCode, result);
        }

        /// <summary>
        /// Expected response shape of the create/update PUT; only compet_id is read.
        /// </summary>
        private class AddCompetitionResult
        {
            public string compet_id { get; set; } = string.Empty;
        }

        /// <summary>
        /// Before sending, each trial's attached_files values, which are file URI strings, are
        /// temporarily replaced by the file contents under the same keys. The competition is then
        /// serialized, and the original dictionaries are put back whether or not reading succeeded.
        /// After that, the method sends an authenticated PUT to "compet". It returns the server's
        /// compet_id, or an empty string together with a non-OK or failure status.
        /// </summary>
        public static async Task<(HttpStatusCode, string)> AddOrUpdateCompetition(OneCompetition parCompetition)
        {
            string jsonToSend = string.Empty;

            //store current trial data for every file parameter, and replace current value with file contents before sending to server
            List<Dictionary<string, string>> trialToOldAttachedFileNames = new List<Dictionary<string, string>>();

            // Starts as OK. Any file that cannot be read, or any serialization failure, replaces
            // it; every later step checks it against OK.
            HttpStatusCode result = HttpStatusCode.OK;

            int currentTrialIndex = 0;
            if (null != parCompetition.trials)
            {
                trialToOldAttachedFileNames.Capacity = parCompetition.trials.Count;
                foreach (OneTrial oneTrial in parCompetition.trials)
                {
                    // The original dictionary is kept by reference in the list, at the same index
                    // as its trial. A null placeholder keeps the indexes aligned for trials
                    // without attachments. The trial gets a fresh empty dictionary to be filled
                    // with contents.
                    if (null != oneTrial.attached_files)
                    {
                        trialToOldAttachedFileNames.Add(oneTrial.attached_files );
                        oneTrial.attached_files = new Dictionary<string, string>();
                    }
                    else
                    {
                        trialToOldAttachedFileNames.Add(null);
                    }
                }
            

                foreach (OneTrial currentTrial in parCompetition.trials)
                {
                    Dictionary<string, string> currentAttatchedFiles = trialToOldAttachedFileNames[currentTrialIndex];
                    if (null != currentAttatchedFiles)
                    {
                        foreach (var oneAttachedFileParam in currentAttatchedFiles)
                        {
                            // Entries with an empty value are skipped, so their key is missing
                            // from the data that is sent.
                            if (0 != oneAttachedFileParam.Value.Length)
                            {
                                Uri selectedFileNameAsUri = null;
                                string fileContent = string.Empty;
                                try
                                {
                                    // A relative or malformed path makes the Uri constructor
                                    // throw; the catch below turns that into PreconditionFailed.
                                    selectedFileNameAsUri = new Uri( oneAttachedFileParam.Value );

                                    var fileNameContent = selectedFileNameAsUri;

                                    // The file is read on a thread-pool task. FileHelper's
                                    // returned status becomes the result, and the content comes
                                    // back through the captured fileContent variable.
                                    result = await System.Threading.Tasks.Task.Run(() => FileHelper.GetFileContent(fileNameContent, out fileContent));
                                }
                                catch (Exception e)
                                {
                                    Console.WriteLine("Failed to retrieve file content {0}, error is {1}", oneAttachedFileParam.Value, e.Message);
                                    result = HttpStatusCode.PreconditionFailed;
                                }

                                if (HttpStatusCode.OK != result)
                                {
                                    // This leaves only the loop over files; the matching check
                                    // below then leaves the loop over trials.
                                    break;
                                }

                                // Each key is stored with its file content in place of the URI
                                // string.
                                currentTrial.attached_files.Add(oneAttachedFileParam.Key, fileContent);
                            }
                        }
                        if (HttpStatusCode.OK != result)
                        {
                            break;
                        }
                    }

                    currentTrialIndex++;
                }
            }

            // Serializes only when every file was read, so the payload never carries a partly
            // filled set of attachments.
            if (HttpStatusCode.OK == result)
            {
                try
                {
                    jsonToSend = JsonConvert.SerializeObject(parCompetition);
                }
                catch
                {
                    Console.WriteLine("Exception thrown while serializing json for AddOrUpdateCompetition");
                    result = HttpStatusCode.NotAcceptable;
                }
            }

            //restore data
            currentTrialIndex = 0;
            // The restore runs on every path before any return, so the caller's competition keeps
            // its original file URIs. It relies on the trial list having the same order and count
            // as when the dictionaries were saved.
            if (null != parCompetition.trials)
            {
                foreach (OneTrial oneTrial in parCompetition.trials)
                {
                    oneTrial.attached_files = trialToOldAttachedFileNames[currentTrialIndex ];
                    currentTrialIndex++;
                }
            }

            // Returns before the network call when a file could not be read or serialization
            // failed.
            if( HttpStatusCode.OK != result)
            {
                return (result, string.Empty);
            }

            string resultCompetId = string.Empty;

            string jsonRead = string.Empty;
            (result, jsonRead) = await DependencyService.Get<WebRequestManager>().PUT_Json(WebRequestManager.UrlForWebRequest + "compet", jsonToSend, EAuthentificationType.LoginNeeded);
            if (HttpStatusCodeHelper.IsSuccessStatusCode(result))
            {
                try
                {
                    var dataReceived = JsonConvert.DeserializeObject<AddCompetitionResult>(jsonRead);
                    // On success, the returned id identifies the competition the server created or
                    // updated.
                    resultCompetId = dataReceived.compet_id;
                }
                catch
                {
                    Console.WriteLine("Exception thrown while deserializing jsonRead for AddOrUpdateCompetition name {0}, location {1}, json was : {2}", parCompetition.name, parCompetition.address_town, jsonRead);
                    result = HttpStatusCode.NotAcceptable;
                }
            }
            else
            {
                Console.WriteLine("AddOrUpdateCompetition failed with status code {0}, error message is {1}", result, resultCompetId);
            }

            return (result, resultCompetId);
        }

        /// <summary>
        /// Registers this device, identified by IDeviceIdManager's unique id, as a participant with
        /// a PUT to compet_participant. A login may be attached but is not required. Only the
        /// status is returned.
        /// </summary>
        public static async Task<HttpStatusCode> RegisterAsCompetParticipant(string parCompetId)
        {
            IDeviceIdManager deviceIdManager = DependencyService.Get<IDeviceIdManager>();
            var data = new RegisterCompetParticipantData { compet_id = parCompetId, device_id = deviceIdManager.GetUniqueId() };

            string jsonToSend = string.Empty;
            try
            {
                jsonToSend = JsonConvert.SerializeObject(data);
            }
            catch
            {
                Console.WriteLine(string.Format("Exception thrown while serializing json for RegisterAsCompetParticipant, compet_id was {0}", parCompetId));
                return HttpStatusCode.NotAcceptable;
            }

            string jsonRead = string.Empty;
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;
            (statusCode, jsonRead) = await DependencyService.Get<WebRequestManager>().PUT_Json(WebRequestManager.UrlForWebRequest + "compet_participant", jsonToSend, EAuthentificationType.LoginPossible);

            return statusCode;
        }

        /// <summary>
        /// Sends the same compet_id and device_id payload as registration, but with DELETE_Json on
        /// the same path.
        /// </summary>
        public static async Task<HttpStatusCode> UnregisterAsCompetParticipant(string parCompetId)
        {
            IDeviceIdManager deviceIdManager = DependencyService.Get<IDeviceIdManager>();
            var data = new RegisterCompetParticipantData { compet_id = parCompetId, device_id = deviceIdManager.GetUniqueId() };

            string jsonToSend = string.Empty;
            try
            {
                jsonToSend = JsonConvert.SerializeObject(data);
            }
            catch
            {
                Console.WriteLine(string.Format("Exception thrown while serializing json for UnregisterAsCompetParticipant, compet_id was {0}", parCompetId));
                return HttpStatusCode.NotAcceptable;
            }

            string jsonRead = string.Empty;
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;
            (statusCode, jsonRead) = await DependencyService.Get<WebRequestManager>().DELETE_Json(WebRequestManager.UrlForWebRequest + "compet_participant", jsonToSend, EAuthentificationType.NoAuthentificationRequired);

            return statusCode;
        }

        /// <summary>
        /// Shared payload for registering, unregistering and counting. Counting fills only
        /// compet_id, so device_id stays an empty string.
        /// </summary>
        private class RegisterCompetParticipantData
        {
            public string compet_id { get; set; } = string.Empty;
            public string device_id { get; set; } = string.Empty;
        }

        /// <summary>
        /// Expected response shape of the participant count request.
        /// </summary>
        private class NbCompetParticipantResult
        {
            public int nb_participants { get; set; }
        }

        /// <summary>
        /// Asks for the participant count with an unauthenticated POST to compet_participant. The
        /// count is 0 when serialization, the request or parsing fails, so the status separates a
        /// real zero from a failure.
        /// </summary>
        public static async Task<(HttpStatusCode, int)> GetCompetNbParticipants(string parCompetId)
        {
            var data = new RegisterCompetParticipantData { compet_id = parCompetId };

            string jsonToSend = string.Empty;
            try
            {
                jsonToSend = JsonConvert.SerializeObject(data);
            }
            catch
            {
                Console.WriteLine(string.Format("Exception thrown while serializing json for GetCompetNbParticipants, compet_id was {0}", parCompetId));
                return (HttpStatusCode.NotAcceptable, 0);
            }

            int nbParticipants = 0;
            string jsonRead = string.Empty;
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;
            (statusCode, jsonRead) = await DependencyService.Get<WebRequestManager>().POST_Json(WebRequestManager.UrlForWebRequest + "compet_participant", jsonToSend,EAuthentificationType.NoAuthentificationRequired);
            if (HttpStatusCodeHelper.IsSuccessStatusCode(statusCode))
            {
                try
                {
                    NbCompetParticipantResult nbParticipantsResult = JsonConvert.DeserializeObject<NbCompetParticipantResult>(jsonRead);
                    nbParticipants = nbParticipantsResult.nb_participants;
                }
                catch
                {
                    Console.WriteLine("Exception thrown while deserializing jsonRead for GetCompetNbParticipants, competId {0}, jsonRead {1}", parCompetId, jsonRead);
                    statusCode = HttpStatusCode.NotAcceptable;
                }
            }
            else
            {
                Console.WriteLine("GetCompetNbParticipants failed with status code {0}", statusCode);
            }

            return (statusCode, nbParticipants);
        }


        /// <summary>
        /// Fetches one page of competitions that have recent participants, without authentication.
        /// On failure it returns an empty list, and parse errors are reported to the server.
        /// </summary>
        public static async Task< (HttpStatusCode, List<OneCompetitionSummary>)> GetAllCompetitionWithLatestParticipants(int parPageToGet)
        {
            List<OneCompetitionSummary> result = null;
            string jsonRead = string.Empty;
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;
            (statusCode, jsonRead) = await DependencyService.Get<WebRequestManager>().GET(string.Format("{0}last_compet_participants?page={1}", WebRequestManager.UrlForWebRequest, parPageToGet), EAuthentificationType.NoAuthentificationRequired);
            if (HttpStatusCodeHelper.IsSuccessStatusCode(statusCode))
            {
                try
                {
                    result = JsonConvert.DeserializeObject<List<OneCompetitionSummary>>(jsonRead);
                }
                catch (Exception e)
                {
                    string erroMessage = string.Format("Exception thrown while deserializing jsonRead for GetAllCompetitionWithLatestParticipants, json was : {0} error is {1}", jsonRead, e.Message);
                    Console.WriteLine(erroMessage);
                    statusCode = HttpStatusCode.NotAcceptable;
                    await ErrorReportingRequest.ReportMessage(erroMessage);
                }
            }

            if (null == result)
            {
                result = new List<OneCompetitionSummary>();
            }

            return (statusCode, result);
        }

        /// <summary>
        /// Fetches one page of upcoming competitions for the given country, which is passed as is
        /// in the query string. Like the other list reads, it returns an empty list on failure.
        /// </summary>
        public static async Task<(HttpStatusCode, List<OneCompetitionSummary>)> GetAllUpcomingCompetitions(int parPageToGet,string parCountry)
        {
            List<OneCompetitionSummary> result = null;
            string jsonRead = string.Empty;
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;
            (statusCode, jsonRead) = await DependencyService.Get<WebRequestManager>().GET(string.Format("{0}compets/upcoming?page={1}&country={2}", WebRequestManager.UrlForWebRequest, parPageToGet, parCountry), EAuthentificationType.NoAuthentificationRequired);
            if (HttpStatusCodeHelper.IsSuccessStatusCode(statusCode))
            {
                try
                {
                    result = JsonConvert.DeserializeObject<List<OneCompetitionSummary>>(jsonRead);
                }
                catch (Exception e)
                {
                    string erroMessage = string.Format("Exception thrown while deserializing jsonRead for GetAllUpcomingCompetitions, json was : {0} error is {1}", jsonRead, e.Message);
                    Console.WriteLine(erroMessage);
                    statusCode = HttpStatusCode.NotAcceptable;
                    await ErrorReportingRequest.ReportMessage(erroMessage);
                }
            }

            if (null == result)
            {
                result = new List<OneCompetitionSummary>();
            }

            return (statusCode, result);
        }

        /// <summary>
        /// Sends an authenticated PUT to reports/compet with the competition id and the free-text
        /// reason, and returns only the status.
        /// </summary>
        public static async Task<HttpStatusCode> ReportCompetition(string parCompetId, string parReason)
        {
            var data = new ReportCompetitionData { compet_id = parCompetId, reason = parReason };

            string jsonToSend = string.Empty;
            try
            {
                jsonToSend = JsonConvert.SerializeObject(data);
            }
            catch
            {
                Console.WriteLine(string.Format("Exception thrown while serializing json for ReportCompetition, compet_id was {0}", parCompetId));
                return HttpStatusCode.NotAcceptable;
            }

            string jsonRead = string.Empty;
            HttpStatusCode statusCode = HttpStatusCode.BadRequest;
            (statusCode, jsonRead) = await DependencyService.Get<WebRequestManager>().PUT_Json(WebRequestManager.UrlForWebRequest + "reports/compet", jsonToSend, EAuthentificationType.LoginNeeded);

            return statusCode;
        }

        /// <summary>
        /// Its field names become the JSON keys of the competition report payload.
        /// </summary>
        private class ReportCompetitionData
        {
            public string compet_id { get; set; } = string.Empty;
            public string reason { get; set; } = string.Empty;
        }
    }
}
