using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.TemplateManagementLibrary.Core.Models;

namespace GalriVio.Client.TemplateManagementLibrary.Models.Blazor;

/// <summary>
/// Groups layers that share one result: a capture-slot layer copied in the editor points back at
/// its original through SourceLayerId, and the whole chain uses the original's (the owner's)
/// result.
/// </summary>
public static class TemplateLayerLinks
{
    /// <summary>
    /// The owners among the layers that pass the filter, in layer order. Without a filter the
    /// AI result layers are taken: capture-family kinds other than the base Capture.
    /// </summary>
    public static List<BlazorTemplateLayer> ResultOwners(
        IReadOnlyList<BlazorTemplateLayer> layers,
        Func<BlazorTemplateLayer, bool>? filter = null)
    {
        if (layers == null || layers.Count == 0) return new List<BlazorTemplateLayer>();

        filter ??= IsAiResultLayer;
        var candidates = layers.Where(l => l != null && filter(l)).ToList();
        return candidates
            .Where(l => ReferenceEquals(ResolveResultOwner(candidates, l), l))
            .ToList();
    }

    /// <summary>
    /// Follows SourceLayerId to the layer that owns the result. A layer with no link, or whose
    /// source is not among the layers, owns its own result; a cycle stops at the layer where it
    /// closes.
    /// </summary>
    public static BlazorTemplateLayer ResolveResultOwner(IReadOnlyList<BlazorTemplateLayer> layers, BlazorTemplateLayer layer)
    {
        var current = layer;
        var seen = new HashSet<string>(StringComparer.Ordinal) { current.Id };
        while (!string.IsNullOrEmpty(current.SourceLayerId))
        {
            var source = layers.FirstOrDefault(l => l != null && l.Id == current.SourceLayerId);
            if (source == null || !seen.Add(source.Id)) break;
            current = source;
        }
        return current;
    }

    private static bool IsAiResultLayer(BlazorTemplateLayer layer) =>
        TemplateLayerCatalog.UsesCapture(layer.LayerType)
        && TemplateLayerCatalog.Canonical(layer.LayerType) != TemplateLayerTypes.Capture;
}
