// Stands in for Microsoft.UI.Xaml.Style of WinUI 3: property setters for elements of one type, held as
// given.
namespace Microsoft.UI.Xaml;

public sealed class Style
{
    public Style(Type targetType)
    {
        TargetType = targetType;
    }

    public Type TargetType { get; set; }

    public SetterBaseCollection Setters { get; } = new();
}
