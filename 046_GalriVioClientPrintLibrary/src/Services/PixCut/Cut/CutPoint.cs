namespace GalriVio.Client.PrintLibrary.Services.PixCut.Cut;

/// <summary>
/// Kesim polyline noktası.
/// </summary>
public readonly record struct CutPoint(double X, double Y);
