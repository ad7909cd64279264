using System.Text.Json;
using System.Text.Json.Serialization;
using GalriVio.AiEffectLibrary.Core.Models.Dto;

namespace GalriVio.Client.AiEffectLibrary.Models.Converters;

/// <summary>
/// Reads an Ai Effect provider leniently: any unrecognized or null wire
/// value (for example a provider added by a newer server build) falls
/// back to the Default (Nano Banana) provider instead of failing
/// deserialization and dropping the entire record from the local cache.
/// </summary>
public sealed class SafeAiEffectProviderJsonConverter
    : JsonConverter<AiEffectProvider>
{
    private const AiEffectProvider Fallback = AiEffectProvider.NanoBanana;

    public override AiEffectProvider Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.String:
                var text = reader.GetString();
                // Name matching ignores case; blank or unmatched text falls back.
                return !string.IsNullOrWhiteSpace(text)
                    && Enum.TryParse<AiEffectProvider>(text, true, out var parsed)
                    ? parsed
                    : Fallback;

            case JsonTokenType.Number:
                // A number that does not fit in Int32, or is not a defined member, falls back.
                return reader.TryGetInt32(out var number)
                    && Enum.IsDefined(typeof(AiEffectProvider), number)
                    ? (AiEffectProvider)number
                    : Fallback;

            case JsonTokenType.StartObject:
            case JsonTokenType.StartArray:
                // Type changed on the wire: skip the node and fall back.
                reader.Skip();
                return Fallback;

            default:
                // null, true/false: not a valid provider representation.
                return Fallback;
        }
    }

    /// <summary>
    /// The name is written instead of the number, so stored values do not depend on member
    /// numbering. Reading them back goes through the string branch.
    /// </summary>
    public override void Write(
        Utf8JsonWriter writer,
        AiEffectProvider value,
        JsonSerializerOptions options)
    {
        // Canonical enum name, stable across platforms.
        writer.WriteStringValue(value.ToString());
    }
}
