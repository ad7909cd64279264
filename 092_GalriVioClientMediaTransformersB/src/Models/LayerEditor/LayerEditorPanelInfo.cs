/*
 * Describes one layer editor panel: the layer type it serves, its placement, the component that
 * renders it and its sort order.
 */
namespace GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;

public sealed class LayerEditorPanelInfo
{
    public required string LayerType { get; init; }

    public required LayerEditorPanelPlacement Placement { get; init; }

    public required Type ComponentType { get; init; }

    public int Order { get; init; }
}
