using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Components;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Maui.Controls;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor;

/// <summary>
/// The standalone booth screen, without the MAUI Shell: a page whose BlazorWebView shows the
/// capture flow (<see cref="CaptureFlowHost"/>, driven by the flow navigator's current step) and
/// the GoPro download recovery dialog.
/// </summary>
public class KioskPage : ContentPage
{
    public KioskPage()
    {
        NavigationPage.SetHasNavigationBar(this, false);

        var webView = new BlazorWebView { HostPage = "wwwroot/index.html" };
        webView.RootComponents.Add(new RootComponent { Selector = "#app", ComponentType = typeof(CaptureFlowHost) });
        // The GoPro download recovery dialog, over any step.
        webView.RootComponents.Add(new RootComponent { Selector = "body::after", ComponentType = typeof(Components.GoProDiagnosticDialog) });
        Content = webView;
    }
}
