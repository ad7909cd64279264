// Stands in for Microsoft.UI.Windowing.OverlappedPresenterState of the Windows App SDK (the members the
// code uses, with the SDK's numbers).
namespace Microsoft.UI.Windowing;

public enum OverlappedPresenterState
{
    Maximized = 0,
    Restored = 2,
}
