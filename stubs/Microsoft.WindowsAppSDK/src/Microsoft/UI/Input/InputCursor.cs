// Stands in for Microsoft.UI.Input.InputCursor of the Windows App SDK: the base of the cursors an
// element can show.
namespace Microsoft.UI.Input;

public class InputCursor
{
    internal InputCursor()
    {
    }
}
