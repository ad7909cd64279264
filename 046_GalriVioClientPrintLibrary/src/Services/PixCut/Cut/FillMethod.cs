namespace GalriVio.Client.PrintLibrary.Services.PixCut.Cut;

/// <summary>
/// Görselin kâğıda yerleşimi: Fit sığdırır, Fill kaplar (taşan kısım kırpılır).
/// </summary>
public enum FillMethod
{
    Fit,
    Fill,
}
