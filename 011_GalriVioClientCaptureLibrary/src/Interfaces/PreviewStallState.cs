using GalriVio.Client.CaptureLibrary.Enums;

namespace GalriVio.Client.CaptureLibrary.Interfaces;

/// <summary>
/// Önizleme akışının takılma durumu.
/// </summary>
public record PreviewStallState(
    bool IsStalled,
    PreviewStallReason Reason = PreviewStallReason.None,
    long StalledForMs = 0)
{
    /// <summary>
    /// Shared non-stalled state with Reason None and zero duration; record equality lets any equal
    /// instance match it.
    /// </summary>
    public static readonly PreviewStallState Flowing = new(false);

    /// <summary>Meşgul katmanı yalnızca önizleme yanıt vermediği için takıldığında gösterilir.</summary>
    public bool ShouldShowBusyOverlay => IsStalled && Reason == PreviewStallReason.Unresponsive;
}
