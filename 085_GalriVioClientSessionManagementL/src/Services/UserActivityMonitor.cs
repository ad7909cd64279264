/*
 * Feeds Windows input into the inactivity timer by attaching pointer and key handlers to the root
 * content of the first MAUI window, each of which calls Timer.NotifyActivity. It also shows the
 * shared OverlayState countdown when the timer warns and hides it on the next activity.
 * InitializeServiceInternal attaches the handlers on the main thread, DestroyInternal removes
 * them, and _root records whether they are attached.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using GalriVio.Client.SessionManagementLibrary.Services;

namespace GalriVio.Client.SessionManagementLibrary.UI.MAUI.Services;

/// <summary>
/// UserActivityMonitor class for monitoring user activity
/// </summary>
public class UserActivityMonitor : UserActivityMonitorBase
{
    /// <summary>
    /// Non-null only while the handlers are attached; it is set inside the main-thread action, not
    /// when InitializeService returns.
    /// </summary>
    private FrameworkElement? _root;

    public UserActivityMonitor(SessionManagerService sessionManagerService, SettingsLibrary.Interfaces.ISettingsService settingsService) : base(sessionManagerService, settingsService)
    {
    }

    /// <summary>
    /// Runs on the main thread through Destroy. It removes exactly the handlers added in
    /// InitializeService, and the null check makes repeated calls do nothing.
    /// </summary>
    protected override void DestroyInternal()
    {
        if (this._root == null) return;
        this._root.PointerPressed -= this.RootOnPointerActivity;
        this._root.PointerMoved -= this.RootOnPointerActivity;
        this._root.PointerReleased -= this.RootOnPointerActivity;
        this._root.KeyDown -= this.RootOnKeyDown;
        this.Timer.WarnUserLimitExceeded -= this.Timer_WarnUserLimitExceeded;
        this.Timer.ActivyDetected -= this.Timer_ActivyDetected;
        this._root = null;
    }


    private void RootOnPointerActivity(object sender, PointerRoutedEventArgs e) => this.Timer.NotifyActivity();
    private void RootOnKeyDown(object sender, KeyRoutedEventArgs e) => this.Timer.NotifyActivity();

    private void Timer_WarnUserLimitExceeded(object? sender, EventArgs e)
    {
        // The OverlayState is read from the application resources under the key OverlayState; the
        // visibility check keeps a second warning from restarting a countdown that is already
        // open.
        if (!((Models.OverlayState)Microsoft.Maui.Controls.Application.Current.Resources["OverlayState"]).IsCountdownVisible)
            ((Models.OverlayState)Microsoft.Maui.Controls.Application.Current.Resources["OverlayState"]).ShowCountdown(TimeSpan.FromSeconds(this.Timer.WarnUserSeconds));
    }

    private void Timer_ActivyDetected(object? sender, EventArgs e)
    {

        if (((Models.OverlayState)Microsoft.Maui.Controls.Application.Current.Resources["OverlayState"]).IsCountdownVisible)
            ((Models.OverlayState)Microsoft.Maui.Controls.Application.Current.Resources["OverlayState"]).HideCountdown();
    }

    /// <summary>
    /// Runs only when nothing is attached yet, and always uses the first window of the application.
    /// </summary>
    public override void InitializeServiceInternal()
    {
        if (this._root == null)
            if (Microsoft.Maui.Controls.Application.Current.Windows[0] is { } window)
                InitializeService(window);
    }

    private void InitializeService(Microsoft.Maui.Controls.Window w)
    {
        Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() =>
        {
            // The MAUI window's platform view is cast to a WinUI window, whose content is the
            // element that receives the routed input events.
            var platformWindow = (Microsoft.UI.Xaml.Window)w.Handler!.PlatformView!;
            this._root = (FrameworkElement)platformWindow.Content;
            this._root.PointerPressed += this.RootOnPointerActivity;
            this._root.PointerMoved += this.RootOnPointerActivity;
            this._root.PointerReleased += this.RootOnPointerActivity;
            this._root.KeyDown += this.RootOnKeyDown;
            this.Timer.WarnUserLimitExceeded += this.Timer_WarnUserLimitExceeded;
            this.Timer.ActivyDetected += this.Timer_ActivyDetected;
        });
    }

    /// <summary>
    /// Does nothing until handlers are attached; otherwise Destroy queues their removal.
    /// </summary>
    public override void Stop()
    {
        if (this._root == null) return;
        this.Destroy();
    }
}
