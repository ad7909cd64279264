/*
 * Constructs a simple layer named "Image" whose layer type is Image.
 */
namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Models.AdvancedEditorManagement;

public class ImageLayer : SimpleAdvancedLayer
{
    public ImageLayer()
    {
        Name = "Image";
        LayerType = Enums.AdvancedLayerType.Image;
    }
}
