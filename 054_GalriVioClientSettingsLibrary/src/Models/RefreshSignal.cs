using GalriVio.Client.SettingsLibrary.Interfaces;

namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// The IRefreshSignal that owners (e.g. the overlay state) hold: Raise fires Refreshed once.
/// </summary>
public sealed class RefreshSignal : IRefreshSignal
{
    public event EventHandler? Refreshed;

    public void Raise() => Refreshed?.Invoke(this, EventArgs.Empty);
}
