using GalriVio.UserDataLibrary.Core.Enums;

namespace GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

/// <summary>
/// A file setting: which local file, and which cloud file, the setting key points to.
/// </summary>
public class FileSettingEntry
{
    public string Key { get; set; }

    public bool IsToggled { get; set; }

    public FileType Type { get; set; }

    // -1 when no local file is linked.
    public int LocalId { get; set; }

    public string? CloudId { get; set; }
}
