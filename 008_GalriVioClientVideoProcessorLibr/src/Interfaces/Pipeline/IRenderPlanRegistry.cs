using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Models.Pipeline;

namespace GalriVio.Client.VideoProcessorLibrary.Interfaces.Pipeline;

/// <summary>
/// Sanal render planlarını (<see cref="RenderPlan"/>) ve bunlara ait sanal yolları yönetir.
/// <see cref="Materialize"/> bir planı gerçek bir dosyaya dönüştürür.
/// </summary>
public interface IRenderPlanRegistry
{
    /// <summary>
    /// <paramref name="inputPath"/> yoluna bir <paramref name="op"/> adımı ekler ve yeni sanal yolu döndürür.
    /// </summary>
    string AppendOp(string inputPath, Op op, string? overrideExt = null, string? debugLabel = null);

    /// <summary>
    /// <paramref name="images"/> görsellerinden kaynak oluşturan bir plan başlatır ve sanal yolunu döndürür.
    /// </summary>
    string AppendImageSequenceSource(IReadOnlyList<string> images, int totalSeconds, int loopCount, string? overrideExt = null);

    /// <summary>Kareleri <paramref name="frameRate"/> hızında kaynak olarak kullanan bir plan başlatır.</summary>
    string AppendImageSequenceSourceAtFrameRate(IReadOnlyList<string> frames, double frameRate, string? overrideExt = null);

    /// <summary>
    /// True for a path produced by this registry, as opposed to a file path.
    /// </summary>
    bool IsVirtual(string path);
    /// <summary>
    /// Follows the Try pattern: plan is meaningful only when this returns true.
    /// </summary>
    bool TryGet(string virtualPath, out RenderPlan plan);
    double ProbeDurationSec(string path);
    /// <summary>
    /// True for a registered virtual path or an existing file, so callers need not know which kind
    /// a path is.
    /// </summary>
    bool VirtualOrFsExists(string path);

    /// <summary>
    /// Sanal planı <paramref name="realOutputPath"/> yoluna gerçek dosya olarak yazar.
    /// </summary>
    MediaData Materialize(string virtualPath, string realOutputPath);

    /// <summary>
    /// Sanal planı son kodlama ayarlarıyla <paramref name="realOutputPath"/> yoluna yazar.
    /// </summary>
    MediaData Optimize(string virtualPath, string realOutputPath, int crf, string preset, bool tryHwEncoder, string codec = "h264", bool mute = false);

    /// <summary>Plandaki ses adımlarını kaldırmayı dener.</summary>
    bool TryRemoveAudioOps(string virtualPath);

    /// <summary>
    /// Takes a virtual path returned by the Append methods, not a file path.
    /// </summary>
    void Drop(string virtualPath);
}
