// Stands in for Microsoft.UI.Xaml.Markup.IXamlType of WinUI 3: XAML's view of one type (no member is
// called by the code).
namespace Microsoft.UI.Xaml.Markup;

public interface IXamlType
{
}
