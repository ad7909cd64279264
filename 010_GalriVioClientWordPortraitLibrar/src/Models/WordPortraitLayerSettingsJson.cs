/*
 * Converts Word Portrait layer settings to and from the JSON string stored on a layer, keeping the
 * raw words text beside the settings under the WordsText key. Malformed JSON does not throw:
 * Deserialize falls back to defaults and DeserializeWordsText to an empty string. ApplyDefaults
 * fills missing values, clamps ToneBands and replaces unknown fonts. Deserialize and CreateDefault
 * both run it, so their results come back filled in.
 */
using GalriVio.WordPortraitLibrary.Core.Models;
using GalriVio.WordPortraitLibrary.Core.Models.Api;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace GalriVio.Client.WordPortraitLibrary.Models;

public static class WordPortraitLayerSettingsJson
{
    /// <summary>
    /// Nulls are omitted and enums are written by name. The same options are used for reading, so
    /// the stored names read back.
    /// </summary>
    static readonly JsonSerializerOptions Options = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        WriteIndented = false,
        Converters =
        {
            new JsonStringEnumConverter()
        }
    };

    /// <summary>
    /// ToneBands defaults to 5 and ApplyDefaults clamps it to 1..12, for example 0 becomes 1 and 20
    /// becomes 12.
    /// </summary>
    public const int DefaultToneBands = 5;
    public const int MaxToneBands = 12;
    public const double DefaultTextureBase = 0.3;

    public static string Serialize(WordPortraitLayerSettings? settings, string? wordsText = null)
    {
        // A fresh object is built, so BackgroundColor is always null and, through the options,
        // left out of the JSON; only the listed properties carry over.
        var data = settings is null
            ? new WordPortraitLayerSettings { BackgroundColor = null }
            : new WordPortraitLayerSettings
            {
                FontName = settings.FontName,
                FontColor = settings.FontColor,
                BackgroundColor = null,
                ToneBands = settings.ToneBands,
                TextureBase = settings.TextureBase,
                ColorSetting = settings.ColorSetting
            };
        // The node form lets the words text be added as a property outside the settings type; if
        // serialization gives no object, an empty one is used.
        var obj = JsonSerializer.SerializeToNode(data, Options)?.AsObject() ?? new JsonObject();
        // Blank words text is not written, so reading it back gives an empty string.
        if (!string.IsNullOrWhiteSpace(wordsText))
        {
            obj[WordsTextKey] = wordsText;
        }
        return obj.ToJsonString();
    }

    /// <summary>Kelimeler ayar nesnesine gömülmez; katman ayar JSON'unda bu ayrı anahtarla saklanır.</summary>
    public const string WordsTextKey = "WordsText";

    /// <summary>Katman ayar JSON'undan ham kelime metnini okur.</summary>
    public static string DeserializeWordsText(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return string.Empty;

        // A root that is not an object, or a WordsText that is not a string, throws
        // InvalidOperationException; that case and malformed JSON both return empty.
        try
        {
            var obj = JsonNode.Parse(json)?.AsObject();
            return obj?.TryGetPropertyValue(WordsTextKey, out var node) == true
                ? node?.GetValue<string>() ?? string.Empty
                : string.Empty;
        }
        catch (JsonException) { return string.Empty; }
        catch (InvalidOperationException) { return string.Empty; }
    }

    public static WordPortraitLayerSettings Deserialize(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return CreateDefault();

        try
        {
            // A JSON literal null deserializes to null, so an empty settings object is used before
            // defaults are applied.
            return ApplyDefaults(JsonSerializer.Deserialize<WordPortraitLayerSettings>(json, Options) ?? new WordPortraitLayerSettings());
        }
        catch (JsonException)
        {
            return CreateDefault();
        }
    }

    /// <summary>
    /// Varsayılan renk ayarı: turkuaz/mor doğrusal gradyan.
    /// </summary>
    static WordPortraitColorSetting CreateDefaultColorSetting()
    {
        // A new instance is built on each call, so callers can change the result without sharing
        // one color list.
        return new WordPortraitColorSetting
        {
            FillType = WordPortraitFillType.Gradient,
            GradientType = WordPortraitGradientType.Linear,
            LinearGradientAngle = 0,
            Colors = ["#30cfd0", "#330867"]
        };
    }

    public static WordPortraitLayerSettings CreateDefault()
    {
        return ApplyDefaults(new WordPortraitLayerSettings());
    }

    /// <summary>
    /// Eksik alanları Word Portrait varsayılanlarıyla doldurur; ToneBands sınırlanır,
    /// bilinmeyen font adı önerilen ilk fonta düşer.
    /// </summary>
    public static WordPortraitLayerSettings ApplyDefaults(WordPortraitLayerSettings? settings)
    {
        // Changes and returns the given instance rather than a copy; null gets a new object.
        var data = settings ?? new WordPortraitLayerSettings();
        data.ToneBands ??= DefaultToneBands;
        data.ToneBands = Math.Clamp(data.ToneBands.Value, 1, MaxToneBands);
        data.TextureBase ??= DefaultTextureBase;
        data.ColorSetting ??= CreateDefaultColorSetting();
        // A color setting that exists but has no colors gets the default colors and keeps its own
        // fill and gradient types.
        if (data.ColorSetting.Colors is null || data.ColorSetting.Colors.Count == 0)
        {
            data.ColorSetting.Colors = CreateDefaultColorSetting().Colors;
        }
        // Bilinmeyen/geçersiz font adı → katalogdaki güvenli aday.
        if (string.IsNullOrWhiteSpace(data.FontName) || !GalriVio.WordPortraitLibrary.Core.Models.WordPortraitFontCatalog.IsKnown(data.FontName))
        {
            // Same fallback as WordPortraitWords.EnsureKnownFont: the first recommended font.
            data.FontName = GalriVio.WordPortraitLibrary.Core.Models.WordPortraitFontCatalog.Recommended[0];
        }
        return data;
    }

    public static WordPortraitLayerSettings CloneSettings(this WordPortraitLayerSettings? source)
    {
        // Cloning goes through JSON, so the copy loses BackgroundColor and has defaults applied. A
        // null source instead gives a new object that has no defaults applied.
        return source is null
            ? new WordPortraitLayerSettings()
            : Deserialize(Serialize(source));
    }
}
