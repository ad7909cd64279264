// Stands in for Microsoft.UI.Xaml.ApplicationInitializationCallbackParams of WinUI 3 (no members).
namespace Microsoft.UI.Xaml;

public sealed class ApplicationInitializationCallbackParams
{
    internal ApplicationInitializationCallbackParams()
    {
    }
}
