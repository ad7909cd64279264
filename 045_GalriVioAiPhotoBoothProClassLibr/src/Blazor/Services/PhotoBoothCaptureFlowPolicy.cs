/*
 * Supplies the capture flow's and sharing's routing and mode decisions from the booth settings. It
 * picks the home route from the sharing-station flag and the stored booth mode, exposes kiosk and
 * printer defaults, and reports when the settings shell is on screen.
 */
using GalriVio.AiPhotoBoothProClassLibrary.Settings;
using GalriVio.Client.InAppLibrary.Interfaces;
using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Pages;
using Microsoft.Maui.Controls;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor.Services;

public sealed class PhotoBoothCaptureFlowPolicy : ICaptureFlowPolicy, ISharingPolicy
{
    private readonly PhotoBoothSettings _settings;
    private readonly ISettingsService _settingsService;

    public PhotoBoothCaptureFlowPolicy(PhotoBoothSettings settings, ISettingsService settingsService)
    {
        _settings = settings;
        _settingsService = settingsService;
    }

    /// <summary>
    /// A missing or null BoothMode setting compares unequal, so it is not treated as Glambot.
    /// </summary>
    public static bool IsGlambotMode(ISettingsService settingsService)
        => settingsService.GetValue<BoothMode?>("BoothMode") == BoothMode.Glambot;

    public string GetHomeRoute()
    {
        // Sharing-station mode takes priority: it routes to the gallery even when Glambot is
        // configured.
        if (_settings.SharingStationMode) return "gallery";
        if (IsGlambotMode(_settingsService)) return "welcomescreen.glambot";
        return "welcomescreen";
    }

    public string GetFallbackRoute() => "sharing";

    public bool IsKioskStationMode => _settings.SharingStationMode;
    public bool PrinterEnabledByDefault => _settings.PrinterEnabledCreationDefault;

    /// <summary>
    /// True only when the first window's page is the SettingsShell. With no current application or
    /// no windows it returns false.
    /// </summary>
    public bool ShouldSuppressEvaluation()
    {
        var windows = Application.Current?.Windows;
        if (windows == null || windows.Count == 0) return false;
        return windows[0].Page is SettingsShell;
    }
}
