/*
 * Builds a new editor layer for a given layer type and canvas ratio and prepares it for the
 * editor. CreateLayer picks a concrete layer class. ConfigureLayerProperties then sets the canvas
 * size from AdvanceTemplateSize, copies the default Rect from AdvancedLayerDefaults into both the
 * scale and safe-design bounds, and calls CalculateCanvasRatios. Finally it switches on the type
 * to choose which editor controls the layer exposes and its starting color.
 */
using GalriVio.AiPhotoBoothProClassLibrary.Enums;
using Microsoft.Maui.Media;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Models.AdvancedEditorManagement;

public static class AdvancedLayerFactory
{
    public static AdvancedLayerBase CreateLayer(AdvancedLayerType layerType, AdvanceSizeType currentRatio)
    {
        // Text, Image, Shape and GalleryButton get their own classes; every other type, including
        // SessionButton and LiveCameraPreview, becomes a GenericLayer that carries the requested
        // type.
        var layer = layerType switch
        {
            AdvancedLayerType.Text => new TextLayer(),
            AdvancedLayerType.Image => new ImageLayer(),
            AdvancedLayerType.Shape => new ShapeLayer(),
            AdvancedLayerType.GalleryButton => new GalleryButtonLayer(),
            _ => (AdvancedLayerBase)new GenericLayer(layerType)
        };

        // Apply UI visibility rules based on layer type
        ConfigureLayerProperties(layer, layerType, currentRatio);
        return layer;
    }

    private static void ConfigureLayerProperties(AdvancedLayerBase layer, AdvancedLayerType layerType, AdvanceSizeType currentRatio)
    {
        // The canvas size is taken from the paper size of the same ratio used for the layout
        // lookup below, so the canvas and the layer bounds describe one ratio.
        var paperSize = AdvanceTemplateSize.GetPaperSize(currentRatio);
        layer.CanvasWidth = paperSize.Width;
        layer.CanvasHeight = paperSize.Height;

        var layout = AdvancedLayerDefaults.GetLayout(layerType, currentRatio);

        // The same Rect fills both the Scale and SafeDesign values, so a fresh layer starts with
        // its current bounds equal to its design bounds.
        layer.ScaleWidth = layout.Width;
        layer.ScaleHeight = layout.Height;
        layer.ScaleX = layout.X;
        layer.ScaleY = layout.Y;

        // Set exact design bounds to match the safe ratio frame
        layer.SafeDesignWidth = layout.Width;
        layer.SafeDesignHeight = layout.Height;
        layer.SafeDesignX = layout.X;
        layer.SafeDesignY = layout.Y;

        // Called only after the canvas size and both sets of bounds are assigned, so it runs on
        // this ratio's values.
        layer.CalculateCanvasRatios();

        // Center alignment and HasFill true are set for every type; the switch below turns HasFill
        // off for Text, SessionButton, LiveCameraPreview and GalleryButton, leaving it on for
        // Image and Shape.
        layer.SelectedAlignmentType = TemplateManagementLibrary.Core.Enums.AlignmentType.Center;
        layer.HasFill = true;

        // Types without a case keep only the common settings above, and flags a case does not
        // touch keep their existing values.
        switch (layerType)
        {
            case AdvancedLayerType.Text:
                layer.HasQrSettings = false;
                layer.HasFontAttributes = true;
                layer.HasColorPicker = true;
                layer.HasTextInput = true;
                layer.HasSolidColor = true;
                layer.HasGradient = false;
                layer.TextForegroundColor = "#6938EF";
                layer.SolidColor = "#6938EF";
                layer.RequiresFrameBackground = false;
                layer.HasFill = false;
                break;
            case AdvancedLayerType.Image:
                layer.HasQrSettings = false;
                layer.HasUploadImage = true;
                layer.HasSolidColor = true;
                layer.HasGradient = false;
                layer.SolidColor = "#DD2590";
                layer.RequiresFrameBackground = false;
                break;
            case AdvancedLayerType.Shape:
                layer.HasQrSettings = false;
                layer.HasShapePicker = true;
                layer.HasColorPicker = true;
                layer.HasSolidColor = true;
                layer.HasGradient = false;
                layer.SolidColor = "#DD2590";
                layer.RequiresFrameBackground = false;
                break;
            // Session buttons get text input, an alignment picker and custom scale, and start with
            // the default icon set plus one image file per capture mode: photo, GIF, video and
            // boomerang.
            case AdvancedLayerType.SessionButton:
                layer.HasQrSettings = false;
                layer.HasColorPicker = false;
                layer.HasSolidColor = true;
                layer.HasGradient = false;
                layer.RequiresFrameBackground = false;
                layer.HasSessionButtons = true;
                layer.SolidColor = "#079455";
                layer.HasAlignmentPicker = true;
                layer.HasFill = false;
                layer.HasTextInput = true;
                layer.SessionButtonsIcon = SessionButtonsIcon.UseDefault;
                layer.HasCustomScale = true;
                    layer.PhotoIconSource = "cameraicon.png";
                    layer.GifIconSource = "gif.png";
                    layer.VideoIconSource = "videoicon.png";
                    layer.BoomerangIconSource = "boomerangicon.png";

                break;
            case AdvancedLayerType.LiveCameraPreview:
                layer.HasQrSettings = false;
                layer.HasColorPicker = false;
                layer.HasSolidColor = true;
                layer.HasGradient = false;
                layer.SolidColor = "#088AB2";
                layer.HasFill = false;
                layer.HasLivePreview = true;
                layer.RequiresFrameBackground = false;
                break;
            // Gallery buttons turn off the text, font, upload, shape, session and live-preview
            // flags, so among the flags set here only gallery settings, alignment, solid color and
            // custom scale stay on.
            case AdvancedLayerType.GalleryButton:
                layer.HasGallerySettings = true;
                layer.HasQrSettings = false;
                layer.HasAlignmentPicker = true;
                layer.HasFill = false;
                layer.HasColorPicker = false;
                layer.HasFontAttributes = false;
                layer.HasTextInput = false;
                layer.HasUploadImage = false;
                layer.HasShapePicker = false;
                layer.HasSessionButtons = false;
                layer.HasLivePreview = false;
                    layer.HasSolidColor = true;
                    layer.SolidColor = "#F59E0B";
                    layer.RequiresFrameBackground = false;
                layer.HasCustomScale = true;
                break;
        }
    }
}
