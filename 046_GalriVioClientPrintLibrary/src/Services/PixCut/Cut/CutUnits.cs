namespace GalriVio.Client.PrintLibrary.Services.PixCut.Cut;

/// <summary>
/// PLT birim sistemi.
///
/// 1 birim = 0,025 mm; 1 inç = 1016 birim.
/// </summary>
public static class CutUnits
{
    /// <summary>1 mm = bu kadar birim.</summary>
    public const double UnitsPerMm = 40.0;

    /// <summary>Bir birimin milimetre değeri (0,025 mm).</summary>
    public const double MmPerUnit = 1.0 / UnitsPerMm;

    /// <summary>1 inç = bu kadar birim.</summary>
    public const double UnitsPerInch = 1016.0;

    /// <summary>Baskı çözünürlüğü.</summary>
    public const double PrintDpi = 300.0;

    /// <summary>Bir baskı pikseli = bu kadar birim.</summary>
    public const double UnitsPerPrintPixel = UnitsPerInch / PrintDpi;

    public const int ParkUnits = 6476;

    /// <summary>Birim değeri → mm.</summary>
    public static double UnitsToMm(double units) => units * MmPerUnit;

    /// <summary>mm → birim.</summary>
    public static double MmToUnits(double mm) => CutGeometry.JsRound(mm * UnitsPerMm);
}
