/*
 * Constructs a simple layer named "Gallery Button" and tags it with the GalleryButton layer type.
 */
namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Models.AdvancedEditorManagement;

public class GalleryButtonLayer : SimpleAdvancedLayer
{
    public GalleryButtonLayer()
    {
        Name = "Gallery Button";
        LayerType = Enums.AdvancedLayerType.GalleryButton;
    }
}
