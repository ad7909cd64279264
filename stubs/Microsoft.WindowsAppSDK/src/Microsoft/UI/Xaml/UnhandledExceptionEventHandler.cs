// Stands in for Microsoft.UI.Xaml.UnhandledExceptionEventHandler of WinUI 3.
namespace Microsoft.UI.Xaml;

public delegate void UnhandledExceptionEventHandler(object sender, UnhandledExceptionEventArgs e);
