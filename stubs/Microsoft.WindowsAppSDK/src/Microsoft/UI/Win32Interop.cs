// Stands in for Microsoft.UI.Win32Interop of the Windows App SDK: converts between a window handle and
// its WindowId (the id's value is the handle's value).
namespace Microsoft.UI;

public static class Win32Interop
{
    public static WindowId GetWindowIdFromWindow(IntPtr hwnd) => new((ulong)hwnd.ToInt64());
}
