namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Models.AdvancedEditorManagement;

    // For utility / placeholder layers that don't need complex logic
    public abstract class SimpleAdvancedLayer : AdvancedLayerBase
    {
        /// <summary>
        /// Returns the enum name, such as "GalleryButton", not the Name property, which can differ.
        /// </summary>
        public override string GetDisplayName() => LayerType.ToString();
    }

    // For things like LivePreview or generic placeholders
    public class GenericLayer : SimpleAdvancedLayer
    {
        /// <summary>
        /// Width and Height are always 200 by 100. The factory sets the Scale and SafeDesign bounds
        /// but not these.
        /// </summary>
        public GenericLayer(GalriVio.AiPhotoBoothProClassLibrary.Enums.AdvancedLayerType type)
        {
            Name = type.ToString();
            LayerType = type;
            Width = 200; Height = 100; // Default
        }
    }
