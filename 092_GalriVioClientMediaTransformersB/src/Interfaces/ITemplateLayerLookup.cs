using GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;

namespace GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;

/// <summary>
/// Reads the host's template store.
/// </summary>
public interface ITemplateLayerLookup
{
	/// <summary>
	/// When currentEventOnly is false, the search is not limited to the current event.
	/// </summary>
	IReadOnlyList<TemplateLayerUsage> FindLayers(string layerType, bool currentEventOnly);

	/// <summary>Raised when a template is added to the current event.
	/// Carries the template's id.</summary>
	event EventHandler<int>? TemplateAddedToCurrentEvent;
}
