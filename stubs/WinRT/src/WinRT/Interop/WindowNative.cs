// Stands in for WinRT.Interop.WindowNative of the C#/WinRT runtime: the native window handle (HWND)
// behind a WinUI window. The stand-in host has no native windows, so the handle is IntPtr.Zero (no
// window), whatever window object is passed.
namespace WinRT.Interop;

public static class WindowNative
{
    public static IntPtr GetWindowHandle(object target)
    {
        ArgumentNullException.ThrowIfNull(target);
        return IntPtr.Zero;
    }
}
