namespace GalriVio.UserDataLibrary.Core.Models.Event;

/// <summary>
/// Sets one account setting. A null Value clears it.
/// </summary>
public class SetAccountSettingRequest
{
    public string AppIdentifier { get; set; }

    public string Key { get; set; }

    public string? Value { get; set; }
}
