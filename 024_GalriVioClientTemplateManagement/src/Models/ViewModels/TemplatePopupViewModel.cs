/*
 * Presents a template as a gallery item in a popup, reading title, favorite, cover media and local
 * ID directly from the TemplateLocalEntity. Unlike the current-event view model, it keeps
 * NotAddedToCurrentEvent in its own field. That field is normally the inverse of
 * AddedToCurrentEvent but can be set on its own. Renaming trims the value, skips unchanged names
 * and posts a SaveRequest, whose processing invokes the UpdateDb callback.
 */
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.UserDataLibrary.Core.Enums;
using CommunityToolkit.Mvvm.ComponentModel;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.TemplateManagementLibrary.Models.ViewModels;

public class TemplatePopupViewModel : ObservableObject, IGalleryItemBase
{
    private bool addedToCurrentEvent;
    private bool _notAddedToCurrentEvent;
    private readonly LatestWinsCoalescer<SaveRequest> _saveCoalescer;

    public FileType FileType => MediaType == MediaType.Video ? FileType.Video : FileType.Image;

    public TemplateLocalEntity? Template { get; set; }

    /// <summary>
    /// Writes both backing fields before raising either notification, so a handler of the first
    /// notification already sees the matching NotAddedToCurrentEvent.
    /// </summary>
    public bool AddedToCurrentEvent
    {
        get => addedToCurrentEvent;
        set
        {
            addedToCurrentEvent = value;
            _notAddedToCurrentEvent = !value; // direct field set OK

            OnPropertyChanged();
            OnPropertyChanged(nameof(NotAddedToCurrentEvent));
        }
    }

    /// <summary>
    /// Can diverge from AddedToCurrentEvent when set directly and notifies only on a real change.
    /// Setting AddedToCurrentEvent or calling SetVisualPropertiesChanged restores the inverse.
    /// </summary>
    public bool NotAddedToCurrentEvent
    {
        get => _notAddedToCurrentEvent;
        set
        {
            if (_notAddedToCurrentEvent != value)
            {
                _notAddedToCurrentEvent = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// A plain value on this view model, not stored on the template; changing it neither saves nor
    /// notifies.
    /// </summary>
    public int OrderId { get; set; }

    public string Title
    {
        get => Template.Name;
        set
        {
            value = value?.Trim();

            if (Template.Name == value) return;
            Template.Name = value;
            Save();
        }
    }

    public int LocalId
    {
        get => Template.LocalId;
        set => _ = value;
    }

    public Action UpdateDb { get; set; }

    public int MediaLocalId
    {
        get => Template.CoverImageLocalId;
        set => _ = value;
    }

    public bool Favorite
    {
        set => Template.Favorite = value;
        get => Template.Favorite;
    }

    public MediaType MediaType => Template.CoverMediaType == MediaType.Video ? MediaType.Video : MediaType.Image;

    /// <summary>
    /// Uses the same fallback order as the current-event view model: stored ratio, then canvas
    /// height over width, then 1.0.
    /// </summary>
    public double AspectRatio
    {
        get
        {
            if (Template is { AspectRatio: > 0 })
                return Template.AspectRatio;

            if (Template is { CanvasWidth: > 0, CanvasHeight: > 0 })
                return Template.CanvasHeight / (double)Template.CanvasWidth;

            return 1.0; // safe fallback
        }
        set => _ = value;
    }

    public bool Disabled { get; set; }

    public TemplatePopupViewModel(TemplateLocalEntity template)
    {
        Template = template;
        _saveCoalescer = new LatestWinsCoalescer<SaveRequest>(
            ProcessSaveAsync,
            _ => { }
        );
    }

    public record SaveRequest;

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
    /// Resyncs the inverse field first so the NotAddedToCurrentEvent notification reports the
    /// inverse of AddedToCurrentEvent. LocalId, AspectRatio and Disabled are not re-notified.
    /// </summary>
    public void SetVisualPropertiesChanged()
    {
        _notAddedToCurrentEvent = !addedToCurrentEvent; // keep in sync silently
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(OrderId));
        OnPropertyChanged(nameof(AddedToCurrentEvent));
        OnPropertyChanged(nameof(NotAddedToCurrentEvent));
        OnPropertyChanged(nameof(Favorite));
        OnPropertyChanged(nameof(MediaLocalId));
    }
}
