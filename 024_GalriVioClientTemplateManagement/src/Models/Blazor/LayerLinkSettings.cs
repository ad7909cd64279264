using System.Text.Json;
using System.Text.Json.Nodes;

namespace GalriVio.Client.TemplateManagementLibrary.Models.Blazor;

/// <summary>
/// Carries a layer's SourceLayerId inside its LayerSettingsJson object under "sourceLayerId",
/// so the DTO needs no field of its own. Other keys in the settings are kept as they are.
/// </summary>
public static class LayerLinkSettings
{
    private const string SourceLayerIdKey = "sourceLayerId";

    public static string? ReadSourceLayerId(string? settingsJson)
    {
        if (string.IsNullOrWhiteSpace(settingsJson)) return null;
        try
        {
            if (JsonNode.Parse(settingsJson) is JsonObject obj
                && obj.TryGetPropertyValue(SourceLayerIdKey, out var node)
                && node is JsonValue value
                && value.TryGetValue<string>(out var id)
                && !string.IsNullOrEmpty(id))
                return id;
        }
        catch (JsonException) { }
        return null;
    }

    /// <summary>
    /// Sets or, for an empty id, removes the key. Settings that are not a JSON object are
    /// returned unchanged.
    /// </summary>
    public static string? WriteSourceLayerId(string? settingsJson, string? sourceLayerId)
    {
        JsonObject obj;
        if (string.IsNullOrWhiteSpace(settingsJson))
        {
            if (string.IsNullOrEmpty(sourceLayerId)) return settingsJson;
            obj = new JsonObject();
        }
        else
        {
            try
            {
                if (JsonNode.Parse(settingsJson) is not JsonObject parsed) return settingsJson;
                obj = parsed;
            }
            catch (JsonException) { return settingsJson; }

            if (string.IsNullOrEmpty(sourceLayerId) && !obj.ContainsKey(SourceLayerIdKey)) return settingsJson;
        }

        if (string.IsNullOrEmpty(sourceLayerId))
            obj.Remove(SourceLayerIdKey);
        else
            obj[SourceLayerIdKey] = sourceLayerId;
        return obj.ToJsonString();
    }
}
