/*
 * Supplies Windows-specific settings for the ffmpeg pipeline: the temp folder, a fixed lossless
 * H.264 intermediate codec, NVENC encoder names, and a font file path for text rendering. Font
 * lookup tries an embedded font registry first, then the system fonts through SkiaSharp, then
 * conventional file names in the Windows Fonts folder, and finally Arial.
 */
using SkiaSharp;
using GalriVio.Client.FileManagementLibrary.Helpers.Fonts;
using GalriVio.Client.VideoProcessorLibrary.Enums;
using GalriVio.Client.VideoProcessorLibrary.Interfaces.Pipeline;
using FontWeightType = GalriVio.UserDataLibrary.Core.Models.FontWeightType;

namespace GalriVio.Client.VideoProcessorLibrary.UI.MAUI.Services.Pipeline;

public sealed class WindowsFfmpegEnvironment : IFfmpegEnvironment
{
    /// <summary>
    /// The trailing separator is trimmed, so a temp path that ends in a backslash comes back
    /// without it.
    /// </summary>
    public string TempDirectory =>
        Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar);

    public PipelineIntermediateCodec IntermediateCodec => PipelineIntermediateCodec.H264Lossless;

    /// <summary>
    /// Returns NVIDIA NVENC encoder names unconditionally; no hardware check happens here.
    /// </summary>
    public string GetPreferredHardwareEncoder(bool hevc)
    {
        return hevc
            ? "hevc_nvenc"
            : "h264_nvenc";
    }

    public string ResolveFontFile(string fontFamily, FontWeightType weight)
    {
        var fontsRoot = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);

        // An empty or null family is treated as Arial.
        var requestedFamily = string.IsNullOrEmpty(fontFamily) ? "Arial" : fontFamily;
        // SemiBold and Black count as bold here, but Medium does not. Italic is never
        // requested.
        var isBoldRequest = weight is FontWeightType.Semibold or FontWeightType.Bold or FontWeightType.Black;

        var embeddedPath = EmbeddedFontRegistry.GetFontFilePath(requestedFamily, bold: isBoldRequest, italic: false);
        if (embeddedPath != null)
            return embeddedPath;

        var skiaPath = ResolveViaSkia(requestedFamily, weight);
        if (skiaPath != null)
            return skiaPath;

        // "Times New Roman" becomes "timesnewroman.ttf". Bold file names are tried only for
        // exactly Bold; SemiBold and Black fall to the regular names.
        var family = requestedFamily.ToLowerInvariant().Replace(" ", "");
        var candidates = weight == FontWeightType.Bold
            ? new[] { family + "bd.ttf", family + "-bold.ttf", family + "b.ttf" }
            : new[] { family + ".ttf", family + "-regular.ttf" };

        foreach (var candidate in candidates)
        {
            var path = Path.Combine(fontsRoot, candidate);
            if (File.Exists(path)) return path;
        }

        // Arial is the last resort, with the bold file used only for exactly Bold. The final line
        // returns the regular Arial path even if that file does not exist, so callers always get a
        // path.
        var arialPath = Path.Combine(fontsRoot,
            weight == FontWeightType.Bold ? "arialbd.ttf" : "arial.ttf");
        if (File.Exists(arialPath)) return arialPath;

        return Path.Combine(fontsRoot, "arial.ttf");
    }

    /// <summary>
    /// Returns null on any failure, so the caller moves on to the file-name search.
    /// </summary>
    private static string? ResolveViaSkia(string family, FontWeightType weight)
    {
        try
        {
            var skWeight = weight switch
            {
                FontWeightType.Bold => SKFontStyleWeight.Bold,
                FontWeightType.Black => SKFontStyleWeight.Black,
                FontWeightType.Semibold => SKFontStyleWeight.SemiBold,
                FontWeightType.Medium => SKFontStyleWeight.Medium,
                _ => SKFontStyleWeight.Normal,
            };

            using var typeface = SKTypeface.FromFamilyName(
                family,
                skWeight,
                SKFontStyleWidth.Normal,
                SKFontStyleSlant.Upright);

            if (typeface == null)
                return null;
            // SkiaSharp may hand back a different family than requested. The match is therefore
            // rejected unless the returned family equals the request or is a prefix of it; for
            // example, a request for "Segoe UI Semibold" accepts "Segoe UI".
            if (!string.Equals(typeface.FamilyName, family, StringComparison.OrdinalIgnoreCase)
                && !family.StartsWith(typeface.FamilyName, StringComparison.OrdinalIgnoreCase))
                return null;

            using var stream = typeface.OpenStream(out _);
            if (stream is null || stream.Length <= 0)
                return null;

            // The cache file name combines the family, the numeric weight and the data length,
            // with invalid file-name characters removed; for example, Arial at Bold gives
            // ak_font_Arial_700_<length>.ttf. An existing file with that name is reused rather
            // than rewritten.
            var safeName = string.Concat(($"{typeface.FamilyName}_{(int)skWeight}").Split(Path.GetInvalidFileNameChars()));
            var tempPath = Path.Combine(Path.GetTempPath(), $"ak_font_{safeName}_{stream.Length}.ttf");
            if (File.Exists(tempPath))
                return tempPath;

            // The whole font is read with a single Read call, and a read of zero bytes returns
            // null.
            var buffer = new byte[stream.Length];
            if (stream.Read(buffer, buffer.Length) <= 0)
                return null;

            File.WriteAllBytes(tempPath, buffer);
            return tempPath;
        }
        catch
        {
            return null;
        }
    }
}
