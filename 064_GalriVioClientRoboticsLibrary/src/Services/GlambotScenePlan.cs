namespace GalriVio.Client.RoboticsLibrary.Services;

/// <summary>
/// 3D önizlemenin oynattığı plan: hareketin zamanlı karelerindeki link pozları ve sahnenin
/// kaide, hedef ve kamera bilgisi. <see cref="Error"/> doluysa plan kurulamamıştır
/// ("model": robotun modeli yok, "unreachable": kamera hedefe bakamıyor, diğerleri ham metin).
/// </summary>
public sealed class GlambotScenePlan
{
    /// <summary>Her kare <see cref="GlambotScenePlanner.PoseFrame"/> biçiminde link pozlarıdır.</summary>
    public IReadOnlyList<double[]> Frames { get; init; } = Array.Empty<double[]>();
    /// <summary>İki kare arası süre (saniye).</summary>
    public double FrameSeconds { get; init; }
    public double TotalSeconds { get; init; }
    public string? Error { get; init; }
    /// <summary>Kaide yüksekliği (mm).</summary>
    public double PedestalMm { get; init; }
    /// <summary>Kameranın baktığı nokta (mm, tabana göre); yoksa null.</summary>
    public double[]? TargetMm { get; init; }
    public double VerticalFovDeg { get; init; }
    /// <summary>Kamera görüntüsünün en/boy oranı.</summary>
    public double Aspect { get; init; }
}
