namespace GalriVio.Client.PrintLibrary.Services.PixCut.Cut;

/// <summary>
/// Overcut ayarları.
/// </summary>
public sealed class OvercutOptions
{
    /// <summary>Overcut adım sayısı.</summary>
    public int Steps { get; init; } = 3;

    /// <summary>İzin verilen en büyük sapma açısı, derece.</summary>
    public double MaxDegree { get; init; } = 45;

    /// <summary>En büyük overcut uzunluğu.</summary>
    public double MaxLength { get; init; } = 1.5;

    /// <summary>Yönler piksele yuvarlanır.</summary>
    public bool SnapToPixels { get; init; } = true;
}
