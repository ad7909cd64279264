/*
 * Presents one AI motion video as a gallery item attached to an event. Title and sort order live
 * on the event junction, while cover media, favorite flag and prompt come from the AI motion video
 * entity. Editing the title posts a request to a coalescer whose handler runs the UpdateDb
 * callback. OrderId and Favorite write through without saving or notifying, so
 * SetVisualPropertiesChanged refreshes all bound properties after outside changes.
 */
using GalriVio.Client.AiMotionVideoLibrary.Models.Entities;
using GalriVio.Client.AiMotionVideoLibrary.Services;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using CommunityToolkit.Mvvm.ComponentModel;

namespace GalriVio.Client.AiMotionVideoLibrary.Models.ViewModels;

public class AiMotionVideoCurrentEventViewModel : ObservableObject, IGalleryItemBase
{
    private readonly LatestWinsCoalescer<SaveRequest> _saveCoalescer;
    public AiMotionVideoLocalEntity? AiMotionVideo { get; set; }
    public AiMotionVideoEventJunctionLocalEntity EffectEventJunc { get; set; }
    public List<object> FaceTargets { get; } = [];
    
    public AiMotionVideoCurrentEventViewModel(AiMotionVideoLocalEntity newItem, AiMotionVideoEventJunctionLocalEntity effectEventJunc)
    {
        AiMotionVideo = newItem;
        // The junction is required, but AiMotionVideo may be null. Among the entity-backed
        // members, only AspectRatio tolerates a null entity, because the others dereference it
        // with !.
        EffectEventJunc = effectEventJunc ?? throw new ArgumentNullException(nameof(effectEventJunc));
        _saveCoalescer = new LatestWinsCoalescer<SaveRequest>(ProcessSaveAsync, _ => { });
    }

    public bool Disabled { get; set; }

    public double AspectRatio
    {
        // Falls back to 1 when there is no entity or the stored ratio is zero or negative. The
        // empty setter discards writes.
        get => AiMotionVideo?.CoverAspectRatio is > 0 ? AiMotionVideo.CoverAspectRatio : 1;
        set { }
    }

    private bool addedToCurrentEvent;
    public bool AddedToCurrentEvent
    {
        get => addedToCurrentEvent;
        set
        {
            addedToCurrentEvent = value;
            OnPropertyChanged(nameof(AddedToCurrentEvent));
            OnPropertyChanged(nameof(NotAddedToCurrentEvent));
        }
    }
    
    public bool NotAddedToCurrentEvent => !AddedToCurrentEvent;

    public int OrderId
    {
        get => EffectEventJunc.SortOrder;
        set
        {
            // Writes the junction directly, with no change notification and no Save, unlike Title.
            if (EffectEventJunc.SortOrder == value)
            {
                return;
            }

            EffectEventJunc.SortOrder = value;
        }
    }

    public string? Title
    {
        get => EffectEventJunc.Name;
        set
        {
            // The value is trimmed before comparing, so setting "  Intro " when the name is
            // already "Intro" changes nothing and posts no save.
            value = value?.Trim();

            if (EffectEventJunc.Name == value)
            {
                return;
            }

            EffectEventJunc.Name = value;
            Save();
        }
    }
    
    public int LocalId
    {
        get => EffectEventJunc.LocalId;
        set { }
    }
    
    /// <summary>
    /// ProcessSaveAsync invokes this callback. While it is null, the saves posted by Title do
    /// nothing.
    /// </summary>
    public Action? UpdateDb { get; set; } = null;

    public int MediaLocalId
    {
        get => AiMotionVideo!.CoverMediaLocalId;
        set { }
    }
    
    public bool Favorite
    {
        get => AiMotionVideo!.Favorite;
        set => AiMotionVideo!.Favorite = value;
    }

    public string? Prompt => AiMotionVideo!.Prompt;

    public FileType FileType => MediaType == MediaType.Video ? FileType.Video : FileType.Image;

    public MediaType MediaType => AiMotionVideo!.CoverMediaType;

    public bool Editable => true;

    public bool IsInPlaceEditable => AiMotionVideo!.IsOwnedByUser(AiMotionVideoService.CurrentUserId) && !AiMotionVideo.IsDefault;
    
    public bool ShowTitle => !string.IsNullOrEmpty(Title);

    /// <summary>
    /// Ignores both the request and the token, because the only work is the synchronous UpdateDb
    /// call.
    /// </summary>
    private async Task ProcessSaveAsync(SaveRequest request, CancellationToken token)
    {
        UpdateDb?.Invoke();
        await Task.CompletedTask;
    }
    
    private void Save()
    {
        _saveCoalescer.Post(new SaveRequest());
    }

    /// <summary>
    /// Raises change notifications for all displayed properties at once. Use it after the entity or
    /// junction has changed outside the notifying setters.
    /// </summary>
    public void SetVisualPropertiesChanged()
    {
        OnPropertyChanged(nameof(LocalId));
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(ShowTitle));
        OnPropertyChanged(nameof(OrderId));
        OnPropertyChanged(nameof(AddedToCurrentEvent));
        OnPropertyChanged(nameof(NotAddedToCurrentEvent));
        OnPropertyChanged(nameof(Favorite));
        OnPropertyChanged(nameof(MediaType));
        OnPropertyChanged(nameof(MediaLocalId));
        OnPropertyChanged(nameof(AspectRatio));
        OnPropertyChanged(nameof(Editable));
        OnPropertyChanged(nameof(IsInPlaceEditable));
    }

    public record SaveRequest;
}
