/*
 * Local database record of an AI motion video template: prompts, generative image source, cover
 * media, model options, and cloud and local ids of input video, frames and reference media. It is
 * filled in three ways: from a cloud DTO in a constructor, from the create/edit view model through
 * UpdateParameters, and by merging a server DTO in UpdateCurrentParameters. GetDtoModel sends data
 * back to the cloud. Local ids, the generative effect name and its cover local id come only from
 * the view model and are never part of the DTO.
 */
using System.Text.Json.Serialization;
using GalriVio.AiMotionVideoLibrary.Core.Models;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.Client.AiMotionVideoLibrary.Models.ViewModels;
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Entities;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.AiMotionVideoLibrary.Models.Entities;

public class AiMotionVideoLocalEntity : MediaTransformerEntityBase<AiMotionVideoDtoModel>, IDbEntityObject
{
    /// <summary>Optional Ai Motion prompt.</summary>
    public string Prompt { get; set; }

    public string GenerativeImagePrompt { get; set; }

    public GenerativeImageSourceType SelectedGenerativeImageSourceType { get; set; }

    public string GenerativeImageAiEffectCloudId { get; set; }

    /// <summary>
    /// Set only by UpdateParameters. Neither the DTO constructor nor GetDtoModel touches it, so it
    /// is lost when a record is rebuilt from the cloud.
    /// </summary>
    public string GenerativeImageAiEffectName { get; set; }

    public int GenerativeImageAiEffectCoverLocalId { get; set; }

    public bool IsPublic { get; set; }

    // --- Advanced Ai Motion Options ---

    public AiMotionModelType ModelType { get; set; }
    /// <summary>Video length in seconds. Default 5.</summary>
    public int? Duration { get; set; } = 5;
    /// <summary>
    /// Null means no value was chosen. UpdateCurrentParameters keeps the local value when the
    /// server sends null.
    /// </summary>
    public AiMotionQuality? Quality { get; set; }
    public AiMotionAspectRatio? AspectRatio { get; set; }
    public bool? GenerateAudio { get; set; }

    // --- Video Input ---
    public string InputVideoCloudId { get; set; }
    /// <summary>
    /// Local counterpart of InputVideoCloudId. It is filled only from the view model and never sent
    /// in GetDtoModel.
    /// </summary>
    public int InputVideoLocalId { get; set; }

    // --- Image Inputs ---
    public List<string> MiddleImageCloudIds { get; set; }
    public string EndImageCloudId { get; set; }
    public List<string> ReferenceImageCloudIds { get; set; }
    public List<string> ReferenceVideoCloudIds { get; set; }

    // --- Local Image IDs ---
    public List<int> MiddleImageLocalIds { get; set; }
    /// <summary>
    /// Like the other local-id fields, this is set only by UpdateParameters. Records built from a
    /// DTO keep the default of 0 or a null list.
    /// </summary>
    public int EndImageLocalId { get; set; }
    public List<int> ReferenceImageLocalIds { get; set; }
    public List<int> ReferenceVideoLocalIds { get; set; }

    /// <summary>
    /// Copied by reference in every mapping, so the entity and its source DTO or view model share
    /// the same list and frame objects.
    /// </summary>
    public List<AiMotionFrameSource> MiddleFrames { get; set; }
    public AiMotionFrameSource EndFrame { get; set; }

    /// <summary>
    /// Local id of the cover media. It is not in the DTO, so it stays 0 for records created from
    /// the cloud until an edit sets it.
    /// </summary>
    public int CoverMediaLocalId { get; set; }

    public string CoverMediaCloudId { get; set; }

    public CoverMediaOptionType SelectedCoverMediaOptionType { get; set; }

    public MediaType CoverMediaType { get; set; }

    /// <summary>
    /// Neither of these is assigned anywhere in this class.
    /// </summary>
    public int LastTestMediaLocalId { get; set; }
    public int LastTestInputImageLocalId { get; set; }

    /// <summary>
    /// Defaults to 1, which stands for a square cover when nothing else sets it.
    /// </summary>
    public double CoverAspectRatio { get; set; } = 1;

    public AiMotionVideoLocalEntity()
    {
    }

