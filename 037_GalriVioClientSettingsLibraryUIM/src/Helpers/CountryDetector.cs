/*
 * Reads an upper-case two-letter region code from OS settings, trying the current region first and
 * then the UI culture's name, and returns null if both fail.
 */
using System.Globalization;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Helpers;

public static class CountryDetector
{
    public static string? FromOsRegion()
    {
        try
        {
            var region = RegionInfo.CurrentRegion;
            return region?.TwoLetterISORegionName?.ToUpperInvariant();
        }
        catch
        {
            // Reached only when the first lookup throws; an empty culture name or a second
            // exception falls through to null.
            try
            {
                var culture = CultureInfo.CurrentUICulture;
                if (!string.IsNullOrEmpty(culture.Name))
                {
                    var r = new RegionInfo(culture.Name);
                    return r.TwoLetterISORegionName.ToUpperInvariant();
                }
            }
            catch
            {
            }
        }

        return null;
    }

    public static Task<string?> DetectAsync(CancellationToken ct = default)
    {
        // Completes synchronously, and replaces a null result with "TR".
        return Task.FromResult(FromOsRegion() ?? "TR");
    }
}
