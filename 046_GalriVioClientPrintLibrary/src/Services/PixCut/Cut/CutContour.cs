namespace GalriVio.Client.PrintLibrary.Services.PixCut.Cut;

/// <summary>
/// Bir şeklin dış halkası ve (istenirse) delikleri.
/// </summary>
public sealed record CutContour(IReadOnlyList<CutPoint> Outer, IReadOnlyList<IReadOnlyList<CutPoint>> Inners);
