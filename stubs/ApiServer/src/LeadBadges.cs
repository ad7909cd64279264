// Part of the API stand-in (ApiStandIn.cs): lead badges (leadbadge/resolve). The event's badge provider is
// its "LeadBadgeProvider" setting as the kiosk saved it. A regular offline badge carries the participant in
// its code, fields in a fixed order split by '^' or ';', and is read here; the other providers are
// registration services outside this machine, so they answer a provider error.
using System.Text.Json.Nodes;

namespace ApiServer;

internal static class LeadBadges
{
    // LeadBadgeResolveResultCode (102).
    private const int Success = 0;
    private const int BadgeNotFound = 1;
    private const int InvalidBarcode = 2;
    private const int ProviderError = 3;
    private const int NotConfigured = 4;
    private const int EventNotFound = 7;

    /// <summary>BadgeApiProviderType.RegularOffline.</summary>
    private const int RegularOffline = 4;

    /// <summary>The offline badge's fields in order (the badge-scanning page lists them for the staff).</summary>
    private static readonly string[] Fields =
        ["BadgeID", "FirstName", "MiddleName", "LastName", "Credentials", "Company", "Profession", "State", "City", "Zip", "Country", "Email", "Phone"];

    /// <summary>The first four (badge id and the three parts of the name) are the shortest badge.</summary>
    private const int MinimumFields = 4;

    public static Answer Resolve(Store store, Call c)
    {
        if (store.Get(c.User, RecordEndpoints.Event.Kind, (string?)c.Body["eventCloudId"]) is not JsonObject ev)
            return Answer.Ok(EventNotFound, new JsonObject { ["message"] = "The event is not on the server." });
        var setting = (ev["settings"] as JsonArray)?.OfType<JsonObject>().FirstOrDefault(s => (string?)s["key"] == "LeadBadgeProvider");
        if (!int.TryParse((string?)setting?["value"], out int provider))
            return Answer.Ok(NotConfigured, new JsonObject { ["message"] = "No badge provider is configured for the event." });
        if (provider != RegularOffline)
            return Answer.Ok(ProviderError, new JsonObject { ["provider"] = provider, ["message"] = "The event's badge provider is a service outside this machine." });

        string code = ((string?)c.Body["barcode"] ?? "").Trim();
        char separator = code.Contains('^') ? '^' : ';';
        string[] values = code.Split(separator);
        if (values.Length < 2)
            return Answer.Ok(BadgeNotFound, new JsonObject { ["provider"] = provider, ["message"] = "The code holds no participant." });
        if (values.Length < MinimumFields || values.Length > Fields.Length || string.IsNullOrWhiteSpace(values[0]))
            return Answer.Ok(InvalidBarcode, new JsonObject { ["provider"] = provider, ["message"] = $"An offline badge has {MinimumFields} to {Fields.Length} fields, the badge id first." });

        var read = Fields.Zip(values).Where(f => f.Second.Trim().Length > 0).ToDictionary(f => f.First, f => f.Second.Trim());
        string? Field(string name) => read.GetValueOrDefault(name);
        var participant = new JsonObject
        {
            ["scanCode"] = Field("BadgeID"),
            ["firstName"] = Field("FirstName"),
            ["middleInitial"] = Field("MiddleName"),
            ["lastName"] = Field("LastName"),
            ["credentials"] = Field("Credentials"),
            ["company"] = Field("Company"),
            ["profession"] = Field("Profession"),
            ["email"] = Field("Email"),
            ["phone"] = Field("Phone"),
            ["workAddress"] = new JsonObject { ["city"] = Field("City"), ["state"] = Field("State"), ["zip"] = Field("Zip"), ["country"] = Field("Country") },
        };
        string raw = new JsonObject(read.Select(f => KeyValuePair.Create(f.Key, (JsonNode?)f.Value))).ToJsonString();
        participant["rawJson"] = raw;
        return Answer.Ok(Success, new JsonObject { ["provider"] = provider, ["participant"] = participant, ["rawJson"] = raw });
    }
}
