/*
 * Builds the template editor's properties panel and its modal dialogs as part of the
 * TemplateEditorCanvas partial class, reading values from ViewModel and writing user edits back to
 * layers or ViewModel. Each Render method opens a region at the caller's sequence number. The
 * small helpers it calls (SectionTitle, PanelButton, CheckField, SelectField, ColorField and
 * others) each open their own region, so every helper can number its frames from 0. Layer edits
 * usually call ViewModel.PushUndo just before changing the layer and then Notify or MarkDirty.
 * Colour pickers appear either inline under a swatch or as fixed-position popovers, driven by open
 * flags and positions kept in the class.
 */
using GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// The properties panel's sections: the canvas (frame size, background, print options, cover,
/// prices), one layer (alignment, rotation, opacity, text, fill, stroke, capture, media, the
/// layer kind's own panels) and a multi-selection (align, distribute, fill, stroke, opacity).
/// </summary>
public partial class TemplateEditorCanvas
{
    private void RenderCanvasProperties(RenderTreeBuilder builder, int seq)
    {
        builder.OpenRegion(seq);
        SectionTitle(builder, 0, L10n["Canvas"]);
        // Presets are matched on exact width and height. When none matches, FirstOrDefault yields
        // a default whose Name is null.
        var preset = FrameSizePresets.All.FirstOrDefault(p => p.Width == ViewModel.CanvasWidth && p.Height == ViewModel.CanvasHeight);
        // The select's value is the matching preset's "WxH", or "" (the Custom option) when there
        // is no match or _forceCustomSize is set. For example, if a preset is 1080 by 1920 and so
        // is the canvas, the value is "1080x1920"; a canvas matching no preset gives "".
        var presetValue = _forceCustomSize || preset.Name == null ? "" : $"{preset.Width}x{preset.Height}";
        SelectField(builder, 1, L10n["ChooseASize"], presetValue,
            FrameSizePresets.All.Select(p => ($"{p.Width}x{p.Height}", PresetDisplayName(p.Name))).Prepend(("", L10n["Custom"])),
            OnFramePresetChanged, "te-frame-preset");
        // Free width and height inputs appear only in Custom mode.
        if (presetValue == "")
        {
            NumberField(builder, 2, L10n["WidthPx"], ViewModel.CanvasWidth, e =>
            {
                // Only positive integers are applied, so "0", "-5" and "12.5" are ignored. The
                // task from ApplyFramePreset is not awaited.
                if (int.TryParse(e.Value?.ToString(), out var v) && v > 0) _ = ApplyFramePreset(v, ViewModel.CanvasHeight);
            });
            NumberField(builder, 3, L10n["HeightPx"], ViewModel.CanvasHeight, e =>
            {
                if (int.TryParse(e.Value?.ToString(), out var v) && v > 0) _ = ApplyFramePreset(ViewModel.CanvasWidth, v);
            });
        }

        SectionTitle(builder, 4, L10n["BackgroundColor"]);
        ColorField(builder, 5, ViewModel.BackgroundColor, _bgPickerOpen, "te-bg-swatch",
            EventCallback.Factory.Create<MouseEventArgs>(this, ToggleBgPicker), OnBackgroundChanged, null);

        // Print settings are hidden for GifVideo templates.
        if (ViewModel.CreatingTemplateType != TemplateType.GifVideo)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "style", "display:flex; align-items:center; gap:6px;");
            SectionTitle(builder, 8, L10n["PrintSettings"]);
            IconButton(builder, 9, "ⓘ", "te-print-info", ShowPrintSettingsInfo);
            builder.CloseElement();
            CheckField(builder, 10, L10n["Enable2InchCut"], ViewModel.Use2InchCut, OnTwoInchCutChanged, "te-two-inch-cut");
            // The two-up option appears only while the 2-inch cut is on and IsStripAspect accepts
            // the canvas size.
            if (ViewModel.Use2InchCut && TemplateEditorViewModel.IsStripAspect(ViewModel.CanvasWidth, ViewModel.CanvasHeight))
                CheckField(builder, 11, L10n["CombineTwoUp"], ViewModel.CombineTwoUpToFourBySix, OnCombineTwoUpChanged, "te-combine-two-up");
            CheckField(builder, 12, L10n["PrintTwoAtOnce"], ViewModel.PrintTwoAtOnce, OnPrintTwoAtOnceChanged, "te-print-two");
        }

        // A checkbox change event carries a bool in Value; a null Value is read as false.
        CheckField(builder, 13, L10n["SeparateAiEffectPerLayer"], ViewModel.SeparateAiEffectPerLayer,
            e => OnSeparateAiEffectPerLayerToggled((bool)(e.Value ?? false)), "te-ai-per-layer");

        // Cover image
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "te-cover-section");
        SectionTitle(builder, 16, L10n["CoverImage"]);
        // A cover exists only for a positive CoverImageLocalId. A video cover is given a stream
        // URL, and an image cover a media source from GetMediaSrc.
        if (ViewModel.CoverImageLocalId > 0)
        {
            if (ViewModel.IsCoverVideo)
            {
                builder.OpenElement(17, "video");
                builder.AddAttribute(18, "src", MediaHelper.GetVideoStreamUrl(ViewModel.CoverImageLocalId));
                builder.AddAttribute(19, "muted", true);
                builder.AddAttribute(20, "style", "width:100%; border-radius:8px;");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(21, "img");
                builder.AddAttribute(22, "src", MediaHelper.GetMediaSrc(ViewModel.CoverImageLocalId, FileType.Image));
                builder.AddAttribute(23, "style", "width:100%; border-radius:8px;");
                builder.CloseElement();
            }
        }
        else
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "te-hint");
            builder.AddContent(26, L10n["NoCoverSet"]);
            builder.CloseElement();
        }
        PanelButton(builder, 27, L10n["PickCoverMedia"], PickCoverImage);
        if (ViewModel.CoverImageLocalId > 0) PanelButton(builder, 28, L10n["RemoveCover"], RemoveCoverImage);
        builder.CloseElement();

        // Prices of a session and a print with this template, over the event's.
        SectionTitle(builder, 29, L10n["PaymentOptions"]);
        CheckField(builder, 30, L10n["OverrideSessionPrice"], ViewModel.OverrideSessionPriceActive,
            e => OnOverrideSessionPriceToggled((bool)(e.Value ?? false)), "te-session-price-toggle");
        // The price input is shown only while its override is active. It is labelled with the
        // currency symbol and reports every keystroke.
        if (ViewModel.OverrideSessionPriceActive)
            TextField(builder, 31, GetCurrencySymbol(), ViewModel.OverrideSessionPrice, OnOverrideSessionPriceChanged, "te-session-price");
        CheckField(builder, 32, L10n["OverridePrintPrice"], ViewModel.OverridePrintPriceActive,
            e => OnOverridePrintPriceToggled((bool)(e.Value ?? false)), "te-print-price-toggle");
        if (ViewModel.OverridePrintPriceActive)
            TextField(builder, 33, GetCurrencySymbol(), ViewModel.OverridePrintPrice, OnOverridePrintPriceChanged, "te-print-price");
        builder.CloseRegion();
    }

    private void RenderLayerProperties(RenderTreeBuilder builder, int seq, TemplateLayer l)
    {
        builder.OpenRegion(seq);
        // PushUndo runs before AlignLayer so an undo restores the position the layer had before
        // alignment.
        AlignButtons(builder, 0, a => { ViewModel.PushUndo(); AlignLayer(l, a); });
        NumberField(builder, 1, L10n["Rotation"], l.Rotation, e =>
        {
            // Rotation is parsed with the invariant culture, so a decimal point is expected. An
            // unparsable value changes nothing and pushes no undo step.
            if (double.TryParse(e.Value?.ToString(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var r))
            { ViewModel.PushUndo(); l.Rotation = r; Notify(); }
        });
        // The stored opacity is in the range 0 to 1 and is shown here as a percentage.
        NumberField(builder, 2, L10n["Opacity"] + " %", l.Opacity * 100, e =>
        {
            // Input is an integer percentage, clamped to 0–100 and divided by 100: 40 stores 0.4,
            // 150 stores 1.0 and -20 stores 0.
            if (int.TryParse(e.Value?.ToString(), out var p)) { ViewModel.PushUndo(); l.Opacity = Math.Clamp(p, 0, 100) / 100.0; Notify(); }
        });

        // Text layers get a free-text area and leadanswer layers pick an answer slot. Both share
        // the font, style, colour and background controls below.
        if (l.Type is "text" or "leadanswer")
        {
            SectionTitle(builder, 3, L10n["Text"]);
            if (l.Type == "text")
            {
                builder.OpenElement(4, "textarea");
                builder.AddAttribute(5, "class", "te-text-content");
                builder.AddAttribute(6, "rows", 3);
                builder.AddAttribute(7, "value", l.TextContent);
                builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                {
                    ViewModel.PushUndo();
                    l.TextContent = e.Value?.ToString() ?? "";
                    Notify();
                }));
                builder.CloseElement();
            }
            else
            {
                // Option values run from "Answer1" to "Answer9", with labels from
                // GetLeadAnswerLabel.
                SelectField(builder, 9, L10n["Text"], l.SelectedLeadAnswerNumber,
                    Enumerable.Range(1, 9).Select(n => ("Answer" + n, GetLeadAnswerLabel(n))),
                    e => { l.SelectedLeadAnswerNumber = e.Value?.ToString() ?? ""; Notify(); }, "te-lead-answer");
            }
            // The empty option, shown as —, comes first in the list, ahead of the supported fonts.
            SelectField(builder, 10, L10n["Font"], l.FontFamily,
                ViewModel.SupportedFonts.Select(f => (f, f)).Prepend(("", "—")),
                e => { ViewModel.PushUndo(); l.FontFamily = e.Value?.ToString() ?? ""; OnFontFamilyChanged(l); }, "te-font-family");
            NumberField(builder, 11, L10n["Size"], l.FontSize, e =>
            {
                // Only sizes greater than zero are accepted.
                if (double.TryParse(e.Value?.ToString(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var s) && s > 0)
                { ViewModel.PushUndo(); l.FontSize = s; Notify(); }
            }, "te-font-size");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "te-text-tools");
            builder.AddAttribute(14, "style", "display:flex; gap:4px; flex-wrap:wrap;");
            // Bold and italic are marked active when FontStyle contains the word. They are
            // disabled when CanUseBold or CanUseItalic rejects the font family.
            StyleButton(builder, 15, "B", l.FontStyle.Contains("bold"), !ViewModel.CanUseBold(l.FontFamily), () => ToggleFontStyle(l, "bold"));
            StyleButton(builder, 16, "I", l.FontStyle.Contains("italic"), !ViewModel.CanUseItalic(l.FontFamily), () => ToggleFontStyle(l, "italic"));
            StyleButton(builder, 17, "⯇", l.TextAlign == "left", false, () => SetTextAlign(l, "left"));
            StyleButton(builder, 18, "≡", l.TextAlign == "center", false, () => SetTextAlign(l, "center"));
            StyleButton(builder, 19, "⯈", l.TextAlign == "right", false, () => SetTextAlign(l, "right"));
            builder.CloseElement();
            SectionTitle(builder, 20, L10n["Fill"]);
            builder.OpenElement(21, "input");
            builder.AddAttribute(22, "type", "color");
            builder.AddAttribute(23, "class", "te-text-color");
            builder.AddAttribute(24, "value", l.TextColor);
            builder.AddAttribute(25, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                ViewModel.PushUndo();
                // A null value keeps the current colour.
                l.TextColor = e.Value?.ToString() ?? l.TextColor;
                Notify();
            }));
            builder.CloseElement();
            SectionTitle(builder, 26, L10n["Background"]);
            ColorField(builder, 27, l.Fill, _textBgPickerOpen, "te-text-bg-swatch",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleTextBgPicker(l)), OnLayerFillChanged, () => ToggleNoFill(l));
        }

        if (l.Type is "shape" or "color")
        {
            SectionTitle(builder, 28, L10n["Fill"]);
            if (l.Type == "shape")
            {
                // Shape fills pass open as false, so ColorField never shows its inline picker.
                // ToggleShapeFillPicker receives the click's MouseEventArgs instead, and the
                // FloatingPicker below appears at the recorded position.
                ColorField(builder, 29, l.Fill, false, "te-fill-swatch",
                    EventCallback.Factory.Create<MouseEventArgs>(this, e => ToggleShapeFillPicker(l, e)), OnLayerFillChanged, () => ToggleNoFill(l));
                if (_shapeFillPickerOpen) FloatingPicker(builder, 30, l.Fill, _shapeFillPickerTop, _shapeFillPickerLeft, OnLayerFillChanged);
            }
            else
                ColorField(builder, 31, l.Fill, _colorFillPickerOpen, "te-fill-swatch",
                    EventCallback.Factory.Create<MouseEventArgs>(this, ToggleColorFillPicker), OnLayerFillChanged, () => ToggleNoFill(l));
            // Negative radii are rejected, while zero is allowed.
            NumberField(builder, 32, L10n["Radius"], l.BorderRadius, e =>
            {
                if (double.TryParse(e.Value?.ToString(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var r) && r >= 0)
                { ViewModel.PushUndo(); l.BorderRadius = r; Notify(); }
            });
        }

        // Stroke edits go through ApplyMultiStroke and ApplyMultiStrokeColor, the same handlers
        // used for a multi-selection.
        if (l.Type == "shape" || IsOutwardStrokeType(l.Type))
        {
            SectionTitle(builder, 33, L10n["Stroke"]);
            NumberField(builder, 34, L10n["Width"], l.BorderWidth, e => ApplyMultiStroke(e.Value?.ToString() ?? ""));
            // An empty BorderColor is shown as #000000 because a colour input needs a #rrggbb
            // value.
            ColorInput(builder, 35, L10n["StrokeColor"], string.IsNullOrEmpty(l.BorderColor) ? "#000000" : l.BorderColor, ApplyMultiStrokeColor, "te-stroke-color");
        }

        if (LayerTypes.IsCaptureType(l.Type))
        {
            SectionTitle(builder, 36, L10n["Capture"]);
            // The type list offers only capture types available for the current template type.
            SelectField(builder, 37, L10n["Type"], l.Type,
                LayerTypes.GetByTemplateType(ViewModel.CreatingTemplateType).Where(t => LayerTypes.IsCaptureType(t.Id)).Select(t => (t.Id, t.Name)),
                e => OnCaptureTypeChanged(l, e), "te-capture-type");
            // The empty value is the Custom entry. PushUndo runs before OnRatioChanged.
            SelectField(builder, 38, L10n["Ratio"], GetEffectiveRatio(l),
                AspectRatioPresets.All.Select(a => (a.Name, a.Name)).Prepend(("", L10n["Custom"])),
                e => { ViewModel.PushUndo(); OnRatioChanged(l, e); }, "te-capture-ratio");
            SectionTitle(builder, 39, L10n["OptionalPreviewImage"]);
            PanelButton(builder, 40, L10n["PreviewImage"], PickLayerPreviewImage);
            if (!string.IsNullOrEmpty(l.ImageData)) PanelButton(builder, 41, L10n["RemovePreview"], () => RemoveLayerPreviewImage(l));
        }

        if (l.Type is "image" or "logo")
        {
            SectionTitle(builder, 42, L10n["Image"]);
            // The key includes the layer id and becomes the component key, so selecting another
            // layer creates a new picker rather than reusing one that holds the previous layer's
            // file.
            FilePickerField(builder, 43, "TemplateLayerImage_" + l.Id, "Image", GetLayerImageLocalId(l), FileType.Image,
                EventCallback.Factory.Create<FileSettingEntry>(this, e => OnLayerImageChanged(l, e)));
            PanelButton(builder, 44, L10n["PickImage"], () => PickLayerMediaAsync(l));
            if (!string.IsNullOrEmpty(l.ImageData)) PanelButton(builder, 45, L10n["RestoreImageRatio"], () => RestoreImageRatio(l));
        }

        if (l.Type == "video")
        {
            SectionTitle(builder, 46, L10n["Video"]);
            // A VideoLocalId of 0 or below is passed as -1.
            FilePickerField(builder, 47, "TemplateLayerVideo_" + l.Id, "Video", l.VideoLocalId > 0 ? l.VideoLocalId : -1, FileType.Video,
                EventCallback.Factory.Create<FileSettingEntry>(this, e => OnLayerVideoChangedAsync(l, e)));
            PanelButton(builder, 48, L10n["PickVideo"], () => PickLayerMediaAsync(l));
            if (l.VideoLocalId > 0) PanelButton(builder, 49, L10n["RestoreImageRatio"], () => RestoreVideoRatio(l));
        }

        // The layer kind's own panels (AI effect, face swap, word portrait, ...).
        foreach (var panel in Services.GetServices<LayerEditorPanelInfo>()
                     .Where(p => p.Placement == LayerEditorPanelPlacement.Properties && string.Equals(p.LayerType, l.Type, StringComparison.OrdinalIgnoreCase))
                     .OrderBy(p => p.Order))
        {
            // Panels come from every LayerEditorPanelInfo in the service provider whose placement
            // is Properties and whose layer type matches ignoring case. They are rendered in
            // ascending Order, each with the parameters from PropertiesPanelParameters.
            builder.OpenComponent<DynamicComponent>(50);
            builder.AddComponentParameter(51, "Type", panel.ComponentType);
            builder.AddComponentParameter(52, "Parameters", PropertiesPanelParameters(l));
            builder.CloseComponent();
        }

        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "style", "display:flex; gap:4px; flex-wrap:wrap; margin-top:8px;");
        PanelButton(builder, 55, L10n["MoveUp"], () => { ViewModel.PushUndo(); ViewModel.MoveLayerForward(l.Id); MarkDirty(); });
        PanelButton(builder, 56, L10n["MoveDown"], () => { ViewModel.PushUndo(); ViewModel.MoveLayerBackward(l.Id); MarkDirty(); });
        // The top-most position is Layers.Count - 1 and the bottom is 0.
        PanelButton(builder, 57, "⤒", () => { ViewModel.PushUndo(); ViewModel.MoveLayerToZIndex(l.Id, ViewModel.Layers.Count - 1); });
        PanelButton(builder, 58, "⤓", () => { ViewModel.PushUndo(); ViewModel.MoveLayerToZIndex(l.Id, 0); });
        PanelButton(builder, 59, L10n["Duplicate"], () => { ViewModel.PushUndo(); ViewModel.DuplicateSelectedLayers(); MarkDirty(); });
        PanelButton(builder, 60, L10n["DeleteLayer"], () => { ViewModel.DeleteSelectedLayers(); MarkDirty(); });
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderMultiProperties(RenderTreeBuilder builder, int seq)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "font-weight:600;");
        // Shows the number of selected layers, followed by a localised suffix.
        builder.AddContent(2, ViewModel.SelectedLayers.Count + " " + L10n["LayersCountSuffix"]);
        builder.CloseElement();
        AlignButtons(builder, 3, AlignMulti);
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "style", "display:flex; gap:4px;");
        PanelButton(builder, 6, L10n["DistributeHorizontally"], () => DistributeMulti(true));
        PanelButton(builder, 7, L10n["DistributeVertically"], () => DistributeMulti(false));
        builder.CloseElement();
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "style", "display:flex; gap:4px;");
        PanelButton(builder, 10, L10n["Group"], () => { ViewModel.GroupSelectedLayers(); MarkDirty(); });
        PanelButton(builder, 11, L10n["Ungroup"], () => { ViewModel.UngroupSelectedLayers(); MarkDirty(); });
        builder.CloseElement();
        // Fill controls appear only when some selected layer can take a fill. The swatch shows the
        // first such layer's fill, or transparent for no fill.
        if (MultiFillTargets().Count > 0)
        {
            SectionTitle(builder, 12, L10n["Fill"]);
            var first = MultiFillTargets()[0];
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "style", "display:flex; align-items:center; gap:6px;");
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "class", "te-swatch te-multi-fill-swatch");
            builder.AddAttribute(17, "style", "background:" + (IsNoFill(first) ? "transparent" : first.Fill.ToCssBackground(default, "#cccccc")) + ";");
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleMultiFillPicker));
            builder.CloseElement();
            PanelButton(builder, 19, "⌀", ToggleNoFillMulti);
            builder.CloseElement();
            // The popover needs both the open flag and a non-null _multiFill.
            if (_multiFillPickerOpen && _multiFill != null)
                FloatingPicker(builder, 20, _multiFill, _multiFillPickerTop, _multiFillPickerLeft, OnMultiFillChanged);
        }
        if (MultiStrokeTargets().Count > 0)
        {
            SectionTitle(builder, 21, L10n["Stroke"]);
            // The width and colour shown are those of the first stroke target.
            NumberField(builder, 22, L10n["Width"], MultiStrokeTargets()[0].BorderWidth, e => ApplyMultiStroke(e.Value?.ToString() ?? ""));
            var bc = MultiStrokeTargets()[0].BorderColor;
            ColorInput(builder, 23, L10n["StrokeColor"], string.IsNullOrEmpty(bc) ? "#000000" : bc, ApplyMultiStrokeColor, "te-multi-stroke-color");
        }
        // The field shows the first selected layer's opacity, so at least one layer must be
        // selected when this renders.
        NumberField(builder, 24, L10n["Opacity"] + " %", ViewModel.SelectedLayers[0].Opacity * 100, e =>
        {
            ViewModel.PushUndo();
            ApplyMultiOpacity(e.Value?.ToString() ?? "");
        });
        builder.CloseRegion();
    }

    /// <summary>The editor's dialogs: copy layers, a layer's preview image, shortcuts, print options, the tour.</summary>
    private void RenderDialogs(RenderTreeBuilder builder, int seq)
    {
        builder.OpenRegion(seq);
        if (ViewModel.ShowCopyLayerModal)
        {
            // Closing by ✕ or by Cancel also empties the pending selection in _copyLayerIds.
            OpenDialog(builder, 0, L10n["Copy"] + " " + L10n["Layers"], () => { _copyLayerIds.Clear(); ViewModel.CloseCopyLayerModal(); });
            // Layers are listed in reverse order, so the one at index Layers.Count - 1, where ⤒
            // moves a layer, comes first.
            foreach (var lyr in Enumerable.Reverse(ViewModel.Layers))
            {
                var id = lyr.Id;
                builder.OpenElement(1, "label");
                // Keying rows by layer id keeps each checkbox tied to its layer if the list
                // changes between renders.
                builder.SetKey(id);
                builder.AddAttribute(2, "class", "te-copy-layer-row");
                builder.AddAttribute(3, "style", "display:flex; align-items:center; gap:8px; padding:4px 0;");
                builder.OpenElement(4, "input");
                builder.AddAttribute(5, "type", "checkbox");
                builder.AddAttribute(6, "checked", _copyLayerIds.Contains(id));
                builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                {
                    if ((bool)(e.Value ?? false)) _copyLayerIds.Add(id); else _copyLayerIds.Remove(id);
                }));
                builder.CloseElement();
                builder.AddMarkupContent(8, GetLayerTypeIcon(lyr.Type));
                builder.AddContent(9, string.IsNullOrEmpty(lyr.Name) ? LayerTypes.GetName(lyr.Type) : lyr.Name);
                builder.CloseElement();
            }
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "style", "display:flex; justify-content:flex-end; gap:8px; margin-top:12px;");
            PanelButton(builder, 12, L10n["Cancel"], () => { _copyLayerIds.Clear(); ViewModel.CloseCopyLayerModal(); });
            PanelButton(builder, 13, L10n["Copy"], () =>
            {
                // OnLayersCopied runs only when CopyLayers reports at least one copied layer. The
                // selection is cleared and the dialog closed either way.
                if (ViewModel.CopyLayers(_copyLayerIds.ToList()) > 0) OnLayersCopied();
                _copyLayerIds.Clear();
                ViewModel.CloseCopyLayerModal();
            });
            builder.CloseElement();
            CloseDialog(builder);
        }

        // The preview-image modal is always part of the tree; IsOpen decides whether it shows.
        builder.OpenComponent<PreviewImageLoaderModal>(14);
        builder.AddComponentParameter(15, "IsOpen", _previewImageModalOpen);
        builder.AddComponentParameter(16, "TargetLayer", _previewImageTargetLayer);
        builder.AddComponentParameter(17, "OnConfirm", EventCallback.Factory.Create<string>(this, OnPreviewImageConfirmed));
        builder.AddComponentParameter(18, "OnClose", EventCallback.Factory.Create(this, OnPreviewImageModalClosed));
        builder.CloseComponent();

        if (_showShortcuts)
        {
            OpenDialog(builder, 19, L10n["KeyboardShortcuts"], () => _showShortcuts = false);
            var rows = new (string Key, string Label)[]
            {
                ("⌘Z", L10n["Undo"]), ("⌘⇧Z", L10n["Redo"]), ("⌘C", L10n["Copy"]), ("⌘V", L10n["Paste"]),
                ("⌘D", L10n["Duplicate"]), ("⌘A", L10n["SelectAll"]), ("⌘G", L10n["Group"]), ("⌘⇧G", L10n["Ungroup"]),
                ("⌘L", L10n["Locked"]), ("⌘'", L10n["ToggleGrid"]), ("⌘+", L10n["ZoomIn"]), ("⌘-", L10n["ZoomOut"]),
                ("⇧2", L10n["ZoomToSelection"]), ("⌫", L10n["DeleteLayer"]), ("←↑→↓", L10n["Nudge1px"]),
                ("⇧←↑→↓", L10n["Nudge10px"]), ("V", L10n["MoveTool"]), ("H", L10n["HandTool"]),
            };
            foreach (var (key, label) in rows)
            {
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "style", "display:flex; justify-content:space-between; gap:16px; padding:3px 0;");
                builder.OpenElement(22, "span");
                builder.AddContent(23, label);
                builder.CloseElement();
                builder.OpenElement(24, "kbd");
                builder.AddContent(25, Kb(key));
                builder.CloseElement();
                builder.CloseElement();
            }
            CloseDialog(builder);
        }

        if (_showPrintInfo)
        {
            OpenDialog(builder, 26, L10n["PrintSettings"], () => _showPrintInfo = false);
            builder.OpenElement(27, "p");
            builder.AddContent(28, L10n["Enable2InchCutDesc"]);
            builder.CloseElement();
            CloseDialog(builder);
        }

        if (_tourStep > 0)
        {
            var steps = new (string Title, string Body)[]
            {
                (L10n["TourAddLayersTitle"], L10n["TourAddLayersBody"]),
                (L10n["TourLayersPanelTitle"], L10n["TourLayersPanelBody"]),
                (L10n["TourCanvasToolsTitle"], L10n["TourCanvasToolsBody"]),
                (L10n["Properties"], L10n["TourPropertiesBody"]),
            };
            // The step is capped at the number of steps: a _tourStep of 6 shows step 4 of 4. A
            // _tourStep of 0 skips this block entirely.
            var step = Math.Min(_tourStep, steps.Length);
            OpenDialog(builder, 29, steps[step - 1].Title, () => _tourStep = 0);
            builder.OpenElement(30, "p");
            builder.AddContent(31, steps[step - 1].Body);
            builder.CloseElement();
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "style", "display:flex; justify-content:space-between; gap:8px;");
            builder.OpenElement(34, "span");
            builder.AddContent(35, $"{step} / {steps.Length}");
            builder.CloseElement();
            if (step > 1) PanelButton(builder, 36, L10n["Back"], () => _tourStep--);
            // On steps 1 to 3 the button moves to the next step. On the last step it reads Done
            // and sets _tourStep to 0, which closes the tour.
            PanelButton(builder, 37, step < steps.Length ? L10n["Next"] : L10n["Done"], () => _tourStep = step < steps.Length ? step + 1 : 0);
            builder.CloseElement();
            CloseDialog(builder);
        }
        builder.CloseRegion();
    }

    /// <summary>
    /// Opens a dialog's backdrop and box with its title row; the caller adds the body and closes
    /// both with <see cref="CloseDialog"/> (so no region here: a region cannot close around open elements).
    /// </summary>
    private void OpenDialog(RenderTreeBuilder builder, int seq, string title, Action close)
    {
        // Sequence numbers start at 1000 because these frames share the caller's region, and the
        // offset keeps them apart from the caller's own low numbers.
        builder.OpenElement(1000, "div");
        builder.AddAttribute(1001, "class", "te-modal-backdrop");
        builder.OpenElement(1002, "div");
        builder.AddAttribute(1003, "class", "te-modal");
        // The seq argument is written as a data-dialog attribute rather than used as a sequence
        // number.
        builder.AddAttribute(1004, "data-dialog", seq);
        builder.OpenElement(1005, "div");
        builder.AddAttribute(1006, "style", "display:flex; align-items:center; justify-content:space-between; margin-bottom:12px;");
        builder.OpenElement(1007, "strong");
        builder.AddContent(1008, title);
        builder.CloseElement();
        // The title row is closed here, while the box and backdrop stay open for the caller's
        // body.
        IconButton(builder, 1009, "✕", "te-modal-close", close);
        builder.CloseElement();
    }

    private static void CloseDialog(RenderTreeBuilder builder)
    {
        // Closes the modal box and then the backdrop left open by OpenDialog, so each OpenDialog
        // needs exactly one CloseDialog.
        builder.CloseElement();
        builder.CloseElement();
    }

    private void AlignButtons(RenderTreeBuilder builder, int seq, Action<string> align)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "te-align-row");
        builder.AddAttribute(2, "style", "display:flex; gap:4px; flex-wrap:wrap;");
        // Each tuple holds the code passed to the align callback (also used in the CSS class), the
        // button glyph, and the localisation key for the title.
        foreach (var (a, label, key) in new[] { ("left", "⇤", "AlignLeft"), ("hc", "↔", "CenterHorizontally"), ("right", "⇥", "AlignRight"),
                     ("top", "⤒", "AlignTop"), ("vc", "↕", "CenterVertically"), ("bot", "⤓", "AlignBottom") })
        {
            builder.OpenElement(3, "button");
            builder.AddAttribute(4, "class", "btn btn-outline-sm te-align-" + a);
            builder.AddAttribute(5, "title", L10n[key]);
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => align(a)));
            builder.AddContent(7, label);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    private static void SectionTitle(RenderTreeBuilder builder, int seq, string title)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "te-prop-title");
        builder.AddAttribute(2, "style", "font-size:12px; font-weight:600; margin-top:6px; opacity:0.8;");
        builder.AddContent(3, title);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// These overloads wrap a synchronous or an asynchronous handler in an EventCallback bound to
    /// this component, so the component re-renders after the handler runs.
    /// </summary>
    private void PanelButton(RenderTreeBuilder builder, int seq, string label, Action action)
        => PanelButton(builder, seq, label, EventCallback.Factory.Create<MouseEventArgs>(this, action));

    private void PanelButton(RenderTreeBuilder builder, int seq, string label, Func<Task> action)
        => PanelButton(builder, seq, label, EventCallback.Factory.Create<MouseEventArgs>(this, action));

    private static void PanelButton(RenderTreeBuilder builder, int seq, string label, EventCallback<MouseEventArgs> onclick)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", "btn btn-outline-sm");
        builder.AddAttribute(2, "onclick", onclick);
        builder.AddContent(3, label);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void StyleButton(RenderTreeBuilder builder, int seq, string label, bool active, bool disabled, Action action)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", "btn btn-outline-sm" + (active ? " active" : ""));
        builder.AddAttribute(2, "disabled", disabled);
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, action));
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void CheckField(RenderTreeBuilder builder, int seq, string label, bool value, Action<ChangeEventArgs> onChange, string cssClass)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "style", "display:flex; align-items:center; gap:8px;");
        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "type", "checkbox");
        builder.AddAttribute(4, "class", cssClass);
        builder.AddAttribute(5, "checked", value);
        builder.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
        builder.CloseElement();
        builder.AddContent(7, label);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void TextField(RenderTreeBuilder builder, int seq, string label, string value, Action<ChangeEventArgs> onChange, string cssClass)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "style", "display:flex; align-items:center; gap:8px;");
        builder.AddContent(2, label);
        builder.OpenElement(3, "input");
        builder.AddAttribute(4, "class", cssClass);
        builder.AddAttribute(5, "value", value);
        // Unlike the other fields, this input reports on every keystroke through oninput.
        builder.AddAttribute(6, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void SelectField(RenderTreeBuilder builder, int seq, string label, string value, IEnumerable<(string Value, string Text)> options, Action<ChangeEventArgs> onChange, string cssClass)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "style", "display:flex; flex-direction:column; gap:4px;");
        builder.AddContent(2, label);
        builder.OpenElement(3, "select");
        builder.AddAttribute(4, "class", cssClass);
        builder.AddAttribute(5, "value", value);
        builder.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
        foreach (var (v, text) in options)
        {
            builder.OpenElement(7, "option");
            builder.AddAttribute(8, "value", v);
            // The current choice is marked twice: by the select's value and by each option's
            // selected flag.
            builder.AddAttribute(9, "selected", v == value);
            builder.AddContent(10, text);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void ColorInput(RenderTreeBuilder builder, int seq, string label, string value, Action<string> onChange, string cssClass)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "style", "display:flex; align-items:center; gap:8px;");
        builder.AddContent(2, label);
        builder.OpenElement(3, "input");
        builder.AddAttribute(4, "type", "color");
        builder.AddAttribute(5, "class", cssClass);
        builder.AddAttribute(6, "value", value);
        // A null event value reaches onChange as "".
        builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => onChange(e.Value?.ToString() ?? "")));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// A fill's swatch that opens its colour popover below it, and a no-fill button where the
    /// fill may be empty.
    /// </summary>
    private void ColorField(RenderTreeBuilder builder, int seq, ColorSettingEntry entry, bool open, string cssClass,
        EventCallback<MouseEventArgs> toggle, Action onChanged, Action? noFill)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "position:relative; display:flex; flex-wrap:wrap; align-items:center; gap:6px;");
        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "class", "te-swatch " + cssClass);
        // The swatch is transparent when the entry is null, has no first colour, or has the
        // NoFillColor value (compared ignoring case). Otherwise it uses the entry's CSS
        // background, with #cccccc as the fallback.
        builder.AddAttribute(4, "style", "background:" + (string.IsNullOrEmpty(entry?.Color1) || string.Equals(entry.Color1, NoFillColor, StringComparison.OrdinalIgnoreCase)
            ? "transparent" : entry.ToCssBackground(default, "#cccccc")) + ";");
        builder.AddAttribute(5, "onclick", toggle);
        builder.CloseElement();
        builder.OpenElement(6, "span");
        builder.AddContent(7, entry?.ToValueLabel("—"));
        builder.CloseElement();
        // The no-fill button appears only when a noFill action is given.
        if (noFill != null) PanelButton(builder, 8, "⌀", noFill);
        if (open && entry != null)
        {
            builder.OpenComponent<ColorSettingPicker>(9);
            builder.AddComponentParameter(10, "Entry", entry);
            // EntryChanged runs the caller's onChanged. Preview changes only re-render, and
            // dismissing closes every colour picker.
            builder.AddComponentParameter(11, "EntryChanged", EventCallback.Factory.Create<ColorSettingEntry>(this, _ => onChanged()));
            builder.AddComponentParameter(12, "EntryPreviewChanged", EventCallback.Factory.Create(this, StateHasChanged));
            builder.AddComponentParameter(13, "OnDismiss", EventCallback.Factory.Create(this, CloseAllColorPickers));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>A colour popover placed where its swatch was clicked.</summary>
    private void FloatingPicker(RenderTreeBuilder builder, int seq, ColorSettingEntry entry, double top, double left, Action onChanged)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "div");
        // The popover is 260px wide, and its left edge is placed 260px left of the recorded point
        // so its right edge lines up with that point, but never below 0: a left of 300 gives 40,
        // and a left of 100 gives 0.
        builder.AddAttribute(1, "style", $"position:fixed; top:{Inv(top)}px; left:{Inv(Math.Max(0, left - 260))}px; width:260px; z-index:200;");
        builder.OpenComponent<ColorSettingPicker>(2);
        builder.AddComponentParameter(3, "Entry", entry);
        builder.AddComponentParameter(4, "EntryChanged", EventCallback.Factory.Create<ColorSettingEntry>(this, _ => onChanged()));
        builder.AddComponentParameter(5, "EntryPreviewChanged", EventCallback.Factory.Create(this, StateHasChanged));
        builder.AddComponentParameter(6, "OnDismiss", EventCallback.Factory.Create(this, CloseAllColorPickers));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void FilePickerField(RenderTreeBuilder builder, int seq, string key, string types, int localId, FileType fileType, EventCallback<FileSettingEntry> changed)
    {
        builder.OpenRegion(seq);
        builder.OpenComponent<FilePickerSettingComponent>(0);
        builder.SetKey(key);
        builder.AddComponentParameter(1, "SettingKey", key);
        builder.AddComponentParameter(2, "Title", L10n[types]);
        builder.AddComponentParameter(3, "Description", "");
        builder.AddComponentParameter(4, "AllowedFileTypes", types);
        // The settings store is switched off, and the picker's initial file is given by
        // InitialLocalId and InitialFileType.
        builder.AddComponentParameter(5, "UseSettingsStore", false);
        builder.AddComponentParameter(6, "InitialLocalId", localId);
        builder.AddComponentParameter(7, "InitialFileType", fileType);
        builder.AddComponentParameter(8, "ShowToggle", false);
        builder.AddComponentParameter(9, "ShowRestoreButton", false);
        builder.AddComponentParameter(10, "FullWidth", true);
        builder.AddComponentParameter(11, "OnValueChanged", changed);
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
