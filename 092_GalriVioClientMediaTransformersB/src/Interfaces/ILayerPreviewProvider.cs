/*
 * Defines what a preview provider supplies for the layer types it names: each type's gallery and
 * action, the handling of gallery picks, previews run asynchronously, and default settings as
 * JSON.
 */
using System.Collections.ObjectModel;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;
using GalriVio.Client.SettingsLibrary.Interfaces;

namespace GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;

public interface ILayerPreviewProvider
{
	IReadOnlyCollection<string> LayerTypes { get; }

	LayerPreviewAction UtilityAction { get; }

	ObservableCollection<IGalleryItemBase> GetGallery(string layerType);

	LayerPreviewAction GetAction(string layerType);

	LayerPreviewSelection SelectGalleryItem(string layerType, IGalleryItemBase item);

	Task<LayerPreviewResult> RunAsync(LayerPreviewRequest request, CancellationToken cancellationToken = default);

	string CreateDefaultSettingsJson(string layerType);
}
