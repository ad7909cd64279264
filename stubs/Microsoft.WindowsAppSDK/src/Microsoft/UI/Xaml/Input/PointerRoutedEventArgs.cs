// Stands in for Microsoft.UI.Xaml.Input.PointerRoutedEventArgs of WinUI 3: the data of a pointer event.
// The stand-in host has no input devices, so it never raises one.
using Microsoft.UI.Input;

namespace Microsoft.UI.Xaml.Input;

public sealed class PointerRoutedEventArgs : RoutedEventArgs
{
    private readonly PointerPoint _point;

    internal PointerRoutedEventArgs(Pointer pointer, PointerPoint point)
    {
        Pointer = pointer;
        _point = point;
    }

    public Pointer Pointer { get; }

    public PointerPoint GetCurrentPoint(UIElement? relativeTo) => _point;
}
