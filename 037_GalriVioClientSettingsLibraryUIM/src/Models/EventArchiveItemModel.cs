using GalriVio.Client.SettingsLibrary.Models.Entities;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Models;

/// <summary>
/// A row of the events page: the event's name, description and counts, copied from the stored
/// event when the row is made.
/// </summary>
public class EventArchiveItemModel(EventLocalEntity entity)
{
    public int LocalId { get; } = entity.LocalId;
    public string? CloudId { get; } = entity.CloudId;
    public string? EventName { get; } = entity.EventName;

    /// <summary>The event's motto.</summary>
    public string? Description { get; } = entity.EventMotto;

    public int MediaCount { get; } = entity.MediaCount;
    public int ShareCount { get; } = entity.ShareCount;
    public int PrintCount { get; } = entity.PrintCount;
    public int AiCreditsSpentCount { get; } = entity.AiCreditsSpentCount;

    /// <summary>When the event was created.</summary>
    public DateTime GeneratedTime { get; } = entity.GeneratedTime;

    /// <summary>When the event was last chosen as the current event; null if never.</summary>
    public DateTime? LastSelectedAtUtc { get; } = entity.LastSelectedAtUtc;
}
