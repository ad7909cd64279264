namespace GalriVio.Client.PrintLibrary.Services.PixCut.Cut;

/// <summary>
/// Kesimin başladığı nokta: TraceStart = konturun izlendiği ilk nokta, BottomLeft = sol alt
/// köşeye en yakın nokta.
/// </summary>
public enum CutSeam
{
    TraceStart,
    BottomLeft,
}
