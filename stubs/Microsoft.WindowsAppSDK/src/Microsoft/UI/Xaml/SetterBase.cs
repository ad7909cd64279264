// Stands in for Microsoft.UI.Xaml.SetterBase of WinUI 3: the base of a style's setters.
namespace Microsoft.UI.Xaml;

public class SetterBase
{
    internal SetterBase()
    {
    }
}
