/*
 * Holds the serializable state of one layer in an advanced template: identity and stacking order,
 * geometry kept as both ratio and scale values, a solid or gradient fill, text styling, shape, a
 * linked image or video, and live-preview options. The class has only auto-properties, so the code
 * that reads them decides how they combine.
 */
using GalriVio.AiPhotoBoothProClassLibrary.Enums;
using GalriVio.Client.PhotoCaptureFlowLibrary.Enums;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Models.AdvancedEditorManagement;

public class AdvancedTemplateLayerDto
{
    public string Id { get; set; }
    public string Name { get; set; }
    public int OrderId { get; set; }
    public int ZIndex { get; set; }
    public int PhotoId { get; set; }
    public AdvancedLayerType LayerType { get; set; }
    public double Angle { get; set; }
    public double CornerRadius { get; set; }
    public AlignmentType Alignment { get; set; }

    /// <summary>
    /// The Ratio and Scale groups are stored as separate values, and nothing in this class derives
    /// one from the other, so code that changes one group must update the other itself.
    /// </summary>
    public double RatioX { get; set; }
    public double RatioY { get; set; }
    public double RatioWidth { get; set; }
    public double RatioHeight { get; set; }

    public double ScaleX { get; set; }
    public double ScaleY { get; set; }
    public double ScaleWidth { get; set; }
    public double ScaleHeight { get; set; }

    // Multiplier applied on top of the computed ScaleWidth / ScaleHeight.
    public double CustomScale { get; set; } = 1.0;

    /// <summary>
    /// The HasSolidColor and HasGradient flags sit beside their colour strings, but this class
    /// neither stops both flags from being true nor keeps the strings in step with the flags.
    /// </summary>
    public bool HasSolidColor { get; set; }
    public string SolidColor { get; set; }

    public bool HasGradient { get; set; }
    public string GradientStartColor { get; set; }
    public string GradientEndColor { get; set; }
    public GradientDirection GradientDirection { get; set; }

    public string ForegroundColor { get; set; }
    public string TextForegroundColor { get; set; }

    public string SelectedFontFamilyType { get; set; }
    public FontWeightType SelectedFontWeightType { get; set; }
    public double SelectedFontSizeType { get; set; }
    public TextAlignType SelectedTextAlignType { get; set; }
    public string Text { get; set; }
    public SessionButtonsIcon SessionButtonsIcon { get; set; }

    public ShapeType ShapeType { get; set; }

    public string ImageCloudId { get; set; }
    public int ImageLocalId { get; set; }

    public string VideoCloudId { get; set; }
    public int VideoLocalId { get; set; }

    public bool PreserveImageAspectRatio { get; set; }
    /// <summary>
    /// The initializer supplies Center for new layers. With System.Text.Json, it also applies
    /// when stored JSON omits the field, since the setter is then never called.
    /// </summary>
    public LivePreviewFit LivePreviewFit { get; set; } = LivePreviewFit.Center;
    public bool MirrorLivePreview { get; set; }
}
