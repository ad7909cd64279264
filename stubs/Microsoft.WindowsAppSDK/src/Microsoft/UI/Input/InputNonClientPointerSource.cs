// Stands in for Microsoft.UI.Input.InputNonClientPointerSource of the Windows App SDK: the non-client
// regions (caption, borders) of a window, held per window as set.
using System.Collections.Concurrent;
using Windows.Graphics;

namespace Microsoft.UI.Input;

public sealed class InputNonClientPointerSource
{
    private static readonly ConcurrentDictionary<ulong, InputNonClientPointerSource> _byWindow = new();

    private readonly object _gate = new();
    private readonly Dictionary<NonClientRegionKind, RectInt32[]> _regions = new();

    private InputNonClientPointerSource()
    {
    }

    public static InputNonClientPointerSource GetForWindowId(WindowId windowId) =>
        _byWindow.GetOrAdd(windowId.Value, _ => new InputNonClientPointerSource());

    public void ClearRegionRects(NonClientRegionKind region)
    {
        lock (_gate) _regions.Remove(region);
    }

    public void SetRegionRects(NonClientRegionKind region, RectInt32[] rects)
    {
        lock (_gate) _regions[region] = (RectInt32[])rects.Clone();
    }
}
