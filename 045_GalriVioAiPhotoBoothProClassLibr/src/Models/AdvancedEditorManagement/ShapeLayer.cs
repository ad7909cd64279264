/*
 * Constructs a layer named "Shape" with the Shape layer type and its ShapeType set to None.
 */
using GalriVio.TemplateManagementLibrary.Core.Enums;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Models.AdvancedEditorManagement;

public class ShapeLayer : SimpleAdvancedLayer
{
    public ShapeLayer() 
    {
        Name = "Shape";
        LayerType = Enums.AdvancedLayerType.Shape;
        ShapeType = ShapeType.None;
    }
}
