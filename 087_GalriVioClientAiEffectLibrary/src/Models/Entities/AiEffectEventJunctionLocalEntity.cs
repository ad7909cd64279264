using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Models;

namespace GalriVio.Client.AiEffectLibrary.Models.Entities;

/// <summary>
/// Links one effect to one event with a sort order. It carries both local and cloud ids, so the
/// link can exist before either side has a cloud id.
/// </summary>
public class AiEffectEventJunctionLocalEntity :
    CloudSyncableVersionControlObject<AiEffectEventJunctionDto>, IDbEntityObject
{
    public AiEffectEventJunctionLocalEntity() { }

    public AiEffectEventJunctionLocalEntity(AiEffectEventJunctionDto dtoModel)
    {
        CloudId = dtoModel.CloudId;
        EffectCloudId = dtoModel.EffectCloudId;
        SortOrder = dtoModel.SortOrder;
        EventCloudId = dtoModel.EventCloudId;
        // GeneratedTime is the local creation time, not a value from the DTO. GetDtoModel later
        // sends it as AddedTime.
        GeneratedTime = DateTime.UtcNow;
        Name = dtoModel.Name;
    }

    public string Name { get; set; }

    /// <summary>Used for queue sync.</summary>
    public string EventCloudId { get; set; }

    /// <summary>Returns if the cloud ID exists in the server.</summary>
    public bool IsEventCloudIdExist => !string.IsNullOrEmpty(EventCloudId);

    /// <summary>Used for queue sync.</summary>
    public bool IsEffectCloudIdExist => !string.IsNullOrEmpty(EffectCloudId);

    // ---- LOCAL reference support ----

    public int EventLocalId { get; set; }

    /// <summary>Used for queue sync.</summary>
    public string EffectCloudId { get; set; }

    public int EffectLocalId { get; set; }

    public int SortOrder { get; set; }

    /// <summary>Fired when effect CloudSync completes and EffectCloudId is set.</summary>
    public event EventHandler<AiEffectEventJunctionLocalEntity> EffectSyncCompleted;

    /// <summary>Fired when event CloudSync completes and EventCloudId is set.</summary>
    public event EventHandler<AiEffectEventJunctionLocalEntity> EventSyncCompleted;

    /// <summary>Call this on the session path where effect is available.</summary>
    public void AttachEffectSyncHandler(AiEffectLocalEntity effect)
    {
        // The cloud id is copied only once the effect reports a cloud object; earlier status
        // updates are ignored. Each call adds another subscription, so attaching twice raises
        // EffectSyncCompleted twice per update.
        effect.SyncStatusUpdated += (sender, e) =>
        {
            if (sender is AiEffectLocalEntity syncedEffect && effect.IsCloudObjectExist)
            {
                EffectCloudId = syncedEffect.CloudId;
                EffectSyncCompleted?.Invoke(this, this);
            }
        };
    }

    /// <summary>Call this on the session path where event is available.</summary>
    public void AttachEventSyncHandler(EventLocalEntity eventLocalEntity)
    {
        // Same rule as for the effect: the cloud id is taken only after the event exists in the
        // cloud, and each call adds one more subscription.
        eventLocalEntity.SyncStatusUpdated += (sender, e) =>
        {
            if (sender is EventLocalEntity syncedEvent && eventLocalEntity.IsCloudObjectExist)
            {
                EventCloudId = syncedEvent.CloudId;
                EventSyncCompleted?.Invoke(this, this);
            }
        };
    }

    public override AiEffectEventJunctionDto GetDtoModel()
    {
        return new AiEffectEventJunctionDto
        {
            CloudId = CloudId,
            EffectCloudId = EffectCloudId,
            SortOrder = SortOrder,
            EventCloudId = EventCloudId,
            AddedTime = GeneratedTime,
            Name = Name,
        };
    }

    /// <summary>
    /// Only server-owned fields are overwritten; local ids and GeneratedTime are kept.
    /// </summary>
    public override void UpdateCurrentParameters(AiEffectEventJunctionDto dtoModel)
    {
        SortOrder = dtoModel.SortOrder;
        Name = dtoModel.Name;
        EventCloudId = dtoModel.EventCloudId;
        EffectCloudId = dtoModel.EffectCloudId;
    }
}
