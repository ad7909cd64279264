// Part of the API stand-in (ApiStandIn.cs): its data, all in one folder (STUB_API_DATA). Accounts and
// sessions, records per user and kind, media files and their uploads, and the outbox of mail and text
// messages the product's API would send.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace ApiServer;

internal sealed class Store
{
    private readonly object _lock = new();
    private readonly string _folder;

    public Store(string folder)
    {
        _folder = Path.GetFullPath(folder);
        Directory.CreateDirectory(_folder);
    }

    public string Folder => _folder;

    // ── Ids and dates ────────────────────────────────────────────────────

    /// <summary>A cloud id as the client expects one: 8 hex digits of the creation time, then 16 random.</summary>
    public static string NewId()
        => DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString("x8") + Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();

    public static string NewToken() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    public static string Date(DateTime utc) => utc.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);

    // ── Accounts and sessions ────────────────────────────────────────────

    private string AccountsFile => Path.Combine(_folder, "accounts.json");

    private JsonObject Accounts()
        => File.Exists(AccountsFile) ? JsonNode.Parse(File.ReadAllText(AccountsFile))!.AsObject() : new JsonObject { ["users"] = new JsonObject(), ["sessions"] = new JsonObject() };

    /// <summary>The user of this e-mail address, made on first sign-in; true when it was made now.</summary>
    public (string UserId, bool IsNew) UserOfEmail(string email)
    {
        lock (_lock)
        {
            var accounts = Accounts();
            var users = accounts["users"]!.AsObject();
            string key = email.Trim().ToLowerInvariant();
            if (users[key] is JsonNode id)
                return (id.GetValue<string>(), false);
            string userId = NewId();
            users[key] = userId;
            File.WriteAllText(AccountsFile, accounts.ToJsonString());
            return (userId, true);
        }
    }

    public string? EmailOfUser(string userId)
    {
        lock (_lock)
            return Accounts()["users"]!.AsObject().FirstOrDefault(u => u.Value!.GetValue<string>() == userId).Key;
    }

    /// <summary>Opens a session: a new access token and refresh token for the user.</summary>
    public (string AccessToken, string RefreshToken, DateTime ExpiresAt) OpenSession(string userId)
    {
        var session = (AccessToken: NewToken(), RefreshToken: NewToken(), ExpiresAt: DateTime.UtcNow.AddHours(12));
        lock (_lock)
        {
            var accounts = Accounts();
            accounts["sessions"]![session.AccessToken] = new JsonObject
            {
                ["userId"] = userId,
                ["refreshToken"] = session.RefreshToken,
                ["expiresAt"] = Date(session.ExpiresAt),
            };
            File.WriteAllText(AccountsFile, accounts.ToJsonString());
        }
        return session;
    }

    public string? UserOfToken(string? accessToken)
    {
        if (string.IsNullOrEmpty(accessToken)) return null;
        lock (_lock)
        {
            if (Accounts()["sessions"]![accessToken] is not JsonObject session) return null;
            return DateTime.Parse(session["expiresAt"]!.GetValue<string>(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal) > DateTime.UtcNow
                ? session["userId"]!.GetValue<string>()
                : null;
        }
    }

    /// <summary>Ends the sessions whose access token or refresh token is given; returns their user.</summary>
    public string? CloseSession(string? accessToken = null, string? refreshToken = null)
    {
        lock (_lock)
        {
            var accounts = Accounts();
            var sessions = accounts["sessions"]!.AsObject();
            var match = sessions.FirstOrDefault(s => s.Key == accessToken
                || (refreshToken is not null && s.Value!["refreshToken"]!.GetValue<string>() == refreshToken));
            if (match.Key is null) return null;
            sessions.Remove(match.Key);
            File.WriteAllText(AccountsFile, accounts.ToJsonString());
            return match.Value!["userId"]!.GetValue<string>();
        }
    }

    // ── Records (per user and kind) ──────────────────────────────────────

    private string RecordFolder(string userId, string kind) => Path.Combine(_folder, "records", userId, kind);

    public JsonObject? Get(string userId, string kind, string? cloudId)
    {
        if (string.IsNullOrEmpty(cloudId) || cloudId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) return null;
        string file = Path.Combine(RecordFolder(userId, kind), cloudId + ".json");
        lock (_lock)
            return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file))!.AsObject() : null;
    }

    public void Put(string userId, string kind, string cloudId, JsonObject record)
    {
        string folder = RecordFolder(userId, kind);
        lock (_lock)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, cloudId + ".json"), record.ToJsonString());
        }
    }

    public void Remove(string userId, string kind, string cloudId)
    {
        lock (_lock)
            File.Delete(Path.Combine(RecordFolder(userId, kind), cloudId + ".json"));
    }

    public List<JsonObject> All(string userId, string kind)
    {
        string folder = RecordFolder(userId, kind);
        lock (_lock)
            return Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.json").Select(f => JsonNode.Parse(File.ReadAllText(f))!.AsObject()).ToList()
                : new List<JsonObject>();
    }

    /// <summary>A record of any user, for what is reached by its id alone (a payment, a ticket).</summary>
    public (string UserId, JsonObject Record)? Find(string kind, string cloudId)
    {
        string users = Path.Combine(_folder, "records");
        if (!Directory.Exists(users)) return null;
        foreach (string user in Directory.GetDirectories(users).Select(Path.GetFileName)!)
            if (Get(user!, kind, cloudId) is JsonObject record)
                return (user!, record);
        return null;
    }

    // ── Media files ──────────────────────────────────────────────────────

    public string MediaFolder => Directory.CreateDirectory(Path.Combine(_folder, "media")).FullName;

    public string UploadFolder(string uploadId) => Path.Combine(_folder, "uploads", uploadId);

    // ── Outbox ───────────────────────────────────────────────────────────

    /// <summary>What the product's API would send (a mail, a text message): written to the outbox folder and the console.</summary>
    public void Send(string channel, string to, string text)
    {
        string folder = Directory.CreateDirectory(Path.Combine(_folder, "outbox")).FullName;
        string name = $"{DateTime.UtcNow:yyyyMMdd-HHmmss-fff}-{channel}-{string.Concat(to.Where(char.IsLetterOrDigit))}.txt";
        File.WriteAllText(Path.Combine(folder, name), $"To: {to}\n{text}\n");
        Console.WriteLine($"[{channel}] to {to}: {text.Replace("\n", "\n    ")}");
    }
}
