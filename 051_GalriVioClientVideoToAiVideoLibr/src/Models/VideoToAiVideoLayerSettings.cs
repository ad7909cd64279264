using System.Text.Json;
using System.Text.Json.Serialization;

namespace GalriVio.Client.VideoToAiVideoLibrary.Models;

/// <summary>
/// Typed view of a canvas layer's <c>SettingsJson</c> blob.
/// Declares only the assigned video-to-AI-video effect; everything else round-trips through
/// <see cref="Other"/> so no extra settings are lost when it is read and written back.
/// </summary>
public sealed class VideoToAiVideoLayerSettings
{
    /// <summary>
    /// Matching is case-insensitive, so a key that differs only in case still binds to
    /// VideoToAiVideoCloudId instead of landing in Other.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new() { PropertyNameCaseInsensitive = true };

    /// <summary>Cloud id of the assigned effect, or <c>null</c> when not set or the JSON is invalid.</summary>
    public static string? ReadEffectCloudId(string? json)
    {
        var value = TryParse(json, out var ok);
        if (!ok) return null;
        return Normalize(value?.VideoToAiVideoCloudId);
    }

    /// <summary>
    /// Returns the settings JSON with the effect cloud id replaced. A blank id clears it. Invalid
    /// input is returned unchanged, and so is input whose id is already the given one.
    /// </summary>
    public static string? WriteEffectCloudId(string? json, string? effectCloudId)
    {
        effectCloudId = Normalize(effectCloudId);
        var value = TryParse(json, out var ok);
        if (!ok) return json;
        if (string.Equals(Normalize(value?.VideoToAiVideoCloudId), effectCloudId, StringComparison.Ordinal))
            return json;

        value ??= new VideoToAiVideoLayerSettings();
        value.VideoToAiVideoCloudId = effectCloudId;

        // Clearing the id when no other settings exist yields null rather than "{}".
        if (value.VideoToAiVideoCloudId == null && (value.Other == null || value.Other.Count == 0))
            return null;

        return JsonSerializer.Serialize(value, Options);
    }

    private static VideoToAiVideoLayerSettings? TryParse(string? json, out bool ok)
    {
        ok = true;
        // Blank input is a successful parse with no settings, so a write can start a new blob.
        if (string.IsNullOrWhiteSpace(json)) return null;
        try
        {
            return JsonSerializer.Deserialize<VideoToAiVideoLayerSettings>(json, Options);
        }
        catch (JsonException)
        {
            ok = false;
            return null;
        }
    }

    private static string? Normalize(string? id)
        => string.IsNullOrWhiteSpace(id) ? null : id;

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? VideoToAiVideoCloudId { get; set; }

    /// <summary>
    /// Keys not declared here are captured and written back unchanged.
    /// </summary>
    [JsonExtensionData]
    public Dictionary<string, JsonElement>? Other { get; set; }
}
