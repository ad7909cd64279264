namespace GalriVio.Client.InAppLibrary.UI.MAUI.Services;

using GalriVio.Client.InAppLibrary.UI.MAUI.Interfaces;
using Microsoft.Maui.ApplicationModel;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using WinRT.Interop;
using Application = Microsoft.Maui.Controls.Application;

/// <summary>
/// Windows kiosk full-screen service.
/// <para>
/// Strategy ("borderless fullscreen"): borderless popup window (no caption, no sysmenu,
/// no frame) stretched over the display and pinned topmost. A window subclass makes the
/// whole window client area and swallows system-menu move/size/close commands.
/// </para>
/// </summary>
public class WindowsFullScreenService : IFullScreenService
{
    private bool _isFullScreen;
    private bool _initialized;
    /// <summary>
    /// Held in a field so the delegate handed to native code stays reachable while the subclass is
    /// installed. Null means no subclass is installed.
    /// </summary>
    private static NativeMethods.SubclassProc _subclassDelegate;
    /// <summary>
    /// Static, so the rect captured on enter is what exit restores. It stays all zeros until an
    /// enter finds a window.
    /// </summary>
    private static Windows.Graphics.RectInt32 _savedBounds;
    private static bool _wasMaximizedBeforeKiosk;

    public bool IsFullScreen => _isFullScreen;
    public bool AreSystemBarsHidden => false;

    public Task InitializeAsync()
    {
        // This only sets a flag, and repeat calls return at once.
        if (_initialized) return Task.CompletedTask;
        _initialized = true;
        return Task.CompletedTask;
    }

