/*
 * Constructs a simple layer named "Session Button" and tags it with the SessionButton layer type.
 */
namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Models.AdvancedEditorManagement;

public class SessionButtonLayer : SimpleAdvancedLayer
{
    public SessionButtonLayer()
    {
        Name = "Session Button";
        LayerType = Enums.AdvancedLayerType.SessionButton;
    }
}
