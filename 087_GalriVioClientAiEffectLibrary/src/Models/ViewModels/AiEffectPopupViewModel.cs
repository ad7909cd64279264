using GalriVio.Client.AiEffectLibrary.Models.Entities;
using GalriVio.Client.AiEffectLibrary.Services;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using CommunityToolkit.Mvvm.ComponentModel;

namespace GalriVio.Client.AiEffectLibrary.Models.ViewModels;

/// <summary>
/// Gallery card for one local effect. Favorite and Title read and write the entity directly, so the
/// card keeps no separate copy of them and their setters raise no change notification.
/// </summary>
public class AiEffectPopupViewModel : ObservableObject, IGalleryItemBase
{
    // ── Metadata save pipeline ────────────────────────────────────
    // Per-item save requests are LATEST-WINS: rapid toggles/renames
    // on this effect's card produce ONE DB write (of the final
    // state). One coalescer per view-model instance ⇒ per gallery
    // card.
    private readonly LatestWinsCoalescer<SaveRequest> _saveCoalescer;

    public FileType FileType => FileType.Image;
    public AiEffectLocalEntity AiEffect { get; set; }

    private bool addedToCurrentEvent;
    private int? orderId;

    public AiEffectPopupViewModel(AiEffectLocalEntity aiEffect)
    {
        AiEffect = aiEffect ?? throw new ArgumentNullException(nameof(aiEffect));

        _saveCoalescer = new LatestWinsCoalescer<SaveRequest>(
            ProcessSaveAsync,
            onError: _ => { });
    }

    public bool Disabled { get; set; } = false;

    public bool Favorite
    {
        get => AiEffect.Favorite;
        set { AiEffect.Favorite = value; }
    }

    public bool AddedToCurrentEvent
    {
        get => addedToCurrentEvent;
        set
        {
            addedToCurrentEvent = value;
            // Both names are raised because NotAddedToCurrentEvent is computed from this field and
            // has no setter of its own.
            OnPropertyChanged(nameof(AddedToCurrentEvent));
            OnPropertyChanged(nameof(NotAddedToCurrentEvent));
        }
    }

    public bool NotAddedToCurrentEvent => !AddedToCurrentEvent;

    public int OrderId
    {
        // Until an order is assigned, the card sorts by its local id. For example, LocalId 7 with
        // no OrderId set reads as OrderId 7.
        get => orderId ?? LocalId;
        set => orderId = value;
    }

    public string Title
    {
        get => AiEffect.Name;
        set
        {
            // Trimming comes before the comparison, so a rename that only adds surrounding spaces
            // changes nothing and posts no save. A null value stays null.
            value = value?.Trim();
            if (AiEffect.Name == value) return;
            AiEffect.Name = value;
            Save();
        }
    }

    public int LocalId
    {
        get { return AiEffect.LocalId; }
        set { }
    }


    /// <summary>Updates the AI effect database.</summary>
    public Action UpdateDb { get; set; }

    /// <summary>Used to determine the width and height of the image.</summary>
    public double AspectRatio
    {
        get
        {
            // A zero, negative or NaN ratio fails the "> 0" test and falls back to a square 1.0,
            // so layout never gets a zero or undefined size.
            if (AiEffect == null || !(AiEffect.CoverAspectRatio > 0))
                return 1.0;
            return AiEffect.CoverAspectRatio;
        }
        set { }
    }

    /// <summary>Cover image local Id.</summary>
    public int MediaLocalId
    {
        get { return AiEffect.CoverImageLocalId; }
        set { }
    }

    /// <summary>Effect prompt for tooltip.</summary>
    public string Prompt => AiEffect.Prompt;

    /// <summary>True when the logged-in user owns this effect (and thus may edit/delete it), false when it was created by another user and the logged-in user only has it in their library.</summary>
    public bool Editable => AiEffect.IsOwnedByUser(AiEffectService.CurrentUserId);

    public MediaType MediaType => MediaType.Image;

    /// <summary>
    /// Latest-wins save.
    /// </summary>
    private async Task ProcessSaveAsync(SaveRequest request, CancellationToken token)
    {
        // The request carries no data. The write persists whatever the entity holds when it runs,
        // so dropping earlier requests loses nothing. With no UpdateDb set, the save does nothing.
        UpdateDb?.Invoke();
        await Task.CompletedTask;
    }

    private void Save()
    {
        _saveCoalescer.Post(new SaveRequest());
    }

    /// <summary>
    /// Call after the entity was changed directly rather than through the setters, since those
    /// changes raise no notifications of their own.
    /// </summary>
    public void SetVisualPropertiesChanged()
    {
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(MediaLocalId));
        OnPropertyChanged(nameof(Favorite));
        OnPropertyChanged(nameof(AddedToCurrentEvent));
        OnPropertyChanged(nameof(NotAddedToCurrentEvent));
        OnPropertyChanged(nameof(Editable));
    }

    public record SaveRequest;
}
