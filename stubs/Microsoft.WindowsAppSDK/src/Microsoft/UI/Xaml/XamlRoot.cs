// Stands in for Microsoft.UI.Xaml.XamlRoot of WinUI 3: the window content that an element is shown in.
// The stand-in host has no display, so its content is never visible.
namespace Microsoft.UI.Xaml;

public sealed class XamlRoot
{
    internal XamlRoot()
    {
    }

    public bool IsHostVisible => false;
}
