using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Maui.Controls;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Pages;

/// <summary>
/// The operator's settings screen: a page whose BlazorWebView shows the settings app
/// (<see cref="Blazor.App"/>, routed inside SettingsLayout).
/// </summary>
public class SettingsShell : ContentPage
{
    public SettingsShell()
    {
        NavigationPage.SetHasNavigationBar(this, false);

        var webView = new BlazorWebView { HostPage = "wwwroot/index.html" };
        webView.RootComponents.Add(new RootComponent { Selector = "#app", ComponentType = typeof(Blazor.App) });
        Content = webView;
        // The settings app's load handler runs on every load of this page.
        Loaded += (sender, e) => ServiceHelper.GetService<SettingsPageViewModel>()?.OnPageLoaded(sender!, e);
    }

    /// <summary>Raised each time the settings page is about to be shown.</summary>
    public event Action? OnPageShowing;

    protected override void OnAppearing()
    {
        OnPageShowing?.Invoke();
        base.OnAppearing();
    }
}
