// Stands in for Microsoft.UI.Xaml.Media.SolidColorBrush of WinUI 3: paints an area with one colour.
using Windows.UI;

namespace Microsoft.UI.Xaml.Media;

public sealed class SolidColorBrush : Brush
{
    public SolidColorBrush(Color color)
    {
        Color = color;
    }

    public Color Color { get; set; }
}
