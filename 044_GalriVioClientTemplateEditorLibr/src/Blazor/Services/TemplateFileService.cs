/*
 * Converts templates between JSON text, files, bundled app-package assets and the editor's layer
 * model. LoadFromJson and SaveToJson are the core pair, and ImportFromFileAsync and
 * ExportToFileAsync wrap them around FileHelper reads and writes. Every serializer call uses one
 * camelCase, indented options instance, so exported files load back with the same property names.
 * Bundled templates are read in two steps: LoadBundledTemplateJsonAsync fetches the raw text and
 * LoadBundledTemplate parses it, and each returns null instead of throwing. ToEditorLayers and
 * FromEditorState copy layer fields in opposite directions and convert the AI content type and
 * image alignment between strings and typed values.
 */
using System.Text.Json;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Models;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.TemplateManagementLibrary.Core.Enums;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Services;

public class TemplateFileService
{
    /// <summary>
    /// Reading uses the same camelCase policy and does not enable case-insensitive matching, so
    /// JSON properties written in another casing are not matched and stay at their defaults.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

    public AkTemplate LoadFromJson(string json)
    {
        // The JSON literal null deserializes to null, and that case becomes an empty AkTemplate.
        // Malformed JSON throws here, and of this class's callers only LoadBundledTemplate catches
        // that.
        return JsonSerializer.Deserialize<AkTemplate>(json, _jsonOptions) ?? new AkTemplate();
    }

    public string SaveToJson(AkTemplate template)
    {
        // The caller's own template object is stamped before serializing, so its ModifiedAt
        // changes even if a later file write fails. This step needs Metadata to be non-null.
        template.Metadata.ModifiedAt = DateTime.UtcNow;
        return JsonSerializer.Serialize(template, _jsonOptions);
    }

    public async Task<AkTemplate> ImportFromFileAsync(string filePath)
    {
        var content = await FileHelper.ReadAllTextAsync(filePath);
        return LoadFromJson(content);
    }

    public async Task ExportToFileAsync(AkTemplate template, string filePath)
    {
        // Export goes through SaveToJson, so exporting also updates the template's ModifiedAt.
        var json = SaveToJson(template);
        await FileHelper.WriteAllTextAsync(filePath, json);
    }

    public async Task<string?> LoadBundledTemplateJsonAsync(string designId)
    {
        try
        {
            // The asset path is built from designId. A missing asset or any other failure while
            // opening or reading is caught below and returns null.
            using var stream = await FileSystem.OpenAppPackageFileAsync($"wwwroot/templates/{designId}.aktemplate");
            using var reader = new StreamReader(stream);
            return await reader.ReadToEndAsync();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// This takes JSON text, not an id. Malformed JSON returns null, while the literal null returns
    /// an empty template through LoadFromJson.
    /// </summary>
    public AkTemplate? LoadBundledTemplate(string json)
    {
        try
        {
            return LoadFromJson(json);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// This is a field-by-field copy, so a property added to both layer types has to be added here
    /// and in FromEditorState, or it is dropped on a round trip. Unknown, null or empty alignment
    /// strings fall back to Center. Because Enum.TryParse also accepts numeric strings, "2" parses
    /// even when no member has that value.
    /// </summary>
    public static List<TemplateLayer> ToEditorLayers(AkTemplate template)
    {
        return template.Layers.Select(l => new TemplateLayer
        {
            Id = l.Id,
            Name = l.Name,
            Type = l.Type,
            IsVisible = l.IsVisible,
            IsLocked = l.IsLocked,
            X = l.X,
            Y = l.Y,
            Width = l.Width,
            Height = l.Height,
            Rotation = l.Rotation,
            Fill = l.Fill,
            Opacity = l.Opacity,
            BorderRadius = l.BorderRadius,
            TextContent = l.TextContent,
            FontSize = l.FontSize,
            FontFamily = l.FontFamily,
            FontStyle = l.FontStyle,
            TextColor = l.TextColor,
            TextAlign = l.TextAlign,
            ImageData = l.ImageData,
            ObjectFit = l.ObjectFit,
            VideoData = l.VideoData,
            VideoLocalId = l.VideoLocalId,
            BorderWidth = l.BorderWidth,
            BorderColor = l.BorderColor,
            LineHeight = l.LineHeight,
            GroupId = l.GroupId,
            GroupName = l.GroupName,
            PoseIndex = l.PoseIndex,
            AspectRatio = l.AspectRatio,
            ShapeType = l.ShapeType,
            ShadowX = l.ShadowX,
            ShadowY = l.ShadowY,
            ShadowBlur = l.ShadowBlur,
            ShadowColor = l.ShadowColor,
            Filter = l.Filter,
            SelectedAiContentType = GalriVio.Client.TemplateManagementLibrary.Services.TemplateLayerCatalog
                .CanonicalAiContent(l.SelectedAiContentType),
            ImageAlignment = Enum.TryParse<AlignmentType>(l.ImageAlignment, out var a) ? a : AlignmentType.Center,
            SelectedLeadAnswerNumber = l.SelectedLeadAnswerNumber
        }).ToList();
    }

    /// <summary>
    /// Builds a new template with one layer per view-model layer, in the same order. Enums are
    /// written with ToString, which ToEditorLayers reads back for alignment. Metadata is created
    /// fresh, so its fields other than ModifiedAt keep their defaults and are not carried over from
    /// an earlier loaded template.
    /// </summary>
    public static AkTemplate FromEditorState(TemplateEditorViewModel vm)
    {
        return new AkTemplate
        {
            Name = vm.TemplateName,
            Canvas = new AkTemplateCanvas { Width = vm.CanvasWidth, Height = vm.CanvasHeight },
            BackgroundColor = vm.BackgroundColor,
            Layers = vm.Layers.Select(l => new AkTemplateLayer
            {
                Id = l.Id,
                Name = l.Name,
                Type = l.Type,
                IsVisible = l.IsVisible,
                IsLocked = l.IsLocked,
                X = l.X,
                Y = l.Y,
                Width = l.Width,
                Height = l.Height,
                Rotation = l.Rotation,
                Fill = l.Fill,
                Opacity = l.Opacity,
                BorderRadius = l.BorderRadius,
                TextContent = l.TextContent,
                FontSize = l.FontSize,
                FontFamily = l.FontFamily,
                FontStyle = l.FontStyle,
                TextColor = l.TextColor,
                TextAlign = l.TextAlign,
                ImageData = l.ImageData,
                ObjectFit = l.ObjectFit,
                VideoData = l.VideoData,
                VideoLocalId = l.VideoLocalId,
                BorderWidth = l.BorderWidth,
                BorderColor = l.BorderColor,
                LineHeight = l.LineHeight,
                GroupId = l.GroupId,
                GroupName = l.GroupName,
                PoseIndex = l.PoseIndex,
                AspectRatio = l.AspectRatio,
                ShapeType = l.ShapeType,
                ShadowX = l.ShadowX,
                ShadowY = l.ShadowY,
                ShadowBlur = l.ShadowBlur,
                ShadowColor = l.ShadowColor,
                Filter = l.Filter,
                SelectedAiContentType = l.SelectedAiContentType.ToString(),
                ImageAlignment = l.ImageAlignment.ToString(),
                SelectedLeadAnswerNumber = l.SelectedLeadAnswerNumber
            }).ToList(),
            Metadata = new AkTemplateMetadata { ModifiedAt = DateTime.UtcNow }
        };
    }
}
