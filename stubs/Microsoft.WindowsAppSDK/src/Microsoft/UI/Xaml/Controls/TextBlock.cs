// Stands in for Microsoft.UI.Xaml.Controls.TextBlock of WinUI 3: a run of text and its font, held as set.
using Microsoft.UI.Xaml.Media;
using Windows.UI.Text;

namespace Microsoft.UI.Xaml.Controls;

public sealed class TextBlock : FrameworkElement
{
    public FontFamily? FontFamily { get; set; }

    public FontWeight FontWeight { get; set; } = new(400);
}
