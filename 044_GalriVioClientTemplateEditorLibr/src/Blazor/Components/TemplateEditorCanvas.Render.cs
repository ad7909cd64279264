/*
 * Builds the whole template editor screen by hand with a render tree, reading everything it shows
 * from ViewModel plus a few component flags such as _editingName, _showAddMenu and
 * _textEditLayerId. BuildRenderTree lays out the toolbar, an optional missing-fonts banner, then a
 * row of layers panel, canvas and properties panel, and finally the dialogs. Smaller helpers draw
 * the add menu, group headers, layer content, the inline text editor and the repeated buttons and
 * fields. Each helper opens its own region, so it numbers its frames from zero no matter where it
 * is called. Clicks flow back through EventCallbacks into ViewModel or into handlers of this
 * component, and each callback re-renders it.
 */
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// The canvas markup: a toolbar (back, name, add-layer menu, tools, undo and redo, zoom, grid,
/// safe zone, clip, aspect lock, panels, shortcuts, tour, the saved badge), the layers panel
/// (.te-panel-left) with its groups, the canvas at the template's size scaled by the zoom with
/// each visible layer at its position and the 2-inch cut lines, the properties panel
/// (.te-panel-right: the canvas's settings with nothing selected, the layer's with one, the
/// selection's with several) and the editor's dialogs. Clicking a layer selects it, clicking the
/// empty canvas clears the selection; the editor's script drags, resizes and rotates.
/// </summary>
public partial class TemplateEditorCanvas
{
    /// <summary>The layers ticked in the copy-layers dialog.</summary>
    private readonly HashSet<string> _copyLayerIds = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Width and height are clamped to at least 1 before they size the canvas box and become
        // the base that every layer's position and size is measured against, so a zero or negative
        // template size still draws a box.
        var w = Math.Max(1, ViewModel.CanvasWidth);
        var h = Math.Max(1, ViewModel.CanvasHeight);
        // The percent becomes a factor: 150 gives 1.5, so a 600 by 400 canvas is drawn 900 by 600
        // pixels.
        var zoom = ViewModel.ZoomPercent / 100.0;

        builder.OpenElement(0, "div");
        // On small screens the te-mobile class is added, and both side panels also get a sheet
        // handle.
        builder.AddAttribute(1, "class", "te-editor" + (_isSmallScreen ? " te-mobile" : ""));
        builder.AddAttribute(2, "style", "display:flex; flex-direction:column; flex:1; min-height:0;");

