namespace GalriVio.Client.MediaTransformersBaseLibrary.Models.Session;

/// <summary>
/// What a session transformer takes as input.
/// </summary>
public enum SessionInputSource
{
	/// <summary>The layer transforms its capture's own picture.</summary>
	Capture,

	/// <summary>The layer's pipeline transforms the session's video.</summary>
	SessionVideo,

}

/// <summary>
/// What one capture's run produced.
/// </summary>
public enum SessionJobOutcomeKind
{
	/// <summary>Not reported by the run yet.</summary>
	Pending,

	/// <summary>The capture's output is ready.</summary>
	Success,

	/// <summary>This capture's run failed.</summary>
	SoftFailure,

	/// <summary>Some input of the whole session is wrong; retrying cannot help.</summary>
	HardFailure,
}
