// Stands in for Microsoft.UI.Windowing.DisplayArea of the Windows App SDK: a display's area. The
// stand-in host has no display, so no display area is ever found.
using Windows.Graphics;

namespace Microsoft.UI.Windowing;

public sealed class DisplayArea
{
    private DisplayArea()
    {
    }

    public RectInt32 OuterBounds { get; }

    /// <summary>No display is present, whatever the fallback: null.</summary>
    public static DisplayArea? GetFromWindowId(WindowId windowId, DisplayAreaFallback displayAreaFallback) => null;
}
