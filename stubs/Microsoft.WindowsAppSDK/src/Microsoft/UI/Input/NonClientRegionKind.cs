// Stands in for Microsoft.UI.Input.NonClientRegionKind of the Windows App SDK: the kinds of a window's
// non-client regions (the members the code uses, with the SDK's numbers).
namespace Microsoft.UI.Input;

public enum NonClientRegionKind
{
    Caption = 4,
}
