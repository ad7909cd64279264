namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    // AccessWindowsAppSDK() is called by the module initializer in
    // Microsoft.Windows.ApplicationModel.WindowsAppRuntime.Common.AutoInitialize.

#pragma warning disable IDE0079
#pragma warning disable CA2255
    internal class AutoInitialize
    {
        internal static void AccessWindowsAppSDK()
        {
            // Set base directory for WindowsAppRuntime to find
            Environment.SetEnvironmentVariable("MICROSOFT_WINDOWSAPPRUNTIME_BASE_DIRECTORY", AppContext.BaseDirectory);

            NativeMethods.WindowsAppRuntime_EnsureIsLoaded();
        }
    }
#pragma warning restore CA2255
#pragma warning restore IDE0079
}
