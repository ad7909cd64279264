namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// Name and motto of an event, given when it is created or edited.
/// </summary>
public class EventInfo
{
    public string EventName { get; set; }
    public string EventMotto { get; set; }
    public DateTime CreatedTime { get; set; }
    public DateTime LastActivityTime { get; set; }
}
