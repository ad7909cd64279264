/*
 * Lets callers await an element's first real layout. A completion source is completed by whichever
 * of Loaded, HandlerChanged or SizeChanged first finds a handler, a window and a positive width
 * and height, or else by a timeout.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Extensions;

/// <summary>
/// VisualElement yardimci metotlari.
/// </summary>
public static class VisualElementExtensions
{
    /// <summary>
    /// Eleman handler, pencere ve pozitif boyut kazanana ya da zaman asimi dolana kadar bekler.
    /// </summary>
    public static async Task WaitForFirstRenderAsync(
        this VisualElement? element, int timeoutMs = 4000)
    {
        // A null element returns at once, with no waiting.
        if (element is null) return;

        var tcs = new TaskCompletionSource();

        void TryComplete()
        {
            if (element.Handler != null && element.Window != null
                && element.Width > 0 && element.Height > 0)
                tcs.TrySetResult();
        }

        void OnLoaded(object? sender, EventArgs e) => TryComplete();
        void OnHandlerChanged(object? sender, EventArgs e) => TryComplete();
        void OnSizeChanged(object? sender, EventArgs e) => TryComplete();

        // The handlers are attached before the direct check below, so a change that happens
        // between that check and subscribing cannot be missed.
        element.Loaded += OnLoaded;
        element.HandlerChanged += OnHandlerChanged;
        element.SizeChanged += OnSizeChanged;

        // Eleman zaten hazir olabilir
        TryComplete();

        // The timeout completes the same task without an error, so continuing past the await does
        // not prove the element is ready; with the default, the wait for readiness lasts at most
        // 4000 ms.
        var cts = new CancellationTokenSource(timeoutMs);
        try
        {
            using (cts.Token.Register(() => tcs.TrySetResult()))
                await tcs.Task;

            element.Loaded -= OnLoaded;
            element.HandlerChanged -= OnHandlerChanged;
            element.SizeChanged -= OnSizeChanged;

            // After the wait, one empty dispatch plus a yield lets UI-thread work already queued
            // run before the caller continues.
            if (element.Dispatcher != null)
                await element.Dispatcher.DispatchAsync(() => { });

            await Task.Yield();
        }
        finally
        {
            cts.Dispose();
        }
    }
}
