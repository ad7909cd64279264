namespace GalriVio.Client.InAppLibrary.UI.MAUI.Helpers;

using GalriVio.Client.InAppLibrary.UI.MAUI.Interfaces;
using System.Threading.Tasks;

/// <summary>
/// Static helper to access the full-screen service from anywhere
/// (ViewModels, Blazor pages, other services).
/// </summary>
public static class FullScreenHelper
{
    /// <summary>
    /// The service is cached after the first successful lookup. While Application.Current or its
    /// handler is missing, each call looks it up again, and every member falls back to false or a
    /// completed task.
    /// </summary>
    private static IFullScreenService? _service;

    /// <summary>
    /// The platform-specific IFullScreenService implementation.
    /// </summary>
    private static IFullScreenService? Service =>
        _service ?? (_service = Microsoft.Maui.Controls.Application.Current?.Handler
            ?.MauiContext?.Services?.GetService(typeof(IFullScreenService)) as IFullScreenService);

    /// <summary>
    /// Whether the app is currently in full-screen kiosk mode.
    /// </summary>
    public static bool IsFullScreen => Service?.IsFullScreen ?? false;

    /// <summary>
    /// Whether system bars are currently hidden (e.g., Android immersive sticky).
    /// </summary>
    public static bool AreSystemBarsHidden => Service?.AreSystemBarsHidden ?? false;

    /// <summary>
    /// Initializes the full-screen service. Call once at startup.
    /// </summary>
    public static Task InitializeAsync() => Service?.InitializeAsync() ?? Task.CompletedTask;

    /// <summary>
    /// Enters kiosk full-screen mode: hides status/nav/taskbar and window decorations.
    /// </summary>
    /// <param name="applyDelayMs">Delay before applying in ms (helps platform layout settle).</param>
    public static Task EnterFullScreenAsync(int applyDelayMs = 0)
        => Service?.EnterFullScreenAsync(applyDelayMs) ?? Task.CompletedTask;

    /// <summary>
    /// Exits kiosk full-screen mode: restores all system bars and window decorations.
    /// </summary>
    public static Task ExitFullScreenAsync() => Service?.ExitFullScreenAsync() ?? Task.CompletedTask;

    /// <summary>
    /// Forces a layout refresh after full-screen changes.
    /// </summary>
    public static Task ForceRefreshLayoutAsync() => Service?.ForceRefreshLayoutAsync() ?? Task.CompletedTask;
}
