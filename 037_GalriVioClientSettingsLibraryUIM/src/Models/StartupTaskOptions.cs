namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Models;

/// <summary>
/// Identifies the Windows startup task that launches the app at sign-in.
/// </summary>
public sealed class StartupTaskOptions
{
    /// <summary>Windows Startup Task ID.  Must match Package.appxmanifest.</summary>
    public const string DefaultWindowsTaskId = "GalriVioPhotoBoothStartup";

    public string WindowsTaskId { get; set; } = DefaultWindowsTaskId;
}
