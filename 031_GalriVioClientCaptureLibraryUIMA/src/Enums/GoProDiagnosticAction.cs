namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Enums;

/// <summary>
/// Result of a Go Pro diagnostic dialog interaction.
/// </summary>
public enum GoProDiagnosticAction
{
    /// <summary>User clicked Retry.</summary>
    Retry,
    /// <summary>User clicked "Force Reconnect".</summary>
    ForceReconnect,
    /// <summary>User clicked Skip / Cancel.</summary>
    Skip,
    /// <summary>The pair completed successfully (used internally to close the dialog).</summary>
    AutoSucceeded,
}
