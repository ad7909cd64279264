/*
 * Reads and sets whether the application runs on system startup.
 */
namespace GalriVio.Client.SettingsLibrary.Interfaces;

public interface IStartupService
{
    bool IsRunOnStartupEnabled();
    void SetRunOnStartup(bool enabled);
}
