// Stands in for Microsoft.UI.Xaml.Controls.Control of WinUI 3: a templated control's frame, colours,
// spacing and font, held as set (the stand-in host draws nothing).
using Microsoft.UI.Xaml.Media;
using Windows.UI.Text;

namespace Microsoft.UI.Xaml.Controls;

public class Control : FrameworkElement
{
    public static DependencyProperty BorderThicknessProperty { get; } = new(nameof(BorderThickness), typeof(Control));
    public static DependencyProperty BorderBrushProperty { get; } = new(nameof(BorderBrush), typeof(Control));
    public static DependencyProperty BackgroundProperty { get; } = new(nameof(Background), typeof(Control));
    public static DependencyProperty PaddingProperty { get; } = new(nameof(Padding), typeof(Control));

    public Thickness BorderThickness { get; set; }

    public Brush? BorderBrush { get; set; }

    public Brush? Background { get; set; }

    public Thickness Padding { get; set; }

    public FontFamily? FontFamily { get; set; }

    public FontWeight FontWeight { get; set; } = new(400);
}
