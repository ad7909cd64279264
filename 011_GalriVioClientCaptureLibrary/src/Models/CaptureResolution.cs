namespace GalriVio.Client.CaptureLibrary.Models;

/// <summary>A resolution preference; Width/Height of 0 mean "as large as the device/SDK supports".</summary>
public readonly record struct CaptureResolution(int Width, int Height)
{
    public static CaptureResolution Auto => default;

    /// <summary>
    /// Either dimension being zero or negative means auto; for example, (1920, 0) is auto.
    /// </summary>
    public bool IsAuto => Width <= 0 || Height <= 0;

    /// <summary>
    /// For example, (1080, 1920) gives 1920. Auto gives 0.
    /// </summary>
    public int LongEdge => Math.Max(Width, Height);
}
