namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

/// <summary>
/// Bir hareket için önerilen kamera ayarı: dikey görüş açısı, kare hızları ve tam kare eşdeğeri
/// odak uzaklığı. Hareket tablosunda hareketle birlikte saklanır.
/// </summary>
public sealed class CameraRecommendation
{
    /// <summary>Dikey görüş açısı (derece); 0 ise öneri yok.</summary>
    public double VerticalFovDeg { get; set; }
    /// <summary>Ağır çekim için gereken en düşük kayıt kare hızı (fps).</summary>
    public int MinFrameRate { get; set; }
    /// <summary>Önerilen kayıt kare hızı (fps); yoksa <see cref="MinFrameRate"/>.</summary>
    public int? RecommendedFrameRate { get; set; }
    /// <summary>Çıkış videosunun kare hızı (fps).</summary>
    public int OutputFrameRate { get; set; }
    /// <summary>Tam kare (35 mm) eşdeğeri odak uzaklığı (mm).</summary>
    public double FullFrameFocalLengthMm { get; set; }
}
