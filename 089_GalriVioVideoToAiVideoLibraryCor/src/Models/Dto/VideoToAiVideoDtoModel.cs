/*
 * Client-facing record of one AI video: prompt, model choice, duration, cover, flags and version
 * data. Two members are computed on each read: InteractivePromptNeeds from Prompt, and Model from
 * the ModelType and Quality pair. Its constants act as fallbacks for the generate run request when
 * that request has no DTO set.
 */
using GalriVio.MediaTransformersBaseLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Interfaces;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Api;

namespace GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;

public class VideoToAiVideoDtoModel : IVersionControlDtoModel
{
    /// <summary>
    /// Varsayilan tahmini uretim suresi (sn).
    /// </summary>
    public const int EstimatedGenerationTimeSeconds = 35;

    /// <summary>
    /// Together with RequiredTestCredits, the run request uses these when its Data is null; the
    /// test value applies when IsTestRequest is true.
    /// </summary>
    public const float RequiredCredits = 60f;
    public const float RequiredTestCredits = 30f;

    /// <summary>
    /// Tavan = EstimatedGenerationTimeSeconds x ProcessTimeoutFactor.
    /// </summary>
    public const int ProcessTimeoutFactor = 10;

    /// <summary>
    /// Eski tavan. 4.1.0 sonrasi sunucu kullanmiyor.
    /// </summary>
    [Obsolete("4.1.0: sunucu bu sabiti kullanmiyor; tavan = EstimatedGenerationTimeSeconds x ProcessTimeoutFactor.")]
    public const int PollTimeoutSeconds = 360;

    /// <summary>
    /// Maksimum input video byte boyutu (40 MB).
    /// </summary>
    public const long MaxInputVideoBytes = 41943040;

    public string? CloudId { get; set; }
    public string? Name { get; set; }
    public string? DefaultId { get; set; }
    public string? Prompt { get; set; }
    public string? TranslatedPrompt { get; set; }
    /// <summary>
    /// Recomputed from Prompt on every read; nothing is stored.
    /// </summary>
    public InteractivePromptNeeds InteractivePromptNeeds => GalriVio.MediaTransformersBaseLibrary.Core.Models.InteractivePromptNeeds.GetNeeds(Prompt);
    public VideoToAiVideoModelType ModelType { get; set; }
    /// <summary>
    /// Only Res1080p picks the 1080p tier for the Gemini types; any other value gives 720p, and for
    /// other model types Quality is ignored and Grok is returned.
    /// </summary>
    public VideoToAiVideoQuality Quality { get; set; }
    
    /// <summary>
    /// Kullanici hedef sure (sn). Null olabilir.
    /// </summary>
    public int? Duration { get; set; }
    /// <summary>
    /// Defaults to 1.0 when no cover ratio is set.
    /// </summary>
    public double CoverAspectRatio { get; set; } = 1.0;

    /// <summary>
    /// <see cref="ModelType"/> ve <see cref="Quality"/> ikilisine gore katalogdaki model.
    /// </summary>
    public VideoToAiVideoModel Model => VideoToAiVideoModel.GetVideoToAiVideoModel(ModelType, Quality);
    public bool Favorite { get; set; }
    public DateTime? FavoritedTime { get; set; }
    public string? CoverMediaCloudId { get; set; }
    public MediaType CoverMediaType { get; set; }
    public CoverMediaOptionType SelectedCoverMediaOptionType { get; set; }
    public bool IsDefault { get; set; }
    public bool IsEditor { get; set; }
    public bool IsPublic { get; set; }
    public bool IsDeleted { get; set; }
    public string? UserId { get; set; }
    public long VersionNumber { get; set; }
    public DateTime UpdatedAtUtc { get; set; }
    public string? UpdatedByDeviceUniqueIdentifier { get; set; }
}
