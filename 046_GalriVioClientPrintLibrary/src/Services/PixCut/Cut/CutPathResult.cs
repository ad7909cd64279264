namespace GalriVio.Client.PrintLibrary.Services.PixCut.Cut;

/// <summary>
/// Bir görselden çıkarılan kesim: PLT metni, aynı yolların belgesi ve ölçüleri, maskesi ve
/// yerleşimi.
/// </summary>
public sealed class CutPathResult
{
    public required string Plt { get; init; }

    public required PltDocument Document { get; init; }

    public required PltStats Stats { get; init; }

    /// <summary>Kaynak görsel pikselinde, yumuşatılmış konturlar.</summary>
    public required IReadOnlyList<CutContour> Contours { get; init; }

    public required BinaryMask Mask { get; init; }

    public MaskSource MaskSource { get; init; }

    /// <summary>Maskeye uygulanan ek adımlar (ayrık şekil, hale silindi); yoksa null.</summary>
    public string? MaskNote { get; init; }

    public required CutPlacementInfo Placement { get; init; }

    /// <summary>Kontur çıkmadı, görselin dikdörtgeni kesildi.</summary>
    public bool UsedImageBoundsFallback { get; init; }
}
