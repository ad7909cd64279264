/*
 * Presents one AI effect as a gallery item for the current event. It pairs the effect entity with
 * its event junction record, which holds the per-event name, sort order and local id. A Title edit
 * is trimmed, written onto the junction and then posted to a coalescer, whose handler invokes the
 * UpdateDb callback. The owner must set UpdateDb for those saves to reach storage. Most gallery
 * properties read straight from the effect and dereference it without a null check.
 */
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.Client.AiEffectLibrary.Models.Entities;
using GalriVio.Client.AiEffectLibrary.Services;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using CommunityToolkit.Mvvm.ComponentModel;
using GalriVio.UserDataLibrary.Core.Enums;
using System.Threading;

namespace GalriVio.Client.AiEffectLibrary.Models.ViewModels;

public class AiEffectCurrentEventViewModel : ObservableObject, IGalleryItemBase
{
    readonly LatestWinsCoalescer<SaveRequest> _saveCoalescer;
    bool addedToCurrentEvent;

    public FileType FileType => FileType.Image;
    public AiEffectLocalEntity? AiEffect { get; set; }
    public AiEffectEventJunctionLocalEntity EffectEventJunc { get; set; }
    public List<object> FaceTargets { get; } = new();

    public AiEffectCurrentEventViewModel(AiEffectLocalEntity newItem, AiEffectEventJunctionLocalEntity effectEventJunc)
    {
        AiEffect = newItem;
        // OrderId, Title and LocalId all read from the junction, so a null junction throws here at
        // construction.
        EffectEventJunc = effectEventJunc ?? throw new ArgumentNullException(nameof(effectEventJunc));

        // The first delegate runs each save the coalescer hands out; the second callback does
        // nothing.
        _saveCoalescer = new LatestWinsCoalescer<SaveRequest>(async (request, ct) => await ProcessSaveAsync(request, ct), _ =>
        {
        });
    }

    public bool Disabled { get; set; }
    
    /// <summary>
    /// Falls back to a square 1.0 when there is no effect or its cover ratio is zero or negative;
    /// assigned values are ignored.
    /// </summary>
    public double AspectRatio
    {
        get
        {
            if (AiEffect is not null && AiEffect.CoverAspectRatio > 0) 
            { 
                return AiEffect.CoverAspectRatio;
            
            }
            return 1.0;
        }
        set
        {
        }
    }
    public bool AddedToCurrentEvent
    {
        get => addedToCurrentEvent; set
        {
            addedToCurrentEvent = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(NotAddedToCurrentEvent));
        }
    }
    public bool NotAddedToCurrentEvent => !AddedToCurrentEvent;
    /// <summary>
    /// Writes only to the in-memory junction and posts no save, unlike Title.
    /// </summary>
    public int OrderId
    {
        get { return EffectEventJunc.SortOrder; }
        set
        {
            if (EffectEventJunc.SortOrder == value)
                return;

            EffectEventJunc.SortOrder = value;
        }
    }
    public string? Title
    {
        get
        {
            return EffectEventJunc.Name;
        }
        // Trimming happens before the comparison, so setting " Summer " over an existing "Summer"
        // changes nothing and posts no save.
        set
        {
            value = value?.Trim();
            if (EffectEventJunc.Name == value)
                return;

            EffectEventJunc.Name = value;

            Save();
        }
    }
    public int LocalId { get => EffectEventJunc.LocalId; set { } }
    public Action? UpdateDb { get; set; }

    // IGalleryItemBase
    public int MediaLocalId { get => AiEffect!.CoverImageLocalId; set { } }
    public bool Favorite { get => AiEffect!.Favorite; set => AiEffect!.Favorite = value; }
    public MediaType MediaType => MediaType.Image;
    public bool Editable => true;
    /// <summary>
    /// Editing in place requires the effect to be owned by the current user and not to be a default
    /// effect.
    /// </summary>
    public bool IsInPlaceEditable => AiEffect!.IsOwnedByUser(AiEffectService.CurrentUserId) && !AiEffect.IsDefault;
    public bool IsDefault => AiEffect!.IsDefault;
    public string Prompt => AiEffect!.Prompt;
    public bool ShowTitle => !string.IsNullOrEmpty(Title);

    async Task ProcessSaveAsync(SaveRequest request, CancellationToken token)
    {
        // Call the action directly. We don't need the token here 
        // because we must finish this SQLite write. Canceling it midway 
        // just guarantees data-corruption.
        UpdateDb?.Invoke();
        await Task.CompletedTask;
    }

    void Save()
    {
        _saveCoalescer.Post(new SaveRequest());
    }
    /// <summary>
    /// Announces every displayed property at once, so bound views re-read them when the underlying
    /// entities change elsewhere.
    /// </summary>
    public void SetVisualPropertiesChanged()
    {
        OnPropertyChanged(nameof(LocalId));
        OnPropertyChanged(nameof(Editable));
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(OrderId));
        OnPropertyChanged(nameof(AddedToCurrentEvent));
        OnPropertyChanged(nameof(NotAddedToCurrentEvent));
        OnPropertyChanged(nameof(Favorite));
        OnPropertyChanged(nameof(MediaLocalId));
    }

    /// <summary>
    /// A save request carries no data, because the save reads whatever state the entities hold when
    /// UpdateDb runs.
    /// </summary>
    public record SaveRequest;
}
