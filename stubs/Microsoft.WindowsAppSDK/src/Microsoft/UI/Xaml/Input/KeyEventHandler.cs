// Stands in for Microsoft.UI.Xaml.Input.KeyEventHandler of WinUI 3.
namespace Microsoft.UI.Xaml.Input;

public delegate void KeyEventHandler(object sender, KeyRoutedEventArgs e);
