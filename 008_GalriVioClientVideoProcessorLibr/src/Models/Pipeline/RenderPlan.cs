using GalriVio.Client.FileManagementLibrary.Models;

namespace GalriVio.Client.VideoProcessorLibrary.Models.Pipeline;

/// <summary>
/// Bellekteki medya pipe'i state'i: bir kaynak ve üzerine biriktirilen op'lar.
/// </summary>
public sealed class RenderPlan
{
    /// <summary>Pipeline'ın kaynağı.</summary>
    public required SourceSpec Source { get; init; }

    /// <summary>Kaynağın medya bilgisi.</summary>
    public InputMediaInfo? SourceInfo { get; set; }

    /// <summary>Ebeveyn pipeline.</summary>
    public RenderPlan? Parent { get; init; }

    /// <summary>Biriktirilen op'lar.</summary>
    public List<Op> Ops { get; } = new();

    /// <summary>Debug etiketi.</summary>
    public string DebugLabel { get; init; } = string.Empty;
}

/// <summary>
/// Describes a source as either a video file (Path) or an image sequence. IsImageSequence decides
/// which, and Path stays empty for sequences.
/// </summary>
public sealed record SourceSpec
{
    /// <summary>Kaynak video dosyasının yolu.</summary>
    public string Path { get; init; } = string.Empty;

    /// <summary>Görsel dizisi kaynağı için görsel yolları.</summary>
    public IReadOnlyList<string>? SequenceImagePaths { get; init; }
    /// <summary>
    /// For FromImageSequenceAtFrameRate this is frames divided by rate, rounded and never below 1.
    /// For example, 45 frames at 30 fps gives 1.5, rounded to 2, and 10 frames gives 0.33, raised
    /// to 1.
    /// </summary>
    public int SequenceTotalSeconds { get; init; }
    public int SequenceLoopCount { get; init; }

    /// <summary>Görsel dizisinin FPS'i. 0 ise sabit FPS yoktur.</summary>
    public double FrameRate { get; init; }

    public static SourceSpec FromFile(string path) => new() { Path = path };

    public static SourceSpec FromImageSequence(IReadOnlyList<string> images, int totalSeconds, int loopCount) =>
        new() { SequenceImagePaths = images, SequenceTotalSeconds = totalSeconds, SequenceLoopCount = loopCount };

    /// <summary>Sabit FPS'li görsel dizisi kaynağı — toplam süre <paramref name="frames"/> ve <paramref name="frameRate"/>
    /// değerinden hesaplanır, döngü sayısı 1'dir.</summary>
    public static SourceSpec FromImageSequenceAtFrameRate(IReadOnlyList<string> frames, double frameRate) =>
        new()
        {
            SequenceImagePaths = frames,
            FrameRate = frameRate,
            SequenceTotalSeconds = Math.Max(1, (int)Math.Round(frames.Count / frameRate)),
            SequenceLoopCount = 1,
        };

    /// <summary>
    /// A non-null but empty list counts as no sequence, so such a source is treated as a file with
    /// an empty Path.
    /// </summary>
    public bool IsImageSequence => SequenceImagePaths is { Count: > 0 };

    /// <summary>Görsel dizisi ve FPS belirli ise true.</summary>
    public bool HasFixedFrameRate => IsImageSequence && FrameRate > 0;
}
