/*
 * Handles the template editor's panel and toolbar actions: fill and stroke edits on one or several
 * selected layers, media and aspect-ratio changes, spacing layers out evenly, group and layer
 * renaming, zoom, grid and safe-zone toggles, the cover image, and the return to the templates
 * list. Most edits follow one sequence: push an undo snapshot on the view model, change the layer
 * objects in place, queue an auto-save, then schedule a re-render through
 * InvokeAsync(StateHasChanged). Display state that lives in the TemplateEditor script (zoom, grid,
 * safe zone, canvas size, aspect lock) is sent to JavaScript after the C# value changes.
 * OnAutoSaved shows a saved badge and fades it out on a cancellable timer.
 */
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Models;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.Interfaces;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Extensions;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Microsoft.Maui.Graphics;
using System.ComponentModel;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.LocalDatabaseLibrary.Models;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Components;

public partial class TemplateEditorCanvas : ComponentBase, IAsyncDisposable
{
    // === Multi-stroke helpers (Phase A.6) =====================================
    /// <summary>
    /// Applies a stroke colour to every selected shape/image layer that
    /// supports a border — using batched undo.
    /// </summary>
    private void ApplyMultiStrokeColor(string hex)
    {
        // A blank colour returns before any undo snapshot, so a no-op records no undo step.
        if (string.IsNullOrWhiteSpace(hex)) return;
        var layers = MultiStrokeTargets();
        if (layers.Count == 0) return;

        // One snapshot covers the whole loop, so a single undo reverts every layer changed here.
        ViewModel.PushUndo();
        foreach (var l in layers) l.BorderColor = hex;
        Notify();
    }

    private void ToggleNoFillMulti()
    {
        // Only "shape" and "color" layers are changed; other layer types in the selection are
        // skipped.
        var targets = ViewModel.SelectedLayers
            .Where(l => l.Type == "shape" || l.Type == "color")
            .ToList();
        if (targets.Count == 0) return;

        // If the first is no-fill, set all to solid; otherwise set all to transparent.
        var goNoFill = !IsNoFill(targets[0]);

        ViewModel.PushUndo();
        foreach (var l in targets)
        {
            // EnsureLayerFill gives a layer with a null fill or an empty Color1 a default solid
            // fill first, so the Fill! dereference below cannot be null. If the first target is
            // already no-fill, every target becomes solid white; otherwise every target gets
            // NoFillColor.
            EnsureLayerFill(l);
            l.Fill!.FillType = ColorFillType.Solid;
            l.Fill.Color1 = goNoFill ? NoFillColor : "#FFFFFF";
            l.Fill.Color2 = goNoFill ? NoFillColor : "#FFFFFF";
        }
        ViewModel.QueueAutoSave();
        _ = InvokeAsync(StateHasChanged);
    }

