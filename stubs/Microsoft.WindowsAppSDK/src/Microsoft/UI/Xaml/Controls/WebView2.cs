// Stands in for Microsoft.UI.Xaml.Controls.WebView2 of WinUI 3: the control that hosts a CoreWebView2.
// Bringing up the core is handed on to the served Microsoft.Web.WebView2 package, which looks for the
// WebView2 runtime (none is installed on this machine, so it throws). Where a runtime is found, the
// stand-in host still has no native window to host the core in, so it fails with that reason. Either
// way CoreWebView2 stays null and CoreWebView2Initialized reports the exception.
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.Web.WebView2.Core;
using Windows.Foundation;

namespace Microsoft.UI.Xaml.Controls;

public class WebView2 : Control
{
    private Task? _ensure;
    private bool _closed;

    public CoreWebView2? CoreWebView2 { get; private set; }

    public event TypedEventHandler<WebView2, CoreWebView2InitializedEventArgs>? CoreWebView2Initialized;

    /// <summary>Brings up the core once; later calls share the first attempt.</summary>
    public IAsyncAction EnsureCoreWebView2Async()
    {
        var ensure = _ensure ??= EnsureCoreAsync();
        return AsyncInfo.Run(_ => ensure);
    }

    public void Close()
    {
        _closed = true;
        CoreWebView2 = null;
    }

    private async Task EnsureCoreAsync()
    {
        try
        {
            if (_closed) throw new ObjectDisposedException(nameof(WebView2));
            await CoreWebView2Environment.CreateAsync();
            throw new PlatformNotSupportedException("The stand-in WinUI host has no native window to host a CoreWebView2 in.");
        }
        catch (Exception ex)
        {
            CoreWebView2Initialized?.Invoke(this, new CoreWebView2InitializedEventArgs(ex));
            throw;
        }
    }
}
