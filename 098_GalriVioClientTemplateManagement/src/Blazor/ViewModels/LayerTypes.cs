/*
 * Gives editor UI code layer-type metadata from the catalog as tuples and plain values. When a
 * type id is unknown, each lookup falls back to the raw id, an empty string, false, an empty list
 * or a generic circle icon.
 */
using GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.TemplateManagementLibrary.Core.Enums;

namespace GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels;

/// <summary>
/// Static view over <see cref="TemplateLayerCatalog"/>.
/// </summary>
public static class LayerTypes
{
    /// <summary>
    /// A new array is built on every read. Disabled is false for every entry.
    /// </summary>
    public static (string Id, string Name, string Gradient, bool Disabled)[] All =>
        TemplateLayerCatalog.MenuTypes
            .Select(t => (t.EditorId, t.DisplayName, t.CssGradient, false))
            .ToArray();

    /// <summary>
    /// Takes the same shape as All but only covers the catalog types allowed for the given template
    /// type. Disabled is again always false.
    /// </summary>
    public static (string Id, string Name, string Gradient, bool Disabled)[] GetByTemplateType(TemplateType type) =>
        TemplateLayerCatalog.ForTemplateType(type)
            .Select(t => (t.EditorId, t.DisplayName, t.CssGradient, false))
            .ToArray();

    /// <summary>
    /// An unknown id comes back unchanged as its own display name.
    /// </summary>
    public static string GetName(string typeId) =>
        TemplateLayerCatalog.Get(typeId)?.DisplayName ?? typeId;

    public static bool IsSuppliedImage(string typeId) =>
        TemplateLayerCatalog.DrawsSuppliedImage(typeId);

    /// <summary>
    /// "qr" counts as a QR code even if the catalog does not report it as one.
    /// </summary>
    public static bool IsQrCode(string typeId) =>
        typeId == "qr" || TemplateLayerCatalog.DrawsQrCode(typeId);

    /// <summary>
    /// Unknown ids give an empty string, which yields no gradient when used as a CSS value.
    /// </summary>
    public static string GetGradient(string typeId) =>
        TemplateLayerCatalog.Get(typeId)?.CssGradient ?? "";

    /// <summary>
    /// Comparing with true turns a missing catalog entry, which gives null, into false.
    /// </summary>
    public static bool IsCaptureType(string typeId) =>
        TemplateLayerCatalog.Get(typeId)?.UsesCapture == true;

    /// <summary>The C#-side input-source registry keys this layer type consumes.</summary>
    public static IReadOnlyList<string> InputSources(string typeId) =>
        TemplateLayerCatalog.Get(typeId)?.InputSourceKeys ?? Array.Empty<string>();

    public static string GetIcon(string typeId)
    {
        // "frame" always uses this fixed grid icon, even if the catalog has one. Other ids use the
        // catalog icon, or a plain circle when there is no entry or no icon.
        return typeId switch
        {
            "frame" => """<svg width='14' height='14' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2' stroke-linecap='round'><rect x='2' y='2' width='20' height='20' rx='2'/><line x1='2' y1='8' x2='22' y2='8'/><line x1='8' y1='2' x2='8' y2='22'/></svg>""",
            _ => TemplateLayerCatalog.Get(typeId)?.IconSvg
                ?? "<svg width='14' height='14' viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='2'><circle cx='12' cy='12' r='10'/></svg>"
        };
    }
}
