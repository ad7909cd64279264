// Stands in for Microsoft.UI.Xaml.RoutedEvent of WinUI 3: the identifier of a routed event, for
// UIElement.AddHandler.
namespace Microsoft.UI.Xaml;

public sealed class RoutedEvent
{
    internal RoutedEvent(string name)
    {
        Name = name;
    }

    internal string Name { get; }

    public override string ToString() => Name;
}
