// Stands in for Microsoft.UI.Windowing.OverlappedPresenter of the Windows App SDK: an ordinary window's
// frame, buttons and maximized/restored state, held as set (there is no display to show them on).
namespace Microsoft.UI.Windowing;

public class OverlappedPresenter : AppWindowPresenter
{
    private bool _hasBorder = true;
    private bool _hasTitleBar = true;

    internal OverlappedPresenter()
    {
    }

    public OverlappedPresenterState State { get; private set; } = OverlappedPresenterState.Restored;

    public bool IsMaximizable { get; set; } = true;

    public bool IsMinimizable { get; set; } = true;

    public bool IsResizable { get; set; } = true;

    public void SetBorderAndTitleBar(bool hasBorder, bool hasTitleBar)
    {
        _hasBorder = hasBorder;
        _hasTitleBar = hasTitleBar;
    }

    public void Maximize() => State = OverlappedPresenterState.Maximized;

    public void Restore() => State = OverlappedPresenterState.Restored;
}
