/*
 * Gives keyboard focus to the native WebView2 behind the Blazor view. The work is posted to the
 * main thread, the first window's page is searched for its last BlazorWebView, and that view's
 * platform view is focused programmatically if it is a WebView2. Failures inside the posted work
 * are logged, and failures while posting are swallowed.
 */
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.UI.Xaml.Controls;
using System.Diagnostics;
using System.Linq;

namespace GalriVio.Client.LeadCaptureBadgeLibrary.UI.MAUI.Services;

/// <summary>
/// Blazor web gorunumunun native WebView2 denetimine klavye odagi verir.
/// </summary>
internal static class HostWebViewFocus
{
    public static void TryFocus()
    {
        try
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // Ilk pencerenin sayfasindaki son BlazorWebView odaklanir.
                    var whichPage = Application.Current?.Windows.FirstOrDefault()?.Page as VisualElement;
                    // Returns quietly when no application, window or page exists yet.
                    if (whichPage is null) return;

                    var whichWebView = whichPage.GetVisualTreeDescendants()
                        .OfType<Microsoft.AspNetCore.Components.WebView.Maui.BlazorWebView>().LastOrDefault();
                    // Any other platform view, or no handler, skips the focus.
                    if (whichWebView?.Handler?.PlatformView is not WebView2 nativeWebView) return;

                    // The returned flag tells whether focus was accepted and is only logged.
                    var accepted = nativeWebView.Focus(Microsoft.UI.Xaml.FocusState.Programmatic);
                    Trace.WriteLine($"[LEADBADGE] web gorunumu klavye odagi={accepted}");
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"[LEADBADGE] web gorunumu odaklanamadi: {ex.GetType().Name}");
                }
            });
        }
        catch
        {
            // Focus isteginin yan etkisi asla uygulamayi cokertmeyecek.
        }
    }
}
