namespace GalriVio.Client.SessionManagementLibrary.Interfaces;

/// <summary>
/// Lightweight telemetry sink for pipeline render operations.
/// </summary>
public interface IRenderTelemetryReporter
{
	/// <summary>Reports a named render operation with arbitrary tag/value pairs.</summary>
	void ReportRender(params (string Name, object? Value)[] attributes);

	/// <summary>Reports a session lifecycle event (start, complete, abandon) with arbitrary tag/value pairs.</summary>
	void ReportSessionEvent(string eventName, params (string Name, object? Value)[] attributes) { }
}
