// Stand-in for the app's backend (WebRequestManager.RootUrl, api/...) and for the host of the route files
// (OneTrial.trial_route_filename, served here under static/): the 29 endpoints of shared/gaps/server-api.md, in memory.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace RalreRel.Server;

public static class Program
{
    public static void Main(string[] args)
    {
        var app = ServerHost.Start(args.Length > 0 ? args[0] : ServerHost.DefaultUrl);
        Console.WriteLine("RalreRel server listening on " + app.RootUrl() + " (Ctrl+C stops it)");
        app.WaitForShutdown();
    }
}

public static class ServerHost
{
    public const string DefaultUrl = "http://127.0.0.1:5080/";
    const int PageSize = 20;
    enum Auth { None, Needed, Possible }

    internal static readonly JsonSerializerOptions J = new()
    {
        PropertyNameCaseInsensitive = true,
        IncludeFields = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        Converters = { new UtcDate() },
    };

    /// <summary>Starts a server with its own empty store on a loopback url ("http://127.0.0.1:0" takes a free port).</summary>
    public static WebApplication Start(string url)
    {
        var host = new Uri(url).Host;
        if (host != "localhost" && !(IPAddress.TryParse(host.Trim('[', ']'), out var ip) && IPAddress.IsLoopback(ip)))
            throw new ArgumentException("The server listens on loopback only: " + url);
        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls(url);
        builder.Services.AddSingleton(new Store());
        var app = builder.Build();
        Map(app, app.Services.GetRequiredService<Store>());
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    /// <summary>The store of a started server.</summary>
    public static Store GetStore(this WebApplication app) => app.Services.GetRequiredService<Store>();

    /// <summary>The bound root, e.g. "http://127.0.0.1:5080/" (RALREREL_ROOT_URL; route files are under RootUrl + "static/").</summary>
    public static string RootUrl(this WebApplication app) => app.Urls.First().TrimEnd('/') + "/";

    static IResult Json(object o, int status = 200) => Results.Json(o, J, statusCode: status);
    static IResult Status(int status) => Results.StatusCode(status);
    static IResult Page<T>(IEnumerable<T> items, HttpContext c, Func<T, object> f) =>
        Json(items.Skip(Math.Max(0, Int(c, "page")) * PageSize).Take(PageSize).Select(f).ToList());
    static string Q(HttpContext c, string key) => c.Request.Query[key].FirstOrDefault() ?? "";
    static int Int(HttpContext c, string key) => int.TryParse(Q(c, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : 0;
    static double? Num(HttpContext c, string key) =>
        double.TryParse(Q(c, key), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;

    /// <summary>Great-circle distance in km between two [lon, lat] points.</summary>
    static double Km(double lon1, double lat1, double lon2, double lat2)
    {
        double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLon = (lon2 - lon1) * r;
        double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Pow(Math.Sin(dLon / 2), 2);
        return 2 * 6371 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
    }

    /// <summary>Maps an api/ endpoint: reads the JSON body (not on GET), authenticates, then runs under the store's lock.</summary>
    static void On<T>(WebApplication app, Store st, string verb, string path, Auth auth, Func<HttpContext, T, User, IResult> f) where T : class
    {
        app.MapMethods("/api/" + path, new[] { verb }, async (HttpContext c) =>
        {
            T body = null;
            if (verb != "GET")
            {
                try { body = await JsonSerializer.DeserializeAsync<T>(c.Request.Body, J); } catch (JsonException) { }
                if (body == null) return Status(400);
            }
            lock (st)
            {
                var user = auth == Auth.None ? null : st.Authenticate(c.Request.Headers.Authorization.ToString());
                if (auth == Auth.Needed && user == null) return Status(401);
                return f(c, body, user);
            }
        });
    }

    static void Map(WebApplication app, Store st)
    {
        #region users and devices
        On<Req>(app, st, "GET", "auth_token", Auth.Needed, (c, b, u) => Json(new { token = u.Token, user_id = u.Id }));

        On<Req>(app, st, "PUT", "users", Auth.None, (c, b, u) =>
        {
            if (b.mail.Length == 0 || b.password.Length == 0 || b.nickname.Length == 0) return Status(400);
            if (st.UserByMail(b.mail) != null || st.Users.Any(x => x.Nickname.Equals(b.nickname, StringComparison.OrdinalIgnoreCase))) return Status(409);
            var n = new User { Id = st.NewId("u"), Mail = b.mail, Password = b.password, Nickname = b.nickname, Gender = b.gender,
                               YearBirthdate = b.year_birthdate, LanguageCode = b.language_code, Token = Guid.NewGuid().ToString("N") };
            if (b.device_id.Length > 0) n.DeviceIds.Add(b.device_id);
            st.Users.Add(n);
            return Json(new { token = n.Token }, 201);
        });

        On<Req>(app, st, "POST", "users/password_code", Auth.None, (c, b, u) =>
        {
            if (st.UserByMail(b.mail) == null) return Status(404);
            string code = Random.Shared.Next(0, 1000000).ToString("D6", CultureInfo.InvariantCulture);
            st.Codes[b.mail.ToLowerInvariant()] = (code, DateTime.UtcNow + st.ResetCodeLifetime);
            Console.WriteLine($"[mail to {b.mail}] RalreRel password reset code: {code}");
            return Status(200);
        });

        On<Req>(app, st, "POST", "users/password_reset", Auth.None, (c, b, u) =>
        {
            var user = st.UserByMail(b.mail);
            if (user == null || !st.Codes.TryGetValue(b.mail.ToLowerInvariant(), out var code) || code.code != b.code.Trim()) return Status(404);
            if (code.expires < DateTime.UtcNow) return Status(410);
            if (b.new_password.Length == 0) return Status(400);
            user.Password = b.new_password;
            st.Codes.Remove(b.mail.ToLowerInvariant());
            return Status(200);
        });

        On<Req>(app, st, "POST", "users/change_password", Auth.None, (c, b, u) =>
        {
            var user = st.UserByMail(b.mail);
            if (user == null) return Status(404);
            if (!Store.PasswordIs(user, b.old_password)) return Status(412);
            if (b.new_password.Length == 0) return Status(400);
            user.Password = b.new_password;
            return Status(200);
        });

        On<Req>(app, st, "PUT", "users/device_id", Auth.Needed, (c, b, u) =>
        {
            if (b.device_id.Length == 0) return Status(400);
            u.DeviceIds.Add(b.device_id);
            return Status(200);
        });

        On<Req>(app, st, "GET", "users/infos", Auth.None, (c, b, u) =>
            st.Users.FirstOrDefault(x => x.Id == Q(c, "userid")) is { } user ? Json(user.Info) : Status(404));

        On<Req>(app, st, "PUT", "users/infos", Auth.Needed, (c, b, u) =>
        {
            if (st.Users.Any(x => x != u && x.Nickname.Equals(b.nickname, StringComparison.OrdinalIgnoreCase))) return Status(409);
            if (b.nickname.Length > 0) u.Nickname = b.nickname;
            if (b.gender.Length > 0) u.Gender = b.gender;
            return Status(200);
        });

        On<Req>(app, st, "PUT", "device", Auth.None, (c, b, u) =>
        {
            if (b.device_id.Length == 0) return Status(400);
            st.Devices[b.device_id] = new Device(b.device_id, b.firebase_id, b.language_code, b.accept_notification);
            return Status(200);
        });

        On<Req>(app, st, "PUT", "errors", Auth.None, (c, b, u) =>
        {
            st.Errors.Add(b.message);
            Console.WriteLine($"[error report from device {b.device_id}] {b.message}");
            return Status(200);
        });

        On<Req>(app, st, "GET", "locations", Auth.None, (c, b, u) =>
            Json(st.Places.Find(Q(c, "filter"), c.Request.Query["filter_type"].Select(s => int.TryParse(s, out var i) ? i : -1).ToList())));
        #endregion

        #region competitions
        On<Req>(app, st, "GET", "compets", Auth.None, (c, b, u) =>
        {
            var sports = c.Request.Query["sport"].ToList();
            double? min = Num(c, "trial_distance_min"), max = Num(c, "trial_distance_max"), lat = Num(c, "lat"), lon = Num(c, "lon");
            double radius = Num(c, "search_radius") ?? 50;
            bool TrialFits(Trial t)
            {
                if (sports.Count > 0 && !sports.Contains(t.sport)) return false;
                if (min == null && max == null) return true;
                return t.properties.TryGetValue("Distance", out var s) && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)
                       && (min == null || d >= min) && (max == null || d <= max);
            }
            var found = st.Compets.Values.Where(x => x.Upcoming && x.trials.Any(TrialFits));
            if (c.Request.Query.ContainsKey("county"))
            {
                var counties = c.Request.Query["county"].ToList();
                found = found.Where(x => counties.Contains(x.address_county));
            }
            else if (lat != null && lon != null)
                found = found.Where(x => x.address_pos is { Count: 2 } p && Km(lon.Value, lat.Value, p[0], p[1]) <= radius);
            return Page(found.OrderBy(x => x.day_start), c, x => x.Summary);
        });

        On<Req>(app, st, "GET", "compets/upcoming", Auth.None, (c, b, u) =>
        {
            string country = Q(c, "country");
            return Page(st.Compets.Values.Where(x => x.Upcoming && (country.Length == 0 || x.Country.Equals(country, StringComparison.OrdinalIgnoreCase)))
                .OrderBy(x => x.day_start), c, x => x.Summary);
        });

        On<Req>(app, st, "GET", "compet", Auth.None, (c, b, u) => st.Compets.TryGetValue(Q(c, "_id"), out var x) ? Json(x) : Status(404));

        On<Compet>(app, st, "PUT", "compet", Auth.Needed, (c, x, u) =>
        {
            Compet old = null;
            if (!string.IsNullOrEmpty(x._id) && !st.Compets.TryGetValue(x._id, out old)) return Status(404);
            x._id = old?._id ?? st.NewId("c");
            x.name ??= ""; x.url_official ??= ""; x.url_engagement ??= ""; x.address_town ??= ""; x.address_county ??= "";
            if (x.address_pos is not { Count: 2 }) x.address_pos = old?.address_pos;
            x.trials ??= new();
            int xp = old == null ? 30 : 10;
            foreach (var t in x.trials)
            {
                var oldTrial = old?.trials.FirstOrDefault(o => o._id == t._id);
                t._id = oldTrial?._id ?? st.NewId("t");
                t.sport ??= ""; t.trial_name ??= "";
                t.properties = (t.properties ?? new()).Where(p => p.Key is not ("TrialName" or "CompetitionName")).ToDictionary(p => p.Key, p => p.Value ?? "");
                // a file sent inline is stored; one the update leaves out keeps the stored file
                var files = new Dictionary<string, string>(oldTrial?.attached_files ?? new());
                foreach (var file in t.attached_files ?? new())
                    if (!string.IsNullOrEmpty(file.Value))
                    {
                        string path = $"routes/{t._id}-{st.NewId("f")}.gpx";
                        st.Files[path] = file.Value;
                        files[file.Key] = path;
                        xp += 20;
                    }
                t.attached_files = files.Count > 0 ? files : null;
            }
            x.last_contributor = u.Id;
            x.Country = st.Places.CountryOf(x.address_town, x.address_county);
            st.Compets[x._id] = x;
            u.Xp += xp;
            return Json(new { compet_id = x._id }, old == null ? 201 : 200);
        });
        #endregion

        #region participants
        On<Req>(app, st, "PUT", "compet_participant", Auth.Possible, (c, b, u) =>
        {
            if (!st.Compets.ContainsKey(b.compet_id)) return Status(404);
            if (b.device_id.Length == 0) return Status(400);
            st.Participants.RemoveAll(p => p.Compet == b.compet_id && p.DeviceId == b.device_id);
            st.Participants.Add(new Participant(b.compet_id, b.device_id, u?.Id, DateTime.UtcNow));
            return Status(200);
        });

        On<Req>(app, st, "DELETE", "compet_participant", Auth.None, (c, b, u) =>
            st.Participants.RemoveAll(p => p.Compet == b.compet_id && p.DeviceId == b.device_id) > 0 ? Status(200) : Status(404));

        On<Req>(app, st, "POST", "compet_participant", Auth.None, (c, b, u) =>
            st.Compets.ContainsKey(b.compet_id) ? Json(new { nb_participants = st.Participants.Count(p => p.Compet == b.compet_id) }) : Status(404));

        On<Req>(app, st, "GET", "last_compet_participants", Auth.None, (c, b, u) =>
            Page(st.Participants.GroupBy(p => p.Compet).OrderByDescending(g => g.Max(p => p.At)).Select(g => st.Compets[g.Key]), c, x => x.Summary));
        #endregion

        #region comments and reports
        On<Req>(app, st, "PUT", "reports/compet", Auth.Needed, (c, b, u) =>
        {
            if (!st.Compets.ContainsKey(b.compet_id)) return Status(404);
            if (!st.Reports.Add($"compet {b.compet_id} {u.Id}")) return Status(409);
            Console.WriteLine($"[report] competition {b.compet_id} by {u.Nickname}: {b.reason}");
            return Status(200);
        });

        On<Req>(app, st, "GET", "comments/compet", Auth.None, (c, b, u) =>
            st.Compets.ContainsKey(Q(c, "compet_id"))
                ? Json(st.Comments.Where(m => m.Compet == Q(c, "compet_id")).Select(m => new { _id = m.Id, author = m.Author.Info, message = m.Message, post_date = m.PostDate }).ToList())
                : Status(404));

        On<Req>(app, st, "PUT", "comments/compet", Auth.Needed, (c, b, u) =>
        {
            if (!st.Compets.ContainsKey(b.compet_id)) return Status(404);
            if (b.message.Length == 0) return Status(400);
            st.Comments.Add(new Comment(st.NewId("m"), b.compet_id, u, b.message, DateTime.UtcNow));
            u.Xp += 5;
            return Status(200);
        });

        On<Req>(app, st, "PUT", "reports/comment", Auth.Needed, (c, b, u) =>
        {
            if (!st.Comments.Any(m => m.Id == b.comment_id)) return Status(404);
            if (!st.Reports.Add($"comment {b.comment_id} {u.Id}")) return Status(409);
            Console.WriteLine($"[report] comment {b.comment_id} by {u.Nickname}: {b.reason}");
            return Status(200);
        });
        #endregion

        #region friends
        On<Req>(app, st, "GET", "friends", Auth.Needed, (c, b, u) =>
            Json(st.Friends.Where(f => f.Key.me == u.Id).Select(f => new { friend_id = f.Key.other, invitation_status = f.Value,
                shared_infos = st.Users.First(x => x.Id == f.Key.other).Info }).ToList()));

        On<Req>(app, st, "PUT", "friend", Auth.Needed, (c, b, u) =>
        {
            if (b.friend_id == u.Id) return Status(400);
            if (!st.Users.Any(x => x.Id == b.friend_id)) return Status(404);
            st.Friends.TryGetValue((u.Id, b.friend_id), out int status);
            if (status == 2) st.Friends[(u.Id, b.friend_id)] = st.Friends[(b.friend_id, u.Id)] = 1;   // accept
            else if (status == 0) { st.Friends[(u.Id, b.friend_id)] = 3; st.Friends[(b.friend_id, u.Id)] = 2; }
            return Status(200);
        });

        On<Req>(app, st, "DELETE", "friend", Auth.Needed, (c, b, u) =>
            st.Friends.Remove((u.Id, b.friend_id)) | st.Friends.Remove((b.friend_id, u.Id)) ? Status(200) : Status(404));

        On<Req>(app, st, "GET", "friend/search", Auth.Needed, (c, b, u) =>
        {
            string nick = Q(c, "nickname");
            return Json(st.Users.Where(x => x != u && x.Nickname.Contains(nick, StringComparison.OrdinalIgnoreCase))
                .OrderBy(x => x.Nickname.StartsWith(nick, StringComparison.OrdinalIgnoreCase) ? 0 : 1).ThenBy(x => x.Nickname)
                .Take(PageSize).Select(x => new { _id = x.Id, shared_info = x.Info }).ToList());
        });

        On<Req>(app, st, "GET", "friend/compets", Auth.Needed, (c, b, u) =>
        {
            string friend = Q(c, "friend_id");
            return Page(st.Participants.Where(p => p.UserId == friend).Select(p => st.Compets[p.Compet]).Distinct()
                .Where(x => x.Upcoming).OrderBy(x => x.day_start), c, x => x.Summary);
        });
        #endregion

        app.MapGet("/static/{**path}", (string path) =>
        {
            lock (st) return st.Files.TryGetValue(path ?? "", out var gpx) ? Results.Text(gpx, "application/gpx+xml", Encoding.UTF8) : Status(404);
        });
    }
}
