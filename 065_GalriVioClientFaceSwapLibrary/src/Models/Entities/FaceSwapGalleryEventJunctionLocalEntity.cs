/*
 * Links an event to a face swap gallery as a record that syncs to the cloud. The record holds both
 * local and cloud identifiers for the event and the gallery. GetDtoModel and
 * UpdateCurrentParameters convert to and from the cloud DTO. AttachGallerySyncHandler fills in the
 * gallery cloud id once the gallery has synced.
 */
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using System.Text.Json.Serialization;

namespace GalriVio.Client.FaceSwapLibrary.Models.Entities;

public class FaceSwapGalleryEventJunctionLocalEntity : CloudSyncableVersionControlObject<FaceSwapGalleryEventJunctionDto>, IDbEntityObject
{
    public int EventLocalId { get; set; }
    public string? GalleryCloudId { get; set; }

    /// <summary>
    /// This is computed from GalleryCloudId and is kept out of JSON, so it is never stored or sent.
    /// </summary>
    [JsonIgnore]
    public bool IsGalleryCloudIdExist { get => !string.IsNullOrEmpty(GalleryCloudId); }
    public string? EventCloudId { get; set; }

    [JsonIgnore]
    public bool IsEventCloudIdExist { get => !string.IsNullOrEmpty(EventCloudId); }
    
    public event EventHandler? GallerySyncCompleted;

    public int SortOrder { get; set; }
    public string? Name { get; set; }
    public DateTime AddedTime { get; set; }
    public int GalleryLocalId { get; set; }

    /// <summary>
    /// Only cloud-side fields go into the DTO. EventLocalId, GalleryLocalId and Name stay local.
    /// </summary>
    public override FaceSwapGalleryEventJunctionDto GetDtoModel()
    {
        return new()
        {
            CloudId = CloudId,
            GalleryCloudId = GalleryCloudId,
            AddedTime = AddedTime,
            EventCloudId = EventCloudId,
            SortOrder = SortOrder
        };
    }

    /// <summary>
    /// Nothing is done at the moment of attaching. If the gallery already has a cloud object,
    /// GalleryCloudId is filled only on the gallery's next SyncStatusUpdated. The handler checks
    /// the captured gallery's state but copies the CloudId of the sender.
    /// </summary>
    public void AttachGallerySyncHandler(FaceSwapGalleryLocalEntity gallery)
    {
        EventHandler? handler = null;

        handler = (sender, e) =>
        {
            if (sender is FaceSwapGalleryLocalEntity localGallery
                && gallery.IsCloudObjectExist)
            {
                GalleryCloudId = localGallery.CloudId;
                GallerySyncCompleted?.Invoke(this, EventArgs.Empty);
            }
        };

        gallery.SyncStatusUpdated += handler;
    }

    /// <summary>
    /// AddedTime, the local ids and Name are left as they are, so a server update cannot overwrite
    /// them.
    /// </summary>
    public override void UpdateCurrentParameters(FaceSwapGalleryEventJunctionDto dtoModel)
    {
        GalleryCloudId = dtoModel.GalleryCloudId;
        EventCloudId = dtoModel.EventCloudId;
        SortOrder = dtoModel.SortOrder;
    }
}
