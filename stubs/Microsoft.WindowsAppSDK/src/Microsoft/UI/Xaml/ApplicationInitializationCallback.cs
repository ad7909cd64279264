// Stands in for Microsoft.UI.Xaml.ApplicationInitializationCallback of WinUI 3: makes the app inside
// Application.Start.
namespace Microsoft.UI.Xaml;

public delegate void ApplicationInitializationCallback(ApplicationInitializationCallbackParams p);
