/*
 * Turns embedded SVG capture icons into glyph data and PNG images. FileName picks the resource,
 * then Load parses it: ParseViewBox reads the box, PadViewBox widens it and the path data is
 * collected. Get caches that result per type and video flag, and both HasIcon and RenderPng go
 * through Get. GetRawSvgText reads the same file as unparsed text into a second cache. Both caches
 * keep null results, so a missing or unreadable icon is not retried.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SkiaSharp;

namespace GalriVio.Client.TemplateManagementLibrary.Services;

/// <summary>
/// Outline capture icon: the SVG viewBox padded by <see cref="CaptureIconAssets.ViewBoxPadRatio"/>
/// on each side, plus the raw path data of the glyph.
/// </summary>
public sealed record CaptureIconData(
    double ViewBoxMinX, double ViewBoxMinY, double ViewBoxWidth, double ViewBoxHeight,
    IReadOnlyList<string> PathData);

public static class CaptureIconAssets
{
    private const string Folder = "CaptureIcons";

    public const double ViewBoxPadRatio = 0.08;

    public static (double MinX, double MinY, double Width, double Height) PadViewBox(double x, double y, double w, double h)
    {
        // Padding uses the larger side for both axes. For x=0, y=0, w=24, h=20 the pad is 1.92,
        // giving (-1.92, -1.92, 27.84, 23.84).
        var pad = Math.Max(w, h) * ViewBoxPadRatio;
        return (x - pad, y - pad, w + pad * 2, h + pad * 2);
    }

    private static string? FileName(string type, bool videoTemplate)
    {
        var baseName = TemplateLayerCatalog.Canonical(type).ToLowerInvariant();
        // The .video.svg name applies only to the Capture type with the video flag. If that file
        // is absent the result is null, with no fallback to the plain .svg.
        var chosen = (videoTemplate && TemplateLayerCatalog.Canonical(type) == "Capture")
            ? baseName + ".video.svg" : baseName + ".svg";
        return EmbeddedAssets.Exists(Folder, chosen) ? chosen : null;
    }

    /// <summary>
    /// Parses and caches the icon as a side effect. Returns false also when the file exists but
    /// yields no usable path.
    /// </summary>
    public static bool HasIcon(string type, bool videoTemplate = false) => Get(type, videoTemplate) != null;
    /// <summary>
    /// Every template type except Photo counts as video.
    /// </summary>
    public static bool IsVideoTemplate(GalriVio.TemplateManagementLibrary.Core.Enums.TemplateType templateType)
        => templateType != GalriVio.TemplateManagementLibrary.Core.Enums.TemplateType.Photo;

    public static CaptureIconData? Get(string type, bool videoTemplate = false)
        => _cache.GetOrAdd((type, videoTemplate), static k => Load(k.type, k.videoTemplate));

    public static string? GetRawSvgText(string type, bool videoTemplate = false)
        => _rawCache.GetOrAdd((type, videoTemplate), static k =>
        {
            var fileName = FileName(k.type, k.videoTemplate);
            if (fileName is null) return null;
            try
            {
                using var s = EmbeddedAssets.Open(Folder, fileName);
                if (s is null) return null;
                using var reader = new StreamReader(s);
                return reader.ReadToEnd();
            }
            catch { return null; }
        });

    private static CaptureIconData? Load(string type, bool videoTemplate)
    {
        var fileName = FileName(type, videoTemplate);
        if (fileName is null) return null;
        try
        {
            using var stream = EmbeddedAssets.Open(Folder, fileName);
            if (stream is null) return null;
            var doc = XDocument.Load(stream); var root = doc.Root; if (root is null) return null;
            var (x, y, w, h) = ParseViewBox(root.Attribute("viewBox")?.Value);
            // A missing, short or unparsable viewBox comes back as zeros and is rejected here.
            // This also keeps the later division in RenderPng away from zero sizes.
            if (w <= 0 || h <= 0) return null;
            (x, y, w, h) = PadViewBox(x, y, w, h);
            // Only path elements are read, matched by local name so the SVG namespace does not
            // matter. Blank d values are dropped.
            var paths = root.Descendants().Where(e => e.Name.LocalName == "path")
                .Select(e => e.Attribute("d")?.Value).Where(d => !string.IsNullOrWhiteSpace(d)).Select(d => d!).ToList();
            return paths.Count == 0 ? null : new CaptureIconData(x, y, w, h, paths);
        }
        catch { return null; }
    }

    public static (double MinX, double MinY, double Width, double Height) ParseViewBox(string? viewBox)
    {
        if (string.IsNullOrWhiteSpace(viewBox)) return (0, 0, 0, 0);
        // Commas and spaces both separate values, so "0,0,24,24" and "0 0 24 24" parse alike.
        // Entries past the fourth are ignored.
        var p = viewBox.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
        if (p.Length < 4) return (0, 0, 0, 0);
        // Invariant culture keeps the decimal separator a period whatever the machine's locale.
        var c = CultureInfo.InvariantCulture;
        return (double.TryParse(p[0], NumberStyles.Float, c, out var vx) && double.TryParse(p[1], NumberStyles.Float, c, out var vy)
             && double.TryParse(p[2], NumberStyles.Float, c, out var vw) && double.TryParse(p[3], NumberStyles.Float, c, out var vh))
            ? (vx, vy, vw, vh) : (0, 0, 0, 0);
    }

    /// <summary>Renders the icon filled with the given color, centered in the target size, as PNG.</summary>
    public static byte[]? RenderPng(string type, int width, int height, SKColor color, bool videoTemplate = false)
    {
        if (width <= 0 || height <= 0) return null;
        var icon = Get(type, videoTemplate); if (icon is null) return null;
        try
        {
            using var surface = SKSurface.Create(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul));
            if (surface is null) return null;
            var canvas = surface.Canvas; canvas.Clear(SKColors.Transparent);
            // Uniform scale that fits the padded box inside the target. A 27.84 by 23.84 box in
            // 100 by 100 gives a fit of about 3.592, drawing 100 by about 85.6.
            var fit = (float)Math.Min(width / icon.ViewBoxWidth, height / icon.ViewBoxHeight);
            // Canvas transforms apply to drawing coordinates in reverse order. Each point is
            // shifted by the viewBox origin, scaled, then centered; in the example above the
            // vertical offset is about 7.2.
            canvas.Translate((float)((width - icon.ViewBoxWidth * fit) / 2), (float)((height - icon.ViewBoxHeight * fit) / 2));
            canvas.Scale(fit);
            canvas.Translate((float)-icon.ViewBoxMinX, (float)-icon.ViewBoxMinY);
            using var paint = new SKPaint { Color = color, IsAntialias = true, Style = SKPaintStyle.Fill };
            // Path data that SkiaSharp cannot parse is skipped rather than failing the whole
            // render.
            foreach (var pd in icon.PathData) using (var path = SKPath.ParseSvgPathData(pd)) if (path is not null) canvas.DrawPath(path, paint);
            using var image = surface.Snapshot(); using var data = image.Encode(SKEncodedImageFormat.Png, 100);
            // Nothing is cached here, so each call renders and encodes again.
            return data?.ToArray();
        }
        catch { return null; }
    }

    private static readonly ConcurrentDictionary<(string type, bool videoTemplate), CaptureIconData?> _cache = new();
    private static readonly ConcurrentDictionary<(string type, bool videoTemplate), string?> _rawCache = new();
}
