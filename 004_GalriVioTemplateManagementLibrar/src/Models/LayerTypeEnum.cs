/*
 * Legacy layer kinds, kept only for converting old records and serialized by name.
 */
using System.Text.Json.Serialization;

namespace GalriVio.TemplateManagementLibrary.Core.Models;

[Obsolete("4.0.0: yalniz eski kayitlari cevirmek icin (TemplateLayerTypes.FromLegacy / TryToLegacy). Yeni kod metin anahtar kullanir.")]
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LayerTypeEnum
{
    /// <summary>
    /// JsonStringEnumConverter writes member names, so renaming a member changes its JSON text.
    /// </summary>
    Capture,
    FaceSwap,
    Effect,
    AiVideo,
    BgRemoval,
    GreenScreen,
    Image,
    Video,
    Text,
    Shape,
    QR,
    Logo,
    Color,
    LeadAnswer,
    VideoToAiVideo,
    WordPortrait
}
