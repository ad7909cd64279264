// Stands in for Twilio's REST API (api.twilio.com, 2010-04-01), the two calls 049 TwilioSmsService makes
// when the SMS tab connects an account: the account resource and the account's incoming phone numbers,
// served by the API stand-in on its own port (the program's GALRIVIO_TWILIO_API_HOST). Its accounts are
// files in its data folder, twilio/<account SID>.json: {"authToken": "...", "phoneNumbers": ["+15550100"]},
// each number able to send SMS. A request is answered only with HTTP basic authentication by a SID and
// token that it holds, for that SID; any other is refused as Twilio refuses it (401, error 20003).
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ApiServer;

internal static class Twilio
{
    public static void Map(WebApplication app, Store store)
    {
        app.MapGet("/2010-04-01/Accounts/{sid}.json", (HttpContext http, string sid) => Account(store, http, sid) is JsonObject account
            ? Json(200, new JsonObject { ["sid"] = sid, ["friendly_name"] = sid, ["status"] = "active", ["type"] = "Full" })
            : Refused());
        app.MapGet("/2010-04-01/Accounts/{sid}/IncomingPhoneNumbers.json", (HttpContext http, string sid) => Account(store, http, sid) is JsonObject account
            ? Json(200, new JsonObject
            {
                ["incoming_phone_numbers"] = new JsonArray((account["phoneNumbers"] as JsonArray ?? new JsonArray())
                    .Select(n => (JsonNode)new JsonObject
                    {
                        ["account_sid"] = sid,
                        ["phone_number"] = (string?)n,
                        ["capabilities"] = new JsonObject { ["sms"] = true, ["voice"] = true, ["mms"] = false },
                    }).ToArray()),
            })
            : Refused());
    }

    /// <summary>The account <paramref name="sid"/> when the request's basic authentication is its SID and token.</summary>
    private static JsonObject? Account(Store store, HttpContext http, string sid)
    {
        if (!AuthenticationHeaderValue.TryParse(http.Request.Headers.Authorization.ToString(), out var auth)
            || !string.Equals(auth.Scheme, "Basic", StringComparison.OrdinalIgnoreCase) || auth.Parameter is null)
            return null;
        string credentials;
        try { credentials = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Parameter)); }
        catch (FormatException) { return null; }
        int colon = credentials.IndexOf(':');
        if (colon < 0 || credentials[..colon] != sid || sid.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) return null;
        string file = Path.Combine(store.Folder, "twilio", sid + ".json");
        if (!File.Exists(file)) return null;
        var account = JsonNode.Parse(File.ReadAllText(file))!.AsObject();
        return (string?)account["authToken"] is { Length: > 0 } token && token == credentials[(colon + 1)..] ? account : null;
    }

    private static IResult Refused() => Json(401, new JsonObject { ["code"] = 20003, ["message"] = "Authenticate", ["status"] = 401 });

    private static IResult Json(int status, JsonObject body) => Results.Content(body.ToJsonString(), "application/json", statusCode: status);
}
