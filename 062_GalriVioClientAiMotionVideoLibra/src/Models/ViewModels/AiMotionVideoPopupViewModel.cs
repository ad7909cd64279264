using CommunityToolkit.Mvvm.ComponentModel;
using GalriVio.Client.AiMotionVideoLibrary.Models.Entities;
using GalriVio.Client.AiMotionVideoLibrary.Services;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Enums;

namespace GalriVio.Client.AiMotionVideoLibrary.Models.ViewModels;

/// <summary>
/// View model for one motion-video effect in the gallery. Most values are read straight from the
/// wrapped entity, so they change only when the entity changes. Title edits are saved through a
/// coalescer.
/// </summary>
public class AiMotionVideoPopupViewModel : ObservableObject, IGalleryItemBase
{
    private readonly LatestWinsCoalescer<SaveRequest> _saveCoalescer;

    public AiMotionVideoPopupViewModel(AiMotionVideoLocalEntity aiEffect)
    {
        AiMotionVideo = aiEffect ?? throw new ArgumentNullException(nameof(aiEffect));

        // Each Title change posts to this coalescer, which runs ProcessSaveAsync. The second
        // delegate does nothing.
        _saveCoalescer = new LatestWinsCoalescer<SaveRequest>(
            ProcessSaveAsync,
            _ => { });
    }

    public bool Disabled { get; set; }

    public AiMotionVideoLocalEntity AiMotionVideo { get; set; }
    public bool Favorite
    {
        get => AiMotionVideo.Favorite;
        set => AiMotionVideo.Favorite = value;
    }

    private bool addedToCurrentEvent;
    public bool AddedToCurrentEvent
    {
        get => addedToCurrentEvent;
        set
        {
            addedToCurrentEvent = value;
            OnPropertyChanged(nameof(AddedToCurrentEvent));
            // NotAddedToCurrentEvent is derived from this flag, so it must be raised here too, or
            // bindings to it keep the old value.
            OnPropertyChanged(nameof(NotAddedToCurrentEvent));
        }
    }
    public bool NotAddedToCurrentEvent => !AddedToCurrentEvent;

    public int OrderId
    {
        // OrderId is the entity's local id. The empty setter lets the interface assign it without
        // changing the entity.
        get => LocalId;
        set { }
    }

    public string Title
    {
        get => AiMotionVideo.Name;
        set
        {
            // Trimming before the comparison means edits that only add leading or trailing
            // whitespace do not trigger a save. A null title stays null.
            value = value?.Trim();
            if (AiMotionVideo.Name == value) return;
            AiMotionVideo.Name = value;
            Save();
        }
    }

    public int LocalId
    {
        get => AiMotionVideo.LocalId;
        set { }
    }

    public Action UpdateDb { get; set; }

    public double AspectRatio { get; set; }

    public int MediaLocalId
    {
        get => AiMotionVideo.CoverMediaLocalId;
        set { }
    }

    public string Prompt => AiMotionVideo.Prompt;

    public MediaType MediaType => AiMotionVideo.CoverMediaType;

    /// <summary>
    /// Every cover type other than Video is reported as an image.
    /// </summary>
    public FileType FileType => AiMotionVideo.CoverMediaType == MediaType.Video ? FileType.Video : FileType.Image;
    /// <summary>
    /// Editing needs both ownership and a non-default effect. An entity with no owner id counts as
    /// owned by anyone.
    /// </summary>
    public bool Editable => AiMotionVideo.IsOwnedByUser(AiMotionVideoService.CurrentUserId) && !AiMotionVideo.IsDefault;

    /// <summary>Bind to this in XAML to control title label visibility.</summary>
    public bool ShowTitle => !string.IsNullOrEmpty(Title);

    // ── Coalesced save pipeline ───────────────────────────────────────────────

    /// <summary>
    /// Payload posted to the save coalescer. Empty because ProcessSaveAsync
    /// reads all state from AiMotionVideo at execution time
    /// rather than snapshotting it at enqueue time.
    /// </summary>
    public record SaveRequest;

    /// <summary>
    /// Runs the database update. By the time execution starts, Title is already
    /// updated on AiMotionVideo so no snapshot is needed in the payload.
    /// </summary>
    private async Task ProcessSaveAsync(SaveRequest request, CancellationToken token)
    {
        // If UpdateDb was never assigned, a save does nothing.
        UpdateDb?.Invoke();
        await Task.CompletedTask;
    }

    // Called by Title setter.
    private void Save() => _saveCoalescer.Post(new SaveRequest());

    /// <summary>
    /// Entity setters raise no change events, so call this after the entity is modified to refresh
    /// the bound visuals. Title and ShowTitle are not raised here.
    /// </summary>
    public void SetVisualPropertiesChanged()
    {
        OnPropertyChanged(nameof(MediaLocalId));
        OnPropertyChanged(nameof(MediaType));
        OnPropertyChanged(nameof(Favorite));
        OnPropertyChanged(nameof(AddedToCurrentEvent));
        OnPropertyChanged(nameof(NotAddedToCurrentEvent));
        OnPropertyChanged(nameof(Editable));
    }
}
