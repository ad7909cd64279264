// Stands in for Microsoft.UI.Input.InputSystemCursorShape of the Windows App SDK: the system cursor
// shapes (the members the code uses, with the SDK's numbers).
namespace Microsoft.UI.Input;

public enum InputSystemCursorShape
{
    Arrow = 0,
    Cross = 1,
    Hand = 3,
    IBeam = 5,
    SizeAll = 6,
    SizeNortheastSouthwest = 7,
    SizeNorthwestSoutheast = 9,
    Wait = 13,
}
