// Stands in for Microsoft.UI.Xaml.FrameworkElement of WinUI 3: an element with layout and style. The
// stand-in host lays out and shows nothing, so Loaded, LayoutUpdated and ActualThemeChanged are not
// raised; the values set are held.
using Windows.Foundation;

namespace Microsoft.UI.Xaml;

public class FrameworkElement : UIElement
{
    public static DependencyProperty MarginProperty { get; } = new(nameof(Margin), typeof(FrameworkElement));
    public static DependencyProperty FocusVisualMarginProperty { get; } = new(nameof(FocusVisualMargin), typeof(FrameworkElement));

    public event RoutedEventHandler? Loaded;
    public event EventHandler<object>? LayoutUpdated;
    public event TypedEventHandler<FrameworkElement, object>? ActualThemeChanged;

    public Thickness Margin { get; set; }

    public Thickness FocusVisualMargin { get; set; }

    public Style? Style { get; set; }
}
