// Stands in for Microsoft.UI.Windowing.AppWindow of the Windows App SDK: a top-level window's position,
// size and presenter, held as set. Each Microsoft.UI.Xaml.Window has one, found by its WindowId. The
// stand-in host has no display and no native windows: ids are numbered by this host (no window handle
// maps to them), and a window starts with no position or size until one is set.
using System.Collections.Concurrent;
using Windows.Graphics;

namespace Microsoft.UI.Windowing;

public class AppWindow
{
    private static readonly ConcurrentDictionary<ulong, AppWindow> _byId = new();
    private static long _lastId;

    private AppWindow(WindowId id)
    {
        Id = id;
    }

    internal WindowId Id { get; }

    public PointInt32 Position { get; private set; }

    public SizeInt32 Size { get; private set; }

    public AppWindowPresenter Presenter { get; } = new OverlappedPresenter();

    /// <summary>The AppWindow of the window with this id; null when there is none.</summary>
    public static AppWindow? GetFromWindowId(WindowId windowId) =>
        _byId.TryGetValue(windowId.Value, out var appWindow) ? appWindow : null;

    internal static AppWindow ForNewWindow()
    {
        var appWindow = new AppWindow(new WindowId((ulong)Interlocked.Increment(ref _lastId)));
        _byId[appWindow.Id.Value] = appWindow;
        return appWindow;
    }

    public void MoveAndResize(RectInt32 rect)
    {
        Position = new PointInt32(rect.X, rect.Y);
        Size = new SizeInt32(rect.Width, rect.Height);
    }
}
