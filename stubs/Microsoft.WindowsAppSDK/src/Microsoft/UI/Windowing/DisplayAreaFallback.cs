// Stands in for Microsoft.UI.Windowing.DisplayAreaFallback of the Windows App SDK (the members the code
// uses, with the SDK's numbers).
namespace Microsoft.UI.Windowing;

public enum DisplayAreaFallback
{
    Nearest = 2,
}
