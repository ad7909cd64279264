/*
 * Presents a template as a gallery item within the current event, pairing the TemplateLocalEntity
 * with the junction that links it to the event. Title and OrderId read and write the junction,
 * while favorite, cover media and aspect ratio come from the template. Renaming trims the value,
 * skips unchanged names and posts a SaveRequest to a coalescer, whose callback ProcessSaveAsync
 * runs the UpdateDb action the owner assigned.
 */
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.UserDataLibrary.Core.Enums;
using CommunityToolkit.Mvvm.ComponentModel;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.TemplateManagementLibrary.Models.ViewModels;

public class TemplateCurrentEventViewModel : ObservableObject, IGalleryItemBase
{
    private bool addedToCurrentEvent;
    private readonly LatestWinsCoalescer<SaveRequest> _saveCoalescer;

    public FileType FileType => MediaType == MediaType.Video ? FileType.Video : FileType.Image;

    public TemplateLocalEntity? Template { get; set; }
    public TemplateEventJunctionLocalEntity JunctionTemplateEvent { get; set; }

    public bool IsPristine => Template?.IsPristine ?? false;

    public bool AddedToCurrentEvent
    {
        get => addedToCurrentEvent;
        set
        {
            addedToCurrentEvent = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(NotAddedToCurrentEvent));
        }
    }

    public bool NotAddedToCurrentEvent => !AddedToCurrentEvent;

    /// <summary>
    /// Writes the sort order to the junction without posting a save or raising a change
    /// notification, so persisting and notifying are left to the caller.
    /// </summary>
    public int OrderId
    {
        get => JunctionTemplateEvent.SortOrder;
        set
        {
            if (JunctionTemplateEvent.SortOrder == value) return;
            JunctionTemplateEvent.SortOrder = value;
        }
    }

    public string Title
    {
        get => JunctionTemplateEvent.Name;
        set
        {
            // A null value stays null after the trim. A name that differs only by surrounding
            // whitespace counts as unchanged and triggers no save.
            value = value?.Trim();

            if (JunctionTemplateEvent.Name == value) return;
            JunctionTemplateEvent.Name = value;
            Save();
        }
    }

    /// <summary>
    /// The setter discards its value; LocalId, MediaLocalId and AspectRatio are always derived and
    /// cannot be overwritten here.
    /// </summary>
    public int LocalId
    {
        get => JunctionTemplateEvent.LocalId;
        set => _ = value;
    }

    public Action UpdateDb { get; set; }

    public int MediaLocalId
    {
        get => Template!.CoverImageLocalId;
        set => _ = value;
    }

    public bool Favorite
    {
        set => Template.Favorite = value;
        get => Template!.Favorite;
    }

    public MediaType MediaType => Template?.CoverMediaType == MediaType.Video ? MediaType.Video : MediaType.Image;
    public bool Disabled { get; set; }

    /// <summary>
    /// Prefers the template's stored AspectRatio, then height over width. A canvas 1080 wide and
    /// 1920 high gives 1920 / 1080 ≈ 1.78, and a null template or non-positive sizes give 1.0.
    /// </summary>
    public double AspectRatio
    {
        get
        {
            if (Template is { AspectRatio: > 0 })
                return Template.AspectRatio;

            if (Template is { CanvasWidth: > 0, CanvasHeight: > 0 })
                return Template.CanvasHeight / (double)Template.CanvasWidth;

            return 1.0;
        }
        set => _ = value;
    }

    public bool Editable => !Template!.IsDefault;
    public bool IsDefault => Template?.IsDefault ?? false;

    public bool ShowTitle => !string.IsNullOrEmpty(Title);

    public List<object> FaceTargets { get; } = [];

    public TemplateCurrentEventViewModel(TemplateLocalEntity template, TemplateEventJunctionLocalEntity junction)
    {
        Template = template;
        JunctionTemplateEvent = junction;
        _saveCoalescer = new LatestWinsCoalescer<SaveRequest>(
            ProcessSaveAsync,
            _ => { }
        );
    }

    public record SaveRequest;

    /// <summary>
    /// Does nothing when UpdateDb is unset. The awaited completed task only fits the async
    /// signature, so UpdateDb runs synchronously.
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

    public void SetVisualPropertiesChanged()
    {
        OnPropertyChanged(nameof(LocalId));
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(Disabled));
        OnPropertyChanged(nameof(OrderId));
        OnPropertyChanged(nameof(AddedToCurrentEvent));
        OnPropertyChanged(nameof(NotAddedToCurrentEvent));
        OnPropertyChanged(nameof(Favorite));
        OnPropertyChanged(nameof(MediaLocalId));
        OnPropertyChanged(nameof(AspectRatio));
        OnPropertyChanged(nameof(Template));
    }

    /// <summary>
    /// Ignores null and raises no notification, so bindings keep the old template until
    /// SetVisualPropertiesChanged, which also raises Template, is called.
    /// </summary>
    public void RefreshAfterTemplateUpdate(TemplateLocalEntity newTemplate)
    {
        if (newTemplate == null) return;
        Template = newTemplate;
    }
}
