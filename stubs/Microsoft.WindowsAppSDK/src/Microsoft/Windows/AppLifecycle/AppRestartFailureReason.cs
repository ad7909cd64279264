// Stands in for Microsoft.Windows.AppLifecycle.AppRestartFailureReason of the Windows App SDK: why a
// restart did not happen (the members used, with the SDK's numbers).
namespace Microsoft.Windows.AppLifecycle;

public enum AppRestartFailureReason
{
    Other = 3,
}
