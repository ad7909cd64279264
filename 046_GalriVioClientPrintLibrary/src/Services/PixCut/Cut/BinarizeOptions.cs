namespace GalriVio.Client.PrintLibrary.Services.PixCut.Cut;

/// <summary>
/// Zemin ayırma eşiği: saydamlığı ya da renkli zemini olmayan görselde her kanalı bu değer ve
/// üstünde olan piksel beyaz zemin sayılır.
/// </summary>
public sealed class BinarizeOptions
{
    public double Threshold { get; init; } = 240;
}
