// Stands in for Microsoft.UI.WindowId of the Windows App SDK: the id of a top-level window, whose value
// is the window's handle.
namespace Microsoft.UI;

public struct WindowId
{
    public ulong Value;

    public WindowId(ulong _Value)
    {
        Value = _Value;
    }
}
