/*
 * Wraps one stored background-removal result as a gallery item for the UI, reading its title and
 * ids from the entity and the image passed to the constructor. Renaming goes through Title, which
 * posts a request to a save coalescer that ends in the UpdateDb callback. Media and file type are
 * fixed to image. Because Entity can be replaced without change notifications, callers use
 * SetVisualPropertiesChanged to refresh bound values.
 */
using GalriVio.BackgroundRemoverLibrary.Core.Enums;
using GalriVio.Client.BackgroundRemoverLibrary.Models.Entities;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Session;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using CommunityToolkit.Mvvm.ComponentModel;

namespace GalriVio.Client.BackgroundRemoverLibrary.Models;

public class BgRemoverLibraryViewModel : ObservableObject, IGalleryItemBase
{
    public bool Disabled { get; set; }
    public BackgroundRemoverGenerateResultLocalEntity Entity { get; set; }

    public bool SetBoxDisabled(int boxIndex, bool isDisabled) => true;
    public int OrderId { get; set; }

    /// <summary>
    /// The getter reads the entity's name. The setter trims the value first, so " Foo " and "Foo"
    /// count as equal, and it posts a save only when the trimmed value differs.
    /// </summary>
    public string Title
    {
        get => Entity.Name;
        set
        {
            value = value?.Trim();
            if (Entity.Name == value) return;
            Save();
        }
    }

    /// <summary>
    /// Receives each save request and hands it to ProcessSaveAsync.
    /// </summary>
    private readonly LatestWinsCoalescer<SaveRequest> _saveCoalescer;

    /// <summary>
    /// Ignores the request and token and only invokes UpdateDb, which does nothing while no
    /// callback is set.
    /// </summary>
    private async Task ProcessSaveAsync(SaveRequest request, CancellationToken token)
    {
        UpdateDb?.Invoke();
    }
    private void Save()
    {
        _saveCoalescer.Post(new SaveRequest());
    }

    /// <summary>
    /// Raises change notifications for properties whose getters read Entity or a field without
    /// notifying on their own.
    /// </summary>
    public void SetVisualPropertiesChanged()
    {
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(MediaLocalId));
        OnPropertyChanged(nameof(LocalId));
    }

    public int LocalId
    {
        get => Entity!.LocalId;
        set { }
    }
    public Action? UpdateDb { get; set; }

    private int mediaLocalId;

    public int MediaLocalId
    {
        get => mediaLocalId;
        set { }
    }

    public MediaType MediaType
    {
        get => MediaType.Image;
    }

    public FileType FileType
    {
        get => FileType.Image;
    }

    /// <summary>
    /// False for a null or empty Title.
    /// </summary>
    public bool ShowTitle => !string.IsNullOrEmpty(Title);

    /// <summary>
    /// The media id and aspect ratio come from the image and are set only here; the coalescer's
    /// second argument is a handler that does nothing.
    /// </summary>
    public BgRemoverLibraryViewModel(BackgroundRemoverGenerateResultLocalEntity entity, ImageLocalEntity image)
    {
        Entity = entity;
        _saveCoalescer = new LatestWinsCoalescer<SaveRequest>(
            ProcessSaveAsync, _ => { });
        AspectRatio = image.AspectRatio;
        mediaLocalId = image.LocalId;
    }

    public bool Favorite { get; set; }
    public double AspectRatio { get; set; }
    public string? ThumbnailPath { get; set; }

    // Prefer the on-disk thumbnail; fall back to the full-resolution image.
    public object? DisplayMediaSource => !string.IsNullOrEmpty(ThumbnailPath) ? ThumbnailPath : MediaLocalId;

    public record SaveRequest;
}
