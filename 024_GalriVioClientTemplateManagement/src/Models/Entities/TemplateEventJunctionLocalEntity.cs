/*
 * Links one template to one event by holding both sides' cloud IDs and local IDs, plus a name and
 * a sort order, and converts to and from TemplateEventJunctionDto for cloud sync. The attach
 * methods subscribe to a template's or an event's SyncStatusUpdated. Once that side has a cloud
 * object, its CloudId is copied into this junction, and TemplateSyncCompleted or
 * EventSyncCompleted is raised with the junction as both sender and argument.
 */
using System.Text.Json.Serialization;
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;
using GalriVio.TemplateManagementLibrary.Core.Models.Dto;
using SettingsEntities = GalriVio.Client.SettingsLibrary.Models.Entities;

namespace GalriVio.Client.TemplateManagementLibrary.Models.Entities;

public class TemplateEventJunctionLocalEntity : CloudSyncableVersionControlObject<TemplateEventJunctionDto>
    , IDbEntityObject
{
    public string Name { get; set; }
    // Cloud ID references for remote linking
    public string? EventCloudId { get; set; }

    /// <summary>
    /// Returns false for both null and empty strings, so an empty cloud ID counts as not yet
    /// linked.
    /// </summary>
    [JsonIgnore]
    public bool IsEventCloudIdExist => !string.IsNullOrEmpty(EventCloudId);
    [JsonIgnore]

    public bool IsTemplateCloudIdExist => !string.IsNullOrEmpty(TemplateCloudId);

    // Local reference for internal sync and lookup
    public int EventLocalId { get; set; }

    public string? TemplateCloudId { get; set; }

    public int TemplateLocalId { get; set; }

    public int SortOrder { get; set; }

    #region
    public event EventHandler<TemplateEventJunctionLocalEntity>? TemplateSyncCompleted;
    public event EventHandler<TemplateEventJunctionLocalEntity>? EventSyncCompleted;

    /// <summary>
    /// Subscribes to template's sync event.
    /// EventHandler(template, this) => update templateCloudId and notify Junction saved event.
    /// </summary>
    public void AttachTemplateSyncHandler(TemplateLocalEntity template)
    {
        // The variable is declared before it is assigned so the lambda can refer to it. The
        // handler stays subscribed after it first runs, so every later sync status update on a
        // template with a cloud object copies the CloudId and raises TemplateSyncCompleted again.
        EventHandler handler = null!;
        handler = (sender, e) =>
        {
            if (sender is TemplateLocalEntity check && template.IsCloudObjectExist)
            {
                TemplateCloudId = check.CloudId;
                TemplateSyncCompleted?.Invoke(this, this);
            }
        };
        template.SyncStatusUpdated += handler;
    }
    /// <summary>
    /// Subscribes to event's sync event.
    /// EventHandler(eventLocalEntity, this) => update eventCloudId and notify Junction saved event.
    /// </summary>
    public void AttachEventSyncHandler(SettingsEntities.EventLocalEntity eventLocalEntity)
    {
        EventHandler handler = null!;
        handler = (sender, e) =>
        {
            if (sender is SettingsEntities.EventLocalEntity check && eventLocalEntity.IsCloudObjectExist)
            {
                EventCloudId = check.CloudId;
                EventSyncCompleted?.Invoke(this, this);
            }
        };
        eventLocalEntity.SyncStatusUpdated += handler;
    }
    #endregion
    public override TemplateEventJunctionDto GetDtoModel()
    {
        // AddedTime is stamped with local DateTime.Now on every call rather than read from the
        // entity, and the local IDs are not carried in the DTO.
        TemplateEventJunctionDto templateEvent = new TemplateEventJunctionDto()
        {
            AddedTime = DateTime.Now,
            CloudId = CloudId,
            EventCloudId = EventCloudId,
            TemplateCloudId = TemplateCloudId,
            Name = Name,
            SortOrder = SortOrder

        };
        return templateEvent;
    }

    public override void UpdateCurrentParameters(TemplateEventJunctionDto dtoModel)
    {
        // Applies back the four fields the DTO carries; CloudId and both local IDs stay unchanged.
        EventCloudId = dtoModel.EventCloudId;
        TemplateCloudId = dtoModel.TemplateCloudId;
        Name = dtoModel.Name;
        SortOrder = dtoModel.SortOrder;
    }

}
