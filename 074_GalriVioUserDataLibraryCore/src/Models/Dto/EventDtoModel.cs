/*
 * Carries an event's data as plain properties next to its version number and update time, and
 * implements IVersionControlDtoModel. Nothing here checks or fills the values.
 */
using GalriVio.UserDataLibrary.Core.Interfaces;
using GalriVio.UserDataLibrary.Core.Models.Event;

namespace GalriVio.UserDataLibrary.Core.Models.Dto;

/// <summary>
/// An event as the server stores it, with its settings.
/// </summary>
public class EventDtoModel : IVersionControlDtoModel
{
    public string CloudId { get; set; }
    public long VersionNumber { get; set; }
    public DateTime UpdatedAtUtc { get; set; }
    public string UserId { get; set; }

    public string EventName { get; set; }
    public string EventMotto { get; set; }

    public DateTime GeneratedTime { get; set; }
    public DateTime LastActivityTime { get; set; }

    public int AiCreditsSpent { get; set; }

    /// <summary>
    /// Has no initializer, so it is null until set, not an empty list.
    /// </summary>
    public List<SettingEntry> Settings { get; set; }
}
