using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;

/// <summary>
/// The job summary the manager works with, whatever the transformer.
/// </summary>
public interface IMediaTransformerJob
{
	int LocalId { get; }

	/// <summary>
	/// May be null.
	/// </summary>
	string? CloudId { get; }

	int CaptureResultLocalId { get; }

	ProcessLocalResultStatus ProcessStatus { get; }

	float CreditsConsumed { get; }

	double EstimatedGenerationTimeSeconds { get; }

	/// <summary>
	/// The entity base starts this at -1.
	/// </summary>
	int ResultMediaLocalId { get; }

	string ResultMediaCloudId { get; }

	MediaType ResultMediaType { get; }

	/// <summary>The transformer's own failure message.</summary>
	string? Message { get; }

	bool HasInput { get; }

	/// <summary>The transformer's own failure-code name. Empty when it has none.</summary>
	string ResultCodeName { get; }

	/// <summary>The job whose finished result feeds this one. Null when a capture feeds it directly.</summary>
	IMediaTransformerJob? UpstreamJob { get; set; }

	/// <summary>
	/// Raised when cloud sync completes.
	/// </summary>
	event EventHandler CloudSyncCompleted;

	/// <summary>Raised when the job is marked as completed.</summary>
	event EventHandler ProcessCompleted;


	/// <summary>
	/// The entity base implements this explicitly and forwards it to its base class.
	/// </summary>
	void ReportInputUpload(bool uploading, bool started, double progress);

}
