// Stands in for Microsoft.AspNetCore.Components.WebView.Maui.BlazorWebViewHandler of the MAUI Blazor package: the
// handler of a BlazorWebView. This host has no native web view (the package's Windows build puts a WinUI WebView2
// here), so the platform view is a plain object and the pages are served to a browser on loopback
// (StandInWebViewServer, its address in the trace); the manager, from the served
// Microsoft.AspNetCore.Components.WebView package, holds the root components and navigates to the start path.
using System.Collections.Specialized;
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

public class BlazorWebViewHandler : ViewHandler<BlazorWebView, object>
{
    private static readonly PropertyMapper<BlazorWebView, BlazorWebViewHandler> BlazorWebViewMapper = new(ViewMapper)
    {
        [nameof(BlazorWebView.HostPage)] = MapStartProperty,
        [nameof(BlazorWebView.StartPath)] = MapStartProperty,
    };

    private StandInWebViewManager? _webViewManager;
    private StandInWebViewServer? _server;
    private BlazorWebView? _connectedView;

    public BlazorWebViewHandler() : base(BlazorWebViewMapper)
    {
    }

    /// <summary>The manager of the pages, once HostPage is set and the handler has services; null before.</summary>
    public StandInWebViewManager? WebViewManager => _webViewManager;

    // No native web view on this host.
    protected override object CreatePlatformView() => new();

    protected override void ConnectHandler(object platformView)
    {
        base.ConnectHandler(platformView);
        _connectedView = VirtualView;
        _connectedView.RootComponents.CollectionChanged += OnRootComponentsChanged;
    }

    protected override void DisconnectHandler(object platformView)
    {
        if (_connectedView is not null)
        {
            _connectedView.RootComponents.CollectionChanged -= OnRootComponentsChanged;
            _connectedView = null;
        }
        if (_server is not null)
        {
            _server.Dispose();
            Log($"closed: {_server.BaseUri}");
            _server = null;
        }
        if (_webViewManager is not null)
        {
            // Not waited for: the components' disposal runs on the manager's dispatcher, the thread that disconnects
            // the handler, so waiting here could block that thread for good.
            _ = DisposeWebViewManagerAsync(_webViewManager);
            _webViewManager = null;
        }
        base.DisconnectHandler(platformView);
    }

    private static async Task DisposeWebViewManagerAsync(StandInWebViewManager manager)
    {
        try
        {
            await manager.DisposeAsync();
        }
        catch (Exception e)
        {
            Trace.WriteLine($"[WEBVIEW] disposal failed: {e}");
        }
    }

    private static void MapStartProperty(BlazorWebViewHandler handler, BlazorWebView view) =>
        handler.StartWebViewManagerIfPossible();

    // Makes the manager once HostPage and the services are there, adds the root components and navigates to
    // StartPath; later changes of HostPage or StartPath do not restart it.
    private void StartWebViewManagerIfPossible()
    {
        if (_webViewManager is not null || VirtualView?.HostPage is not { } hostPage
            || MauiContext?.Services is not { } services)
            return;

        var contentRootDir = Path.GetDirectoryName(hostPage) ?? string.Empty;
        var hostPageRelativePath = Path.GetRelativePath(contentRootDir, hostPage);
        var fileProvider = CreateFileProvider(contentRootDir);
        // The window's MAUI dispatcher; where the host has none, Blazor's own.
        Dispatcher dispatcher = services.GetService<IDispatcher>() is { } mauiDispatcher
            ? new MauiDispatcher(mauiDispatcher)
            : Dispatcher.CreateDefault();

        VirtualView.OnBlazorWebViewInitializing(new BlazorWebViewInitializingEventArgs());
        // The manager takes only the messages of pages under its base address: the served one.
        _server = new StandInWebViewServer();
        _webViewManager = new StandInWebViewManager(services, dispatcher, _server.BaseUri, fileProvider,
            VirtualView.JSComponents, hostPageRelativePath);
        _server.Serve(_webViewManager);
        VirtualView.OnBlazorWebViewInitialized(new BlazorWebViewInitializedEventArgs());

        // No page is attached yet, so the manager only records them.
        foreach (var rootComponent in VirtualView.RootComponents)
            _ = rootComponent.AddToWebViewManagerAsync(_webViewManager);

        _webViewManager.Navigate(VirtualView.StartPath);
        Log($"open: {_webViewManager.RequestedUri}");
    }

    // "[WEBVIEW] <page> (<root components>) <what>", to the console and the trace as the start's [STARTUP] lines.
    private void Log(string what)
    {
        Element? page = VirtualView;
        while (page is not null and not Page)
            page = page.Parent;
        string components = string.Join(", ", VirtualView.RootComponents.Select(c => c.ComponentType?.Name));
        string line = $"[WEBVIEW] {page?.GetType().Name ?? "no page"} ({components}) {what}";
        Console.WriteLine(line);
        Trace.WriteLine(line);
    }

    private void OnRootComponentsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Before the manager is made, StartWebViewManagerIfPossible adds the whole collection.
        if (_webViewManager is not { } manager)
            return;

        var added = e.NewItems?.Cast<RootComponent>() ?? [];
        var removed = e.OldItems?.Cast<RootComponent>() ?? [];
        _ = manager.Dispatcher.InvokeAsync(async () =>
        {
            foreach (var rootComponent in added.Except(removed))
                await rootComponent.AddToWebViewManagerAsync(manager);
            foreach (var rootComponent in removed.Except(added))
                await rootComponent.RemoveFromWebViewManagerAsync(manager);
        });
    }

    // The pages' files from the host page's folder beside the app, as the package does for an unpackaged Windows
    // app (where that folder is missing, none), then the package's _framework files that an app's Razor build
    // would add (embedded in this stand-in).
    private static IFileProvider CreateFileProvider(string contentRootDir)
    {
        var root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, contentRootDir));
        return new CompositeFileProvider(
            Directory.Exists(root) ? new PhysicalFileProvider(root) : new NullFileProvider(),
            new EmbeddedFileProvider(typeof(BlazorWebViewHandler).Assembly, typeof(BlazorWebViewHandler).Namespace));
    }
}
