/*
 * Reads the guest zoom percentage from settings and falls back to 100 for a missing, non-numeric
 * or out-of-range value.
 */
namespace GalriVio.Client.InAppLibrary.UI.MAUI.Services;

using GalriVio.Client.SettingsLibrary.Interfaces;

/// <summary>
/// Guest screen zoom percentage (<c>GuestScreenZoomPercent</c>), 50–300, default 100.
/// </summary>
public sealed class GuestScreenZoom
{
    private readonly ISettingsService _settings;

    public GuestScreenZoom(ISettingsService settings)
    {
        _settings = settings;
    }

    public int CurrentPercent()
    {
        // For example, "150" gives 150, while "40" or "abc" gives 100.
        if (int.TryParse(_settings.GetValue<string>("GuestScreenZoomPercent"), out var p) && p is >= 50 and <= 300)
            return p;
        return 100;
    }
}
