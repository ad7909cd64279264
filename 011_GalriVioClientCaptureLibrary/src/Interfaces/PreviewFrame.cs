namespace GalriVio.Client.CaptureLibrary.Interfaces;

/// <summary>
/// Önizleme akışındaki tek bir kare.
/// </summary>
/// <param name="Data">Ham kare baytları.</param>
/// <param name="Width">Piksel cinsinden genişlik.</param>
/// <param name="Height">Piksel cinsinden yükseklik.</param>
/// <param name="TimestampUs">Mikrosaniye cinsinden zaman damgası.</param>
/// <param name="RotationDegrees">Uygulanacak saat yönü rotasyonu (0/90/180/270).</param>
/// <param name="FlipH">True ise yatay çevir uygulanır.</param>
/// <param name="FlipV">True ise dikey çevir uygulanır.</param>
/// <param name="DataLength">Geçerli bayt sayısı.</param>
public record PreviewFrame(
    byte[] Data,
    int Width,
    int Height,
    long TimestampUs,
    int RotationDegrees = 0,
    bool FlipH = false,
    bool FlipV = false,
    int DataLength = 0);
