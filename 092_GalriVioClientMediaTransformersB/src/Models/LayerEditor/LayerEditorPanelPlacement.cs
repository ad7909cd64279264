/*
 * Where an editor panel appears; GalleryCardOverlay evaluates to 2.
 */
namespace GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;

public enum LayerEditorPanelPlacement
{
	Properties = 0,
	Preview = 1,
	GalleryCardOverlay = 1 << 1
}
