/*
 * Immutable record naming one layer and its settings JSON within a template.
 */
namespace GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;

public sealed record TemplateLayerUsage(
    int TemplateLocalId,
    string TemplateName,
    string LayerName,
    string LayerSettingsJson);
