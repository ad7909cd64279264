using GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.TemplateManagementLibrary.Core.Models;

namespace GalriVio.Client.TemplateManagementLibrary.Services;

/// <summary>
/// Template view over <see cref="LayerTypeCatalog"/>: registers the built-in layer kinds
/// (TemplateLayerTypes) once, and resolves layer and AI-content keys to their registered form.
/// Feature packages add their own kinds through AddLayerType.
/// </summary>
public static class TemplateLayerCatalog
{
    private static readonly string[] AllTemplateTypes =
        [LayerTypeInfo.PhotoTemplate, LayerTypeInfo.GifVideoTemplate, LayerTypeInfo.VideoPrintTemplate];

    static TemplateLayerCatalog()
    {
        // A kind that a package registered first keeps that registration.
        RegisterBuiltIn(new LayerTypeInfo { Key = TemplateLayerTypes.Capture, DisplayName = "Capture", Order = 0, GradientStart = "#667eea", GradientEnd = "#764ba2", TemplateTypes = AllTemplateTypes, UsesCapture = true, OutputLabelKey = "Capture" });
        RegisterBuiltIn(new LayerTypeInfo { Key = TemplateLayerTypes.Image, DisplayName = "Image", Order = 100, GradientStart = "#f6d365", GradientEnd = "#fda085", TemplateTypes = AllTemplateTypes, DrawsSuppliedImage = true, OfferAsCreateMode = false });
        RegisterBuiltIn(new LayerTypeInfo { Key = TemplateLayerTypes.Video, DisplayName = "Video", Order = 110, GradientStart = "#30cfd0", GradientEnd = "#330867", TemplateTypes = [LayerTypeInfo.GifVideoTemplate, LayerTypeInfo.VideoPrintTemplate], OfferAsCreateMode = false });
        RegisterBuiltIn(new LayerTypeInfo { Key = TemplateLayerTypes.Text, DisplayName = "Text", Order = 120, GradientStart = "#e0e0e0", GradientEnd = "#bdbdbd", TemplateTypes = AllTemplateTypes, OfferAsCreateMode = false });
        RegisterBuiltIn(new LayerTypeInfo { Key = TemplateLayerTypes.Shape, DisplayName = "Shape", Order = 130, GradientStart = "#d4fc79", GradientEnd = "#96e6a1", TemplateTypes = AllTemplateTypes, OfferAsCreateMode = false });
        RegisterBuiltIn(new LayerTypeInfo { Key = TemplateLayerTypes.Color, DisplayName = "Color", Order = 140, GradientStart = "#fbc2eb", GradientEnd = "#a6c1ee", TemplateTypes = AllTemplateTypes, OfferAsCreateMode = false });
        RegisterBuiltIn(new LayerTypeInfo { Key = TemplateLayerTypes.Logo, DisplayName = "Logo", Order = 150, GradientStart = "#cfd9df", GradientEnd = "#e2ebf0", TemplateTypes = AllTemplateTypes, DrawsSuppliedImage = true, OfferAsCreateMode = false });
        RegisterBuiltIn(new LayerTypeInfo { Key = TemplateLayerTypes.QR, DisplayName = "QR Code", Order = 160, GradientStart = "#434343", GradientEnd = "#000000", TemplateTypes = AllTemplateTypes, DrawsQrCode = true, OfferAsCreateMode = false });
        RegisterBuiltIn(new LayerTypeInfo { Key = TemplateLayerTypes.LeadAnswer, DisplayName = "Lead Answer", Order = 170, GradientStart = "#84fab0", GradientEnd = "#8fd3f4", TemplateTypes = [LayerTypeInfo.PhotoTemplate], OfferAsCreateMode = false });
    }

    private static void RegisterBuiltIn(LayerTypeInfo info)
    {
        if (!LayerTypeCatalog.IsRegistered(info.Key))
            LayerTypeCatalog.Register(info);
    }

    public static IReadOnlyList<LayerTypeInfo> All => LayerTypeCatalog.All;

    public static IReadOnlyList<LayerTypeInfo> MenuTypes => LayerTypeCatalog.MenuTypes;

    public static LayerTypeInfo? Get(string key) => LayerTypeCatalog.Get(key);

    /// <summary>
    /// Menu kinds offered for a template type; the photo family maps to Photo, the GIF family
    /// to GifVideo and the video-print family to VideoPrint.
    /// </summary>
    public static IReadOnlyList<LayerTypeInfo> ForTemplateType(TemplateType type) =>
        LayerTypeCatalog.ForTemplateType(ToCatalogTemplateType(type));

    private static string ToCatalogTemplateType(TemplateType type) => type switch
    {
        TemplateType.GifVideo
            => LayerTypeInfo.GifVideoTemplate,
        TemplateType.VideoPrint
            => LayerTypeInfo.VideoPrintTemplate,
        _ => LayerTypeInfo.PhotoTemplate,
    };

    /// <summary>True when the key names a registered kind (case-insensitive).</summary>
    public static bool IsKnown(string? key) => !string.IsNullOrEmpty(key) && LayerTypeCatalog.IsRegistered(key);

    /// <summary>The registered spelling of the key; an unknown key comes back unchanged, null as "".</summary>
    public static string Canonical(string? key) => Get(key ?? "")?.Key ?? key ?? "";

    /// <summary>
    /// AI content is the key of the layer kind that feeds it; an empty value means Capture.
    /// </summary>
    public static string CanonicalAiContent(string? key) =>
        string.IsNullOrEmpty(key) ? TemplateLayerTypes.Capture : Canonical(key);

    public static bool UsesCapture(string key) => LayerTypeCatalog.UsesCapture(key);

    public static bool RequiresServer(string key) => LayerTypeCatalog.RequiresServer(key);

    public static bool ProducesVideo(string key) => Get(key)?.ProducesVideo == true;

    public static bool DrawsSuppliedImage(string key) => Get(key)?.DrawsSuppliedImage == true;

    public static bool DrawsQrCode(string key) => Get(key)?.DrawsQrCode == true;

    /// <summary>
    /// A template is usable only when every layer kind it holds is registered and allowed by
    /// the host (LayerTypeCatalog.AllowOnly).
    /// </summary>
    public static bool IsTemplateAllowed(TemplateLocalEntity template)
    {
        if (template?.Layers == null) return true;
        return template.Layers.All(l => IsKnown(l.LayerType) && LayerTypeCatalog.IsAllowed(Canonical(l.LayerType)));
    }
}
