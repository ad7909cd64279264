// Stands in for Microsoft.UI.Xaml.Input.PointerEventHandler of WinUI 3.
namespace Microsoft.UI.Xaml.Input;

public delegate void PointerEventHandler(object sender, PointerRoutedEventArgs e);
