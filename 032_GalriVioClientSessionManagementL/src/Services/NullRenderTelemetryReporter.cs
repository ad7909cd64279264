using GalriVio.Client.SessionManagementLibrary.Interfaces;

namespace GalriVio.Client.SessionManagementLibrary.Services;

/// <summary>
/// No-op default for environments that want render telemetry to disappear
/// without per-call-site guards.
/// </summary>
public sealed class NullRenderTelemetryReporter : IRenderTelemetryReporter
{
    /// <summary>
    /// Holds no state, so this one shared instance can serve every caller.
    /// </summary>
    public static readonly NullRenderTelemetryReporter Instance = new();

    /// <summary>
    /// Accepts null or empty attribute arrays and discards all input.
    /// </summary>
    public void ReportRender(params (string Name, object? Value)[] attributes) { }
}
