// Stands in for Microsoft.UI.Xaml.Setter of WinUI 3: one property value in a Style.
namespace Microsoft.UI.Xaml;

public sealed class Setter : SetterBase
{
    public Setter(DependencyProperty property, object value)
    {
        Property = property;
        Value = value;
    }

    public DependencyProperty Property { get; set; }

    public object Value { get; set; }
}
