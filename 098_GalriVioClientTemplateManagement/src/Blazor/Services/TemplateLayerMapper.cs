/*
 * Converts a stored editor layer into the editor's TemplateLayer view model. Most values are
 * copied as they are. Enum values are turned into the lowercase strings or restricted values that
 * the view model holds.
 */
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models;

namespace GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.Services;

public static class TemplateLayerMapper
{
    /// <summary>
    /// Enums become their lowercase names, with two exceptions. Rectangle becomes "rect", matching
    /// the view model's default. Custom image alignment is replaced by Center. FontStyle joins the
    /// weight word with " italic", so Bold plus Italic gives "bold italic", while an unlisted
    /// weight plus Italic gives " italic" with a leading space. Id is copied, which replaces the
    /// view model's new GUID. ImageData and VideoData are not set here, so they stay null.
    /// </summary>
    public static Blazor.ViewModels.TemplateLayer FromBlazorEntityLayer(Client.TemplateManagementLibrary.Models.Blazor.BlazorTemplateLayer bl) => new()
    {
        Id = bl.Id, Name = bl.Name, Type = bl.LayerType.ToString().ToLowerInvariant(),
        IsVisible = bl.IsVisible, IsLocked = bl.IsLocked,
        X = bl.X, Y = bl.Y, Width = bl.Width, Height = bl.Height, Rotation = bl.Rotation,
        Fill = bl.FillColor, Opacity = bl.Opacity, BorderRadius = bl.CornerRadius,
        TextContent = bl.TextContent, FontSize = bl.FontSize, FontFamily = bl.FontFamily,
        FontStyle = (bl.FontStyle switch { FontWeightType.Bold => "bold", FontWeightType.Normal => "normal",
            FontWeightType.Regular => "regular", FontWeightType.Medium => "medium", FontWeightType.Black => "black",
            FontWeightType.Semibold => "semibold", _ => "" }) + (bl.Italic ? " italic" : ""),
        TextColor = bl.TextColor, TextAlign = bl.TextAlign.ToString().ToLowerInvariant(),
        LineHeight = bl.LineHeight,
        ImageCloudId = bl.ImageCloudId, VideoLocalId = bl.VideoLocalId, VideoCloudId = bl.VideoCloudId,
        ObjectFit = bl.ObjectFit.ToString().ToLowerInvariant(),
        BorderWidth = bl.BorderWidth, BorderColor = bl.BorderColor,
        ShadowX = bl.ShadowX, ShadowY = bl.ShadowY, ShadowBlur = bl.ShadowBlur,
        ShadowColor = bl.ShadowColor, Filter = bl.Filter,
        GroupId = bl.GroupId, GroupName = bl.GroupName, SourceLayerId = bl.SourceLayerId,
        PoseIndex = bl.PoseIndex,
        AspectRatio = bl.AspectRatio,
        ShapeType = bl.ShapeType == ShapeType.Rectangle ? "rect" : bl.ShapeType.ToString().ToLowerInvariant(),
        SelectedAiContentType = bl.SelectedAiContentType,
        ImageAlignment = bl.ImageAlignment == AlignmentType.Custom ? AlignmentType.Center : bl.ImageAlignment,
        ChromeKeyColor = bl.ChromeKeyColor,
        ChromeKeyThreshold = bl.ChromeKeyThreshold,
        ClearBackground = bl.ClearBackground,
        SelectedLeadAnswerNumber = bl.SelectedLeadAnswerNumber.ToString(),
        LayerSettingsJsonRaw = bl.LayerSettingsJson
    };
}
