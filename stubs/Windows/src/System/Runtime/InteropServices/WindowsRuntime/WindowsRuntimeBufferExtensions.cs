// Stands in for System.Runtime.InteropServices.WindowsRuntime.WindowsRuntimeBufferExtensions of the
// Windows SDK projection: a managed byte array seen as an IBuffer.
using Windows.Storage.Streams;

namespace System.Runtime.InteropServices.WindowsRuntime;

public static class WindowsRuntimeBufferExtensions
{
    /// <summary>The buffer shares the array's memory: writes into the buffer land in the array.</summary>
    public static IBuffer AsBuffer(this byte[] source) => new ArrayBuffer(source, 0, source.Length, source.Length);
}
