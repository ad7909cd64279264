namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

/// <summary>
/// Hareket tablosundaki bir hareket: adımları, hızı, bakış noktası ve kamera dönüşü.
/// </summary>
public sealed class RobotMovement
{
    /// <param name="waypoints">Adımlar; null ise boş.</param>
    public RobotMovement(string id, string displayName, IReadOnlyList<JointWaypoint>? waypoints = null)
    {
        Id = id;
        DisplayName = displayName;
        Waypoints = waypoints ?? Array.Empty<JointWaypoint>();
    }

    public string Id { get; }
    public string DisplayName { get; set; }
    public IReadOnlyList<JointWaypoint> Waypoints { get; set; }
    /// <summary>Hareketin hızı (%); 100 tablodaki süre ve hızlarla çalışır.</summary>
    public int SpeedPercent { get; set; } = 100;
    public bool Enabled { get; set; } = true;
    public string? IconKey { get; set; }
    /// <summary>Bu hareketin kendi bakış noktası (mm); null ise tablonun/etkinliğin noktası.</summary>
    public double[]? LookAtTargetMm { get; set; }
    /// <summary>Bu hareketin kamera dönüşü (derece); null ise bağlantının ayarı.</summary>
    public double? CameraRollDeg { get; set; }
    public VideoTimeline? VideoTimeline { get; set; }
    /// <summary>Bu hareket için önerilen kamera ayarı; yoksa null.</summary>
    public CameraRecommendation? CameraRecommendation { get; set; }

    /// <summary>
    /// <see cref="SpeedPercent"/> uygulanmış kopya: süreler ve video zaman çizelgesi 100/hız kadar
    /// uzar, eklem hızları hız oranında düşer; bekleme süreleri değişmez. Kopyanın hızı %100'dür,
    /// böylece iki kez uygulanmaz. Example: at 50 %, DurationMs 1000 becomes 2000 and SpeedJ 80
    /// becomes 40.
    /// </summary>
    public RobotMovement WithSpeedApplied()
    {
        // Speeds outside 1..100 are clamped, so 0 runs at 1 % and 150 at full speed.
        int percent = Math.Clamp(SpeedPercent, 1, 100);
        double factor = 100.0 / percent;
        var waypoints = new List<JointWaypoint>(Waypoints.Count);
        foreach (var w in Waypoints)
        {
            var copy = w.Clone();
            if (percent < 100)
            {
                if (copy.DurationMs is { } d)
                    copy.DurationMs = (int)Math.Round(d * factor);
                // A missing SpeedJ runs at 100 %, so it is scaled from 100.
                copy.SpeedJ = Math.Max(1, (int)Math.Round((copy.SpeedJ ?? 100) * percent / 100.0));
            }
            waypoints.Add(copy);
        }

        return new RobotMovement(Id, DisplayName, waypoints)
        {
            SpeedPercent = 100,
            Enabled = Enabled,
            IconKey = IconKey,
            LookAtTargetMm = LookAtTargetMm,
            CameraRollDeg = CameraRollDeg,
            CameraRecommendation = CameraRecommendation,
            VideoTimeline = percent < 100 ? VideoTimeline?.Stretched(factor) : VideoTimeline,
        };
    }

    /// <summary>Görünen ad, boşsa kimlik.</summary>
    public override string ToString() => string.IsNullOrWhiteSpace(DisplayName) ? Id : DisplayName;
}
