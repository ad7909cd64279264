/*
 * Holds the editable state of an AI effect for a create/edit form and turns it into a DTO for
 * saving. Some properties feed the derived Model: provider, reference-original flag, image prompt
 * id, style and quality. Their setters raise notifications for Model and the values derived from
 * it, so bound views re-read them. Assigning Prompt reruns validation, which refills ErrorMessages
 * and IsValid. One constructor seeds defaults and the other copies a stored local entity, and
 * GetDtoModel copies the fields back out.
 */
using GalriVio.AiEffectLibrary.Core.Models;
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.Client.AiEffectLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Models.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace GalriVio.Client.AiEffectLibrary.Models.ViewModels;

public class AiEffectCreateEditViewModel : ObservableObject
{
    /// <summary>
    /// Backing fields; the two public ones are what FaceSwapEnabled and ImagePromptCloudId read and
    /// write.
    /// </summary>
    private AiEffectProvider _provider;
    private bool referenceOriginalEnabled;
    private string? prompt;
    private AiEffectStyle style;
    public bool _faceSwapEnabled;
    private CustomBackgroundType _backgroundType;
    public string? _imagePromptCloudId;
    private AiEffectQuality _quality;
    private EffectCoverImageOptionType selectedCoverImageOptionType;

    public string Name { get; set; }

