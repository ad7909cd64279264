// Stands in for the internal BlazorWebViewDeveloperTools of the MAUI Blazor package: whether the app asked for the
// web view's developer tools (AddBlazorWebViewDeveloperTools).
namespace Microsoft.AspNetCore.Components.WebView.Maui;

internal sealed class BlazorWebViewDeveloperTools
{
    public bool Enabled { get; init; }
}
