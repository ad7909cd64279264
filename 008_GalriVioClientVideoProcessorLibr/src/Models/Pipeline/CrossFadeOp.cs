namespace GalriVio.Client.VideoProcessorLibrary.Models.Pipeline;

/// <summary>
/// AI video ile kaydedilmiş dosyayı fade-in / fade-out geçişleriyle birleştiren op.
/// </summary>
public sealed record CrossFadeOp(
    string RecordedInputPath,
    double FadeInStartSec,
    double FadeInDurSec,
    double FadeOutFromEndSec,
    double FadeOutDurSec) : Op;