    /// <summary>
    /// Duration is overwritten even when the DTO holds null, so the default of 5 is lost here,
    /// unlike in UpdateCurrentParameters. Local ids, GeneratedTime and the generative effect name
    /// and cover local id are not set.
    /// </summary>
    public AiMotionVideoLocalEntity(AiMotionVideoDtoModel newModel)
    {
        CloudId = newModel.CloudId;
        Name = newModel.Name;
        Prompt = newModel.Prompt;
        GenerativeImagePrompt = newModel.GenerativeImagePrompt;
        SelectedGenerativeImageSourceType = newModel.SelectedGenerativeImageSourceType;
        GenerativeImageAiEffectCloudId = newModel.GenerativeImageAiEffectCloudId;
        IsPublic = newModel.IsPublic;
        CoverMediaCloudId = newModel.CoverMediaCloudId;
        SelectedCoverMediaOptionType = newModel.SelectedCoverMediaOptionType;
        CoverMediaType = newModel.CoverMediaType;
        CoverAspectRatio = newModel.CoverAspectRatio;
        DefaultId = newModel.DefaultId;
        IsDefault = newModel.IsDefault;

        // Advanced Ai Motion Options
        ModelType = newModel.ModelType;
        Duration = newModel.Duration;
        Quality = newModel.Quality;
        AspectRatio = newModel.AspectRatio;
        GenerateAudio = newModel.GenerateAudio;

        // Video Input
        InputVideoCloudId = newModel.InputVideoCloudId;
        // Image Inputs
        MiddleImageCloudIds = newModel.MiddleImageCloudIds;
        EndImageCloudId = newModel.EndImageCloudId;
        ReferenceImageCloudIds = newModel.ReferenceImageCloudIds;
        ReferenceVideoCloudIds = newModel.ReferenceVideoCloudIds;

        MiddleFrames = newModel.MiddleFrames;
        EndFrame = newModel.EndFrame;
    }

    /// <summary>
    /// CloudId stays null until the record is synced. UpdateParameters runs last and assigns
    /// DefaultId and IsDefault again from the same model, along with every editable field.
    /// </summary>
    public AiMotionVideoLocalEntity(AiMotionVideoCreateEditViewModel newModel)
    {
        CloudId = null;
        DefaultId = newModel.DefaultId;
        IsDefault = newModel.IsDefault;
        DefaultId = newModel.DefaultId;
        GeneratedTime = DateTime.UtcNow;
        UpdatedTime = DateTime.UtcNow;
        Deleted = false;
        UpdateParameters(newModel);
    }

    /// <summary>
    /// Favorite and FavoritedTime are included here but are not read by the DTO constructor. Owner,
    /// IsEditor, local ids and the generative effect name are not sent.
    /// </summary>
    public override AiMotionVideoDtoModel GetDtoModel()
    {
        return new AiMotionVideoDtoModel
        {
            CloudId = CloudId,
            Name = Name,
            Prompt = Prompt,
            GenerativeImagePrompt = GenerativeImagePrompt,
            SelectedGenerativeImageSourceType = SelectedGenerativeImageSourceType,
            GenerativeImageAiEffectCloudId = GenerativeImageAiEffectCloudId,
            IsPublic = IsPublic,
            CoverMediaCloudId = CoverMediaCloudId,
            SelectedCoverMediaOptionType = SelectedCoverMediaOptionType,
            CoverMediaType = CoverMediaType,
            CoverAspectRatio = CoverAspectRatio,
            Favorite = Favorite,
            FavoritedTime = FavoritedTime,
            IsDefault = IsDefault,
            DefaultId = DefaultId,

            // Advanced Ai Motion Options
            ModelType = ModelType,
            Duration = Duration,
            Quality = Quality,
            AspectRatio = AspectRatio,
            GenerateAudio = GenerateAudio,

            // Video Input
            InputVideoCloudId = InputVideoCloudId,
            // Image Inputs
            MiddleImageCloudIds = MiddleImageCloudIds,
            EndImageCloudId = EndImageCloudId,
            ReferenceImageCloudIds = ReferenceImageCloudIds,
            ReferenceVideoCloudIds = ReferenceVideoCloudIds,

            MiddleFrames = MiddleFrames,
            EndFrame = EndFrame,
        };
    }

