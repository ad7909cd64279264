namespace Microsoft.Windows.ApplicationModel.WindowsAppRuntime.Common
{
    using System.Runtime.CompilerServices;

    // Module initializer: runs once before any other code in the assembly, including Main().
    // InitializeWindowsAppSDK calls AccessWindowsAppSDK().

#pragma warning disable IDE0079
#pragma warning disable CA2255
    internal class AutoInitialize
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void InitializeWindowsAppSDK()
        {
            Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS.AutoInitialize.AccessWindowsAppSDK();
        }
    }
#pragma warning restore CA2255
#pragma warning restore IDE0079
}
