namespace GalriVio.PrintLibrary.Core.Models;

/// <summary>
/// Declared print size of a request, in pixels.
/// </summary>
public sealed class DeclaredPrintSize
{
    /// <summary>Friendly name of the size, e.g. "2in x 6in" or "3x5".</summary>
    public string SizeName { get; set; } = string.Empty;

    /// <summary>Width of the printed output in pixels.</summary>
    public int WidthPx { get; set; }

    /// <summary>Height of the printed output in pixels.</summary>
    public int HeightPx { get; set; }

    /// <summary>
    /// Aspect ratio computed from pixels as long side over short side; 1.0 when a dimension is not set.
    /// </summary>
    public double Aspect => WidthPx <= 0 || HeightPx <= 0
        ? 1.0
        : Math.Max(WidthPx, HeightPx) / (double)Math.Min(WidthPx, HeightPx);

    /// <summary>True if this size's aspect ratio is at least 2.5:1.</summary>
    public bool IsStrip => Aspect >= 2.5;

    /// <summary>
    /// Sample output for 600x1800 named "2in x 6in": "2in x 6in 600x1800 (aspect 3.00, strip)".
    /// </summary>
    public override string ToString()
    {
        return $"{SizeName} {WidthPx}x{HeightPx} (aspect {Aspect:F2}{(IsStrip ? ", strip" : "")})";
    }
}
