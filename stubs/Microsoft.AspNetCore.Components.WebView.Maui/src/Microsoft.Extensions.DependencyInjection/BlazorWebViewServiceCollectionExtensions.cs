// Stands in for Microsoft.Extensions.DependencyInjection.BlazorWebViewServiceCollectionExtensions of the MAUI
// Blazor package: registers the Blazor web view services (from the served Microsoft.AspNetCore.Components.WebView
// package) and the BlazorWebView handler.
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Maui.Hosting;

namespace Microsoft.Extensions.DependencyInjection;

public static class BlazorWebViewServiceCollectionExtensions
{
    /// <summary>Registers the services a BlazorWebView needs and its handler.</summary>
    public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services)
    {
        services.AddBlazorWebView();
        services.TryAddSingleton(new BlazorWebViewDeveloperTools { Enabled = false });
        services.ConfigureMauiHandlers(handlers => handlers.TryAddHandler<BlazorWebView, BlazorWebViewHandler>());
        return services;
    }

    /// <summary>Records that the web view's developer tools are wanted (the last registration is the one read).</summary>
    public static IServiceCollection AddBlazorWebViewDeveloperTools(this IServiceCollection services) =>
        services.AddSingleton(new BlazorWebViewDeveloperTools { Enabled = true });
}
