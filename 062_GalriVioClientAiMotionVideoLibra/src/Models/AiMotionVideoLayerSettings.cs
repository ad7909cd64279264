using System.Text.Json;
using System.Text.Json.Serialization;

namespace GalriVio.Client.AiMotionVideoLibrary.Models;

/// <summary>
/// Typed view of a canvas layer's <c>SettingsJson</c> blob.
/// Declares only the AI motion video field; everything else round-trips through <see cref="Other"/>
/// so no extra settings are lost when we read and write back.
/// </summary>
public sealed class AiMotionVideoLayerSettings
{
    /// <summary>
    /// Matching is case-insensitive, so a key that differs only in case still binds to
    /// AiMotionVideoCloudId instead of landing in Other.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new() { PropertyNameCaseInsensitive = true };

    /// <summary>Cloud id of the referenced item, or <c>null</c> when not set or JSON is invalid.</summary>
    public static string? ReadEffectCloudId(string? json)
    {
        var value = TryParse(json, out var ok);
        // Unparseable JSON reads as "no effect set".
        if (!ok) return null;
        return Normalize(value?.AiMotionVideoCloudId);
    }

    /// <summary>
    /// Returns a settings JSON blob with the effect cloud id replaced.
    /// An empty / whitespace id is stored as <c>AiMotionVideoCloudId: null</c> (cleared).
    /// Invalid input is returned unchanged.
    /// </summary>
    public static string? WriteEffectCloudId(string? json, string? effectCloudId)
    {
        effectCloudId = Normalize(effectCloudId);
        var value = TryParse(json, out var ok);
        // Unparseable JSON is handed back untouched, so a write never replaces a blob it could not
        // read.
        if (!ok) return json;
        // When the id is unchanged, the original string is returned as is, so there is no
        // reserialization or reformatting.
        if (string.Equals(Normalize(value?.AiMotionVideoCloudId), effectCloudId, StringComparison.Ordinal))
            return json;

        // Blank input parses to null, so a fresh settings object is started.
        value ??= new AiMotionVideoLayerSettings();
        value.AiMotionVideoCloudId = effectCloudId;

        // Clearing the id when no other settings exist yields null rather than "{}".
        if (value.AiMotionVideoCloudId == null && (value.Other == null || value.Other.Count == 0))
            return null;

        return JsonSerializer.Serialize(value, Options);
    }

    private static AiMotionVideoLayerSettings? TryParse(string? json, out bool ok)
    {
        ok = true;
        // Blank input counts as a successful parse with no settings, so a write can create a new
        // blob.
        if (string.IsNullOrWhiteSpace(json)) return null;
        try
        {
            return JsonSerializer.Deserialize<AiMotionVideoLayerSettings>(json, Options);
        }
        catch (JsonException)
        {
            ok = false;
            return null;
        }
    }

    private static string? Normalize(string? id)
        => string.IsNullOrWhiteSpace(id) ? null : id;

    /// <summary>
    /// A null id is left out of the serialized JSON.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? AiMotionVideoCloudId { get; set; }

    /// <summary>
    /// Keys not declared here are captured and written back unchanged.
    /// </summary>
    [JsonExtensionData]
    public Dictionary<string, JsonElement>? Other { get; set; }
}
