/*
 * Text keys for layer types, each equal to a LayerTypeEnum member name, plus converters to and
 * from the legacy enums. FromLegacy and TryToLegacy map layer types. AiContentFromLegacy and
 * TryAiContentToLegacy map the AI video content choice onto the Effect, FaceSwap or Capture keys.
 */
using GalriVio.TemplateManagementLibrary.Core.Enums;
using System;

namespace GalriVio.TemplateManagementLibrary.Core.Models;

/// <summary>
/// Katman turlerinin ortak metin anahtarlari ve legacy enum ile donusum.
/// Sunucu baska bir tur gonderirse <see cref="TryToLegacy"/> false dondurur.
/// </summary>
public static class TemplateLayerTypes
{
    /// <summary>
    /// nameof keeps each key equal to its member name, so renaming an enum member changes the
    /// stored key too.
    /// </summary>
    public const string Capture = nameof(LayerTypeEnum.Capture);
    public const string GreenScreen = nameof(LayerTypeEnum.GreenScreen);
    public const string Image = nameof(LayerTypeEnum.Image);
    public const string Video = nameof(LayerTypeEnum.Video);
    public const string Text = nameof(LayerTypeEnum.Text);
    public const string Shape = nameof(LayerTypeEnum.Shape);
    public const string QR = nameof(LayerTypeEnum.QR);
    public const string Logo = nameof(LayerTypeEnum.Logo);
    public const string Color = nameof(LayerTypeEnum.Color);
    public const string LeadAnswer = nameof(LayerTypeEnum.LeadAnswer);

    public static string FromLegacy(LayerTypeEnum legacy) => legacy.ToString();

    /// <summary>
    /// TryParse is case-sensitive but also accepts numeric text and surrounding whitespace.
    /// IsDefined drops numbers outside the enum, and the ordinal compare drops numeric or padded
    /// forms, so "2" or " Image" parse yet return false. On false, legacy may hold the parsed value
    /// rather than Capture.
    /// </summary>
    public static bool TryToLegacy(string? key, out LayerTypeEnum legacy)
    {
        legacy = LayerTypeEnum.Capture;
        if (string.IsNullOrWhiteSpace(key)) return false;
        if (!Enum.TryParse<LayerTypeEnum>(key, ignoreCase: false, out legacy)) return false;
        if (!Enum.IsDefined(typeof(LayerTypeEnum), legacy)) return false;
        return string.Equals(legacy.ToString(), key, StringComparison.Ordinal);
    }

    /// <summary>AiVideo icerik secimi: Effect ve FaceSwap kendi anahtarina,
    /// digerleri Capture anahtarina donusur.</summary>
    public static string AiContentFromLegacy(AiVideoContentType legacy) => legacy switch
    {
        AiVideoContentType.AIEffect => nameof(LayerTypeEnum.Effect),
        AiVideoContentType.FaceSwap => nameof(LayerTypeEnum.FaceSwap),
        _ => nameof(LayerTypeEnum.Capture),
    };

    /// <summary>
    /// Exact, case-sensitive match only, and null returns false. A round trip through
    /// AiContentFromLegacy keeps AIEffect and FaceSwap but turns every other content type into
    /// Photo.
    /// </summary>
    public static bool TryAiContentToLegacy(string? key, out AiVideoContentType legacy)
    {
        legacy = AiVideoContentType.Photo;
        if (string.Equals(key, nameof(LayerTypeEnum.Effect), StringComparison.Ordinal))
        {
            legacy = AiVideoContentType.AIEffect;
            return true;
        }
        if (string.Equals(key, nameof(LayerTypeEnum.FaceSwap), StringComparison.Ordinal))
        {
            legacy = AiVideoContentType.FaceSwap;
            return true;
        }
        if (string.Equals(key, nameof(LayerTypeEnum.Capture), StringComparison.Ordinal))
        {
            legacy = AiVideoContentType.Photo;
            return true;
        }
        return false;
    }
}
