/*
 * Data carried for one AI effect: its provider and quality, prompts, image inputs, background and
 * face swap options, cover settings, visibility flags and the version fields of
 * IVersionControlDtoModel. The model, its run time and the prompt needs are computed from these
 * fields on every read rather than stored.
 */
using GalriVio.AiEffectLibrary.Core.Models.Api;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Interfaces;

namespace GalriVio.AiEffectLibrary.Core.Models.Dto;

// Versiyonlanabilir varlik DTO'su (IVersionControlDtoModel).
public class AiEffectDtoModel : IVersionControlDtoModel
{
    public string? CloudId { get; set; }

    public string Name { get; set; } = null!;

    public string DefaultId { get; set; } = null!;

    public AiEffectProvider Provider { get; set; }

    public AiEffectQuality Quality { get; set; }

    public bool GoogleSearch { get; set; }

    public bool ImageSearch { get; set; }

    public AiEffectThinkingLevel? ThinkingLevel { get; set; }

    /// <summary>
    /// True only when ImagePromptCloudId is non-null and non-empty. It has no setter, so set the id
    /// instead.
    /// </summary>
    public bool ImagePromptEnabled => !string.IsNullOrEmpty(ImagePromptCloudId);

    public bool ReferenceOriginalEnabled { get; set; }

    public string? ImagePromptCloudId { get; set; }

    public List<string>? MultipleImagePromptCloudIds { get; set; }

    public bool GenderDetectionEnabled { get; set; }

    public string? Prompt { get; set; }

    public string? TranslatedPrompt { get; set; }

    /// <summary>
    ///     Bu efektin otomatik kapak resmi üretiminde kullanilacak framing shot size.
    /// </summary>
    public ShotSize FramingShotSize { get; set; }

    public double CoverAspectRatio { get; set; } = 1.0d;

    public AiEffectStyle Style { get; set; }

    public bool FaceSwapEnabled { get; set; }

    public CustomBackgroundType BackgroundType { get; set; }

    public string? CustomBackgroundPrompt { get; set; }

    public string? CustomBackgroundImageCloudId { get; set; }

    public List<string>? AllowedApps { get; set; }

    public bool IsPublic { get; set; }

    public bool IsDefault { get; set; }

    public bool IsDeleted { get; set; }

    public bool IsEditor { get; set; }

    public bool Favorite { get; set; }

    public DateTime? FavoritedTime { get; set; }

    public string? CoverImageCloudId { get; set; }

    public EffectCoverImageOptionType SelectedCoverImageOptionType { get; set; }

    /// <summary>
    /// Recomputed on each read from Provider and Quality. It returns a shared AiEffectModel
    /// instance, so changes made to it are not local to this effect.
    /// </summary>
    public AiEffectModel Model => AiEffectModel.GetAiEffectModel(Provider, ReferenceOriginalEnabled,
        ImagePromptEnabled, Style, Quality);

    /// <summary>
    /// Example: NanoBanana2 at Quality2K gives 27 seconds, plus 15 with face swap and 5 with an
    /// uploaded background image, for 47 in all.
    /// </summary>
    public int EstimatedGenerationTimeSeconds =>
        Model.EstimatedGenerationTimeSeconds + (FaceSwapEnabled ? 15 : 0) + (BackgroundType == CustomBackgroundType.UploadImage ? 5 : 0);

    /// <summary>
    /// Passes Prompt as is, even when null, whereas AiEffectGenerateRunRequest substitutes an empty
    /// string.
    /// </summary>
    public InteractivePromptNeeds InteractivePromptNeeds => InteractivePromptNeeds.GetNeeds(Prompt);

    // IVersionControlDtoModel alanlari
    public string? UserId { get; set; }
    public long VersionNumber { get; set; }
    public DateTime UpdatedAtUtc { get; set; }
    public string? UpdatedByDeviceUniqueIdentifier { get; set; }
}

/// <summary>
/// Outcome of a generation run, kept together with the request that started it;
/// ResultImagesCloudIds starts empty rather than null.
/// </summary>
public class AiEffectGenerateResultDto
{
    public string? CloudId { get; set; }

    public AiEffectGenerateRunRequest Request { get; set; } = null!;

    public List<string> ResultImagesCloudIds { get; set; } = [];

    public bool Completed { get; set; }

    public bool Success { get; set; }

    public float CreditsConsumed { get; set; }

    public string Message { get; set; } = null!;
}
