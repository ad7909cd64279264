/*
 * Constructs a simple layer named "Text" and tags it with the Text layer type.
 */
using GalriVio.TemplateManagementLibrary.Core.Enums;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Models.AdvancedEditorManagement;

public class TextLayer : SimpleAdvancedLayer
{
    public TextLayer()
    {
        Name = "Text";
        LayerType = Enums.AdvancedLayerType.Text;
    }
}
