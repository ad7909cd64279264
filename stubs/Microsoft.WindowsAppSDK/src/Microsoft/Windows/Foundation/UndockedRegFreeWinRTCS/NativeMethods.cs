// Stands in for the NativeMethods class that the Windows App SDK's build generates into an app beside
// AutoInitialize (Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS): it makes sure the Windows App
// Runtime is loaded. The stand-in runtime is this assembly, which is loaded once this runs, so it
// reports S_OK.
namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS;

public static class NativeMethods
{
    public static int WindowsAppRuntime_EnsureIsLoaded() => 0;
}
