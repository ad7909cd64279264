// Stands in for Microsoft.UI.Xaml.Media.Brush of WinUI 3: the base of what paints an area.
namespace Microsoft.UI.Xaml.Media;

public class Brush : DependencyObject
{
    internal Brush()
    {
    }
}
