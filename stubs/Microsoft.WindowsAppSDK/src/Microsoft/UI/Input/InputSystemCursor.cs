// Stands in for Microsoft.UI.Input.InputSystemCursor of the Windows App SDK: one of the system's cursor
// shapes.
namespace Microsoft.UI.Input;

public sealed class InputSystemCursor : InputCursor
{
    private InputSystemCursor(InputSystemCursorShape type)
    {
        CursorShape = type;
    }

    public InputSystemCursorShape CursorShape { get; }

    public static InputSystemCursor Create(InputSystemCursorShape type) => new(type);
}
