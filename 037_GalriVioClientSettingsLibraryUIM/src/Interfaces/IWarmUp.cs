namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Interfaces;

/// <summary>
/// A page that does work ahead of its first display when the page preloader warms it up.
/// </summary>
public interface IWarmUp
{
    Task WarmUpAsync(CancellationToken ct = default);
}
