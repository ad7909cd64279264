using Microsoft.Maui;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Interfaces;

/// <summary>
/// Warms up pages before they are first shown.
/// </summary>
public interface IPagePreloader
{
    Task WarmupAsync(IMauiContext ctx, CancellationToken ct = default);
}
