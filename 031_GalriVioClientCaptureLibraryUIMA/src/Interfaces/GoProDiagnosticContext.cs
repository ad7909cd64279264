using GalriVio.Client.CaptureLibrary.Enums;
namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Interfaces;

/// <summary>
/// Carries everything the recovery dialog needs to explain what failed and why.
/// "Reason" is a pre-composed sentence built by the caller, so the dialog
/// just renders whatever it is given.
/// </summary>
public sealed class GoProDiagnosticContext
{
    /// <summary>
    /// Init-only properties: the caller fills the context once and the dialog only reads it.
    /// </summary>
    public CaptureMode Mode { get; init; }

    /// <summary>
    /// Pre-composed explanation of what went wrong. Defaults to an empty string.
    /// </summary>
    public string Reason { get; init; } = "";

    /// <summary>How many connection attempts had already been made before the dialog appeared.</summary>
    public int InitialAttempts { get; init; }
}
