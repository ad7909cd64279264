// Stands in for Microsoft.UI.Xaml.DependencyProperty of WinUI 3: the identifier of an element property,
// as Style setters name it.
namespace Microsoft.UI.Xaml;

public sealed class DependencyProperty
{
    internal DependencyProperty(string name, Type ownerType)
    {
        Name = name;
        OwnerType = ownerType;
    }

    internal string Name { get; }

    internal Type OwnerType { get; }

    public override string ToString() => OwnerType.Name + "." + Name;
}
