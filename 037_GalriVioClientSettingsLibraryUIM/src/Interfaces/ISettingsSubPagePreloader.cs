using Microsoft.Maui;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Interfaces;

/// <summary>
/// Warms up the settings sub pages before they are first shown.
/// </summary>
public interface ISettingsSubPagePreloader
{
    Task WarmupAsync(IMauiContext ctx, CancellationToken ct = default);
}
