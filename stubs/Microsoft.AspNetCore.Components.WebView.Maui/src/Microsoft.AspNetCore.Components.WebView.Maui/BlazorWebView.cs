// Stands in for Microsoft.AspNetCore.Components.WebView.Maui.BlazorWebView of the MAUI Blazor package: the MAUI
// view that shows Blazor root components in a web page. Its handler (BlazorWebViewHandler) hands the work to a
// WebViewManager of the served Microsoft.AspNetCore.Components.WebView package.
using System.Collections.ObjectModel;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.Controls;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

public class BlazorWebView : View
{
    public static readonly BindableProperty HostPageProperty =
        BindableProperty.Create(nameof(HostPage), typeof(string), typeof(BlazorWebView));

    public static readonly BindableProperty StartPathProperty =
        BindableProperty.Create(nameof(StartPath), typeof(string), typeof(BlazorWebView), "/");

    /// <summary>Path of the host page (for example "wwwroot/index.html"), relative to the app's folder.</summary>
    public string? HostPage
    {
        get => (string?)GetValue(HostPageProperty);
        set => SetValue(HostPageProperty, value);
    }

    /// <summary>Path the web view first navigates to, relative to the app's base address.</summary>
    public string StartPath
    {
        get => (string)GetValue(StartPathProperty);
        set => SetValue(StartPathProperty, value);
    }

    /// <summary>The components shown in the page, each at its CSS selector.</summary>
    public ObservableCollection<RootComponent> RootComponents { get; } = new();

    /// <summary>Raised before the WebViewManager is made.</summary>
    public event EventHandler<BlazorWebViewInitializingEventArgs>? BlazorWebViewInitializing;

    /// <summary>Raised once the WebViewManager is made, before the root components are added.</summary>
    public event EventHandler<BlazorWebViewInitializedEventArgs>? BlazorWebViewInitialized;

    /// <summary>Components registered for JavaScript; handed to the WebViewManager.</summary>
    internal JSComponentConfigurationStore JSComponents { get; } = new();

    internal void OnBlazorWebViewInitializing(BlazorWebViewInitializingEventArgs e) =>
        BlazorWebViewInitializing?.Invoke(this, e);

    internal void OnBlazorWebViewInitialized(BlazorWebViewInitializedEventArgs e) =>
        BlazorWebViewInitialized?.Invoke(this, e);
}
