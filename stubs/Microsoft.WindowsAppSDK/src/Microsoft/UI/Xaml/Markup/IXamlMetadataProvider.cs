// Stands in for Microsoft.UI.Xaml.Markup.IXamlMetadataProvider of WinUI 3: what the XAML compiler's
// generated type-info class implements, so that XAML can find an assembly's types.
namespace Microsoft.UI.Xaml.Markup;

public interface IXamlMetadataProvider
{
    IXamlType GetXamlType(Type type);

    IXamlType GetXamlType(string fullName);

    XmlnsDefinition[] GetXmlnsDefinitions();
}
