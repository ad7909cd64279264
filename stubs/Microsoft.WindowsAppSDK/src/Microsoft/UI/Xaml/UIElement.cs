// Stands in for Microsoft.UI.Xaml.UIElement of WinUI 3: an element that takes input. The stand-in host
// has no display and no input devices, so no pointer or key event is raised and no element takes
// keyboard focus; handlers and settings are held as given.
using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Input;

namespace Microsoft.UI.Xaml;

public class UIElement : DependencyObject
{
    private readonly List<(RoutedEvent Event, object Handler, bool HandledEventsToo)> _routedHandlers = new();

    public static RoutedEvent PointerPressedEvent { get; } = new(nameof(PointerPressed));
    public static RoutedEvent PointerCanceledEvent { get; } = new("PointerCanceled");
    public static RoutedEvent PointerCaptureLostEvent { get; } = new("PointerCaptureLost");

    public event PointerEventHandler? PointerPressed;
    public event PointerEventHandler? PointerMoved;
    public event PointerEventHandler? PointerReleased;
    public event PointerEventHandler? PointerEntered;
    public event PointerEventHandler? PointerExited;
    public event KeyEventHandler? KeyDown;
    public event KeyEventHandler? KeyUp;
    public event RoutedEventHandler? GotFocus;
    public event RoutedEventHandler? LostFocus;

    public bool IsTabStop { get; set; }

    public bool UseSystemFocusVisuals { get; set; }

    public XamlRoot? XamlRoot { get; internal set; }

    protected InputCursor? ProtectedCursor { get; set; }

    public void AddHandler(RoutedEvent routedEvent, object handler, bool handledEventsToo) =>
        _routedHandlers.Add((routedEvent, handler, handledEventsToo));

    /// <summary>Nothing is shown on this host, so no element can take focus: always false.</summary>
    public bool Focus(FocusState value) => false;
}
