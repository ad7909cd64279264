// Stands in for Microsoft.AspNetCore.Components.WebView.BlazorWebViewInitializingEventArgs of the MAUI Blazor
// package: raised before a BlazorWebView's web view manager is made. The package's Windows build carries WebView2
// environment options here; this host has no WebView2, so it carries nothing.
namespace Microsoft.AspNetCore.Components.WebView;

public class BlazorWebViewInitializingEventArgs : EventArgs
{
}
