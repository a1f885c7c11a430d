// Stand-in for the app's backend (shared/gaps/server-api.md): the in-memory state of one started server,
// the wire types it reads and writes (member names are the JSON names) and the places of locations.json.
using System.Globalization;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RalreRel.Server;

/// <summary>A push registration as sent by PUT api/device.</summary>
public sealed record Device(string device_id, string firebase_id, string language_code, bool accept_notification);

/// <summary>All state of one started server. Every access holds the lock on the store.</summary>
public sealed class Store
{
    /// <summary>How long a password-reset code stays valid.</summary>
    public TimeSpan ResetCodeLifetime { get; set; } = TimeSpan.FromMinutes(15);

    /// <summary>The last reset code "mailed" to this address, or null.</summary>
    public string LastResetCode(string mail) { lock (this) return Codes.TryGetValue(mail.ToLowerInvariant(), out var c) ? c.code : null; }

    /// <summary>The push registration of a device, or null.</summary>
    public Device GetDevice(string deviceId) { lock (this) return Devices.GetValueOrDefault(deviceId); }

    /// <summary>Number of devices registered as participants of a competition.</summary>
    public int ParticipantCount(string competId) { lock (this) return Participants.Count(p => p.Compet == competId); }

    /// <summary>Messages received by PUT api/errors (each one means a reply had a wrong shape).</summary>
    public IReadOnlyList<string> ErrorReports { get { lock (this) return Errors.ToList(); } }

    internal readonly List<User> Users = new();
    internal readonly Dictionary<string, Compet> Compets = new();
    internal readonly List<Participant> Participants = new();
    internal readonly List<Comment> Comments = new();
    internal readonly HashSet<string> Reports = new();
    internal readonly Dictionary<(string me, string other), int> Friends = new(); // FriendStatus seen from `me`
    internal readonly Dictionary<string, Device> Devices = new();
    internal readonly List<string> Errors = new();
    internal readonly Dictionary<string, string> Files = new();                   // relative path -> GPX text
    internal readonly Dictionary<string, (string code, DateTime expires)> Codes = new();
    internal readonly Places Places = Places.Load();
    int Counter;

    internal string NewId(string prefix) => prefix + (++Counter).ToString(CultureInfo.InvariantCulture);

    /// <summary>The client sends ASCII: other characters arrive as '?'.</summary>
    static string Ascii(string s) => Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(s));

    internal static bool PasswordIs(User u, string pw) => Ascii(u.Password) == Ascii(pw);

    internal User UserByMail(string mail) => Users.FirstOrDefault(u => string.Equals(u.Mail, mail, StringComparison.OrdinalIgnoreCase));

    /// <summary>Basic "email:password", or "token:" (token as user name, empty password).</summary>
    internal User Authenticate(string header)
    {
        if (!AuthenticationHeaderValue.TryParse(header, out var a) || !a.Scheme.Equals("Basic", StringComparison.OrdinalIgnoreCase)) return null;
        string s;
        try { s = Encoding.UTF8.GetString(Convert.FromBase64String(a.Parameter ?? "")); } catch (FormatException) { return null; }
        int i = s.IndexOf(':');
        if (i < 0) return null;
        string name = s[..i], pw = s[(i + 1)..];
        return pw.Length == 0 ? Users.FirstOrDefault(u => u.Token == name)
                              : Users.FirstOrDefault(u => Ascii(u.Mail).Equals(name, StringComparison.OrdinalIgnoreCase) && PasswordIs(u, pw));
    }
}

internal sealed class User
{
    public string Id, Mail, Password, Nickname, Gender, YearBirthdate, LanguageCode, Token;
    public int Xp;
    public HashSet<string> DeviceIds = new();
    public object Info => new { gender = Gender, nickname = Nickname, xp = Xp };
}

internal sealed record Participant(string Compet, string DeviceId, string UserId, DateTime At);

internal sealed record Comment(string Id, string Compet, User Author, string Message, DateTime PostDate);

/// <summary>Small request bodies: the union of their members (fields: the options include fields).</summary>
internal sealed class Req
{
    public string mail = "", password = "", nickname = "", year_birthdate = "", gender = "", device_id = "", language_code = "", code = "",
        new_password = "", old_password = "", firebase_id = "", message = "", compet_id = "", reason = "", comment_id = "", friend_id = "";
    public bool accept_notification = false;
}

