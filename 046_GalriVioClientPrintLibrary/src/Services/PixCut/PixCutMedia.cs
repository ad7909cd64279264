using GalriVio.Client.PrintLibrary.Services.PixCut.Cut;

namespace GalriVio.Client.PrintLibrary.Services.PixCut;

/// <summary>
/// Typed, immutable record of one supported printer+media combination. Everything the print path
/// needs to know about "which sticker is in the printer" lives here: the printer's own media-size
/// code, the raster resolution, and the matching plotter-unit canvas for the cut path.
///
/// <para>Adding a new sticker size is one list entry, nothing else.</para>
/// </summary>
public sealed record PixCutMedia(
    string Label,
    int MediaSize,
    int MediaType,
    int SheetWidthPx,
    int SheetHeightPx,
    int RasterWidthPx,
    int RasterHeightPx,
    int RasterPadX,
    int RasterPadY,
    CutSheet CutSheet,
    bool Verified
)
{
    /// <summary>4 in × 7 in, 300 dpi: 1200 × 2100 px.</summary>
    public static readonly PixCutMedia Sticker4x7 = new("4x7", 5013, 2030,
        SheetWidthPx: 1200, SheetHeightPx: 2100, RasterWidthPx: 1216, RasterHeightPx: 2128,
        RasterPadX: 8, RasterPadY: 14, CutSheet: CutSheet.Sheet4x7, Verified: true);

    /// <summary>
    /// The same sticker (1200 × 2100 px), but this printer reports a different media-size code:
    /// <c>5009</c> instead of <c>5013</c>. A distinct entry rather than an alias, so the code the
    /// printer reports can be matched exactly.
    ///
    /// <para>Every printer-behaviour field here mirrors <see cref="Sticker4x7"/> because the two
    /// media are the same physical sheet. <c>Verified</c> is <c>false</c>, and its job artifacts
    /// declare <c>5013</c>.</para>
    /// </summary>
    public static readonly PixCutMedia Sticker4x7NewFirmware = new("4x7", 5009, 2030,
        SheetWidthPx: 1200, SheetHeightPx: 2100, RasterWidthPx: 1216, RasterHeightPx: 2128,
        RasterPadX: 8, RasterPadY: 14, CutSheet: CutSheet.Sheet4x7, Verified: false)
    {
        DeclaredMediaSize = 5013
    };

    /// <summary>
    /// Order matters for ForImage. Both entries share the same sheet size, so an image match always
    /// returns Sticker4x7 and never the 5009 entry. That entry is reached only through its
    /// media-size code.
    /// </summary>
    public static IReadOnlyList<PixCutMedia> All { get; } = [Sticker4x7, Sticker4x7NewFirmware];

    /// <summary>
    /// The media entry for an EXACT printer-reported <c>media-size</c> code, or <c>null</c> when
    /// this printer isn't one we've seen or no code was reported.
    /// </summary>
    public static PixCutMedia? FromMediaSize(int? mediaSize)
    {
        // A null code, meaning the printer reported none, gives null so the caller can fall back
        // to the image's shape.
        if (mediaSize is not int code)
        {
            return null;
        }

        foreach (PixCutMedia media in All)
        {
            if (media.MediaSize == code)
            {
                return media;
            }
        }

        return null;
    }

    /// <summary>
    /// True when <paramref name="width"/> x <paramref name="height"/> shares this sheet's aspect
    /// ratio (within <see cref="AspectTolerance"/>). Aspect, not exact dimensions: a sticker
    /// template can differ by a pixel or two without becoming a different sheet.
    /// </summary>
    public bool Matches(int width, int height)
    {
        // Zero or negative sizes are rejected before dividing, so a zero height never produces an
        // infinite or NaN aspect.
        if (width <= 0 || height <= 0)
        {
            return false;
        }

        double imageAspect = (double)width / height;
        double mediaAspect = (double)SheetWidthPx / SheetHeightPx;
        // This is the relative difference against the sheet aspect. For 1200 × 2100 (0.5714), a
        // 1195 × 2100 image is off by about 0.42% and matches. A 1190 × 2100 image is off by about
        // 0.83% and does not.
        return Math.Abs(imageAspect - mediaAspect) / mediaAspect <= AspectTolerance;
    }

    /// <summary>
    /// 0.5% of the sheet aspect ratio.
    /// </summary>
    private const double AspectTolerance = 0.005;

    /// <summary>
    /// The media entry whose aspect ratio <paramref name="width"/> x <paramref name="height"/>
    /// matches, or <c>null</c> when none of <see cref="All"/> does.
    /// </summary>
    public static PixCutMedia? ForImage(int width, int height)
    {
        // The first match in All wins.
        foreach (PixCutMedia media in All)
        {
            if (media.Matches(width, height))
            {
                return media;
            }
        }

        return null;
    }

    /// <summary>
    /// Human-readable summary for the diagnostics log: every number that has to agree
    /// between the printer, the driver and the renderer, in one line.
    /// </summary>
    public string Describe(int mediaType) =>
        $"{Label} (yazicinin kodu {MediaSize}, is bildirimi media-size {JobMediaSize}, media-type {mediaType}, sayfa {SheetWidthPx}x{SheetHeightPx}, raster {RasterWidthPx}x{RasterHeightPx}, " +
        $"kesim tuvali {CutSheet.WidthUnits}x{CutSheet.HeightUnits}{(Verified ? "" : ", TAHMIN - dogrulanmadi")})";

    /// <summary>
    /// The <c>media-size</c> value written into the job for this media, when it differs from
    /// <see cref="MediaSize"/>. Set only for <see cref="Sticker4x7NewFirmware"/>.
    /// </summary>
    public int? DeclaredMediaSize { get; init; }

    /// <summary><see cref="DeclaredMediaSize"/>, or the printer's own code when unset.</summary>
    public int JobMediaSize => DeclaredMediaSize ?? MediaSize;
}
