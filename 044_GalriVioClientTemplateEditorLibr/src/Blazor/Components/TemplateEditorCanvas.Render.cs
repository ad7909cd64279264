using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// The canvas markup: a toolbar, the layers panel (.te-panel-left), the canvas at the template's
/// size scaled by the zoom with each visible layer at its position, and the properties panel
/// (.te-panel-right) with the selected layer's bounds. Clicking a layer selects it, clicking the
/// empty canvas clears the selection.
/// </summary>
public partial class TemplateEditorCanvas
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var w = Math.Max(1, ViewModel.CanvasWidth);
        var h = Math.Max(1, ViewModel.CanvasHeight);
        var zoom = ViewModel.ZoomPercent / 100.0;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "te-editor");
        builder.AddAttribute(2, "style", "display:flex; flex-direction:column; flex:1; min-height:0;");

        // Toolbar
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "te-toolbar");
        builder.AddAttribute(5, "style", "display:flex; align-items:center; gap:8px; padding:8px 12px;");
        ToolbarButton(builder, 6, "←", GoBack);
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "te-template-name");
        builder.AddAttribute(9, "style", "flex:1; font-weight:600;");
        builder.AddContent(10, ViewModel.TemplateName);
        builder.CloseElement();
        ToolbarButton(builder, 11, "↶", DoUndo, !ViewModel.CanUndo);
        ToolbarButton(builder, 12, "↷", DoRedo, !ViewModel.CanRedo);
        ToolbarButton(builder, 13, "−", DoZoomOut);
        builder.OpenElement(14, "span");
        builder.AddContent(15, ViewModel.ZoomPercent + "%");
        builder.CloseElement();
        ToolbarButton(builder, 16, "+", DoZoomIn);
        ToolbarButton(builder, 17, "⤢", FitToView);
        builder.CloseElement();

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "te-workspace");
        builder.AddAttribute(20, "style", "display:flex; flex:1; min-height:0;");

        // Layers panel: topmost layer first.
        if (ViewModel.ShowLayersPanel)
        {
            builder.OpenElement(21, "aside");
            builder.AddAttribute(22, "class", "te-panel-left");
            builder.AddAttribute(23, "style", "width:220px; overflow:auto; padding:8px;");
            foreach (var lyr in Enumerable.Reverse(ViewModel.Layers))
            {
                var id = lyr.Id;
                builder.OpenElement(24, "div");
                builder.SetKey(id);
                builder.AddAttribute(25, "class", "te-layer-item" + (ViewModel.IsLayerSelected(id) ? " selected" : ""));
                builder.AddAttribute(26, "data-layer-id", id);
                builder.AddAttribute(27, "style", "display:flex; align-items:center; gap:6px; padding:6px 8px; cursor:pointer; border-radius:6px;"
                    + (ViewModel.IsLayerSelected(id) ? " background:rgba(127,86,217,0.15);" : ""));
                builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnLayerItemClick(id, e)));
                builder.AddMarkupContent(29, GetLayerTypeIcon(lyr.Type));
                builder.OpenElement(30, "span");
                builder.AddContent(31, string.IsNullOrEmpty(lyr.Name) ? LayerTypes.GetName(lyr.Type) : lyr.Name);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // Canvas
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "te-canvas-area");
        builder.AddAttribute(34, "style", "flex:1; overflow:auto; display:flex; align-items:center; justify-content:center; padding:24px;");
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "id", "te-canvas");
        builder.AddAttribute(37, "class", "te-canvas");
        builder.AddAttribute(38, "style",
            $"position:relative; flex-shrink:0; overflow:hidden; width:{Inv(w * zoom)}px; height:{Inv(h * zoom)}px; " +
            $"background:{ViewModel.BackgroundColor.ToCssBackground(default, "#FFFFFF")};");
        builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.DeselectAll));
        foreach (var lyr in ViewModel.Layers)
        {
            if (!lyr.IsVisible) continue;
            var id = lyr.Id;
            builder.OpenElement(40, "div");
            builder.SetKey(id);
            builder.AddAttribute(41, "id", "layer-" + id);
            builder.AddAttribute(42, "data-layer-id", id);
            builder.AddAttribute(43, "class", ("te-layer " + GetEditorLayerClass(lyr)).TrimEnd());
            builder.AddAttribute(44, "style",
                $"position:absolute; left:{Pct(lyr.X, w)}; top:{Pct(lyr.Y, h)}; width:{Pct(lyr.Width, w)}; height:{Pct(lyr.Height, h)}; " +
                $"transform:rotate({Inv(lyr.Rotation)}deg); opacity:{Inv(lyr.Opacity)}; cursor:pointer;" +
                (ViewModel.IsLayerSelected(id) ? " outline:2px solid #7F56D9;" : ""));
            builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnLayerItemClick(id, e)));
            builder.AddEventStopPropagationAttribute(46, "onclick", true);
            RenderLayerContent(builder, lyr, zoom);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Properties panel: the bounds of a single selected layer.
        var selected = ViewModel.SelectedLayer;
        if (ViewModel.ShowPropertiesPanel && selected != null)
        {
            builder.OpenElement(47, "aside");
            builder.AddAttribute(48, "class", "te-panel-right");
            builder.AddAttribute(49, "style", "width:240px; overflow:auto; padding:12px; display:flex; flex-direction:column; gap:8px;");
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "style", "font-weight:600;");
            builder.AddContent(52, string.IsNullOrEmpty(selected.Name) ? LayerTypes.GetName(selected.Type) : selected.Name);
            builder.CloseElement();
            NumberField(builder, 53, "X", selected.X, e => OnXChanged(selected, e));
            NumberField(builder, 54, "Y", selected.Y, e => OnYChanged(selected, e));
            NumberField(builder, 55, "W", selected.Width, e => OnWidthChanged(selected, e));
            NumberField(builder, 56, "H", selected.Height, e => OnHeightChanged(selected, e));
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// What a layer shows inside its box: its image or video when it has one, its text for text
    /// layers, otherwise its fill (or the type's gradient) with the type name.
    /// </summary>
    private void RenderLayerContent(RenderTreeBuilder builder, TemplateLayer lyr, double zoom)
    {
        builder.OpenRegion(100);
        if (!string.IsNullOrEmpty(lyr.ImageData))
        {
            builder.OpenElement(0, "img");
            builder.AddAttribute(1, "src", lyr.ImageData);
            builder.AddAttribute(2, "draggable", "false");
            builder.AddAttribute(3, "style", $"width:100%; height:100%; display:block; object-fit:{lyr.ObjectFit}; border-radius:{Inv(lyr.BorderRadius * zoom)}px;");
            builder.CloseElement();
        }
        else if (!string.IsNullOrEmpty(lyr.VideoData))
        {
            builder.OpenElement(4, "video");
            builder.AddAttribute(5, "src", lyr.VideoData);
            builder.AddAttribute(6, "muted", true);
            builder.AddAttribute(7, "style", $"width:100%; height:100%; display:block; object-fit:{lyr.ObjectFit};");
            builder.CloseElement();
        }
        else if (lyr.Type == "text" || lyr.Type == "leadanswer")
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "style",
                $"width:100%; height:100%; color:{lyr.TextColor}; font-size:{Inv(lyr.FontSize * zoom)}px; text-align:{lyr.TextAlign}; " +
                (string.IsNullOrEmpty(lyr.FontFamily) ? "" : $"font-family:'{lyr.FontFamily}'; ") +
                (lyr.FontStyle.Contains("bold") ? "font-weight:bold; " : "") +
                (lyr.FontStyle.Contains("italic") ? "font-style:italic; " : "") +
                "white-space:pre-wrap; overflow:hidden; box-sizing:border-box; " + TextBgStyle(lyr));
            builder.AddContent(10, lyr.TextContent);
            builder.CloseElement();
        }
        else
        {
            var bg = IsNoFill(lyr) ? LayerTypes.GetGradient(lyr.Type) : lyr.Fill.ToCssBackground(default, "#cccccc");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "style",
                $"width:100%; height:100%; display:flex; align-items:center; justify-content:center; font-size:12px; color:#fff; " +
                $"background:{(string.IsNullOrEmpty(bg) ? "rgba(127,86,217,0.35)" : bg)}; border-radius:{Inv(lyr.BorderRadius * zoom)}px;");
            builder.AddContent(13, LayerTypes.GetName(lyr.Type));
            builder.CloseElement();
        }
        builder.CloseRegion();
    }

    private void ToolbarButton(RenderTreeBuilder builder, int seq, string label, Func<Task> action, bool disabled = false)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", "btn btn-outline-sm");
        builder.AddAttribute(2, "disabled", disabled);
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, action));
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void NumberField(RenderTreeBuilder builder, int seq, string label, double value, Action<ChangeEventArgs> onChange)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "style", "display:flex; align-items:center; gap:8px;");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "style", "width:16px;");
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.OpenElement(5, "input");
        builder.AddAttribute(6, "type", "number");
        builder.AddAttribute(7, "value", Inv(Math.Round(value, 1)));
        builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }
}
