namespace GalriVio.UserDataLibrary.Core.Models.Event;

/// <summary>
/// One stored setting. Value is the serialized value and Type the full name of its type.
/// </summary>
public class SettingEntry
{
    public string Key { get; set; }

    public string? Value { get; set; }

    public string? Type { get; set; }
}
