// Stands in for Microsoft.UI.Xaml.RoutedEventArgs of WinUI 3: the data of a routed event.
namespace Microsoft.UI.Xaml;

public class RoutedEventArgs
{
}
