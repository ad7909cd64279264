/*
 * Reads and rewrites one optional field, AiEffectCloudId, inside a JSON settings string, and keeps
 * every other property through extension data. Both public methods parse with case-insensitive
 * options and treat a blank id as absent. Input that fails to parse is left alone: reading gives
 * null and writing returns the original string.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GalriVio.Client.AiEffectLibrary.Models;

public sealed class AiEffectLayerSettings
{
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? AiEffectCloudId { get; set; }

    [JsonExtensionData]
    public Dictionary<string, JsonElement>? Other { get; set; }

    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNameCaseInsensitive = true
    };

    public static string? ReadEffectCloudId(string? json)
    {
        var settings = TryParse(json, out var ok);
        return ok ? Normalize(settings?.AiEffectCloudId) : null;
    }

    public static string? WriteEffectCloudId(string? json, string? effectCloudId)
    {
        effectCloudId = Normalize(effectCloudId);

        var settings = TryParse(json, out var ok);
        if (!ok)
            return json;

        // When the normalized id is unchanged, the input string is returned as it was, so its
        // formatting and property order are kept.
        if (string.Equals(Normalize(settings?.AiEffectCloudId), effectCloudId, StringComparison.Ordinal))
            return json;

        settings ??= new AiEffectLayerSettings();
        settings.AiEffectCloudId = effectCloudId;

        // With no id and no other properties left, the result is null rather than an empty JSON
        // object.
        if (settings.AiEffectCloudId is null && (settings.Other is null || settings.Other.Count == 0))
            return null;

        return JsonSerializer.Serialize(settings, Options);
    }

    private static AiEffectLayerSettings? TryParse(string? json, out bool ok)
    {
        // Blank input counts as a successful parse with no settings, so writing can start from
        // fresh settings.
        ok = true;

        if (string.IsNullOrWhiteSpace(json))
            return null;

        try
        {
            return JsonSerializer.Deserialize<AiEffectLayerSettings>(json, Options);
        }
        catch (JsonException)
        {
            ok = false;
            return null;
        }
    }

    private static string? Normalize(string? id)
    {
        return string.IsNullOrWhiteSpace(id) ? null : id;
    }
}
