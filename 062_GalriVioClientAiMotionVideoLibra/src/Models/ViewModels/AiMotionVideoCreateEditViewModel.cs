/*
 * Holds the edit state for creating or changing an AI motion video, bound through CommunityToolkit
 * property notifications. A new instance starts with a placeholder name and prompt, while the
 * entity constructor loads the stored fields, including both the legacy middle/end image ids and
 * their typed MiddleFrames/EndFrame mirrors. Assigning Prompt re-runs validation, which rebuilds
 * ErrorMessages and IsValid, so both constructors leave the view model already validated.
 * GetDtoModel packs the cloud-facing fields into an AiMotionVideoDtoModel for saving, while local
 * ids and cover fields stay on the view model.
 */
using GalriVio.AiMotionVideoLibrary.Core.Models;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.Client.AiMotionVideoLibrary.Models.Entities;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace GalriVio.Client.AiMotionVideoLibrary.Models.ViewModels;

public class AiMotionVideoCreateEditViewModel : ObservableObject
{
    public const int DefaultDurationSeconds = 5;

    /// <summary>
    /// Prompt goes through its setter, which runs Validate, so a fresh instance reports IsValid
    /// true with no error messages.
    /// </summary>
    public AiMotionVideoCreateEditViewModel()
    {
        Name = "New Effect";
        Prompt = "Test Prompt";
    }

    /// <summary>
    /// Assigning Prompt validates at once, so a stored null or empty prompt puts "Prompt is
    /// required." into ErrorMessages as soon as the view model is built.
    /// </summary>
    public AiMotionVideoCreateEditViewModel(AiMotionVideoLocalEntity entity)
    {
        LocalId = entity.LocalId;
        Name = entity.Name;

        Prompt = entity.Prompt;
        GenerativeImagePrompt = entity.GenerativeImagePrompt;
        SelectedGenerativeImageSourceType = entity.SelectedGenerativeImageSourceType;
        GenerativeImageAiEffectCloudId = entity.GenerativeImageAiEffectCloudId;
        GenerativeImageAiEffectName = entity.GenerativeImageAiEffectName;
        GenerativeImageAiEffectCoverLocalId = entity.GenerativeImageAiEffectCoverLocalId;
        IsPublic = entity.IsPublic;
        CoverMediaCloudId = entity.CoverMediaCloudId;
        CoverMediaLocalId = entity.CoverMediaLocalId;
        // Only MediaType.Image maps to FileType.Image, and every other media type becomes
        // FileType.Video.
        CoverMediaType = entity.CoverMediaType == MediaType.Image ? FileType.Image : FileType.Video;
        SelectedCoverMediaOptionType = entity.SelectedCoverMediaOptionType;
        ModelType = entity.ModelType;
        Duration = entity.Duration;
        Quality = entity.Quality;
        AspectRatio = entity.AspectRatio;
        GenerateAudio = entity.GenerateAudio;

        InputVideoCloudId = entity.InputVideoCloudId;
        InputVideoLocalId = entity.InputVideoLocalId;

        MiddleImageCloudIds = entity.MiddleImageCloudIds;
        EndImageCloudId = entity.EndImageCloudId;

        ReferenceImageCloudIds = entity.ReferenceImageCloudIds;
        ReferenceVideoCloudIds = entity.ReferenceVideoCloudIds;

        MiddleImageLocalIds = entity.MiddleImageLocalIds;
        EndImageLocalId = entity.EndImageLocalId;

        MiddleFrames = entity.MiddleFrames;
        EndFrame = entity.EndFrame;

        ReferenceImageLocalIds = entity.ReferenceImageLocalIds;
        ReferenceVideoLocalIds = entity.ReferenceVideoLocalIds;
    }

    // --- Entity / metadata ---
    public int LocalId { get; set; } = -1;
    public string? Name { get; set; }
    public bool CombineImagesEnabled { get; set; }
    public string? DefaultId { get; set; }
    public bool IsDefault { get; set; }

    // --- Generation options ---
    public AiMotionVideoModel Model { get; } = new();

    public AiMotionModelType ModelType { get; set; }

    /// <summary>
    /// New instances start at DefaultDurationSeconds (5), while the entity constructor replaces
    /// this with the stored value, which may be null.
    /// </summary>
    public int? Duration { get; set; } = DefaultDurationSeconds;

    public AiMotionQuality? Quality { get; set; }

    public AiMotionAspectRatio? AspectRatio { get; set; }

    public bool? GenerateAudio { get; set; }

    // --- Media references (cloud IDs; local IDs needed for persistence) ---
    public string? InputVideoCloudId { get; set; }
    public int InputVideoLocalId { get; set; }
    public List<string>? MiddleImageCloudIds { get; set; }
    public string? EndImageCloudId { get; set; }
    public List<string>? ReferenceImageCloudIds { get; set; }
    public List<string>? ReferenceVideoCloudIds { get; set; }

    public List<int>? MiddleImageLocalIds { get; set; }
    public int EndImageLocalId { get; set; }

    /// <summary>Typed mirror of <see cref="MiddleImageLocalIds"/> + <see cref="MiddleImageCloudIds"/>.</summary>
    public List<AiMotionFrameSource>? MiddleFrames { get; set; }

