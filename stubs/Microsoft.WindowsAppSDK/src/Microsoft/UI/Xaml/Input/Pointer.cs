// Stands in for Microsoft.UI.Xaml.Input.Pointer of WinUI 3: the pointer (finger, pen, mouse) behind a
// pointer event.
using Microsoft.UI.Input;

namespace Microsoft.UI.Xaml.Input;

public sealed class Pointer
{
    internal Pointer(uint pointerId, PointerDeviceType pointerDeviceType, bool isInContact)
    {
        PointerId = pointerId;
        PointerDeviceType = pointerDeviceType;
        IsInContact = isInContact;
    }

    public uint PointerId { get; }

    public PointerDeviceType PointerDeviceType { get; }

    public bool IsInContact { get; }
}
