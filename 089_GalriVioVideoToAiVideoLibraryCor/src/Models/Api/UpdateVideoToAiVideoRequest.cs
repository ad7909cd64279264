using GalriVio.SyncLibrary.Core.Models.Api;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;

namespace GalriVio.VideoToAiVideoLibrary.Core.Models.Api;
public class UpdateVideoToAiVideoRequest
{
    /// <summary>
    /// The model and Changes are both nullable, so handlers must cope with either one missing.
    /// </summary>
    public VideoToAiVideoDtoModel? VideoToAiVideoDtoModel { get; set; }

    /// <summary>
    /// İstemcinin beklediği sunucu sürümü.
    /// </summary>
    public long ExpectedServerVersion { get; set; }

    /// <summary>
    /// İstemcinin gönderdiği değişiklik seti. Null olabilir.
    /// </summary>
    public SyncChangeSet? Changes { get; set; }
}
