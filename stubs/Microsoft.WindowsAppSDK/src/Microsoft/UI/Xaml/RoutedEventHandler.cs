// Stands in for Microsoft.UI.Xaml.RoutedEventHandler of WinUI 3.
namespace Microsoft.UI.Xaml;

public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
