namespace GalriVio.PhotoBoothPro.GalriVio_PhotoBoothPro_XamlTypeInfo;

[System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2606")]
[System.Diagnostics.DebuggerNonUserCode]
public sealed class XamlMetaDataProvider : Microsoft.UI.Xaml.Markup.IXamlMetadataProvider
{
    private XamlTypeInfoProvider? _provider;

    private XamlTypeInfoProvider Provider
        => _provider ??= new();

    [Windows.Foundation.Metadata.DefaultOverload]
    public Microsoft.UI.Xaml.Markup.IXamlType GetXamlType(Type type)
        => Provider.GetXamlTypeByType(type);

    public Microsoft.UI.Xaml.Markup.IXamlType GetXamlType(string fullName)
        => Provider.GetXamlTypeByName(fullName);

    public Microsoft.UI.Xaml.Markup.XmlnsDefinition[] GetXmlnsDefinitions()
        => [];
}