    private void OnMultiFillChanged()
    {
        var layers = ViewModel.SelectedLayers
            .Where(l => l.Type == "shape" || l.Type == "color")
            .ToList();
        if (layers.Count == 0) return;

        // The flag stays set after the first change, so repeated picker changes share one undo
        // step instead of pushing one per change.
        if (!_multiFillUndoPushed)
        {
            ViewModel.PushUndo();
            _multiFillUndoPushed = true;
        }
        foreach (var l in layers)
        {
            // _multiFill must be non-null here, and Clone is called once for each layer.
            l.Fill = _multiFill!.Clone();
        }
        ViewModel.QueueAutoSave();
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Default grey solid fill, used by EnsureLayerFill when a layer has no usable fill.
    /// </summary>
    private static ColorSettingEntry MakeSolidFill(string hex = "#cccccc") => new()
    {
        Color1 = hex, Color2 = hex, FillType = ColorFillType.Solid, GradientType = ColorGradientType.Linear
    };

    private void EnsureLayerFill(TemplateLayer l)
    {
        // An existing fill is kept whenever Color1 is set, even if Color2 is empty.
        if (l.Fill is null || string.IsNullOrEmpty(l.Fill.Color1))
            l.Fill = MakeSolidFill();
    }

    /// <summary>
    /// The comparison ignores case, so any casing of NoFillColor counts as no-fill. A null Fill
    /// gives false.
    /// </summary>
    private static bool IsNoFill(TemplateLayer l)
        => string.Equals(l.Fill?.Color1, NoFillColor, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Single-layer version of the no-fill toggle: no-fill becomes solid white, anything else
    /// becomes NoFillColor. The undo snapshot is pushed before EnsureLayerFill, so the snapshot is
    /// taken before any default fill is added.
    /// </summary>
    private void ToggleNoFill(TemplateLayer l)
    {
        ViewModel.PushUndo();
        EnsureLayerFill(l);
        if (IsNoFill(l))
        {
            l.Fill!.FillType = ColorFillType.Solid;
            l.Fill.Color1 = "#FFFFFF";
            l.Fill.Color2 = "#FFFFFF";
        }
        else
        {
            l.Fill!.FillType = ColorFillType.Solid;
            l.Fill.Color1 = NoFillColor;
            l.Fill.Color2 = NoFillColor;
        }
        Notify();
    }

    private void ToggleShapeFillPicker(TemplateLayer l, MouseEventArgs e)
    {
        // The fill is created before the picker opens so it has a non-null value to edit. The
        // picker's position is taken from the click's client coordinates, and only when opening.
        EnsureLayerFill(l);
        _shapeFillPickerOpen = !_shapeFillPickerOpen;
        if (_shapeFillPickerOpen)
        {
            _shapeFillPickerTop = e.ClientY;
            _shapeFillPickerLeft = e.ClientX;
        }
        _ = InvokeAsync(StateHasChanged);
    }

    private void ToggleTextBgPicker(TemplateLayer l)
    {
        EnsureLayerFill(l);
        _textBgPickerOpen = !_textBgPickerOpen;
    }

    private void ToggleColorFillPicker()
    {
        // With no selected layer the picker stays closed and nothing changes.
        var l = ViewModel.SelectedLayer;
        if (l is null) return;
        EnsureLayerFill(l);
        _colorFillPickerOpen = !_colorFillPickerOpen;
        _ = InvokeAsync(StateHasChanged);
    }

    // ==========================================================================

    private void OnAutoSaved()
    {
        // Cancel any in-flight fade so rapid consecutive saves each get a fresh badge
        _savedBadgeCts?.Cancel();
        // The old source is disposed and replaced, and its token is captured locally, so this
        // run's background task checks only its own cancellation.
        _savedBadgeCts?.Dispose();
        _savedBadgeCts = new CancellationTokenSource();
        var token = _savedBadgeCts.Token;

        _showSavedBadge = true;
        _savedBadgeFading = false;
        _ = InvokeAsync(StateHasChanged);

        // Timeline: visible for 1600 ms, then the fading flag starts the CSS fade, then 400 ms
        // covers the 380 ms transition before the badge is removed, about 2 s in total. A newer
        // call cancels the token and Task.Delay throws, which is caught below.
        _ = Task.Run(async () =>
        {
            try
            {
                // Hold visible
                await Task.Delay(1600, token);
                // Also stops if cancellation arrived after the delay finished but before this line
                // ran.
                if (token.IsCancellationRequested) return;

                // Start CSS fade-out
                _savedBadgeFading = true;
                await InvokeAsync(StateHasChanged);

                // Wait for CSS transition (380ms) to finish before removing from DOM
                await Task.Delay(400, token);
                if (token.IsCancellationRequested) return;

                _showSavedBadge = false;
                _savedBadgeFading = false;
                await InvokeAsync(StateHasChanged);
            }
            catch (OperationCanceledException) { /* new save arrived, badge stays */ }
        });
    }

    /// <summary>
    /// Queues an auto-save and a re-render, without an undo snapshot.
    /// </summary>
    private void OnLayerFillChanged()
    {
        ViewModel.QueueAutoSave();
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Shared final step after edits: queue an auto-save, then re-render from whatever thread is
    /// current.
    /// </summary>
    private void Notify()
    {
        ViewModel.QueueAutoSave();
        _ = InvokeAsync(StateHasChanged);
    }

    private void NotifyDeferred()
    {
        ViewModel.QueueAutoSave();
        // Blurs the focused element through JS first, so the re-render runs after the blur call.
        // ContinueWith runs the re-render whether or not the JS call succeeded.
        _ = JS.InvokeVoidAsync("eval", "document.activeElement?.blur()")
            .AsTask()
            .ContinueWith(_ => InvokeAsync(StateHasChanged));
    }

    // ── Ratio / Media helpers ──────────────────────────────────────────────
    private void RestoreVideoRatio(TemplateLayer l)
    {
        // A VideoLocalId of zero or less means no video is linked, so there is nothing to measure.
        if (l.VideoLocalId <= 0) return;
        var resp = MediaHelper.GetEntity(MediaHelper.GetVideoStreamUrl(l.VideoLocalId));
        if (resp is null || !resp.Success || resp.ResponseObject == null) return;
        var vw = (double)resp.ResponseObject.Width;
        var vh = (double)resp.ResponseObject.Height;
        // Zero or negative dimensions return early, which also prevents division by zero below.
        if (vw <= 0 || vh <= 0) return;
        ViewModel.PushUndo();
        var nativeRatio = vw / vh;
        // Width is kept and Height is derived: a 1920×1080 video on a 400-wide layer gives 400 /
        // (1920/1080) = 225. Clearing AspectRatio makes GetEffectiveRatio detect the ratio from
        // the new size.
        l.Height = l.Width / nativeRatio;
        l.AspectRatio = "";
        MarkDirty();
    }

    private void RestoreImageRatio(TemplateLayer l)
    {
        // Same procedure as RestoreVideoRatio, but the entity is resolved from the layer's
        // ImageData.
        if (string.IsNullOrEmpty(l.ImageData)) return;
        var resp = MediaHelper.GetEntity(l.ImageData);
        if (resp is null || !resp.Success || resp.ResponseObject == null) return;
        var vw = (double)resp.ResponseObject.Width;
        var vh = (double)resp.ResponseObject.Height;
        if (vw <= 0 || vh <= 0) return;
        ViewModel.PushUndo();
        var nativeRatio = vw / vh;
        l.Height = l.Width / nativeRatio;
        l.AspectRatio = "";
        MarkDirty();
    }

    private void RemoveLayerPreviewImage(TemplateLayer l)
    {
        l.ImageData = null;
        MarkDirty();
    }

    /// <summary>
    /// Returns -1 when the image cannot be resolved to an entity.
    /// </summary>
    private int GetLayerImageLocalId(TemplateLayer l)
    {
        var resp = MediaHelper.GetEntity(l.ImageData);
        return resp?.ResponseObject?.LocalId ?? -1;
    }

    private void OnLayerImageChanged(TemplateLayer l, FileSettingEntry e)
    {
        // A LocalId of zero or less clears the image source to null.
        string? src = e.LocalId > 0 ? MediaHelper.GetMediaSrcFullSize(e.LocalId) : null;
        // Returns when nothing changed, so no auto-save is queued.
        if (l.ImageData == src && l.ImageCloudId == e.CloudId) return;
        l.ImageData = src;
        l.ImageCloudId = e.CloudId;
        MarkDirty();
    }

    private async Task OnLayerVideoChangedAsync(TemplateLayer l, FileSettingEntry e)
    {
        // The stream URL is rebuilt only when the id changes. A non-positive id clears both video
        // fields. MarkDirty runs even when nothing changed.
        if (e.LocalId > 0)
        {
            if (l.VideoLocalId != e.LocalId)
            {
                l.VideoLocalId = e.LocalId;
                l.VideoData = MediaHelper.GetVideoStreamUrl(e.LocalId);
            }
        }
        else
        {
            l.VideoLocalId = 0;
            l.VideoData = null;
        }
        if (l.VideoCloudId != e.CloudId)
        {
            l.VideoCloudId = e.CloudId;
        }
        MarkDirty();
        await InvokeAsync(StateHasChanged);
    }

    private static string GetEffectiveRatio(TemplateLayer l)
    {
        // An explicitly chosen ratio takes priority. Otherwise the ratio is detected from the
        // current Width and Height.
        if (!string.IsNullOrEmpty(l.AspectRatio))
            return l.AspectRatio;
        return AspectRatioPresets.DetectRatio(l.Width, l.Height);
    }

    private void PickLayerPreviewImage()
    {
        // The target layer is captured when the modal opens, so the confirmed image goes to that
        // layer even if the selection changes in the meantime.
        _previewImageTargetLayer = ViewModel.SelectedLayer;
        if (_previewImageTargetLayer is null) return;
        _previewImageModalOpen = true;
    }

    private void OnPreviewImageConfirmed(string dataUrl)
    {
        if (_previewImageTargetLayer is not null)
        {
            _previewImageTargetLayer.ImageData = dataUrl;
            MarkDirty();
        }
        _previewImageModalOpen = false;
        _previewImageTargetLayer = null;
        InvokeAsync(StateHasChanged);
    }

    private void OnPreviewImageModalClosed()
    {
        _previewImageModalOpen = false;
        _previewImageTargetLayer = null;
        InvokeAsync(StateHasChanged);
    }

    private void OnCaptureTypeChanged(TemplateLayer l, ChangeEventArgs e)
    {
        // A null value falls back to "capture".
        var type = e.Value?.ToString() ?? "capture";
        l.Type = type;
        l.Name = LayerTypes.GetName(type);
        // Capture types, image and video get "cover". Every other type gets "fill".
        l.ObjectFit = (LayerTypes.IsCaptureType(type) || type is "image" or "video") ? "cover" : "fill";
        NotifyDeferred();
    }

    /// <summary>
    /// Called when the user picks an aspect ratio — adjusts the layer's
    /// Height so that Width:Height matches the selected ratio.
    /// </summary>
    private void OnRatioChanged(TemplateLayer l, ChangeEventArgs e)
    {
        // An empty string stores no ratio and leaves Height unchanged.
        var ratio = e.Value?.ToString() ?? "";
        l.AspectRatio = ratio;
        if (!string.IsNullOrEmpty(ratio))
        {
            var (w, h) = AspectRatioPresets.GetRatio(ratio);
            // Width stays fixed and Height is rounded to one decimal; for example, if GetRatio
            // returns (16, 9) and Width is 400, Height becomes 225.0.
            l.Height = Math.Round(l.Width * h / w, 1);
        }
        NotifyDeferred();
    }

    /// <summary>
    /// Only queues an auto-save. It does not trigger a re-render.
    /// </summary>
    private void MarkDirty()
    {
        ViewModel.QueueAutoSave();
    }

    // ═══ F11: DISTRIBUTE MULTI-SELECTION ═══
    private void DistributeMulti(bool horizontal)
    {
        // Layers are sorted by their starting edge. Fewer than three layers return, because the
        // first and last layers stay fixed and at least one layer must be in between.
        var sel = ViewModel.SelectedLayers.OrderBy(l => horizontal ? l.X : l.Y).ToList();
        if (sel.Count < 3) return;
        ViewModel.PushUndo();

        if (horizontal)
        {
            // Evenly spread horizontally: first to X stays, last to X+Width stays, middle spread evenly
            double totalX = sel.First().X;
            double totalWidth = sel.Last().X + sel.Last().Width - totalX;
            double sumCardWidths = sel.Sum(l => l.Width);
            // Example: X=0 w=100, X=150 w=50, X=400 w=100 gives a span of 500 and widths totalling
            // 250, so the gap is 125 and the layers land at 0, 225 and 400. Overlapping layers can
            // make the gap negative.
            double gap = (totalWidth - sumCardWidths) / (sel.Count - 1);
            double cx = totalX;
            foreach (var l in sel)
            {
                l.X = Math.Round(cx);
                cx += l.Width + gap;
            }
        }
        else
        {
            // Vertical case, using Y and Height in the same way as the horizontal case.
            double totalY = sel.First().Y;
            double totalHeight = sel.Last().Y + sel.Last().Height - totalY;
            double sumCardHeights = sel.Sum(l => l.Height);
            double gap = (totalHeight - sumCardHeights) / (sel.Count - 1);
            double cy = totalY;
            foreach (var l in sel)
            {
                l.Y = Math.Round(cy);
                cy += l.Height + gap;
            }
        }
        MarkDirty();
            Notify();
    }

    // ═══ F10: TOGGLE SAFE ZONE ═══
    private async Task ToggleSafeZone()
    {
        // The C# flag is flipped first, and its new value is sent to the script.
        _showSafeZone = !_showSafeZone;
        await JS.InvokeVoidAsync("TemplateEditor.setSafeZone", _showSafeZone);
    }

    // ═══ F17: TOGGLE CLIP-TO-CANVAS ═══
    private void ToggleClipToCanvas()
    {
        // Stored only on the view model. No script call is made.
        ViewModel.ClipToCanvas = !ViewModel.ClipToCanvas;
        InvokeAsync(StateHasChanged);
    }

    private async Task ApplyFramePreset(int w, int h)
    {
        // Undo is pushed before the size change, and _forceCustomSize is cleared before the new
        // size is applied and sent to JS.
        ViewModel.PushUndo();
        _forceCustomSize = false;
        ViewModel.CanvasWidth = w;
        ViewModel.CanvasHeight = h;
        await JS.InvokeVoidAsync("TemplateEditor.updateCanvasSize", w, h);
        NotifyDeferred();
    }

    // ── Tour ─────────────────────────────────────────────────────────────
    private void StartTour() => _tourStep = 1;

    // ── Group panel helpers ───────────────────────────────────────────────
    private void ToggleGroupCollapse(string gid)
    {
        // Remove returns false when the id was absent, in which case it is added, so each call
        // toggles membership.
        if (!_collapsedGroups.Remove(gid)) _collapsedGroups.Add(gid);
    }

    private void UngroupFromPanel(string gid)
    {
        // The undo snapshot is pushed even if no layer carries this group id.
        ViewModel.PushUndo();
        foreach (var l in ViewModel.Layers.Where(l => l.GroupId == gid))
        {
            l.GroupId = null;
            l.GroupName = null;
        }
        // Closes the rename box if it belonged to the group being dissolved.
        if (_editingGroupId == gid) _editingGroupId = null;
        Notify();
    }

    private void CommitGroupName(string gid, string value)
    {
        // Renames the group, then leaves editing mode.
        ViewModel.RenameGroup(gid, value);
        _editingGroupId = null;
    }

    private void OnGroupNameKey(KeyboardEventArgs e, string gid)
    {
        // Escape leaves group rename mode without committing the value.
        if (e.Key == "Escape") _editingGroupId = null;
    }

    private void CommitLayerName(string layerId, string value)
    {
        ViewModel.RenameLayer(layerId, value);
        _editingLayerId = null;
    }

    private void OnLayerNameKey(KeyboardEventArgs e)
    {
        // Escape leaves layer rename mode without committing the value.
        if (e.Key == "Escape") _editingLayerId = null;
    }

    /// <summary>
    /// Property changes may be raised off the render thread, so InvokeAsync marshals the re-render.
    /// </summary>
    private async void OnVmChanged(object? s, PropertyChangedEventArgs e) =>
        await InvokeAsync(StateHasChanged);

    private static string GetLayerTypeIcon(string type) => LayerTypes.GetIcon(type);

    // ── Toolbar actions ──────────────────────────────────────────────────
    private async Task DoZoomIn()
    {
        // The view model computes the new zoom, and the resulting percent is sent to the script.
        ViewModel.ZoomIn();
        await JS.InvokeVoidAsync("TemplateEditor.setZoom", ViewModel.ZoomPercent);
    }

    private async Task DoZoomOut()
    {
        ViewModel.ZoomOut();
        await JS.InvokeVoidAsync("TemplateEditor.setZoom", ViewModel.ZoomPercent);
    }

    private async Task FitToView() => await JS.InvokeVoidAsync("TemplateEditor.fitToView");

    private async Task DoUndo()
    {
        ViewModel.Undo();
        await InvokeAsync(StateHasChanged);
    }

    private async Task DoRedo()
    {
        ViewModel.Redo();
        await InvokeAsync(StateHasChanged);
    }

    private async Task ToggleGrid()
    {
        ViewModel.ShowGrid = !ViewModel.ShowGrid;
        await JS.InvokeVoidAsync("TemplateEditor.setGrid", ViewModel.ShowGrid);
    }

    private async Task ToggleLockAspectRatio()
    {
        ViewModel.LockAspectRatio = !ViewModel.LockAspectRatio;
        await JS.InvokeVoidAsync("TemplateEditor.setLockAspectRatio", ViewModel.LockAspectRatio);
    }

    private async Task GoBack()
    {
        // Deselects before saving, so the save runs with nothing selected.
        ViewModel.DeselectAll();
        // Save on a thread-pool thread so DB I/O never blocks the Blazor render thread.
        await Task.Run(() => ViewModel.SaveToService(isAutoSave: false, caller: "GoBack"));
        // Editor mode is switched off only after the save task finishes.
        ViewModel.IsEditorMode = false;

        // Switch the templates list to the tab of the template we were editing.
        var activeTab = ViewModel.CreatingTemplateType switch
        {
            TemplateType.Photo => "photo",
            TemplateType.VideoPrint => "videoprint",
            _ => "videogif"
        };
        // Any type other than Photo or VideoPrint maps to "videogif".
        TemplatesVM.ActiveTab = activeTab;

        // Offer mode suggestions for the saved template in the background.
        if (int.TryParse(ViewModel.EditingTemplateId, out var savedId) && savedId > 0)
            _ = ModeSuggest.CheckAndOfferAsync([savedId]);

        // Navigation comes last, after the save and the tab change.
        Nav.NavigateTo("/templates");
    }

    // ── Panel visibility ────────────────────────────────────────────────
    private void ToggleLayersPanel()
    {
        ViewModel.ShowLayersPanel = !ViewModel.ShowLayersPanel;
        // On small screens, opening one side panel closes the other.
        if (_isSmallScreen && ViewModel.ShowLayersPanel) ViewModel.ShowPropertiesPanel = false;
    }

    private void TogglePropertiesPanel()
    {
        ViewModel.ShowPropertiesPanel = !ViewModel.ShowPropertiesPanel;
        if (_isSmallScreen && ViewModel.ShowPropertiesPanel) ViewModel.ShowLayersPanel = false;
    }

    // ── Cover image ──────────────────────────────────────────────────────
    private async Task PickCoverImage()
    {
        try
        {
            // Single pick, limited to image or video files. No selection returns without marking
            // the template dirty.
            var response = await FilePicker.PickAsync(new[] { FileType.Image, FileType.Video }, false);
            if (!response.Success || response.FileResults is null || response.FileResults.Count == 0) return;
            var importResult = MediaHelper.ImportEntityFromPath(response.FileResults[0].FullPath);
            if (importResult.Success && importResult.File != null)
            {
                ViewModel.CoverImageLocalId = importResult.File.LocalId;
                ViewModel.CoverMediaType = importResult.File.FileType == FileType.Video
                    ? MediaType.Video
                    : MediaType.Image;
            }
            // Runs even if the import failed.
            MarkDirty();
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception) { /* user cancelled or permission denied */ }
    }

    private void RemoveCoverImage()
    {
        // -1 means no cover image, and the media type is reset to Image.
        ViewModel.CoverImageLocalId = -1;
        ViewModel.CoverMediaType = MediaType.Image;
        MarkDirty();
    }

    /// <summary>
    /// These handlers write straight to the view model, with no undo snapshot or auto-save here.
    /// </summary>
    private void OnSeparateAiEffectPerLayerToggled(bool value) => ViewModel.SeparateAiEffectPerLayer = value;
    private void OnOverrideSessionPriceToggled(bool value) => ViewModel.OverrideSessionPriceActive = value;
    private void OnOverridePrintPriceToggled(bool value) => ViewModel.OverridePrintPriceActive = value;
    /// <summary>
    /// A null value is stored as an empty string.
    /// </summary>
    private void OnOverrideSessionPriceChanged(ChangeEventArgs e) => ViewModel.OverrideSessionPrice = e.Value?.ToString() ?? "";
    private void OnOverridePrintPriceChanged(ChangeEventArgs e) => ViewModel.OverridePrintPrice = e.Value?.ToString() ?? "";

    private string GetCurrencySymbol()
    {
        // GetService returns null when the currency service is not registered, in which case "$"
        // is used.
        var currency = Services.GetService<ITemplatePriceCurrency>();
        return currency?.CurrencySymbol ?? "$";
    }

    private void StopTextEdit() => _textEditLayerId = null;
}
