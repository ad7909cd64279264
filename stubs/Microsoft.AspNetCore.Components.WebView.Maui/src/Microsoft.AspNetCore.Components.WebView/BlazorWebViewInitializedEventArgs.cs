// Stands in for Microsoft.AspNetCore.Components.WebView.BlazorWebViewInitializedEventArgs of the MAUI Blazor
// package: raised once a BlazorWebView's web view manager is made. The package's Windows build carries the WinUI
// WebView2 here (WebView); this host has no native web view, so it carries nothing.
namespace Microsoft.AspNetCore.Components.WebView;

public class BlazorWebViewInitializedEventArgs : EventArgs
{
}
