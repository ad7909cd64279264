using GalriVio.Client.SettingsLibrary.Enums;

namespace GalriVio.Client.SettingsLibrary.Interfaces;

/// <summary>
/// MarkedNoRestart means the flag is saved, but the wipe waits until the app is restarted some
/// other way.
/// </summary>
public interface ILocalDataWipeService
{
    /// <summary>True on platforms that can both save a wipe flag and restart in-place (e.g. Android).</summary>
    bool IsSupported { get; }

    /// <summary>
    /// Saves a wipe-on-restart flag and then, if the platform supports it, restarts the host so the wipe can run on next launch.
    /// </summary>
    Task<LocalDataWipeRequestResult> RequestWipeAndRestartAsync();
}
