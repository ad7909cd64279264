// Stands in for Microsoft.UI.Xaml.Window of WinUI 3: a top-level window holding its content, with its
// AppWindow. The stand-in host has no display and no native windows: a window is never shown, and its
// size is what was set on its AppWindow (none at first).
using Microsoft.UI.Windowing;
using Windows.Foundation;

namespace Microsoft.UI.Xaml;

public class Window
{
    private readonly XamlRoot _xamlRoot = new();
    private UIElement? _content;

    public Window()
    {
        AppWindow = AppWindow.ForNewWindow();
    }

    internal AppWindow AppWindow { get; }

    public UIElement? Content
    {
        get => _content;
        set
        {
            if (_content is not null) _content.XamlRoot = null;
            _content = value;
            if (value is not null) value.XamlRoot = _xamlRoot;
        }
    }

    /// <summary>The client area in device-independent units: the AppWindow's size (no display, no scaling).</summary>
    public Rect Bounds => new(0, 0, AppWindow.Size.Width, AppWindow.Size.Height);

    /// <summary>There is no display to show the window on, so nothing more happens.</summary>
    public void Activate()
    {
    }
}
