using GalriVio.MediaTransformersBaseLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Interfaces;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.AiMotionVideoLibrary.Core.Models.Dto;

/// <summary>
/// Stored motion definition. The constants are fallbacks the run request uses when it carries no
/// Data.
/// </summary>
public class AiMotionVideoDtoModel : IVersionControlDtoModel
{
    // default duration of generation seconds
    public const int EstimatedGenerationTimeSeconds = 50;

    // default required credits, if there is no model to take the credits from
    public const float RequiredCredits = 30;

    // default test required credits, if there is no model to take the credits from
    public const float RequiredTestCredits = 15;

    // client and server timeout in seconds, if something does not respond in this amount of time
    public const int PollTimeoutSeconds = 360;
    public string? CloudId { get; set; }
    public string? Name { get; set; }
    public string? DefaultId { get; set; }
    public string? Prompt { get; set; }
    public string? TranslatedPrompt { get; set; }

    /// <summary>
    /// Interactive-prompt substitution entries (images/videos) the Prompt references
    /// with #Slot# tokens - empty when the prompt is not an interactive prompt.
    /// Parsed from Prompt on the fly so the stored JSON shape is untouched.
    /// </summary>
    public InteractivePromptNeeds InteractivePromptNeeds => InteractivePromptNeeds.GetNeeds(Prompt);
    public string? GenerativeImagePrompt { get; set; }

    public string? TranslatedGenerativeImagePrompt { get; set; }

    public GenerativeImageSourceType SelectedGenerativeImageSourceType { get; set; }
    public string? GenerativeImageAiEffectCloudId { get; set; }

    public bool IsPublic { get; set; }

    public string? CoverMediaCloudId { get; set; }

    /// <summary>
    /// Decides which kind of media-item (image or video) the CoverMediaCloudId points at.
    /// </summary>
    public MediaType CoverMediaType { get; set; }
    /// <summary>
    /// Defaults to 1, a square cover, when no ratio is stored.
    /// </summary>
    public double CoverAspectRatio { get; set; } = 1d;
    public CoverMediaOptionType SelectedCoverMediaOptionType { get; set; }

    /// <summary>
    /// Null or non-positive defers to the run request's input parameters, then to 5 s. The value is
    /// not snapped to the model's allowed lengths here.
    /// </summary>
    public int? Duration { get; set; }

    /// <summary>
    /// The optional input-video chip (MotionVideo source) - cloud id resolved from the
    /// MediaItem's CloudId.
    /// </summary>
    public string? InputVideoCloudId { get; set; }

    /// <summary>
    /// Intermediate-keyframe image chip cloud ids.
    /// </summary>
    public List<string>? MiddleImageCloudIds { get; set; }

    /// <summary>
    /// Optional end-frame image chip cloud id.
    /// </summary>
    public string? EndImageCloudId { get; set; }

    /// <summary>
    /// Gemini Omni reference image chips cloud ids.
    /// </summary>
    public List<string>? ReferenceImageCloudIds { get; set; }

    /// <summary>
    /// Gemini Omni reference video cloud ids.
    /// </summary>
    public List<string>? ReferenceVideoCloudIds { get; set; }

    /// <summary>
    /// Gemini Omni keyframes and references in the order the chips display them
    /// (send order).
    /// </summary>
    public List<AiMotionFrameSource>? MiddleFrames { get; set; }

    /// <summary>
    /// The Gemini Omni end-frame slot.
    /// </summary>
    public AiMotionFrameSource? EndFrame { get; set; }

    /// <summary>
    /// Which umbrella model family to use. The concrete variant is derived in Model
    /// from ModelType plus Quality.
    /// </summary>
    public AiMotionModelType ModelType { get; set; }

    /// <summary>
    /// Tier picked by the user - only meaningful when the type has HasQualityTiers.
    /// </summary>
    public AiMotionQuality? Quality { get; set; }

    /// <summary>
    /// Whether audio generation is requested - only meaningful when
    /// the resolved model variant has SupportsAudio.
    /// </summary>
    public bool? GenerateAudio { get; set; }

    /// <summary>
    /// Output frame ratio - only meaningful for omni routes that expose SupportsAspectRatio.
    /// </summary>
    public AiMotionAspectRatio? AspectRatio { get; set; }

    /// <summary>
    /// Computed on each read from ModelType and Quality; a null Quality is passed as
    /// default(AiMotionQuality). The result is the shared catalogue instance, not a copy, so
    /// setting its properties changes every model lookup.
    /// </summary>
    public AiMotionModel Model => AiMotionModel.GetAiMotionModel(ModelType, Quality.GetValueOrDefault());
    public bool Favorite { get; set; }
    public DateTime? FavoritedTime { get; set; }

    public bool IsDefault { get; set; }
    public bool IsEditor { get; set; }

    public bool IsDeleted { get; set; }
    public string UserId { get; set; }
    public long VersionNumber { get; set; }
    public DateTime UpdatedAtUtc { get; set; }
    public string UpdatedByDeviceUniqueIdentifier { get; set; }
}
