// Stands in for Microsoft.UI.Xaml.SetterBaseCollection of WinUI 3: the setters of a Style.
using System.Collections.ObjectModel;

namespace Microsoft.UI.Xaml;

public sealed class SetterBaseCollection : Collection<SetterBase>
{
}
