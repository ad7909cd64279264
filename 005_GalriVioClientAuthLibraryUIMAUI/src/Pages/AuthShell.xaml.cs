/*
 * Hosts a Blazor root component in a MAUI page and picks, at construction, whether it renders the
 * login page or the forced-update page; window setup waits until the page has loaded.
 */
using GalriVio.Client.AppInformationLibrary.Services;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Pages;
using GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Pages;

/// <summary>
/// Giriş ekranını ya da zorunlu güncelleme ekranını BlazorWebView içinde gösteren sayfa.
/// </summary>
public partial class AuthShell : ContentPage
{
    /// <summary>
    /// Counts constructions across all instances; Interlocked keeps the count exact across threads.
    /// </summary>
    private static int _ctorCounter;

    public AuthShell() : this(forceUpdate: false) { }

    /// <param name="forceUpdate">true ise giriş yerine zorunlu güncelleme ekranı gösterilir.</param>
    public AuthShell(bool forceUpdate)
    {
        Interlocked.Increment(ref _ctorCounter);
        StartupTimer.Log($"AuthShell constructor basladi (forceUpdate={forceUpdate})");
        InitializeComponent();
        rootComponent.ComponentType = forceUpdate
            ? typeof(ForceUpdatePage)
            : typeof(GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Pages.LoginPage);
        // WindowHelper.Initialize runs on Loaded, once the page is attached, not in the
        // constructor.
        Loaded += OnPageLoaded;
        StartupTimer.Log("AuthShell constructor tamamlandi");
    }

    private void OnPageLoaded(object? sender, EventArgs e)
    {
        StartupTimer.Log("AuthShell OnPageLoaded");
        WindowHelper.Initialize();
    }
}
