// Stands in for Windows.System.VirtualKey of the Windows SDK projection: keyboard keys (the members
// the code uses, with the SDK's numbers, which are the Win32 virtual-key codes).
namespace Windows.System;

public enum VirtualKey
{
    None = 0,
    Space = 32,
    S = 83,
    F11 = 122,
    F12 = 123,
    F13 = 124,
}
