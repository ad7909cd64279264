/*
 * Flattens a BlazorTemplateLayer into a snapshot of the settings a renderer reads: geometry,
 * shadow, text, fill, border and chroma key. The constructor copies each layer property and
 * substitutes defaults for null strings. Media, QrData and LeadAnswerText stay null until the code
 * building the render input assigns them.
 */
using GalriVio.Client.TemplateManagementLibrary.Models.Blazor;
using GalriVio.Client.FileManagementLibrary.Models.Entities;

namespace GalriVio.Client.TemplateManagementLibrary.Models;

using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

public class LayerRenderInput
{
    /// <summary>
    /// This is the only constructor, and it assigns every property except Media, QrData and
    /// LeadAnswerText, so the initializers below are always overwritten. For example, Opacity and
    /// ChromeKeyThreshold take the layer's values, not 1 and 100. The null fallbacks match those
    /// initializers, so a layer with a null TextColor gets "#000000" and a layer with a null Filter
    /// gets "none".
    /// </summary>
    public LayerRenderInput(BlazorTemplateLayer layer)
    {
        LayerType = layer.LayerType;
        ShapeType = layer.ShapeType;
        X = layer.X;
        Y = layer.Y;
        Width = layer.Width;
        Height = layer.Height;
        Rotation = layer.Rotation;
        ShadowX = layer.ShadowX;
        ShadowY = layer.ShadowY;
        ShadowBlur = layer.ShadowBlur;
        ShadowColor = layer.ShadowColor ?? "";
        Filter = layer.Filter ?? "none";
        TextContent = layer.TextContent ?? "";
        FontSize = layer.FontSize;
        FontFamily = layer.FontFamily ?? "";
        FontStyle = layer.FontStyle;
        Italic = layer.Italic;
        TextColor = layer.TextColor ?? "#000000";
        TextAlign = layer.TextAlign;
        LineHeight = layer.LineHeight;
        // FillColor and the numeric, enum and bool settings are copied as they are, without the
        // fallbacks used for the strings around them.
        FillColor = layer.FillColor;
        BorderColor = layer.BorderColor ?? "";
        BorderWidth = layer.BorderWidth;
        Opacity = layer.Opacity;
        CornerRadius = layer.CornerRadius;
        ObjectFit = layer.ObjectFit;
        ChromeKeyColor = layer.ChromeKeyColor ?? "#00FF00";
        ChromeKeyThreshold = layer.ChromeKeyThreshold;
        ClearBackground = layer.ClearBackground;
        Name = layer.Name ?? "";
        PoseIndex = layer.PoseIndex;
    }

    public string LayerType { get; set; } = "Capture";
    public string Name { get; set; } = "";
    public ShapeType ShapeType { get; set; }
    /// <summary>
    /// Not set by the constructor; these stay null unless assigned afterwards.
    /// </summary>
    public MediaLocalEntity? Media { get; set; }
    public string? QrData { get; set; }
    public string? LeadAnswerText { get; set; }
    public int PoseIndex { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public double Rotation { get; set; }
    public double ShadowX { get; set; }
    public double ShadowY { get; set; }
    public double ShadowBlur { get; set; }
    public string ShadowColor { get; set; } = "";
    public string Filter { get; set; } = "none";
    public string TextContent { get; set; } = "";
    public double FontSize { get; set; }
    public string FontFamily { get; set; } = "";
    public FontWeightType FontStyle { get; set; } = FontWeightType.Normal;
    public bool Italic { get; set; }
    public string TextColor { get; set; } = "#000000";
    public TextAlignType TextAlign { get; set; }
    public double LineHeight { get; set; }
    public ColorSettingEntry FillColor { get; set; }
    public string BorderColor { get; set; } = "";
    public double BorderWidth { get; set; }
    public double Opacity { get; set; } = 1d;
    public double CornerRadius { get; set; }
    public MediaDisplayMode ObjectFit { get; set; }
    public string ChromeKeyColor { get; set; } = "#00FF00";
    public int ChromeKeyThreshold { get; set; } = 100;
    public bool ClearBackground { get; set; }
}