    /// <summary>
    /// The provider feeds Model, the time estimate and the provider-based visibility flags, so
    /// every property derived from it is announced on change.
    /// </summary>
    public AiEffectProvider Provider
    {
        get => _provider;
        set
        {
            _provider = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(Model));
            OnPropertyChanged(nameof(IsGenderDetectionVisible));
            OnPropertyChanged(nameof(ResultStyleVisible));
            OnPropertyChanged(nameof(ImagePromptVisible));
            OnPropertyChanged(nameof(MultiImagesPromptVisible));
            OnPropertyChanged(nameof(ReferenceOriginalVisible));
            OnPropertyChanged(nameof(EstimatedGenerationTimeSeconds));
            OnPropertyChanged(nameof(GoogleImageSearchVisible));
            OnPropertyChanged(nameof(QualityVisible));
        }
    }
    public bool PersonalizationEnabled { get; set; }
    public string? DefaultId { get; set; }
    public bool IsDefault { get; set; }
    /// <summary>
    /// Fixed flags whatever the provider: the single image prompt is hidden and the multi-image
    /// prompt is shown.
    /// </summary>
    public bool ImagePromptVisible => false;
    public bool MultiImagesPromptVisible => true;
    /// <summary>
    /// Counts as enabled only when the cloud id is non-empty, and this value is one of the inputs
    /// to the Model lookup.
    /// </summary>
    public bool ImagePromptEnabled => !string.IsNullOrEmpty(ImagePromptCloudId);
    /// <summary>
    /// One of the Model inputs, so the model, the estimate and the dependent visibility flags are
    /// announced when it changes.
    /// </summary>
    public bool ReferenceOriginalEnabled
    {
        get => referenceOriginalEnabled;
        set
        {
            referenceOriginalEnabled = value;
            OnPropertyChanged(nameof(Model));
            OnPropertyChanged(nameof(IsGenderDetectionVisible));
            OnPropertyChanged(nameof(ResultStyleVisible));
            OnPropertyChanged(nameof(EstimatedGenerationTimeSeconds));
        }
    }
    public bool ReferenceOriginalVisible => false;
    public bool ReferenceOriginalInteractable => true;
    public bool ResultStyleVisible => false;
    public bool GenderDetectionEnabled { get; set; }
    /// <summary>
    /// Every assignment runs Validate, including the ones in both constructors, which keeps
    /// ErrorMessages in step with the prompt.
    /// </summary>
    public string? Prompt
    {
        get => prompt;
        set
        {
            prompt = value;
            OnPropertyChanged();
            Validate();
        }
    }
    public ShotSize FramingShotSize { get; set; }
    public AiEffectStyle Style
    {
        get => style;
        set
        {
            style = value;
            OnPropertyChanged(nameof(Model));
            OnPropertyChanged(nameof(IsGenderDetectionVisible));
            OnPropertyChanged(nameof(ResultStyleVisible));
            OnPropertyChanged(nameof(EstimatedGenerationTimeSeconds));
        }
    }
    public bool FaceSwapEnabled
    {
        get => _faceSwapEnabled;
        set
        {
            _faceSwapEnabled = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(Model));
            OnPropertyChanged(nameof(EstimatedGenerationTimeSeconds));
        }
    }

    /// <summary>
    /// Choosing WritePrompt adds 5 seconds to the estimate, which is why the estimate is announced
    /// here.
    /// </summary>
    public CustomBackgroundType BackgroundType
    {
        get => _backgroundType;
        set
        {
            _backgroundType = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(EstimatedGenerationTimeSeconds));
        }
    }
    public string? CustomBackgroundPrompt { get; set; }
    public string? CustomBackgroundImageCloudId { get; set; }
    public int CustomBackgroundImageLocalId { get; set; }
    public ObservableCollection<ImageGalleryItemViewModel> ImageGalleryItems { get; set; } = new();
    /// <summary>
    /// Changing the id can flip ImagePromptEnabled and with it the selected Model, so both are
    /// announced along with the estimate.
    /// </summary>
    public string? ImagePromptCloudId
    {
        get => _imagePromptCloudId;
        set
        {
            _imagePromptCloudId = value;
            OnPropertyChanged(nameof(ImagePromptEnabled));
            OnPropertyChanged(nameof(Model));
            OnPropertyChanged(nameof(ResultStyleVisible));
            OnPropertyChanged(nameof(EstimatedGenerationTimeSeconds));
        }
    }
    /// <summary>
    /// Stays null unless loaded from an entity, and is passed to the DTO as is.
    /// </summary>
    public List<string>? MultipleImagePromptCloudIds { get; set; } = null;
    public AiEffectQuality Quality
    {
        get => _quality;
        set
        {
            _quality = value;
            OnPropertyChanged(nameof(Model));
        }
    }
    public bool GoogleSearch { get; set; } = false;
    public bool ImageSearch { get; set; } = false;
    /// <summary>
    /// Search options are offered only for the Gemini and NanoBanana providers.
    /// </summary>
    public bool GoogleImageSearchVisible => Provider is AiEffectProvider.Gemini or AiEffectProvider.NanoBanana;
    /// <summary>
    /// Quality is offered for Gemini, GptImage2, NanoBanana, Grok and NanoBanana2; for any other
    /// provider it is hidden.
    /// </summary>
    public bool QualityVisible => Provider is AiEffectProvider.Gemini or AiEffectProvider.GptImage2 or AiEffectProvider.NanoBanana or AiEffectProvider.Grok or AiEffectProvider.NanoBanana2;

    public bool IsPublic { get; set; } = false;

    public EffectCoverImageOptionType SelectedCoverImageOptionType
    {
        get { return selectedCoverImageOptionType; }
        set
        {
            selectedCoverImageOptionType = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsCustomCoverImageVisible));
        }
    }
    /// <summary>
    /// The custom cover image picker is shown only when the CustomImage option is selected.
    /// </summary>
    public bool IsCustomCoverImageVisible => SelectedCoverImageOptionType == EffectCoverImageOptionType.CustomImage;
    public bool IsGenderDetectionVisible => false;
    public string? CoverImageCloudId { get; set; }
    public int CoverImageLocalId { get; set; }
    /// <summary>
    /// Looked up again on every read from the five inputs; nothing is cached, so the setter
    /// notifications are what make bound views refresh it.
    /// </summary>
    public AiEffectModel Model => AiEffectModel.GetAiEffectModel(Provider, ReferenceOriginalEnabled, ImagePromptEnabled, Style, Quality);
    /// <summary>
    /// Worked example: if Model reports 30 and face swap is on with BackgroundType WritePrompt, the
    /// estimate is 30 + 15 + 5 = 50; with both off it is just 30.
    /// </summary>
    public int EstimatedGenerationTimeSeconds =>
        Model.EstimatedGenerationTimeSeconds + (FaceSwapEnabled ? 15 : 0) + (BackgroundType == CustomBackgroundType.WritePrompt ? 5 : 0);
    public bool IsValid => isValid;
    public string? LastTestInputImageCloudId { get; set; }
    public string? LastTestResultImageCloudId { get; set; }

    /// <summary>
    /// Stays -1 after the parameterless constructor; the entity constructor replaces it with the
    /// entity's id.
    /// </summary>
    public int LocalId { get; set; } = -1;
    bool isValid;
    public ObservableCollection<string> ErrorMessages { get; set; } = new();

    /// <summary>
    /// Seeds a new effect. Assigning the non-empty prompt already runs Validate, so IsValid starts
    /// true with no error messages.
    /// </summary>
    public AiEffectCreateEditViewModel()
    {
        Name = "New Effect";
        Prompt = "Test Prompt";
        Quality = AiEffectQuality.QualityLow;
        Provider = AiEffectProvider.Grok;
        BackgroundType = CustomBackgroundType.None;
        CustomBackgroundPrompt = null;
    }
    /// <summary>
    /// Copies the stored entity through the property setters, so notifications and validation run
    /// just as they do during editing. A stored null or empty prompt leaves IsValid false with one
    /// error message.
    /// </summary>
    public AiEffectCreateEditViewModel(AiEffectLocalEntity entity)
    {
        LocalId = entity.LocalId;
        Name = entity.Name;
        Provider = entity.Provider;
        ImagePromptCloudId = entity.ImagePromptCloudId;
        MultipleImagePromptCloudIds = entity.MultipleImagePromptCloudIds;
        ReferenceOriginalEnabled = entity.ReferenceOriginalEnabled;
        CoverImageCloudId = entity.CoverImageCloudId;
        CoverImageLocalId = entity.CoverImageLocalId;
        GenderDetectionEnabled = entity.GenderDetectionEnabled;
        Prompt = entity.Prompt;
        Style = entity.Style;
        FaceSwapEnabled = entity.FaceSwapEnabled;
        IsPublic = entity.IsPublic;
        FramingShotSize = entity.FramingShotSize;
        CustomBackgroundPrompt = entity.CustomBackgroundPrompt;
        CustomBackgroundImageCloudId = entity.CustomBackgroundImageCloudId;
        CustomBackgroundImageLocalId = entity.CustomBackgroundImageLocalId;
        BackgroundType = entity.BackgroundType;
        SelectedCoverImageOptionType = entity.SelectedCoverImageOptionType;
        LastTestInputImageCloudId = entity.LastTestInputImageCloudId;
        LastTestResultImageCloudId = entity.LastTestResultImageCloudId;
        Quality = entity.Quality;
        GoogleSearch = entity.GoogleSearch;
        ImageSearch = entity.ImageSearch;
    }

    /// <summary>
    /// Rebuilds the error list from scratch on each call. Only a null or empty Prompt fails: ""
    /// gives IsValid false with one message, while a single space passes because whitespace is not
    /// checked.
    /// </summary>
    bool Validate()
    {
        ErrorMessages.Clear();
        isValid = true;

        if (string.IsNullOrEmpty(Prompt))
        {
            ErrorMessages.Add("Prompt is required.");

            isValid = false;
        }

        OnPropertyChanged(nameof(ErrorMessages));
        OnPropertyChanged(nameof(IsValid));
        return isValid;
    }
    /// <summary>
    /// Carries the cloud ids and editable options. The local ids, LocalId and the last-test ids
    /// stay on the view model and are not copied.
    /// </summary>
    public AiEffectDtoModel GetDtoModel()
    {
        return new AiEffectDtoModel
        {
            Name = Name,
            Provider = Provider,
            ImagePromptCloudId = ImagePromptCloudId,
            MultipleImagePromptCloudIds = MultipleImagePromptCloudIds,
            ReferenceOriginalEnabled = ReferenceOriginalEnabled,
            GenderDetectionEnabled = GenderDetectionEnabled,
            Prompt = Prompt,
            CoverImageCloudId = CoverImageCloudId,
            Style = Style,
            FaceSwapEnabled = FaceSwapEnabled,
            IsPublic = IsPublic,
            FramingShotSize = FramingShotSize,
            BackgroundType = BackgroundType,
            CustomBackgroundPrompt = CustomBackgroundPrompt,
            CustomBackgroundImageCloudId = CustomBackgroundImageCloudId,
            SelectedCoverImageOptionType = SelectedCoverImageOptionType,
            Quality = Quality,
            GoogleSearch = GoogleSearch,
            ImageSearch = ImageSearch
        };
    }
}
