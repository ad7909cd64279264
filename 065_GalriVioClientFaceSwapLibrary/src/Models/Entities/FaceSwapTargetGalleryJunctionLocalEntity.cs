/*
 * Links a face swap target to a gallery and stores settings for each gallery. These are a name, a
 * sort order and which detected faces are disabled. Each side's cloud id is copied in when that
 * side finishes syncing, and an event is raised at that point. The record maps to and from
 * FaceSwapTargetGalleryJunctionDto.
 */
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using System.Text.Json.Serialization;

namespace GalriVio.Client.FaceSwapLibrary.Models.Entities;

public class FaceSwapTargetGalleryJunctionLocalEntity : CloudSyncableVersionControlObject<FaceSwapTargetGalleryJunctionDto>, IDbEntityObject
{
    /// <summary>
    /// Holds positions in the target's FaceDetails list. FaceSwapTargetViewModel adds and removes
    /// entries, and FaceTargets reads them to mark faces disabled.
    /// </summary>
    public List<int> DisabledFaceIndexes { get; set; } = new();
    public string? Name { get; set; }

    public int GalleryLocalId { get; set; }
    public int TargetLocalId { get; set; }

    public string? GalleryCloudId { get; set; }
    public string? TargetCloudId { get; set; }
 
    public int SortOrder { get; set; }


    public bool IsGalleryCloudIdExist { get => !string.IsNullOrEmpty(GalleryCloudId); }
    public bool IsTargetCloudIdExist { get => !string.IsNullOrEmpty(TargetCloudId); }
    
    public event EventHandler? GallerySyncCompleted;
    public event EventHandler? TargetSyncCompleted;

    /// <summary>
    /// If the gallery is already synced, its cloud id is copied and GallerySyncCompleted fires at
    /// once, with no subscription. Otherwise a handler waits for SyncStatusUpdated and does the
    /// same once the gallery has a cloud object.
    /// </summary>
    public void AttachGallerySyncHandler(FaceSwapGalleryLocalEntity gallery)
    {
        if (gallery.IsCloudObjectExist)
        {
            GalleryCloudId = gallery.CloudId;
            GallerySyncCompleted?.Invoke(this, EventArgs.Empty);
            return;
        }
 

        // The handler is declared before it is assigned. The handler is never removed, so it runs
        // on every later status update of that gallery.
        EventHandler? handler = null;
        handler = (sender, e) =>
        {
            if (sender is FaceSwapGalleryLocalEntity localGallery && gallery.IsCloudObjectExist)
            {
                GalleryCloudId = localGallery.CloudId;
                GallerySyncCompleted?.Invoke(this, EventArgs.Empty);
            }
        };

        gallery.SyncStatusUpdated += handler;
    }


    /// <summary>
    /// This works the same way as AttachGallerySyncHandler, but for the target side, and raises
    /// TargetSyncCompleted.
    /// </summary>
    public void AttachTargetSyncHandler(FaceSwapTargetLocalEntity target)
    {
        if (target.IsCloudObjectExist)
        {
            TargetCloudId = target.CloudId;
            TargetSyncCompleted?.Invoke(this, EventArgs.Empty);
            return;
        }

        EventHandler? handler = null;
        handler = (sender, e) =>
        {
            if (sender is FaceSwapTargetLocalEntity localTarget && target.IsCloudObjectExist)
            {
                TargetCloudId = localTarget.CloudId;
                TargetSyncCompleted?.Invoke(this, EventArgs.Empty);
            }
        };

        target.SyncStatusUpdated += handler;
    }

    /// <summary>
    /// AddedTime takes GeneratedTime. DisabledFaceIndexes is passed as the same list instance, so
    /// later changes to it also show in the DTO.
    /// </summary>
    public override FaceSwapTargetGalleryJunctionDto GetDtoModel()
    {
        var result =  new FaceSwapTargetGalleryJunctionDto
        {
            AddedTime = GeneratedTime,
            CloudId = CloudId,
            DisabledFaceIndexes = DisabledFaceIndexes,
            GalleryCloudId = GalleryCloudId,
            Name = Name,
            SortOrder = SortOrder,
            TargetCloudId = TargetCloudId,
        };

        return result;
    }

    /// <summary>
    /// The list is replaced by the DTO's own list instance. GalleryLocalId and TargetLocalId are
    /// left as they are.
    /// </summary>
    public override void UpdateCurrentParameters(FaceSwapTargetGalleryJunctionDto dtoModel)
    {
        DisabledFaceIndexes = dtoModel.DisabledFaceIndexes;
        GalleryCloudId = dtoModel.GalleryCloudId;
        Name = dtoModel.Name;
        SortOrder = dtoModel.SortOrder;
        TargetCloudId = dtoModel.TargetCloudId;
    }
}
