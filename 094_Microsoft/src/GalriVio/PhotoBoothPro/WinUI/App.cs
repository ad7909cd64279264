using System.Runtime.InteropServices;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Platform;

namespace GalriVio.PhotoBoothPro.WinUI;

/// <summary>
/// The Windows start of the program: takes the single-instance lock, runs the UI thread, builds the
/// MAUI app and makes its first window, its handler and its web views' handlers, and keeps running until the window is closed.
/// </summary>
public sealed class App : Microsoft.UI.Xaml.Application, IPlatformApplication
{
    private const string SingleInstanceLockName = @"Local\GalriVio.PhotoBoothPro.SingleInstance";

    private static Mutex? _singleInstanceLock;

    private IServiceProvider _services = null!;
    private IApplication _application = null!;

    IServiceProvider IPlatformApplication.Services => _services;

    IApplication IPlatformApplication.Application => _application;

    [STAThread]
    public static void Main()
    {
        // A second copy ends at once and leaves the running one alone.
        if (!ReacquireSingleInstanceLock())
            return;

        DispatcherProvider.SetCurrent(new WinUIDispatcherProvider());
        Start(_ => new App());
    }

    protected override void OnLaunched(Microsoft.UI.Xaml.LaunchActivatedEventArgs args)
    {
        Microsoft.Maui.Essentials.Windows.EssentialsPlatform.Install();
        var mauiApp = MauiProgram.CreateMauiApp();
        _services = mauiApp.Services;
        IPlatformApplication.Current = this;
        _application = _services.GetRequiredService<IApplication>();

        var platformWindow = new Microsoft.UI.Xaml.Window();
        var mauiContext = new MauiContext(_services);
        var window = _application.CreateWindow(new ActivationState(mauiContext));
        var windowHandler = new WinUIWindowHandler(platformWindow);
        windowHandler.SetMauiContext(mauiContext);
        window.Handler = windowHandler;
        ConnectWebViews((Element)window, mauiContext);

        // There is no close button on this host: the signals that end the process close the window.
        var queue = Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread()!;
        void Close(PosixSignalContext context)
        {
            context.Cancel = true;
            queue.TryEnqueue(() =>
            {
                window.Deactivated();
                window.Destroying();
                Exit();
            });
        }
        _closeSignals = [PosixSignalRegistration.Create(PosixSignal.SIGINT, Close), PosixSignalRegistration.Create(PosixSignal.SIGTERM, Close)];

        platformWindow.Activate();
        window.Created();
        window.Activated();
    }

    private PosixSignalRegistration[]? _closeSignals;

    // Plain net10.0 MAUI makes no handlers. The platform's part for the web views is done here: each BlazorWebView
    // in the window (its page, the pages that replace it, modal pages) gets its handler with the window's
    // MauiContext, and one that leaves the window is disconnected.
    public static void ConnectWebViews(Element window, IMauiContext mauiContext)
    {
        window.DescendantAdded += (_, e) =>
        {
            if (e.Element is BlazorWebView webView)
                webView.ToHandler(mauiContext);
        };
        window.DescendantRemoved += (_, e) =>
        {
            if (e.Element is BlazorWebView webView)
                webView.Handler?.DisconnectHandler();
        };
        foreach (var webView in ((IVisualTreeElement)window).GetVisualTreeDescendants().OfType<BlazorWebView>())
            webView.ToHandler(mauiContext);
    }

    /// <summary>Lets another process take the lock (before a restart).</summary>
    public static void ReleaseSingleInstanceLock()
    {
        try { _singleInstanceLock?.ReleaseMutex(); }
        catch (ApplicationException) { }
        _singleInstanceLock?.Dispose();
        _singleInstanceLock = null;
    }

    /// <summary>Takes the lock; false when another process holds it.</summary>
    public static bool ReacquireSingleInstanceLock()
    {
        var mutex = new Mutex(initiallyOwned: true, SingleInstanceLockName, out bool owned);
        if (!owned)
        {
            mutex.Dispose();
            return false;
        }
        _singleInstanceLock = mutex;
        return true;
    }
}
