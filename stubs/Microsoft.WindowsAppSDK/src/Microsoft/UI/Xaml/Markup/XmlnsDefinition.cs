// Stands in for Microsoft.UI.Xaml.Markup.XmlnsDefinition of WinUI 3: a XAML namespace mapping (no member
// is read by the code).
namespace Microsoft.UI.Xaml.Markup;

public struct XmlnsDefinition
{
}
