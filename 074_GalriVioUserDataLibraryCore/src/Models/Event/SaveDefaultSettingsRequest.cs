namespace GalriVio.UserDataLibrary.Core.Models.Event;

/// <summary>
/// Replaces the whole list of event defaults. ExpectedVersion is the VersionNumber of the read the
/// list was built from.
/// </summary>
public class SaveDefaultSettingsRequest
{
    public string AppIdentifier { get; set; }

    public List<SettingEntry> Settings { get; set; }

    public long ExpectedVersion { get; set; }
}