    public async Task EnterFullScreenAsync(int applyDelayMs = 0)
    {
        // Checked here to skip the delay, and again on the main thread because another enter may
        // have finished while this one waited.
        if (_isFullScreen) return;

        if (applyDelayMs > 0)
            await Task.Delay(applyDelayMs);

        try
        {
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                if (_isFullScreen) return;

                try
                {
                    // Only the first MAUI window is changed. With none, nothing is applied but the
                    // flag below is still set.
                    var window = Application.Current?.Windows?.FirstOrDefault()?.Handler?.PlatformView as Microsoft.UI.Xaml.Window;
                    if (window != null)
                    {
                        var hWnd = WindowNative.GetWindowHandle(window);
                        var windowId = Win32Interop.GetWindowIdFromWindow(hWnd);
                        var appWindow = AppWindow.GetFromWindowId(windowId);

                        // Save position + size
                        _savedBounds = new Windows.Graphics.RectInt32(
                            appWindow.Position.X, appWindow.Position.Y,
                            appWindow.Size.Width, appWindow.Size.Height);

                        // Save maximized state
                        if (appWindow.Presenter is OverlappedPresenter p)
                            _wasMaximizedBeforeKiosk = p.State == OverlappedPresenterState.Maximized;

                        // (A) Lock the presenter and drop its border and title bar
                        if (appWindow.Presenter is OverlappedPresenter presenter)
                        {
                            presenter.IsMaximizable = false;
                            presenter.IsMinimizable = false;
                            presenter.IsResizable = false;
                            presenter.SetBorderAndTitleBar(false, false);
                        }

                        // (B) GWL_STYLE: remove caption, sysmenu, thick borders and minimize/maximize buttons (low 32 bits only).
                        var style = NativeMethods.GetWindowLongPtr(hWnd, -16); // GWL_STYLE
                        var sv = style.ToInt64();
                        // The five flags add up to 0xCF0000, the same value that exit ORs back in.
                        // The mask also clears the high 32 bits of the style.
                        sv &= ~(0xC00000L | 0x80000L | 0x40000L | 0x10000L | 0x20000L) & 0xFFFFFFFFL; // WS_CAPTION | WS_SYSMENU | WS_THICKFRAME | WS_MAXIMIZEBOX | WS_MINIMIZEBOX
                        sv |= 0x80000000L; // WS_POPUP — borderless top-level window
                        NativeMethods.SetWindowLongPtr(hWnd, -16, new IntPtr(sv));

                        // (C) GWL_EXSTYLE: remove all frame edges
                        var exStyle = NativeMethods.GetWindowLongPtr(hWnd, -20); // GWL_EXSTYLE
                        var exv = exStyle.ToInt64();
                        exv &= ~(0x00000001L | 0x00000100L | 0x00000200L | 0x00020000L) & 0xFFFFFFFFL; // WS_EX_DLGMODALFRAME | WS_EX_WINDOWEDGE | WS_EX_CLIENTEDGE | WS_EX_STATICEDGE
                        NativeMethods.SetWindowLongPtr(hWnd, -20, new IntPtr(exv));

                        // The bounds are applied twice. MoveAndResize places the window on the
                        // display, then SetWindowPos widens it by one pixel per side and pins it
                        // topmost. A 1920x1080 display at 0,0 ends as -1,-1, 1922x1082.
                        var displayArea = DisplayArea.GetFromWindowId(windowId, DisplayAreaFallback.Nearest);
                        if (displayArea != null)
                            appWindow.MoveAndResize(displayArea.OuterBounds);

                        // (H) Square window corners
                        var darkMode = 1;
                        // 1 asks for square corners and exit writes 0 to return to the default. 4
                        // is the size of the int passed by reference.
                        _ = NativeMethods.DwmSetWindowAttribute(hWnd, 33, ref darkMode, 4); // DWMWA_WINDOW_CORNER_PREFERENCE = DWMWCP_DONOTROUND

                        // Move to (-1,-1) and expand to (+2,+2) to hide residual 1px frame at screen edge
                        _ = NativeMethods.SetWindowPos(
                            hWnd, NativeMethods.HWND_TOPMOST,
                            displayArea!.OuterBounds.X - 1, displayArea.OuterBounds.Y - 1,
                            displayArea.OuterBounds.Width + 2, displayArea.OuterBounds.Height + 2,
                            0x60u); // SWP_FRAMECHANGED | SWP_SHOWWINDOW

                        // (F) Clear the InputNonClientPointerSource Caption region so no
                        // part of the window acts as a draggable title bar.
                        var nonClientSource = InputNonClientPointerSource.GetForWindowId(windowId);
                        // The region is cleared and then set to an empty list, so no caption rect
                        // from earlier remains.
                        nonClientSource.ClearRegionRects(NonClientRegionKind.Caption);
                        nonClientSource.SetRegionRects(NonClientRegionKind.Caption, []);

                        // This runs last, after styles and bounds are in place. A second install
                        // while a delegate is held does nothing.
                        InstallSubclass(hWnd);
                    }
                }
                catch { }

                // Set even when no window was found or a step threw, so this reports the requested
                // mode rather than what was applied.
                _isFullScreen = true;
            });
        }
        catch { }
    }

    public async Task ExitFullScreenAsync()
    {
        if (!_isFullScreen) return;

        try
        {
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                try
                {
                    var window = Application.Current?.Windows?.FirstOrDefault()?.Handler?.PlatformView as Microsoft.UI.Xaml.Window;
                    if (window != null)
                    {
                        var hWnd = WindowNative.GetWindowHandle(window);
                        var windowId = Win32Interop.GetWindowIdFromWindow(hWnd);
                        var appWindow = AppWindow.GetFromWindowId(windowId);

                        // Removed before the frame comes back, so hit testing and frame sizing
                        // return to the default procedure.
                        RemoveSubclass(hWnd);

                        // (H) Restore default window corners
                        var darkMode = 0;
                        _ = NativeMethods.DwmSetWindowAttribute(hWnd, 33, ref darkMode, 4);

                        // Restore native window styles (caption, borders, sysmenu, buttons)
                        var style = NativeMethods.GetWindowLongPtr(hWnd, -16);
                        var sv = style.ToInt64();
                        // Sets back exactly the 0xCF0000 bits that enter cleared.
                        sv |= 0x00CF0000L; // WS_CAPTION | WS_SYSMENU | WS_THICKFRAME | WS_MINIMIZEBOX | WS_MAXIMIZEBOX
                        NativeMethods.SetWindowLongPtr(hWnd, -16, new IntPtr(sv));

                        // Restore non-topmost
                        _ = NativeMethods.SetWindowPos(
                            hWnd, NativeMethods.HWND_NOTOPMOST, 0, 0, 0, 0,
                            0x43u); // SWP_NOSIZE | SWP_NOMOVE | SWP_SHOWWINDOW

                        // Restore presenter: caption, maximize/minimize, restore() — clears Maximized state
                        if (appWindow.Presenter is OverlappedPresenter presenter)
                        {
                            presenter.SetBorderAndTitleBar(true, true);
                            presenter.IsResizable = true;
                            presenter.IsMaximizable = true;
                            presenter.IsMinimizable = true;
                            // Leaves the Maximized state, so the Maximize or MoveAndResize below
                            // starts from a normal window.
                            presenter.Restore();
                        }

                        // Clear the InputNonClientPointerSource Caption region.
                        var nonClientSource = InputNonClientPointerSource.GetForWindowId(windowId);
                        nonClientSource.ClearRegionRects(NonClientRegionKind.Caption);

                        // Restore saved position/size — maximize if the user had it maximized before kiosk
                        if (_savedBounds.Width > 0 && _savedBounds.Height > 0)
                        {
                            // The saved rect of a maximized window is its maximized size, so
                            // maximizing again is used instead.
                            if (_wasMaximizedBeforeKiosk && appWindow.Presenter is OverlappedPresenter op)
                            {
                                op.Maximize();
                            }
                            else
                            {
                                appWindow.MoveAndResize(_savedBounds);
                            }
                        }
                    }
                }
                catch { }

                // Cleared even when no window was found or a step threw.
                _isFullScreen = false;
            });
        }
        catch { }
    }

    public Task ForceRefreshLayoutAsync() => Task.CompletedTask;

    #region Subclass lifecycle

    private static void InstallSubclass(IntPtr hWnd)
    {
        if (_subclassDelegate != null) return;
        _subclassDelegate = WindowSubclassProc;
        // The subclass id 101 must match the one passed to RemoveWindowSubclass.
        NativeMethods.SetWindowSubclass(hWnd, _subclassDelegate, new IntPtr(101), IntPtr.Zero);
    }

    private static void RemoveSubclass(IntPtr hWnd)
    {
        if (_subclassDelegate == null) return;
        NativeMethods.RemoveWindowSubclass(hWnd, _subclassDelegate, new IntPtr(101));
        // Clearing the field lets a later enter install the subclass again.
        _subclassDelegate = null;
    }

    private static IntPtr WindowSubclassProc(
        IntPtr hWnd, uint uMsg, IntPtr wParam, IntPtr lParam, IntPtr uIdSubclass, IntPtr dwRefData)
    {
        const uint WM_NCHITTEST = 0x0084;
        const uint WM_NCCALCSIZE = 0x0083;
        const uint WM_SYSCOMMAND = 0x0112;
        const uint WM_DESTROY = 0x0002;
        const long SC_CLOSE = 0xF060L;
        const long SC_MOVE = 0xF010L;
        const long SC_SIZE = 0xF000L;
        const long SC_MAXIMIZE = 0xF030L;
        const long SC_RESTORE = 0xF120L;

        switch (uMsg)
        {
            case WM_NCHITTEST:
                // Every point reports as client area, so edges and the top strip give no drag or
                // resize.
                return new(1); // HTCLIENT — client area only, no non-client caption/frame interaction

            case WM_NCCALCSIZE:
                // When wParam is 1, returning 0 makes the client area cover the whole window.
                // Other calls go to the default procedure.
                if (wParam.ToInt32() == 1) return IntPtr.Zero; // Client area fills the whole window
                break;

            case WM_SYSCOMMAND:
                {
                    // The low four bits of a system command are masked off before comparing, e.g.
                    // 0xF012 compares as SC_MOVE.
                    long cmd = wParam.ToInt64() & 0xFFF0;
                    if (cmd == SC_CLOSE || cmd == SC_MOVE || cmd == SC_SIZE ||
                        cmd == SC_MAXIMIZE || cmd == SC_RESTORE)
                    {
                        // Any other command reaches DefSubclassProc.
                        return IntPtr.Zero; // Swallow system menu actions
                    }
                    break;
                }
            case WM_DESTROY:
                {
                    // Make sure the taskbar is shown again when the window goes away.
                    var taskbarHWnd = NativeMethods.FindWindow("Shell_TrayWnd", null);
                    if (taskbarHWnd != IntPtr.Zero)
                    {
                        NativeMethods.ShowWindow(taskbarHWnd, 5); // SW_SHOW
                    }
                    // This resets the static delegate, so the next enter installs a fresh
                    // subclass.
                    RemoveSubclass(hWnd);
                    break; // Let the default procedure handle WM_DESTROY
                }
        }

        return NativeMethods.DefSubclassProc(hWnd, uMsg, wParam, lParam);
    }

    #endregion
}
