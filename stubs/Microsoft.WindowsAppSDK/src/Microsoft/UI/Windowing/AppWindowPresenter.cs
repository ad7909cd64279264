// Stands in for Microsoft.UI.Windowing.AppWindowPresenter of the Windows App SDK: the base of the ways an
// AppWindow is presented.
namespace Microsoft.UI.Windowing;

public class AppWindowPresenter
{
    internal AppWindowPresenter()
    {
    }
}
