namespace GalriVio.Client.CaptureLibrary.Enums;

/// <summary>
/// Which camera settings the brightness swap replaces: none, exposure compensation only, or
/// ISO + aperture + shutter speed. Stored by name in <c>PreviewSwapState.Strategy</c>.
/// </summary>
public enum SwapStrategy
{
    None,
    Ec,
    IsoAvTv,
}
