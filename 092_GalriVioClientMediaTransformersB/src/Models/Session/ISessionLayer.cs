namespace GalriVio.Client.MediaTransformersBaseLibrary.Models.Session;

/// <summary>
/// A layer as its transformer sees it: its type, which capture it is stacked over
/// and its settings.
/// </summary>
public interface ISessionLayer
{
	string LayerType { get; }

	/// <summary>
	/// Picks the capture this layer is stacked over.
	/// </summary>
	int CaptureIndex { get; }

	/// <summary>
	/// Settings are read by name and returned as strings.
	/// </summary>
	string GetSetting(string name);
}