    /// <summary>
    /// Every value is copied as given, nulls and all. Unlike the server merge, a null list here
    /// clears the stored one.
    /// </summary>
    public void UpdateParameters(AiMotionVideoCreateEditViewModel effect)
    {
        Name = effect.Name;
        Prompt = effect.Prompt;
        GenerativeImagePrompt = effect.GenerativeImagePrompt;
        SelectedGenerativeImageSourceType = effect.SelectedGenerativeImageSourceType;
        GenerativeImageAiEffectCloudId = effect.GenerativeImageAiEffectCloudId;
        GenerativeImageAiEffectName = effect.GenerativeImageAiEffectName;
        GenerativeImageAiEffectCoverLocalId = effect.GenerativeImageAiEffectCoverLocalId;
        IsPublic = effect.IsPublic;
        CoverMediaCloudId = effect.CoverMediaCloudId;
        CoverMediaLocalId = effect.CoverMediaLocalId;
        SelectedCoverMediaOptionType = effect.SelectedCoverMediaOptionType;
        // Only FileType.Image maps to MediaType.Image. Any other file type, video or not, is
        // stored as MediaType.Video.
        CoverMediaType = effect.CoverMediaType == GalriVio.UserDataLibrary.Core.Enums.FileType.Image
            ? MediaType.Image
            : MediaType.Video;
        DefaultId = effect.DefaultId;
        IsDefault = effect.IsDefault;

        // Advanced Ai Motion Options
        ModelType = effect.ModelType;
        Duration = effect.Duration;
        Quality = effect.Quality;
        AspectRatio = effect.AspectRatio;
        GenerateAudio = effect.GenerateAudio;

        // Video Input
        InputVideoCloudId = effect.InputVideoCloudId;
        InputVideoLocalId = effect.InputVideoLocalId;
        // Image Inputs
        MiddleImageCloudIds = effect.MiddleImageCloudIds;
        EndImageCloudId = effect.EndImageCloudId;
        ReferenceImageCloudIds = effect.ReferenceImageCloudIds;
        ReferenceVideoCloudIds = effect.ReferenceVideoCloudIds;
        // Local Image IDs
        MiddleImageLocalIds = effect.MiddleImageLocalIds;
        EndImageLocalId = effect.EndImageLocalId;
        ReferenceImageLocalIds = effect.ReferenceImageLocalIds;
        ReferenceVideoLocalIds = effect.ReferenceVideoLocalIds;

        MiddleFrames = effect.MiddleFrames;
        EndFrame = effect.EndFrame;
    }

    /// <summary>
    /// Merges a server copy. Identity, cover and favorite fields are always overwritten,
    /// OwnerUserId comes from the DTO's UserId, and local ids and the generative effect name and
    /// cover local id are left alone.
    /// </summary>
    public override void UpdateCurrentParameters(AiMotionVideoDtoModel effectDto)
    {
        Name = effectDto.Name;
        Prompt = effectDto.Prompt;
        GenerativeImagePrompt = effectDto.GenerativeImagePrompt;
        SelectedGenerativeImageSourceType = effectDto.SelectedGenerativeImageSourceType;
        GenerativeImageAiEffectCloudId = effectDto.GenerativeImageAiEffectCloudId;
        IsPublic = effectDto.IsPublic;
        Favorite = effectDto.Favorite;
        FavoritedTime = effectDto.FavoritedTime;
        OwnerUserId = effectDto.UserId;
        CoverMediaCloudId = effectDto.CoverMediaCloudId;
        SelectedCoverMediaOptionType = effectDto.SelectedCoverMediaOptionType;
        CoverMediaType = effectDto.CoverMediaType;
        CoverAspectRatio = effectDto.CoverAspectRatio;
        DefaultId = effectDto.DefaultId;
        IsDefault = effectDto.IsDefault;

        // Advanced Ai Motion Options (only update if server provides non-null values)
        ModelType = effectDto.ModelType;
        // Each nullable option is replaced only when the server sends a value. For example, a DTO
        // with Duration null keeps a local Duration of 8, while one with Duration 10 sets it to
        // 10.
        if (effectDto.Duration.HasValue) Duration = effectDto.Duration;
        if (effectDto.Quality.HasValue) Quality = effectDto.Quality;
        if (effectDto.AspectRatio.HasValue) AspectRatio = effectDto.AspectRatio;
        if (effectDto.GenerateAudio.HasValue) GenerateAudio = effectDto.GenerateAudio;

        // Video Input
        if (effectDto.InputVideoCloudId != null) InputVideoCloudId = effectDto.InputVideoCloudId;
        // Image Inputs
        if (effectDto.MiddleImageCloudIds != null) MiddleImageCloudIds = effectDto.MiddleImageCloudIds;
        // The same null rule holds for ids, lists and frames: null keeps the local value, but an
        // empty list sent by the server replaces it. So the server can empty a list but cannot
        // clear it to null.
        if (effectDto.EndImageCloudId != null) EndImageCloudId = effectDto.EndImageCloudId;
        if (effectDto.ReferenceImageCloudIds != null) ReferenceImageCloudIds = effectDto.ReferenceImageCloudIds;
        if (effectDto.ReferenceVideoCloudIds != null) ReferenceVideoCloudIds = effectDto.ReferenceVideoCloudIds;

        if (effectDto.MiddleFrames != null) MiddleFrames = effectDto.MiddleFrames;
        if (effectDto.EndFrame != null) EndFrame = effectDto.EndFrame;

        // IsEditor is not sent back by GetDtoModel.
        IsEditor = effectDto.IsEditor;
    }

    /// <summary>
    /// An owner that is null or "" counts as owned by every user. Otherwise the ids must match
    /// exactly with ordinal, case-sensitive comparison, so an owner "Ab" does not match a user id
    /// "ab".
    /// </summary>
    public bool IsOwnedByUser(string userId) => string.IsNullOrEmpty(OwnerUserId) || OwnerUserId.Equals(userId);
}
