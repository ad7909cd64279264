using GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

/// <summary>
/// What a booth screen shows behind it.
/// <see cref="None"/> has no source; <see cref="Sample"/> is the default booth background sample.
/// </summary>
public readonly record struct ScreenBackground(string Src, bool IsVideo, string LocalPath, string Mime)
{
    /// <summary>
    /// An empty Src means no background, yet Mime is still image/jpeg.
    /// </summary>
    public static ScreenBackground None => new("", false, "", "image/jpeg");
    /// <summary>
    /// The sample is always an image with no local file.
    /// </summary>
    public static ScreenBackground Sample => new(global::GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers.BoothBackgroundDefaults.Sample, false, "", "image/jpeg");
}
