/*
 * Holds an AI effect definition in the local database: prompt, provider, style, quality, framing,
 * background, cover image and reference image settings. It is filled from a server DTO by a
 * constructor or by UpdateCurrentParameters, and from the create/edit view model by a constructor
 * or by UpdateParameters; GetDtoModel maps it back to a DTO. The paths copy different field sets:
 * the view model carries local image ids and last test image ids, the server DTO carries owner,
 * editor flag and favorite time, and the DTO built here leaves out local ids, test ids and owner.
 */
using GalriVio.AiEffectLibrary.Core.Enums;
using GalriVio.AiEffectLibrary.Core.Models;
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.Client.AiEffectLibrary.Models.Converters;
using GalriVio.Client.AiEffectLibrary.Models.ViewModels;
using GalriVio.Client.AiEffectLibrary.Services;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Entities;
using System.Text.Json.Serialization;

namespace GalriVio.Client.AiEffectLibrary.Models.Entities;
public partial class AiEffectLocalEntity :
    MediaTransformerEntityBase<AiEffectDtoModel>
{
    #region Properties

    /// <summary>
    /// Together with Provider, ImagePromptEnabled, Style and Quality, this flag selects the value
    /// that Model returns.
    /// </summary>
    public bool ReferenceOriginalEnabled { get; set; }

    /// <summary>
    /// The lenient converter turns an unknown, null or non-scalar wire value into NanoBanana
    /// instead of failing the read, and writes the enum name as a string.
    /// </summary>
    [JsonConverter(typeof(SafeAiEffectProviderJsonConverter))]
    public AiEffectProvider Provider { get; set; }

    /// <summary>Calculated property.</summary>
    public bool ImagePromptEnabled => !string.IsNullOrEmpty(ImagePromptCloudId);

    /// <summary>CloudId of an image used as a visual reference in the AI prompt.</summary>
    public string ImagePromptCloudId { get; set; }

    /// <summary>CloudIds of multiple images used as visual references in the AI prompt.</summary>
    public List<string> MultipleImagePromptCloudIds { get; set; }

    public bool GenderDetectionEnabled { get; set; }
    public string Prompt { get; set; }
    public ShotSize FramingShotSize { get; set; }
    public AiEffectStyle Style { get; set; }

    public bool FaceSwapEnabled { get; set; } = false;
    public CustomBackgroundType BackgroundType { get; set; }
    public string CustomBackgroundPrompt { get; set; }
    public string CustomBackgroundImageCloudId { get; set; }
    /// <summary>
    /// Set only from the view model; the DTO constructor leaves it at 0, and GetDtoModel and
    /// UpdateCurrentParameters do not touch it.
    /// </summary>
    public int CustomBackgroundImageLocalId { get; set; }
    public AiEffectQuality Quality { get; set; }

    /// <summary>Enables grounding the generation with Google Search results.</summary>
    public bool GoogleSearch { get; set; } = false;

    /// <summary>Enables grounding the generation with Google Image Search results.</summary>
    public bool ImageSearch { get; set; } = false;

    public bool IsPublic { get; set; }

    /// <summary>
    /// Defaults to 1.0; UpdateParameters does not set it, so an effect built from the view model
    /// keeps 1.0 until a server DTO supplies a ratio.
    /// </summary>
    public double CoverAspectRatio { get; set; } = 1.0;

    public string CoverImageCloudId { get; set; }

    public int CoverImageLocalId { get; set; }

    public EffectCoverImageOptionType SelectedCoverImageOptionType { get; set; }

    /// <summary>Resolved at read time from <see cref="Provider"/>, the reference flag, <see cref="ImagePromptEnabled"/>, <see cref="Style"/> and <see cref="Quality"/> via <see cref="AiEffectModel.GetAiEffectModel"/>.</summary>
    public AiEffectModel Model => AiEffectModel.GetAiEffectModel(Provider, ReferenceOriginalEnabled, ImagePromptEnabled, Style, Quality);
    
    /// <summary>The last input image cloud ID used for testing.</summary>
    public string LastTestInputImageCloudId{ get; set; }
    
    /// <summary>The last result image cloud ID used for testing.</summary>
    public string LastTestResultImageCloudId { get; set; }

    #endregion

    #region Constructors
    public AiEffectLocalEntity()
    {
        // Only this constructor sets -1; the other two do not chain to it, so the DTO constructor
        // leaves CoverImageLocalId at 0 and the view model constructor takes the view model's
        // value.
        CoverImageLocalId = -1;
    }

    /// <summary>Creates a new ai effect from the DTO model.</summary>
    /// <param name="newModel">New ai effect.</param>
    public AiEffectLocalEntity(AiEffectDtoModel newModel)
    {
        // Copies the server fields but not OwnerUserId, IsEditor, FavoritedTime or any local id,
        // so those stay at their defaults until UpdateCurrentParameters runs.
        CloudId = newModel.CloudId;
        Name = newModel.Name;
        ReferenceOriginalEnabled = newModel.ReferenceOriginalEnabled;
        GenderDetectionEnabled = newModel.GenderDetectionEnabled;
        Prompt = newModel.Prompt;
        CoverImageCloudId = newModel.CoverImageCloudId;
        Style = newModel.Style;
        FaceSwapEnabled = newModel.FaceSwapEnabled;
        IsPublic = newModel.IsPublic;
        FramingShotSize = newModel.FramingShotSize;
        CoverImageCloudId = newModel.CoverImageCloudId;
        CoverAspectRatio = newModel.CoverAspectRatio;
        CustomBackgroundPrompt = newModel.CustomBackgroundPrompt;
        CustomBackgroundImageCloudId = newModel.CustomBackgroundImageCloudId;
        BackgroundType = newModel.BackgroundType;
        Provider = newModel.Provider;
        SelectedCoverImageOptionType = newModel.SelectedCoverImageOptionType;
        ImagePromptCloudId = newModel.ImagePromptCloudId;
        MultipleImagePromptCloudIds = newModel.MultipleImagePromptCloudIds;
        Favorite = newModel.Favorite;
        DefaultId = newModel.DefaultId;
        IsDefault = newModel.IsDefault;
        Quality = newModel.Quality;
        GoogleSearch = newModel.GoogleSearch;
        ImageSearch = newModel.ImageSearch;
    }

    /// <summary>Creates a new ai effect from the DTO model.</summary>
    /// <param name="newModel">Editing view model.</param>
    public AiEffectLocalEntity(AiEffectCreateEditViewModel newModel)
    {
        // A null CloudId marks an effect not yet stored on the server; the owner is the current
        // user from AiEffectService, and UpdateParameters then fills the editable fields without
        // touching these.
        CloudId = null;
        OwnerUserId = AiEffectService.CurrentUserId;
        GeneratedTime = DateTime.UtcNow;
        UpdatedTime = DateTime.UtcNow;
        Deleted = false;
        UpdateParameters(newModel);
    }

    #endregion

    #region Interface Methods

    /// <summary>
    /// A null or empty owner never matches, even when userId is also empty; otherwise the
    /// comparison is ordinal and case-sensitive, so owner "u1" does not match "U1".
    /// </summary>
    public bool IsOwnedByUser(string userId) =>
        !string.IsNullOrEmpty(OwnerUserId) && OwnerUserId.Equals(userId);

    /// <summary>
    /// The DTO carries Favorite and FavoritedTime but no local ids, test image ids, owner or editor
    /// flag; the DTO constructor reads Favorite back but not FavoritedTime.
    /// </summary>
    public override AiEffectDtoModel GetDtoModel()
    {
        return new AiEffectDtoModel
        {
            CloudId = CloudId,
            Name = Name,
            ReferenceOriginalEnabled = ReferenceOriginalEnabled,
            GenderDetectionEnabled = GenderDetectionEnabled,
            Prompt = Prompt,
            CoverImageCloudId = CoverImageCloudId,
            CoverAspectRatio = CoverAspectRatio,
            Style = Style,
            FaceSwapEnabled = FaceSwapEnabled,
            IsPublic = IsPublic,
            FramingShotSize = FramingShotSize,
            BackgroundType = BackgroundType,
            CustomBackgroundPrompt = CustomBackgroundPrompt,
            CustomBackgroundImageCloudId = CustomBackgroundImageCloudId,
            SelectedCoverImageOptionType = SelectedCoverImageOptionType,
            Provider = Provider,
            ImagePromptCloudId = ImagePromptCloudId,
            MultipleImagePromptCloudIds = MultipleImagePromptCloudIds,
            IsDefault = IsDefault,
            Favorite = Favorite,
            FavoritedTime = FavoritedTime,
            DefaultId = DefaultId,
            Quality = Quality,
            GoogleSearch = GoogleSearch,
            ImageSearch = ImageSearch
        };
    }

    /// <summary>
    /// Applies editor input, including local image ids and last test image ids; CloudId, owner,
    /// Favorite and CoverAspectRatio are left as they are.
    /// </summary>
    public void UpdateParameters(AiEffectCreateEditViewModel effect)
    {
        Name = effect.Name;
        ReferenceOriginalEnabled = effect.ReferenceOriginalEnabled;
        GenderDetectionEnabled = effect.GenderDetectionEnabled;
        Prompt = effect.Prompt;
        CoverImageCloudId = effect.CoverImageCloudId;
        CoverImageLocalId = effect.CoverImageLocalId;
        Style = effect.Style;
        FaceSwapEnabled = effect.FaceSwapEnabled;
        IsPublic = effect.IsPublic;
        FramingShotSize = effect.FramingShotSize;
        CoverImageLocalId = effect.CoverImageLocalId;
        CoverImageCloudId = effect.CoverImageCloudId;
        CustomBackgroundPrompt = effect.CustomBackgroundPrompt;
        CustomBackgroundImageCloudId = effect.CustomBackgroundImageCloudId;
        CustomBackgroundImageLocalId = effect.CustomBackgroundImageLocalId;
        BackgroundType = effect.BackgroundType;
        SelectedCoverImageOptionType = effect.SelectedCoverImageOptionType;
        LastTestInputImageCloudId  = effect.LastTestInputImageCloudId;
        Provider = effect.Provider;
        LastTestResultImageCloudId = effect.LastTestResultImageCloudId;
        ImagePromptCloudId = effect.ImagePromptCloudId;
        MultipleImagePromptCloudIds = effect.MultipleImagePromptCloudIds;
        DefaultId = effect.DefaultId;
        IsDefault = effect.IsDefault;
        Quality = effect.Quality;
        GoogleSearch = effect.GoogleSearch;
        ImageSearch = effect.ImageSearch;
    }

    /// <summary>
    /// Applies server state to an existing entity: unlike the DTO constructor it also takes owner,
    /// editor flag and favorite time, and it keeps CloudId, local image ids and last test image
    /// ids.
    /// </summary>
    public override void UpdateCurrentParameters(AiEffectDtoModel effectDto)
    {
        Name = effectDto.Name;
        ReferenceOriginalEnabled = effectDto.ReferenceOriginalEnabled;
        GenderDetectionEnabled = effectDto.GenderDetectionEnabled;
        Prompt = effectDto.Prompt;
        CoverImageCloudId = effectDto.CoverImageCloudId;
        Style = effectDto.Style;
        FaceSwapEnabled = effectDto.FaceSwapEnabled;
        IsPublic = effectDto.IsPublic;
        FramingShotSize = effectDto.FramingShotSize;
        CoverImageCloudId = effectDto.CoverImageCloudId;
        CoverAspectRatio = effectDto.CoverAspectRatio;
        CustomBackgroundPrompt = effectDto.CustomBackgroundPrompt;
        CustomBackgroundImageCloudId = effectDto.CustomBackgroundImageCloudId;
        BackgroundType = effectDto.BackgroundType;
        SelectedCoverImageOptionType = effectDto.SelectedCoverImageOptionType;
        Provider = effectDto.Provider;
        ImagePromptCloudId = effectDto.ImagePromptCloudId;
        MultipleImagePromptCloudIds = effectDto.MultipleImagePromptCloudIds;
        DefaultId = effectDto.DefaultId;
        IsDefault = effectDto.IsDefault;
        // The DTO's UserId becomes the owner that IsOwnedByUser checks, which decides whether the
        // popup view model reports the effect as editable.
        OwnerUserId = effectDto.UserId;
        IsEditor = effectDto.IsEditor;
        Quality = effectDto.Quality;
        GoogleSearch = effectDto.GoogleSearch;
        ImageSearch = effectDto.ImageSearch;
        Favorite = effectDto.Favorite;
        FavoritedTime = effectDto.FavoritedTime;
    }
    #endregion Interface Methods
}
