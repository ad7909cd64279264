namespace GalriVio.UserDataLibrary.Core.Models.Event;

/// <summary>
/// Why the server refused one setting entry.
/// </summary>
public class SettingProblem
{
    public string Key { get; set; }

    public string Message { get; set; }
}
