using GalriVio.Client.CaptureLibrary.UI.MAUI.Enums;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Interfaces;

/// <summary>
/// Modal shown while a GoPro-connection probe is in flight.
/// </summary>
public interface IGoProDiagnosticDialog
{
    /// <summary>
    /// Show the dialog and return a handle for the caller to drive probing
    /// + listen for user-actions.
    /// </summary>
    IGoProDiagnosticHandle Show(GoProDiagnosticContext ctx);
}

/// <summary>
/// Lifetime handle returned by IGoProDiagnosticDialog.Show. The probe driver
/// pushes attempt-progress updates via <see cref="ReportAttempt"/> and the
/// dialog renders them; user actions (Retry / Skip / Force-Reconnect)
/// surface to <see cref="WaitForUserActionAsync"/>.
/// </summary>
public interface IGoProDiagnosticHandle : IAsyncDisposable
{
    /// <summary>
    /// Block until the user clicks Retry / Skip / Force-Reconnect, or until the
    /// passed-in cancellation token fires. Returns the action the user picked.
    /// </summary>
    Task<GoProDiagnosticAction> WaitForUserActionAsync(CancellationToken ct);

    /// <summary>
    /// Push per-attempt status to the dialog.
    /// </summary>
    void ReportAttempt(int attemptNumber, bool success, string statusMsg, long elapsedMs);

    /// <summary>
    /// Tell the dialog the pair succeeded — closes it from inside.
    /// </summary>
    void CloseWithSuccess();
}
