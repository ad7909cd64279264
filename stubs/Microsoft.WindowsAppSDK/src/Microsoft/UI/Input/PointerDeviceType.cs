// Stands in for Microsoft.UI.Input.PointerDeviceType of the Windows App SDK: the kind of device behind
// a pointer, with the SDK's numbers.
namespace Microsoft.UI.Input;

public enum PointerDeviceType
{
    Touch = 0,
    Pen = 1,
    Mouse = 2,
}
