/*
 * Clip duration and a list of timed effect segments. Each segment defaults to Slow with factor 4,
 * and the list starts empty rather than null until it is replaced.
 */
namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>Video kaydı segmentleri; efekt kombosundan bağımsız.</summary>
public sealed class VideoEffectSegment
{
    public double Start { get; set; }
    public double End { get; set; }
    public string Effect { get; set; } = VideoEffectKinds.Slow;
    /// <summary>
    /// Factor stays an integer; no range is enforced here.
    /// </summary>
    public int Factor { get; set; } = 4;
}

public class VideoEffectSegmentSettings
{
    public double ClipDuration { get; set; }
    public System.Collections.Generic.List<VideoEffectSegment> Segments { get; set; } = new();
}

/// <summary>JSON/API uyumluluğu için; yeni kod VideoEffectSegmentSettings kullanır.</summary>
[Obsolete("VideoEffectSegmentSettings kullanin (Trello #967).")]
public sealed class GlambotVideoSettings : VideoEffectSegmentSettings;
