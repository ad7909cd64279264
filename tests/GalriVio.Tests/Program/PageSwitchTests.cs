using System.Net.WebSockets;
using System.Text;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Pages;
using GalriVio.LicensingLibrary.Core;
using GalriVio.PhotoBoothPro.WinUI;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;

namespace GalriVio.Tests.Program;

[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class PageSwitchTests
{
    /// <summary>
    /// The web views joined as the start class joins them: the booth and the settings replace each other again and
    /// again while a component of the leaving page still has work on the UI thread (its manager's dispatcher) in its
    /// disposal; each switch completes and the UI thread stays free.
    /// </summary>
    [Fact]
    public async Task The_booth_and_the_settings_replace_each_other_while_a_leaving_component_has_work_on_the_dispatcher()
    {
        var sp = await Operator.Offline().StartBoothAsync(LicenseFeatureKeys.Webcam);
        var window = Application.Current!.Windows[0];
        ProgramServices.OnUiThread(() => { App.ConnectWebViews(window, window.Handler!.MauiContext!); return 0; });
        var navigation = sp.GetRequiredService<ISecureNavigationService>();

        for (int turn = 0; turn < 4; turn++)
        {
            using (await AttachWithDisposerAsync(window.Page!))
                await WithinSecondsAsync(() => Operator.StartRunModeAsync(sp, "RunAsPhotoBooth"));
            await Operator.Until(() => window.Page is KioskPage, 15, $"the booth, turn {turn}");
            using (await AttachWithDisposerAsync(window.Page!))
                await WithinSecondsAsync(() => ProgramServices.OnUiThread(navigation.NavigateToSettingsAsync));
            await Operator.Until(() => window.Page is SettingsShell, 15, $"the settings, turn {turn}");
        }
        await WithinSecondsAsync(() => ProgramServices.OnUiThread(() => Task.CompletedTask));
        await Operator.Until(() => DispatchesOnDispose.Disposed > 0, 15, "the leaving pages' components to be disposed");
    }

    private static Task WithinSecondsAsync(Func<Task> work) => Task.Run(work).WaitAsync(TimeSpan.FromSeconds(15));

    /// <summary>Adds a component that dispatches in its disposal to the page's web view, and attaches a page to it as
    /// blazor.webview.js does, so that the component is made.</summary>
    private static async Task<ClientWebSocket> AttachWithDisposerAsync(Page page)
    {
        int made = DispatchesOnDispose.Made;
        var manager = ProgramServices.OnUiThread(() =>
        {
            var webView = ((IVisualTreeElement)page).GetVisualTreeDescendants().OfType<BlazorWebView>().Single();
            webView.RootComponents.Add(new RootComponent { Selector = "#disposer-" + made, ComponentType = typeof(DispatchesOnDispose) });
            return ((BlazorWebViewHandler)webView.Handler!).WebViewManager!;
        });
        string address = manager.AppBaseUri.ToString();
        var socket = new ClientWebSocket();
        await socket.ConnectAsync(new Uri(address.Replace("http://", "ws://") + "_framework/stand-in-webview"), CancellationToken.None);
        await socket.SendAsync(Encoding.UTF8.GetBytes($"__bwv:[\"AttachPage\",\"{address}\",\"{address}\"]"), WebSocketMessageType.Text, true, CancellationToken.None);
        _ = Task.Run(async () =>
        {
            var buffer = new byte[1 << 16];
            try { while (socket.State == WebSocketState.Open) await socket.ReceiveAsync(buffer, CancellationToken.None); }
            catch (Exception e) when (e is WebSocketException or ObjectDisposedException) { }
        });
        await Operator.Until(() => DispatchesOnDispose.Made > made, 30, "the component to be made");
        return socket;
    }

    private sealed class DispatchesOnDispose : ComponentBase, IAsyncDisposable
    {
        public static int Made, Disposed;

        protected override void OnInitialized() => Interlocked.Increment(ref Made);

        public async ValueTask DisposeAsync()
        {
            await Application.Current!.Dispatcher.DispatchAsync(() => { });
            Interlocked.Increment(ref Disposed);
        }
    }
}
