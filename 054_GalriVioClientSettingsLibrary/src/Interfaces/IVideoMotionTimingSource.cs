using GalriVio.Client.SettingsLibrary.Models;

namespace GalriVio.Client.SettingsLibrary.Interfaces;

/// <summary>UI katmanı — kayıt süresi ve hareket efektleri.</summary>
public interface IVideoMotionTimingSource
{
    /// <summary>
    /// Null means no duration is available, which is different from zero.
    /// </summary>
    double? GetRecordDurationSeconds();
    IReadOnlyList<VideoEffectSegment> GetMotionEffectSegments();
    double? GetMotionRecordEndSeconds();
}