    /// <summary>Typed mirror of <see cref="EndImageLocalId"/> + <see cref="EndImageCloudId"/>.</summary>
    public AiMotionFrameSource? EndFrame { get; set; }

    public List<int>? ReferenceImageLocalIds { get; set; }
    public List<int>? ReferenceVideoLocalIds { get; set; }

    // --- Prompts ---
    private string? prompt;
    public string? Prompt
    {
        get => prompt;
        // There is no equality check, so every assignment, even of the same text, raises the
        // Prompt change and re-runs Validate, which in turn raises ErrorMessages and IsValid.
        set
        {
            prompt = value;
            OnPropertyChanged(nameof(Prompt));
            Validate();
        }
    }

    public string? GenerativeImagePrompt { get; set; }

    /// <summary>
    /// Selects the source for <see cref="GalriVio.AiMotionVideoLibrary.Core.Models.Dto.AiMotionVideoDtoModel.GenerativeImagePrompt"/>:
    /// the user's free-form <see cref="GenerativeImagePrompt"/> or a bound AI effect's own prompt.
    /// </summary>
    public GenerativeImageSourceType SelectedGenerativeImageSourceType { get; set; }

    /// <summary>
    /// Cloud id of the bound AI effect whose prompt drives generative image composition.
    /// </summary>
    public string? GenerativeImageAiEffectCloudId { get; set; }

    /// <summary>Cached title of the bound AI effect.</summary>
    public string? GenerativeImageAiEffectName { get; set; }

    /// <summary>Local id of the bound AI effect's cover image.</summary>
    public int GenerativeImageAiEffectCoverLocalId { get; set; }

    // --- Cover media ---
    public int CoverMediaLocalId { get; set; }
    public string? CoverMediaCloudId { get; set; }
    /// <summary>
    /// The setter also raises IsCustomCoverMediaVisible, because that property is computed from
    /// this value and has no setter of its own.
    /// </summary>
    private CoverMediaOptionType selectedCoverMediaOptionType;
    public CoverMediaOptionType SelectedCoverMediaOptionType
    {
        get => selectedCoverMediaOptionType;
        set
        {
            selectedCoverMediaOptionType = value;
            OnPropertyChanged(nameof(SelectedCoverMediaOptionType));
            OnPropertyChanged(nameof(IsCustomCoverMediaVisible));
        }
    }
    public bool IsCustomCoverMediaVisible => SelectedCoverMediaOptionType == CoverMediaOptionType.Custom;
    public FileType CoverMediaType { get; set; }

    // --- Metadata ---
    public bool IsPublic { get; set; }

    // --- Validation ---
    private bool isValid;
    /// <summary>
    /// Only Validate changes the backing field, and only the Prompt setter calls Validate.
    /// </summary>
    public bool IsValid => isValid;
    public ObservableCollection<string> ErrorMessages { get; set; } = [];

    /// <summary>
    /// Rebuilds the errors from scratch on each call. Only Prompt is checked, with
    /// string.IsNullOrEmpty, so a prompt of spaces passes: Prompt = "" gives one message and
    /// IsValid false, while Prompt = " " gives none and IsValid true.
    /// </summary>
    private bool Validate()
    {
        ErrorMessages.Clear();
        isValid = true;

        if (string.IsNullOrEmpty(Prompt))
        {
            ErrorMessages.Add("Prompt is required."); isValid = false;
        }

        // The collection already raised its own change events on Clear and Add. These
        // notifications refresh bindings to the property itself and to IsValid.
        OnPropertyChanged(nameof(ErrorMessages));
        OnPropertyChanged(nameof(IsValid));
        return isValid;
    }

    // --- Conversion to DTO for save ---
    public AiMotionVideoDtoModel GetDtoModel()
    {
        // Both the legacy cloud ids and the typed frame mirrors are copied, so
        // AiMotionFrameSources readers on the DTO use MiddleFrames or EndFrame when non-null and
        // otherwise fall back to the legacy values. IsValid is not consulted here. Local ids,
        // cover media fields and the bound effect's cached name and cover id are not included.
        var options = new AiMotionVideoDtoModel
        {
            // Metadata
            Name = Name,

            // Prompts
            Prompt = Prompt,
            GenerativeImagePrompt = GenerativeImagePrompt,
            SelectedGenerativeImageSourceType = SelectedGenerativeImageSourceType,
            GenerativeImageAiEffectCloudId = GenerativeImageAiEffectCloudId,

            // Metadata
            IsPublic = IsPublic,

            // Generation options
            ModelType = ModelType,
            Duration = Duration,
            Quality = Quality,
            AspectRatio = AspectRatio,
            GenerateAudio = GenerateAudio,
            InputVideoCloudId = InputVideoCloudId,
            
            //list of cloud IDs for multiple images
            MiddleImageCloudIds = MiddleImageCloudIds,
            EndImageCloudId = EndImageCloudId,

            //typed mirror of the middle/end frames
            MiddleFrames = MiddleFrames,
            EndFrame = EndFrame,

            // Reference media
            ReferenceImageCloudIds = ReferenceImageCloudIds,
            ReferenceVideoCloudIds = ReferenceVideoCloudIds,
        };

        return options;
    }
}
