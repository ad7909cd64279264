// Stands in for Microsoft.UI.Xaml.FocusState of WinUI 3: how an element got focus (the members the code
// uses, with WinUI's numbers).
namespace Microsoft.UI.Xaml;

public enum FocusState
{
    Programmatic = 3,
}
