using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Session;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;

namespace GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;

/// <summary>
/// An AI transformer a session hosts.
/// </summary>
public interface ISessionMediaTransformer
{
	/// <summary>
	/// Registration skips duplicates by implementation type, not by this key.
	/// </summary>
	string Key { get; }

	/// <summary>The layer types this transformer claims.</summary>
	IReadOnlyCollection<string> LayerTypes { get; }

	/// <summary>
	/// The layer types whose output this transformer's input is. Empty means a
	/// capture's own footage feeds it directly.
	/// </summary>
	IReadOnlyCollection<string> UpstreamKeys { get; }

	/// <summary>The upstream key a given layer asks for; empty when it feeds directly.</summary>
	string UpstreamKeyFor(ISessionLayer layer);

	/// <summary>What this transformer needs as input.</summary>
	SessionInputSource InputSource { get; }

	/// <summary>
	/// True when a job may start only once its capture's media is uploaded; otherwise it starts
	/// from the local file.
	/// </summary>
	bool RequiresFinishedMedia { get; }

	/// <summary>Longest input the hosted pipeline accepts. Null: no limit.</summary>
	double? MaxInputDurationSeconds { get; }

	/// <summary>
	/// The result failure code that makes the whole session fail. Null: none.
	/// </summary>
	string? HardFailureSessionCode { get; }

	string ErrorTitleKey { get; }

	bool ResultSharedByLinkedLayers { get; }

	bool KeepLayerWhenNoResult { get; }

	bool PreviewWaitsForSelection { get; }

	bool IntermediateRenderWaitsForResult { get; }

	bool StampsSessionCloudId { get; }

	bool AnnouncesAutoSelection { get; }

	IMediaTransformerJob CreateJob(SessionJobRequest request);

	/// <summary>Loads the job of a stored result.</summary>
	IMediaTransformerJob Load(int resultLocalId);

	/// <summary>Attaches a job to its input footage before any processing.</summary>
	void BindInput(IMediaTransformerJob job, SessionJobInput input);

	/// <summary>
	/// The session cloud id may be null. The callback receives the finished job.
	/// </summary>
	void Run(IMediaTransformerJob job, SessionJobInput input, string? sessionCloudId, Action<IMediaTransformerJob> onCompleted);

	void StampSessionCloudId(IMediaTransformerJob job, string sessionCloudId);

	/// <summary>True when a job of this transformer's result type attaches to a layer of
	/// the given type.</summary>
	bool BelongsToLayer(IMediaTransformerJob job, string layerType);

	/// <summary>
	/// The kinds of outcome are Pending, Success, SoftFailure and HardFailure. A hard failure means
	/// retrying cannot help.
	/// </summary>
	SessionJobOutcome Evaluate(IMediaTransformerJob job);

	MediaLocalEntity? ResolveResultMedia(IMediaTransformerJob job);

	/// <summary>The media a finished result's render takes, given the render options
	/// the capture asked of it.</summary>
	MediaLocalEntity? ResolveRenderMedia(IMediaTransformerJob job, SessionRenderOptions options);

	/// <summary>Credits spent on the named results.</summary>
	float ConsumedCredits(List<int> resultLocalIds);

	bool IsFinalWorkPending(IMediaTransformerJob job);

	/// <summary>
	/// Takes the message to record for the abandoned job.
	/// </summary>
	void Abandon(IMediaTransformerJob job, string message);

	InteractivePromptNeeds GetPromptNeeds(IMediaTransformerJob job);

	void ApplyPromptParameters(IMediaTransformerJob job, InteractivePromptParameters parameters);
}
