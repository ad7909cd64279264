#nullable enable
using Microsoft.Maui.Devices;

namespace GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers;

/// <summary>
/// Default img/sample-* values for the booth background (falls back to Landscape on failure).
/// </summary>
public static class BoothBackgroundDefaults
{
    public const string Landscape = "img/sample-landscape.jpg";
    public const string Portrait = "img/sample-portrait.jpg";

    /// <summary>Portrait when height >= width; Landscape if display read fails.</summary>
    public static string Sample
    {
        get
        {
            // Any exception while reading the display yields Landscape, so this getter never
            // throws.
            try
            {
                var d = DeviceDisplay.Current.MainDisplayInfo;
                // Equal sides count as portrait, so a 1080×1080 display gives Portrait.
                return d.Height >= d.Width ? Portrait : Landscape;
            }
            catch
            {
                return Landscape;
            }
        }
    }
}
