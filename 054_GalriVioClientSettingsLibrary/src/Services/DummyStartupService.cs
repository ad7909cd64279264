/*
 * A no-op startup service that always reports run-on-startup as off and ignores any request to
 * change it.
 */
using GalriVio.Client.SettingsLibrary.Interfaces;

namespace GalriVio.Client.SettingsLibrary.Services;

public class DummyStartupService : IStartupService
{
    public bool IsRunOnStartupEnabled() => false;

    public void SetRunOnStartup(bool enabled)
    { }
}
