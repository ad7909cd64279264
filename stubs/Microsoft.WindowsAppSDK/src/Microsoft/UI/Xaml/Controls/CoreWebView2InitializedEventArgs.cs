// Stands in for Microsoft.UI.Xaml.Controls.CoreWebView2InitializedEventArgs of WinUI 3: how a WebView2's
// core came up, or the exception that kept it from coming up.
namespace Microsoft.UI.Xaml.Controls;

public sealed class CoreWebView2InitializedEventArgs
{
    internal CoreWebView2InitializedEventArgs(Exception? exception)
    {
        Exception = exception;
    }

    public Exception? Exception { get; }
}