        // Toolbar
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "te-toolbar");
        builder.AddAttribute(5, "style", "display:flex; align-items:center; gap:8px; padding:8px 12px; flex-wrap:wrap;");
        ToolbarButton(builder, 6, "←", GoBack);
        if (_editingName)
        {
            builder.OpenElement(7, "input");
            builder.AddAttribute(8, "class", "te-template-name-input");
            builder.AddAttribute(9, "value", ViewModel.TemplateName);
            // The name is written to the view model on every keystroke, and a null value becomes
            // an empty string. Callbacks built with this as receiver re-render the component after
            // they run, so flag changes like this one show at once.
            builder.AddAttribute(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ViewModel.TemplateName = e.Value?.ToString() ?? ""));
            builder.AddAttribute(200, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnNameKey));
            // Blurring only leaves edit mode. The typed name is already in the view model, so
            // nothing else is committed here.
            builder.AddAttribute(201, "onblur", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, () => _editingName = false));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(202, "span");
            builder.AddAttribute(203, "class", "te-template-name");
            builder.AddAttribute(204, "title", L10n["ClickToRename"]);
            builder.AddAttribute(205, "style", "font-weight:600; cursor:text;");
            builder.AddAttribute(206, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _editingName = true));
            // An empty name shows the rename hint in its place, so the span never collapses to
            // nothing to double-click.
            builder.AddContent(207, string.IsNullOrEmpty(ViewModel.TemplateName) ? L10n["ClickToRename"] : ViewModel.TemplateName);
            builder.CloseElement();
        }
        if (_showSavedBadge)
        {
            builder.OpenElement(208, "span");
            // The fading class is added while _savedBadgeFading is set, so the badge can fade out
            // before _showSavedBadge removes it.
            builder.AddAttribute(209, "class", "te-saved-badge" + (_savedBadgeFading ? " fading" : ""));
            builder.AddContent(210, "✓ " + L10n["Saved"]);
            builder.CloseElement();
        }
        RenderAddMenu(builder, 211);
        // An empty flex-grow span pushes everything after the add menu to the right end of the
        // toolbar.
        builder.OpenElement(212, "span");
        builder.AddAttribute(213, "style", "flex:1;");
        builder.CloseElement();
        // The move button counts as active for any tool except "hand", so exactly one of the two
        // tool buttons is lit.
        ToggleButton(builder, 214, "↖", L10n["MoveTool"], ViewModel.ActiveTool != "hand", () => SetTool("select"));
        ToggleButton(builder, 215, "✋", L10n["HandTool"], ViewModel.ActiveTool == "hand", () => SetTool("hand"));
        // Undo and redo are disabled while the view model reports nothing to undo or redo.
        ToolbarButton(builder, 11, "↶", DoUndo, !ViewModel.CanUndo);
        ToolbarButton(builder, 12, "↷", DoRedo, !ViewModel.CanRedo);
        ToolbarButton(builder, 13, "−", DoZoomOut);
        builder.OpenElement(14, "span");
        builder.AddAttribute(216, "class", "te-zoom-value");
        builder.AddAttribute(217, "style", "cursor:pointer;");
        // Clicking the percentage resets the zoom through DoZoomReset.
        builder.AddAttribute(218, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DoZoomReset));
        builder.AddContent(15, ViewModel.ZoomPercent + "%");
        builder.CloseElement();
        ToolbarButton(builder, 16, "+", DoZoomIn);
        ToolbarButton(builder, 17, "⤢", FitToView);
        ToggleButton(builder, 219, "#", L10n["ToggleGrid"], ViewModel.ShowGrid, ToggleGrid);
        ToggleButton(builder, 220, "▣", L10n["SafeZone"], _showSafeZone, ToggleSafeZone);
        ToggleButton(builder, 221, "✂", L10n["ClipToCanvas"], ViewModel.ClipToCanvas, ToggleClipToCanvas);
        ToggleButton(builder, 222, "🔗", L10n["LockAspectRatio"], ViewModel.LockAspectRatio, ToggleLockAspectRatio);
        ToggleButton(builder, 223, "☰", L10n["Layers"], ViewModel.ShowLayersPanel, ToggleLayersPanel);
        ToggleButton(builder, 224, "⚙", L10n["Properties"], ViewModel.ShowPropertiesPanel, TogglePropertiesPanel);
        ToggleButton(builder, 225, "⌨", L10n["KeyboardShortcuts"], _showShortcuts, () => _showShortcuts = !_showShortcuts);
        // The guide button stays lit while a tour step above zero is running.
        ToggleButton(builder, 226, "?", L10n["ShowGuide"], _tourStep > 0, StartTour);
        builder.CloseElement();

        // The banner sits between the toolbar and the workspace and lists the missing fonts as the
        // view model joins them.
        if (ViewModel.HasMissingFonts)
        {
            builder.OpenElement(227, "div");
            builder.AddAttribute(228, "class", "te-missing-fonts");
            builder.AddContent(229, L10n["MissingFontsTitle"] + ": " + ViewModel.MissingFontsCsv);
            builder.CloseElement();
        }

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "te-workspace");
        builder.AddAttribute(20, "style", "display:flex; flex:1; min-height:0;");

        // Layers panel: topmost layer first.
        if (ViewModel.ShowLayersPanel)
        {
            builder.OpenElement(21, "aside");
            builder.AddAttribute(22, "class", "te-panel-left");
            builder.AddAttribute(23, "style", "width:220px; flex-shrink:0; overflow:auto; padding:8px;");
            if (_isSmallScreen) builder.AddMarkupContent(230, "<div class=\"te-sheet-handle\"></div>");
            builder.OpenElement(231, "div");
            builder.AddAttribute(232, "class", "te-panel-title");
            builder.AddContent(233, L10n["Layers"] + " (" + ViewModel.Layers.Count + ")");
            builder.CloseElement();
            string? lastGroup = null;
            // Enumerable.Reverse walks the list backwards without changing it. The canvas paints
            // later layers over earlier ones, so the panel lists the topmost first.
            foreach (var lyr in Enumerable.Reverse(ViewModel.Layers))
            {
                var id = lyr.Id;
                var gid = lyr.GroupId;
                // A header is drawn each time a grouped layer follows a layer of a different
                // group. With groups A, A, none, A, group A gets two headers, because the
                // ungrouped layer resets lastGroup.
                if (!string.IsNullOrEmpty(gid) && gid != lastGroup)
                    RenderGroupHeader(builder, 234, gid);
                // lastGroup is updated before the collapse check, so the hidden layers of a folded
                // group still continue its run and do not repeat its header.
                lastGroup = gid;
                if (!string.IsNullOrEmpty(gid) && _collapsedGroups.Contains(gid)) continue;
                builder.OpenElement(24, "div");
                // Keying the row by layer id lets the diff follow a layer when layers are
                // reordered, so an open rename box stays with its own layer.
                builder.SetKey(id);
                builder.AddAttribute(25, "class", "te-layer-item" + (ViewModel.IsLayerSelected(id) ? " selected" : ""));
                builder.AddAttribute(26, "data-layer-id", id);
                // Grouped layers are indented under their header, and selected rows get a tinted
                // background besides the selected class.
                builder.AddAttribute(27, "style", "display:flex; align-items:center; gap:6px; padding:6px 8px; cursor:pointer; border-radius:6px;"
                    + (string.IsNullOrEmpty(gid) ? "" : " margin-left:14px;")
                    + (ViewModel.IsLayerSelected(id) ? " background:rgba(127,86,217,0.15);" : ""));
                builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnLayerItemClick(id, e)));
                builder.AddMarkupContent(29, GetLayerTypeIcon(lyr.Type));
                if (_editingLayerId == id)
                {
                    builder.OpenElement(235, "input");
                    builder.AddAttribute(236, "class", "te-layer-name-input");
                    builder.AddAttribute(237, "value", lyr.Name);
                    // The new layer name is committed on change, that is when the box loses focus
                    // or Enter is pressed, not on each keystroke as with the template name.
                    builder.AddAttribute(238, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => CommitLayerName(id, e.Value?.ToString() ?? "")));
                    builder.AddAttribute(239, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnLayerNameKey));
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(30, "span");
                    // Hidden layers stay in the list at half opacity, while the canvas loop skips
                    // them.
                    builder.AddAttribute(240, "style", "flex:1; overflow:hidden; text-overflow:ellipsis; white-space:nowrap;" + (lyr.IsVisible ? "" : " opacity:0.5;"));
                    builder.AddAttribute(241, "title", L10n["ClickToRename"]);
                    builder.AddAttribute(242, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _editingLayerId = id));
                    // A layer without a name is listed under its type's display name.
                    builder.AddContent(31, string.IsNullOrEmpty(lyr.Name) ? LayerTypes.GetName(lyr.Type) : lyr.Name);
                    builder.CloseElement();
                }
                // Both row buttons stop the click from reaching the row, so toggling visibility or
                // lock does not also select the layer.
                IconButton(builder, 243, lyr.IsVisible ? "👁" : "◌", "te-layer-visibility", () => ViewModel.ToggleLayerVisibility(id));
                IconButton(builder, 244, lyr.IsLocked ? "🔒" : "🔓", "te-layer-lock", () => ViewModel.ToggleLayerLock(id));
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // Canvas
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "te-canvas-area");
        builder.AddAttribute(34, "style", "flex:1; min-width:0; overflow:auto; display:flex; align-items:center; justify-content:center; padding:24px;");
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "id", "te-canvas");
        builder.AddAttribute(37, "class", "te-canvas");
        // With clipping on, the parts of a layer past the canvas edge are cut off, and without it
        // they stay visible. The box itself is the template size times the zoom.
        builder.AddAttribute(38, "style",
            $"position:relative; flex-shrink:0; overflow:{(ViewModel.ClipToCanvas ? "hidden" : "visible")}; width:{Inv(w * zoom)}px; height:{Inv(h * zoom)}px; " +
            $"background:{ViewModel.BackgroundColor.ToCssBackground(default, "#FFFFFF")};");
        // A click on the bare canvas clears the selection. Layer boxes stop their clicks from
        // bubbling, so clicking a layer never reaches this handler.
        builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.DeselectAll));
        // Layers are drawn in list order as absolutely positioned siblings, so each later layer
        // paints over the earlier ones.
        foreach (var lyr in ViewModel.Layers)
        {
            if (!lyr.IsVisible) continue;
            var id = lyr.Id;
            builder.OpenElement(40, "div");
            builder.SetKey(id);
            builder.AddAttribute(41, "id", "layer-" + id);
            builder.AddAttribute(42, "data-layer-id", id);
            // TrimEnd drops the trailing space when GetEditorLayerClass adds nothing, leaving just
            // te-layer.
            builder.AddAttribute(43, "class", ("te-layer " + GetEditorLayerClass(lyr)).TrimEnd());
            // Position and size are measured against the unzoomed w and h, so they follow the
            // zoomed box. Border width and later font sizes are in pixels, so they are multiplied
            // by zoom instead. The border is drawn as a box-shadow, which does not change the
            // box's layout size.
            builder.AddAttribute(44, "style",
                $"position:absolute; left:{Pct(lyr.X, w)}; top:{Pct(lyr.Y, h)}; width:{Pct(lyr.Width, w)}; height:{Pct(lyr.Height, h)}; " +
                $"transform:rotate({Inv(lyr.Rotation)}deg); opacity:{Inv(lyr.Opacity)}; cursor:pointer;" +
                (lyr.BorderWidth > 0 && !string.IsNullOrEmpty(lyr.BorderColor) ? $" box-shadow:0 0 0 {Inv(lyr.BorderWidth * zoom)}px {lyr.BorderColor};" : "") +
                (ViewModel.IsLayerSelected(id) ? " outline:2px solid #7F56D9;" : ""));
            builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnLayerItemClick(id, e)));
            builder.AddEventStopPropagationAttribute(46, "onclick", true);
            // Only text layers are edited inline. A leadanswer layer always shows its computed
            // label, even when its id matches _textEditLayerId.
            if (_textEditLayerId == id && lyr.Type is "text")
                RenderTextEditor(builder, lyr, zoom);
            else
                RenderLayerContent(builder, lyr, zoom);
            builder.CloseElement();
        }
        if (ViewModel.Use2InchCut)
        {
            // The printer's cuts, drawn over the layers at their share of the canvas.
            var (perpendicular, lines) = ComputeCutLines(w, h);
            // When perpendicular is true, each value becomes a horizontal dashed line at that
            // percent from the top, otherwise a vertical one from the left. Ignoring pointer
            // events and sitting at z-index 45 keeps the lines drawn above the layers without
            // blocking clicks on them.
            foreach (var at in lines)
            {
                builder.OpenElement(245, "div");
                builder.AddAttribute(246, "class", "te-cut-line");
                builder.AddAttribute(247, "style", perpendicular
                    ? $"position:absolute; left:0; right:0; top:{at}%; border-top:1px dashed #F04438; pointer-events:none; z-index:45;"
                    : $"position:absolute; top:0; bottom:0; left:{at}%; border-left:1px dashed #F04438; pointer-events:none; z-index:45;");
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();

        // Properties panel: the canvas with nothing selected, the layer with one, the selection with several.
        var selected = ViewModel.SelectedLayer;
        if (ViewModel.ShowPropertiesPanel)
        {
            builder.OpenElement(47, "aside");
            builder.AddAttribute(48, "class", "te-panel-right");
            builder.AddAttribute(49, "style", "width:260px; flex-shrink:0; overflow:auto; padding:12px; display:flex; flex-direction:column; gap:8px;");
            if (_isSmallScreen) builder.AddMarkupContent(248, "<div class=\"te-sheet-handle\"></div>");
            // The multi-selection test runs first, so with several layers selected the
            // single-layer fields never show, even if SelectedLayer also returns one of them.
            if (ViewModel.IsMultiSelected)
                RenderMultiProperties(builder, 249);
            else if (selected != null)
            {
                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "style", "font-weight:600;");
                builder.AddContent(52, string.IsNullOrEmpty(selected.Name) ? LayerTypes.GetName(selected.Type) : selected.Name);
                builder.CloseElement();
                SectionTitle(builder, 250, L10n["PositionAndSize"]);
                NumberField(builder, 53, "X", selected.X, e => OnXChanged(selected, e), "te-x");
                NumberField(builder, 54, "Y", selected.Y, e => OnYChanged(selected, e), "te-y");
                NumberField(builder, 55, "W", selected.Width, e => OnWidthChanged(selected, e), "te-w");
                NumberField(builder, 56, "H", selected.Height, e => OnHeightChanged(selected, e), "te-h");
                RenderLayerProperties(builder, 251, selected);
            }
            else
                RenderCanvasProperties(builder, 252);
            builder.CloseElement();
        }

        builder.CloseElement();
        // The dialogs are rendered after the workspace, inside the editor root, whether or not the
        // panels are shown.
        RenderDialogs(builder, 253);
        builder.CloseElement();
    }

    /// <summary>
    /// What a layer shows inside its box: its image or video when it has one, its text for text
    /// layers, nothing for a shape or colour layer without fill, otherwise its fill (or, with none,
    /// the type's gradient) with the type name.
    /// </summary>
    private void RenderLayerContent(RenderTreeBuilder builder, TemplateLayer lyr, double zoom)
    {
        // Region 100 gives this content its own numbering inside each layer box, separate from the
        // box's attributes.
        builder.OpenRegion(100);
        // The branches are checked in a fixed order: image, then video, then text, then unfilled
        // shape, then the placeholder fill. A layer of any type that holds image data shows the
        // image.
        if (!string.IsNullOrEmpty(lyr.ImageData))
        {
            builder.OpenElement(0, "img");
            builder.AddAttribute(1, "src", lyr.ImageData);
            builder.AddAttribute(2, "draggable", "false");
            // The corner radius is in template pixels, so it is scaled by zoom like the other
            // pixel values.
            builder.AddAttribute(3, "style", $"width:100%; height:100%; display:block; object-fit:{lyr.ObjectFit}; border-radius:{Inv(lyr.BorderRadius * zoom)}px;");
            builder.CloseElement();
        }
        else if (!string.IsNullOrEmpty(lyr.VideoData))
        {
            builder.OpenElement(4, "video");
            builder.AddAttribute(5, "src", lyr.VideoData);
            // The video is rendered muted.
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
                "white-space:pre-wrap; overflow:hidden; box-sizing:border-box; " + (string.IsNullOrEmpty(lyr.Fill?.Color1) ? "" : TextBgStyle(lyr)));
            // For a leadanswer layer, "Answer" is stripped and the rest parsed, so "Answer3" shows
            // GetLeadAnswerLabel(3). If the rest does not parse as a number, the layer's plain
            // text is shown instead.
            builder.AddContent(10, lyr.Type == "leadanswer" && int.TryParse(lyr.SelectedLeadAnswerNumber.Replace("Answer", ""), out var n)
                ? GetLeadAnswerLabel(n) : lyr.TextContent);
            builder.CloseElement();
        }
        else if (lyr.Type is "shape" or "color" && (IsNoFill(lyr) || string.IsNullOrEmpty(lyr.Fill?.Color1)))
        {
            // A shape or colour layer with no fill is see-through: only its border, drawn on its box, shows.
        }
        else
        {
            // A layer with no fill colour (a capture slot, an AI layer) shows its kind's gradient.
            var bg = IsNoFill(lyr) || string.IsNullOrEmpty(lyr.Fill?.Color1) ? LayerTypes.GetGradient(lyr.Type) : lyr.Fill.ToCssBackground(default, "#cccccc");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "style",
                $"width:100%; height:100%; display:flex; align-items:center; justify-content:center; font-size:12px; color:#fff; " +
                $"background:{(string.IsNullOrEmpty(bg) ? "rgba(127,86,217,0.35)" : bg)}; border-radius:{Inv(lyr.BorderRadius * zoom)}px;");
            builder.AddContent(13, LayerTypes.GetName(lyr.Type));
            builder.CloseElement();
        }
        builder.CloseRegion();
    }

    /// <summary>A text layer being edited in place (double-click): its text in a box of the layer's look.</summary>
    private void RenderTextEditor(RenderTreeBuilder builder, TemplateLayer lyr, double zoom)
    {
        // Region 120 keeps the editor's numbering apart from that of RenderLayerContent, which
        // takes the same place in the layer box.
        builder.OpenRegion(120);
        builder.OpenElement(0, "textarea");
        builder.AddAttribute(1, "class", "te-text-inline");
        // The textarea asks for focus as soon as it appears, so typing can start right after the
        // double-click.
        builder.AddAttribute(2, "autofocus", true);
        builder.AddAttribute(3, "style",
            $"width:100%; height:100%; resize:none; border:none; outline:none; background:transparent; color:{lyr.TextColor}; " +
            $"font-size:{Inv(lyr.FontSize * zoom)}px; text-align:{lyr.TextAlign};" +
            (string.IsNullOrEmpty(lyr.FontFamily) ? "" : $" font-family:'{lyr.FontFamily}';"));
        builder.AddAttribute(4, "value", lyr.TextContent);
        // Every keystroke writes straight into the layer's text and marks the template dirty. The
        // change is only reported when editing ends.
        builder.AddAttribute(5, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { lyr.TextContent = e.Value?.ToString() ?? ""; MarkDirty(); }));
        // On blur, text editing ends first, and then Notify runs, so the edit is reported after
        // the inline editor is closed.
        builder.AddAttribute(6, "onblur", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, () => { StopTextEdit(); Notify(); }));
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The add-layer menu: opened by the button (and by hovering it with a mouse), one item per
    /// layer kind the template type offers; a kind the plan does not include opens the plan's
    /// paywall instead. Copying layers of this template is its last item.
    /// </summary>
    private void RenderAddMenu(RenderTreeBuilder builder, int seq)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "te-add-wrap");
        builder.AddAttribute(2, "style", "position:relative;");
        builder.AddAttribute(3, "onpointerenter", EventCallback.Factory.Create<PointerEventArgs>(this, OnAddLayerPointerEnter));
        builder.AddAttribute(4, "onpointerleave", EventCallback.Factory.Create<PointerEventArgs>(this, OnAddLayerPointerLeave));
        builder.OpenElement(5, "button");
        builder.AddAttribute(6, "class", "btn btn-purple btn-sm te-add-btn");
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAddMenu));
        builder.AddContent(8, "+ " + L10n["AddLayer"]);
        builder.CloseElement();
        if (_showAddMenu)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "te-add-menu");
            // The fourth value of each entry is not used by the menu.
            foreach (var (typeId, name, gradient, _) in LayerTypes.GetByTemplateType(ViewModel.CreatingTemplateType))
            {
                var locked = ViewModel.IsLayerTypeLocked(typeId);
                builder.OpenElement(11, "button");
                // Keying items by type id keeps each button bound to its own type when the offered
                // list changes.
                builder.SetKey(typeId);
                builder.AddAttribute(12, "class", "te-add-item" + (locked ? " locked" : ""));
                builder.AddAttribute(13, "data-layer-type", typeId);
                // A locked kind gets the paywall handler instead of the add handler, and is still
                // listed with a lock mark.
                builder.AddAttribute(14, "onclick", locked
                    ? EventCallback.Factory.Create<MouseEventArgs>(this, OpenPlanPaywallFromMenu)
                    : EventCallback.Factory.Create<MouseEventArgs>(this, () => AddLayerFromMenu(typeId)));
                builder.OpenElement(15, "span");
                builder.AddAttribute(16, "class", "te-add-icon");
                builder.AddAttribute(17, "style", "background:" + (string.IsNullOrEmpty(gradient) ? "#7F56D9" : gradient) + ";");
                builder.AddMarkupContent(18, LayerTypes.GetIcon(typeId));
                builder.CloseElement();
                builder.AddContent(19, name);
                if (locked) builder.AddMarkupContent(20, "<span class=\"te-add-lock\">🔒</span>");
                builder.CloseElement();
            }
            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "class", "te-add-item te-add-copy");
            // Copying is disabled while the template has no layers.
            builder.AddAttribute(23, "disabled", ViewModel.Layers.Count == 0);
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCopyLayerModal));
            builder.AddContent(25, "⧉ " + L10n["Copy"] + " " + L10n["Layers"]);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>A group's row in the layers panel: fold, name (double-click renames), ungroup.</summary>
    private void RenderGroupHeader(RenderTreeBuilder builder, int seq, string gid)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "div");
        // The "group-" prefix keeps the header's key apart from the layer ids used as keys on the
        // layer rows beside it in the same panel.
        builder.SetKey("group-" + gid);
        builder.AddAttribute(1, "class", "te-group-item");
        builder.AddAttribute(2, "data-group-id", gid);
        builder.AddAttribute(3, "style", "display:flex; align-items:center; gap:6px; padding:6px 8px; font-weight:600;");
        IconButton(builder, 4, _collapsedGroups.Contains(gid) ? "▸" : "▾", "te-group-collapse", () => ToggleGroupCollapse(gid));
        if (_editingGroupId == gid)
        {
            builder.OpenElement(5, "input");
            builder.AddAttribute(6, "class", "te-group-name-input");
            builder.AddAttribute(7, "value", ViewModel.GetGroupName(gid));
            builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => CommitGroupName(gid, e.Value?.ToString() ?? "")));
            // The key handler is given the group id, so Enter or Escape can act on this group's
            // rename.
            builder.AddAttribute(9, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => OnGroupNameKey(e, gid)));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "style", "flex:1;");
            builder.AddAttribute(12, "title", L10n["ClickToRename"]);
            builder.AddAttribute(13, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _editingGroupId = gid));
            // A group without a stored name is shown with the generic group label.
            builder.AddContent(14, ViewModel.GetGroupName(gid) ?? L10n["Group"]);
            builder.CloseElement();
        }
        // Ungrouping uses a stop-propagation button like the layer rows, with a localized tooltip.
        IconButton(builder, 15, "⊟", "te-group-ungroup", () => UngroupFromPanel(gid), L10n["Ungroup"]);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// A plain toolbar button with no tooltip. Its disabled flag is always written, so the button
    /// re-enables as soon as the flag turns false.
    /// </summary>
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

    /// <summary>A toolbar button that shows whether its setting is on.</summary>
    private void ToggleButton(RenderTreeBuilder builder, int seq, string label, string title, bool active, Func<Task> action)
        => ToggleButton(builder, seq, label, title, active, EventCallback.Factory.Create<MouseEventArgs>(this, action));

    /// <summary>
    /// The Action and Func&lt;Task&gt; overloads both wrap their handler in an EventCallback bound
    /// to this component, so the component re-renders after either kind of handler runs.
    /// </summary>
    private void ToggleButton(RenderTreeBuilder builder, int seq, string label, string title, bool active, Action action)
        => ToggleButton(builder, seq, label, title, active, EventCallback.Factory.Create<MouseEventArgs>(this, action));

    private void ToggleButton(RenderTreeBuilder builder, int seq, string label, string title, bool active, EventCallback<MouseEventArgs> onclick)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "button");
        // The active class alone shows the on state, and the title carries the localized tooltip.
        builder.AddAttribute(1, "class", "btn btn-outline-sm" + (active ? " active" : ""));
        builder.AddAttribute(2, "title", title);
        builder.AddAttribute(3, "onclick", onclick);
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>A small button inside a row; its click does not reach the row.</summary>
    private void IconButton(RenderTreeBuilder builder, int seq, string label, string cssClass, Action action, string? title = null)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", "te-icon-btn " + cssClass);
        if (title != null) builder.AddAttribute(2, "title", title);
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, action));
        // Stopping propagation keeps the click inside the button, so the row's own onclick does
        // not fire too.
        builder.AddEventStopPropagationAttribute(4, "onclick", true);
        builder.AddContent(5, label);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void NumberField(RenderTreeBuilder builder, int seq, string label, double value, Action<ChangeEventArgs> onChange, string? cssClass = null)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "style", "display:flex; align-items:center; gap:8px;");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "style", "min-width:16px;");
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.OpenElement(5, "input");
        builder.AddAttribute(6, "type", "number");
        if (cssClass != null) builder.AddAttribute(9, "class", cssClass);
        // The shown value is rounded to one decimal place with the default to-even rule, so 12.25
        // shows as 12.2 and 12.36 shows as 12.4. The underlying layer value is not changed.
        builder.AddAttribute(7, "value", Inv(Math.Round(value, 1)));
        // The change handler fires when the field is committed, not on every keystroke.
        builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The view model resets first, and its new ZoomPercent is then passed to
    /// TemplateEditor.setZoom, so the script receives the value after the reset.
    /// </summary>
    private async Task DoZoomReset()
    {
        ViewModel.ZoomReset();
        await JS.InvokeVoidAsync("TemplateEditor.setZoom", ViewModel.ZoomPercent);
    }
}
