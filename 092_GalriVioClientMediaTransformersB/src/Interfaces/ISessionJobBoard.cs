/*
 * Gives transformers a view of the session: its jobs per transformer key, each job's layer and
 * template settings, and calls to report changes.
 */
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Session;

namespace GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;

public interface ISessionJobBoard
{
	string SessionFormat { get; }

	IReadOnlyList<IMediaTransformerJob> Jobs(string transformerKey);

	ISessionLayer? LayerOf(IMediaTransformerJob job);

	string GetTemplateSetting(string name);

	void RequestChanged(IEnumerable<IMediaTransformerJob>? jobs, bool announceSelection);

	void SessionStateChanged();
}
