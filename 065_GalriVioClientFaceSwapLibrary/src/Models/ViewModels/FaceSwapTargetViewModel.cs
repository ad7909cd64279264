/*
 * Shows one target inside one gallery by combining the target entity with its gallery link. Face
 * boxes are built from the target, while the disabled flags, title and order come from the link.
 * Edits change the link and then call Save. Save posts to a coalescer that runs the owner's
 * UpdateDb callback. The view is refreshed when the target finishes syncing.
 */
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.FaceSwapLibrary.Models.Entities;
using GalriVio.Client.LocalDatabaseLibrary.Services;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.FaceSwapLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UiBoundingBox = GalriVio.Client.SettingsLibrary.Models.BoundingBox;
using FaceBoundingBox = GalriVio.FaceSwapLibrary.Core.Models.BoundingBox;

namespace GalriVio.Client.FaceSwapLibrary.Models.ViewModels;

public class FaceSwapTargetViewModel : ObservableObject, IGalleryItemBox, IGalleryItemBase
{
    /// <summary>
    /// Save requests go through this coalescer. As its name says, the latest request wins, and
    /// ProcessSaveAsync runs the save.
    /// </summary>
    private readonly LatestWinsCoalescer<SaveRequest> _saveCoalescer;

    public record SaveRequest()
    {
    }

    public FaceSwapTargetViewModel(
        FaceSwapTargetLocalEntity target,
        FaceSwapTargetGalleryJunctionLocalEntity targetGalleryJunc)
    {
        Target = target;
        TargetGalleryJunc = targetGalleryJunc;
        // This subscription refreshes the face box list after the target syncs, because the
        // detected faces may have changed.
        Target.SyncCompleted += Target_SyncCompleted;

        // The error callback is empty, so exceptions sent to it are discarded.
        _saveCoalescer = new LatestWinsCoalescer<SaveRequest>(
                       ProcessSaveAsync,
                       ex => { });
    }

    public bool Disabled { get; set; } = false;

    private void Target_SyncCompleted(object? sender, EventArgs e)
    {
        OnPropertyChanged(nameof(FaceTargets));
    }

    public FaceSwapTargetLocalEntity Target { get; set; }
    public FaceSwapTargetGalleryJunctionLocalEntity TargetGalleryJunc { get; set; }


    /// <summary>
    /// Missing coordinates become 0.
    /// </summary>
    private UiBoundingBox GetUiBox(FaceBoundingBox? box)
    {
        return new UiBoundingBox()
        {
            Height = box.Height ?? 0,
            Left = box.Left ?? 0,
            Top = box.Top ?? 0,
            Width = box.Width ?? 0
        };
    }

    /// <summary>
    /// A new collection is built on each read. Each item's Index is its position in FaceDetails,
    /// and Disabled is true when that position is in the link's DisabledFaceIndexes. When
    /// FaceDetails is null, the result is an empty collection.
    /// </summary>
    public ObservableCollection<GalleryItemBoxData> FaceTargets
    {
        get
        {
            var result = new ObservableCollection<GalleryItemBoxData>();
            var faceDetails = Target.FaceDetails;
            if (faceDetails == null)
            {
                return result;
            }
            for (var i = 0; i < Target.FaceDetails.Count; i++)
            {
                result.Add(new()
                {
                    UiBox = GetUiBox (Target.FaceDetails[i].BoundingBox),
                    Disabled = TargetGalleryJunc.DisabledFaceIndexes.Contains(i),
                    Index = i
                });
            }

            return result;
        }
    }

    /// <summary>
    /// At least one face must stay enabled. With 3 faces and 2 already disabled, the count 2 is at
    /// least 3 - 1, so the call returns false and nothing changes. Every other call, including one
    /// that changes nothing, returns true, notifies and saves.
    /// </summary>
    public bool SetFaceDisabled(int faceIndex, bool isDisabled)
    {
        if (isDisabled)
        {
            if (!TargetGalleryJunc.DisabledFaceIndexes.Contains(faceIndex))
            {
                if (TargetGalleryJunc.DisabledFaceIndexes.Count >= Target.FaceDetails.Count - 1)
                {
                    return false;
                }
                TargetGalleryJunc.DisabledFaceIndexes.Add(faceIndex);
            }
        }
        else
        {
            if (TargetGalleryJunc.DisabledFaceIndexes.Contains(faceIndex))
            {
                TargetGalleryJunc.DisabledFaceIndexes.Remove(faceIndex);
            }
        }

        OnPropertyChanged(nameof(FaceTargets));
        Save();
        return true;
    }

    /// <summary>
    /// This is another name for SetFaceDisabled.
    /// </summary>
    public bool SetBoxDisabled(int boxIndex, bool isDisabled) => SetFaceDisabled(boxIndex, isDisabled);

    /// <summary>
    /// The value is stored in the link's SortOrder, and a save is posted only when it changes.
    /// </summary>
    public int OrderId
    {
        get => TargetGalleryJunc.SortOrder;
        set
        {
            if (TargetGalleryJunc.SortOrder == value)
            {
                return;
            }
            TargetGalleryJunc.SortOrder = value;
            Save();
        }
    }

    /// <summary>
    /// The value is trimmed before comparing, so " a " and "a" count as equal and do not save. A
    /// null value stays null.
    /// </summary>
    public string? Title
    {
        get => TargetGalleryJunc.Name;
        set
        {
            value = value?.Trim();
            if (TargetGalleryJunc.Name == value)
            {
                return;
            }

            TargetGalleryJunc.Name = value;
            Save();

        }
    }

    /// <summary>
    /// The request carries no data. Only the fact that a save was posted matters, and UpdateDb does
    /// the actual writing.
    /// </summary>
    private async Task ProcessSaveAsync(
                      SaveRequest request,
                      CancellationToken token)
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
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(MediaLocalId));
        OnPropertyChanged(nameof(LocalId));
    }

    /// <summary>
    /// This is the link's local id, not the target's. Writes are ignored.
    /// </summary>
    public int LocalId
    {
        get => TargetGalleryJunc.LocalId;
        set { }
    }

    public Action? UpdateDb { get; set; }

    public int MediaLocalId
    {
        get => Target.ImageLocalId;
        set { }
    }

    public MediaType MediaType { get => MediaType.Image; }
    public FileType FileType { get => FileType.Image; }
    public bool ShowTitle { get => !string.IsNullOrEmpty(Title); }
    public bool Favorite { get; set; }

    /// <summary>
    /// A missing target or a ratio of 0 or less falls back to 1.0 for square layout. A target ratio
    /// of 1.5 returns 1.5.
    /// </summary>
    public double AspectRatio
    {
        get => Target != null && Target.AspectRatio > 0
            ? Target.AspectRatio
            : 1.0;
        set { }
    }

    public string? ThumbnailPath { get; set; }

    /// <summary>
    /// The thumbnail path string is used when it is set. Otherwise the integer MediaLocalId is
    /// returned, so consumers must handle both types.
    /// </summary>
    public object? DisplayMediaSource =>
                  !string.IsNullOrEmpty(ThumbnailPath)
                      ? ThumbnailPath
                      : MediaLocalId;
}