internal sealed class Trial
{
    public string _id { get; set; } = "";
    public string sport { get; set; } = "";
    public string trial_name { get; set; } = "";
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)] public DateTime? trial_start_hour { get; set; } // null stays null on the client
    public Dictionary<string, string> properties { get; set; }
    public Dictionary<string, string> attached_files { get; set; }
}

internal sealed class Compet
{
    public string _id { get; set; } = "";
    public string name { get; set; } = "";
    public string url_official { get; set; } = "";
    public string url_engagement { get; set; } = "";
    public string address_town { get; set; } = "";
    public string address_county { get; set; } = "";
    public List<double> address_pos { get; set; }
    public DateTime day_start { get; set; }
    public DateTime day_end { get; set; }
    public string last_contributor { get; set; } = "";
    public List<Trial> trials { get; set; }
    [JsonIgnore] public string Country = "";

    [JsonIgnore] public bool Upcoming => (day_end > day_start ? day_end : day_start) >= DateTime.UtcNow.Date;
    [JsonIgnore] public object Summary => new { _id, name, day_start, address_town, address_county, one_sport = trials.Count > 0 ? trials[0].sport : "" };
}

/// <summary>Dates in UTC: read with or without an offset, written as "yyyy-MM-ddTHH:mm:ss".</summary>
internal sealed class UtcDate : JsonConverter<DateTime>
{
    public override DateTime Read(ref Utf8JsonReader r, Type t, JsonSerializerOptions o) =>
        DateTimeOffset.Parse(r.GetString(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal).UtcDateTime;
    public override void Write(Utf8JsonWriter w, DateTime v, JsonSerializerOptions o) =>
        w.WriteStringValue((v.Kind == DateTimeKind.Local ? v.ToUniversalTime() : v).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
}

internal sealed class Town { public string town = "", country = "", county = ""; public List<double> pos = null; }
internal sealed class County { public string county_name = "", country = "", county = ""; }
internal sealed class Region { public string region_name = "", country = ""; public List<string> counties = new(); }

/// <summary>Towns, counties and regions of locations.json (shipped beside the server).</summary>
internal sealed class Places
{
    public List<Town> towns = new();
    public List<County> counties = new();
    public List<Region> regions = new();

    internal static Places Load() =>
        JsonSerializer.Deserialize<Places>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "locations.json")), ServerHost.J);

    /// <summary>Upper case, no accents, hyphens and apostrophes as spaces: "Évian-les-Bains" gives "EVIAN LES BAINS".</summary>
    internal static string Key(string s)
    {
        var sb = new StringBuilder();
        foreach (char ch in (s ?? "").Normalize(NormalizationForm.FormD))
            if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark) sb.Append(ch is '-' or '\'' ? ' ' : ch);
        return sb.ToString().ToUpperInvariant();
    }

    /// <summary>OneLocation list (exactly one of town/county/region each) whose name holds the filter; prefixes first.</summary>
    internal List<object> Find(string filter, ICollection<int> types)
    {
        string f = Key(filter);
        var all = towns.Select(t => (k: t.town, type: 0, loc: (object)new { town = t }))
            .Concat(counties.Select(c => (k: c.county_name, type: 1, loc: (object)new { county = c })))
            .Concat(regions.Select(r => (k: r.region_name, type: 2, loc: (object)new { region = r })));
        return all.Where(x => (types.Count == 0 || types.Contains(x.type)) && Key(x.k).Contains(f))
            .OrderBy(x => Key(x.k).StartsWith(f) ? 0 : 1).ThenBy(x => x.type).ThenBy(x => x.k)
            .Take(20).Select(x => x.loc).ToList();
    }

    /// <summary>Country of a competition place: by town name, else by county code.</summary>
    internal string CountryOf(string town, string county) =>
        towns.FirstOrDefault(t => Key(t.town) == Key(town))?.country
        ?? counties.FirstOrDefault(c => c.county == county)?.country
        ?? regions.FirstOrDefault(r => r.counties.Contains(county))?.country ?? "";
}
