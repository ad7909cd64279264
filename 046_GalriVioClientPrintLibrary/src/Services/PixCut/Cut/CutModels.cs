namespace GalriVio.Client.PrintLibrary.Services.PixCut.Cut;

/// <summary>
/// Kâğıdın etiketi ve birim cinsinden boyutları.
/// </summary>
public sealed record CutSheet(string Label, int WidthUnits, int HeightUnits)
{
    /// <summary>
    /// 4064 = 4 × 1016 and 6096 = 6 × 1016. At 300 dpi the grid is 1200×1800 pixels.
    /// </summary>
    public static readonly CutSheet Sheet4x6 = new("4x6", 4064, 6096);
    /// <summary>
    /// 7112 = 7 × 1016, giving a grid of 1200×2100.
    /// </summary>
    public static readonly CutSheet Sheet4x7 = new("4x7", 4064, 7112);
}

/// <summary>
/// Görselin bıçak kâğıdının neresine, ne boyda yerleştiğinin tarifi.
/// </summary>
public sealed record CutPlacementInfo(
    CutSheet Sheet, int GridWidth, int GridHeight, double Scale,
    int PlacedWidth, int PlacedHeight, double OffsetX, double OffsetY);
