using Microsoft.JSInterop;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Services;

/// <summary>
/// Scripts are evaluated into the web view's page only once its document has loaded; a page that
/// is gone or not loaded makes the wait throw, so the caller attaches nothing.
/// </summary>
internal static class WebViewScripts
{
    private const int Attempts = 20;
    private const int DelayMs = 250;

    /// <summary>
    /// Waits (up to about 5 s) until the page's document is no longer loading.
    /// </summary>
    public static async Task EnsureAsync(IJSRuntime runtime)
    {
        for (int attempt = 1; ; attempt++)
        {
            string state = await runtime.InvokeAsync<string>("eval", "document.readyState").ConfigureAwait(false);
            if (state != "loading")
                return;
            if (attempt >= Attempts)
                throw new TimeoutException("web view document still loading");
            await Task.Delay(DelayMs).ConfigureAwait(false);
        }
    }
}
