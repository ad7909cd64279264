// Stands in for System.Runtime.InteropServices.WindowsRuntime.AsyncInfo of the Windows SDK
// projection: turns .NET work into the IAsyncAction that WinRT members hand out (used by the
// Windows App SDK stand-in, e.g. WebView2.EnsureCoreWebView2Async).
using Windows.Foundation;

namespace System.Runtime.InteropServices.WindowsRuntime;

public static class AsyncInfo
{
    public static IAsyncAction Run(Func<CancellationToken, Task> taskProvider) =>
        new TaskAsyncAction(taskProvider(CancellationToken.None));
}
