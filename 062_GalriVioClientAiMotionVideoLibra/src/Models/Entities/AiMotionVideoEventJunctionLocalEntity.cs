/*
 * Local database row that links an AI motion video to an event, keeping both the cloud ids and the
 * local ids of each side plus a sort order. Its DTO constructor and UpdateCurrentParameters take
 * values from the cloud, and GetDtoModel sends them back. The two Attach methods fill in a missing
 * cloud id later: once the linked video or event raises SyncStatusUpdated with a cloud object, its
 * CloudId is copied in and a completion event is raised for listeners.
 */
using System.Text.Json.Serialization;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Models;

namespace GalriVio.Client.AiMotionVideoLibrary.Models.Entities;

public class AiMotionVideoEventJunctionLocalEntity 
    : CloudSyncableVersionControlObject<AiMotionVideoEventJunctionDto>, IDbEntityObject
{
    public string Name { get; set; }
    public string EventCloudId { get; set; }

    /// <summary>
    /// Computed from EventCloudId and kept out of JSON. It is false for both null and "", so an
    /// event that has not synced yet reads as missing.
    /// </summary>
    [JsonIgnore]
    public bool IsEventCloudIdExist => !string.IsNullOrEmpty(EventCloudId);

    [JsonIgnore]
    public bool IsAiMotionVideoCloudIdExist => !string.IsNullOrEmpty(AiMotionVideoCloudId);
    public int EventLocalId { get; set; }
    public string AiMotionVideoCloudId { get; set; }
    public int AiMotionVideoLocalId { get; set; }
    public int SortOrder { get; set; }

    public AiMotionVideoEventJunctionLocalEntity()
    {
    }

    /// <summary>
    /// Only cloud-side values are copied. EventLocalId and AiMotionVideoLocalId stay 0, and
    /// GeneratedTime is set to the current UTC time rather than taken from the DTO.
    /// </summary>
    public AiMotionVideoEventJunctionLocalEntity(AiMotionVideoEventJunctionDto dtoModel)
    {
        CloudId = dtoModel.CloudId;
        AiMotionVideoCloudId = dtoModel.AiMotionVideoCloudId;
        SortOrder = dtoModel.SortOrder;
        EventCloudId = dtoModel.EventCloudId;
        GeneratedTime = DateTime.UtcNow;
        Name = dtoModel.Name;
    }

    public event EventHandler<AiMotionVideoEventJunctionLocalEntity> AiMotionVideoSyncCompleted;
    public event EventHandler<AiMotionVideoEventJunctionLocalEntity> EventSyncCompleted;

    /// <summary>
    /// Subscribes to the video's SyncStatusUpdated. Each call adds one more subscription and none
    /// is ever removed, so two calls make a single status update set the id and raise
    /// AiMotionVideoSyncCompleted twice.
    /// </summary>
    public void AttachAiMotionVideoSyncHandler(AiMotionVideoLocalEntity effect)
    {
        EventHandler handler = null;
        handler = (sender, e) =>
        {
            // The update is ignored unless the sender is an AiMotionVideoLocalEntity and the
            // attached video already reports a cloud object. Without that check, an unsynced id
            // could be copied in.
            if (sender is AiMotionVideoLocalEntity source && effect.IsCloudObjectExist)
            {
                AiMotionVideoCloudId = source.CloudId;
                AiMotionVideoSyncCompleted?.Invoke(this, this);
            }
        };
        effect.SyncStatusUpdated += handler;
    }

    public void AttachEventSyncHandler(EventLocalEntity eventLocalEntity)
    {
        EventHandler handler = null;
        handler = (sender, e) =>
        {
            // Same rule as the video handler: only an EventLocalEntity sender whose attached event
            // has a cloud object updates EventCloudId.
            if (sender is EventLocalEntity source && eventLocalEntity.IsCloudObjectExist)
            {
                EventCloudId = source.CloudId;
                EventSyncCompleted?.Invoke(this, this);
            }
        };
        eventLocalEntity.SyncStatusUpdated += handler;
    }

    /// <summary>
    /// GeneratedTime is sent as the DTO's AddedTime. Local ids are not part of the DTO.
    /// </summary>
    public override AiMotionVideoEventJunctionDto GetDtoModel()
    {
        return new AiMotionVideoEventJunctionDto
        {
            CloudId = CloudId,
            AiMotionVideoCloudId = AiMotionVideoCloudId,
            SortOrder = SortOrder,
            EventCloudId = EventCloudId,
            AddedTime = GeneratedTime,
            Name = Name
        };
    }

    /// <summary>
    /// Only sort order, name and the two cloud ids are taken from the server. CloudId, local ids
    /// and GeneratedTime keep their local values.
    /// </summary>
    public override void UpdateCurrentParameters(AiMotionVideoEventJunctionDto dtoModel)
    {
        SortOrder = dtoModel.SortOrder;
        Name = dtoModel.Name;
        AiMotionVideoCloudId = dtoModel.AiMotionVideoCloudId;
        EventCloudId = dtoModel.EventCloudId;
    }
}
