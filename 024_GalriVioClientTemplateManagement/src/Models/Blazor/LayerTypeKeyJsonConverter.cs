using System.Text.Json;
using System.Text.Json.Serialization;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.TemplateManagementLibrary.Core.Models;

namespace GalriVio.Client.TemplateManagementLibrary.Models.Blazor;

/// <summary>
/// Reads a layer kind stored either as its text key or, in records written before 4.0.0, as the
/// LayerTypeEnum number; writes the text key.
/// </summary>
public sealed class LayerTypeKeyJsonConverter : JsonConverter<string>
{
    public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Number && reader.TryGetInt32(out var number))
        {
#pragma warning disable CS0618
            return TemplateLayerTypes.FromLegacy((LayerTypeEnum)number);
#pragma warning restore CS0618
        }
        if (reader.TokenType == JsonTokenType.Null)
            return TemplateLayerTypes.Capture;
        return TemplateLayerCatalog.Canonical(reader.GetString());
    }

    public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
        => writer.WriteStringValue(value);
}
