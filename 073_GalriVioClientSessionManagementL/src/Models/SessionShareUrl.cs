namespace GalriVio.Client.SessionManagementLibrary.Data.Models;

/// <summary>
/// Process-wide base URL for session/event gallery share links.
/// </summary>
public static class SessionShareUrl
{
    /// <summary>
    /// Mutable static: assigning it changes the value for the whole process.
    /// </summary>
    public static string Current { get; set; } = "https://v3.photolinks.example/";
}
