/*
 * Code-behind for a Blazor canvas editor that keeps a JavaScript `TemplateEditor` module and the
 * `ViewModel` layer list in step. After each render, the layer geometry and canvas size go to
 * JavaScript as JSON; on the first pass before that, a `DotNetObjectReference` is created and
 * passed to `TemplateEditor.init`. JavaScript calls back through the `[JSInvokable]` methods,
 * which change layers on the view model (most round values to one decimal), often record undo and
 * call `MarkDirty`, then re-render through `InvokeAsync(StateHasChanged)`. Other helpers resolve
 * lead-answer labels from an optional service or from saved survey form data, and import picked or
 * dropped media files into layers.
 */
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SessionManagementLibrary.Data.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Models;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Services;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Models;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Globalization;
using System.Text.Json;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Components
{
    public partial class TemplateEditorCanvas : ComponentBase, IAsyncDisposable
    {
        // ── Localization helpers ───────────────────────────────────────
        private string PresetDisplayName(string name)
        {
            // Only names ending in exactly " Landscape" (ordinal, case-sensitive) are changed,
            // e.g. "A4 Landscape" becomes "A4 " plus the localized "Landscape"; every other name
            // is returned as is.
            if (name.EndsWith(" Landscape", StringComparison.Ordinal)) return name[..^" Landscape".Length] + " " + L10n["Landscape"];
            return name;
        }

        /// <summary>
        /// Off Mac the symbols become text, so "⌘⇧Z" is shown as "Ctrl+Shift+Z"; on Mac the key
        /// string is returned unchanged.
        /// </summary>
        private static string Kb(string key) => _isMac ? key : key.Replace("⌘", "Ctrl+").Replace("⇧", "Shift+").Replace("⌫", "Del");

        /// <summary>
        /// Parameters for the dynamically rendered properties panel. The callback captures this
        /// layer, so edited JSON is written back onto the same layer it came from before `Notify`
        /// runs.
        /// </summary>
        private Dictionary<string, object?> PropertiesPanelParameters(TemplateLayer layer) => new()
        {
            ["SettingsJson"] = layer.LayerSettingsJsonRaw,
            ["SettingsJsonChanged"] = EventCallback.Factory.Create<string?>(this,
                (json) => { layer.LayerSettingsJsonRaw = json; Notify(); }),
        };

        protected override void OnInitialized()
        {
            // Subscribes to view-model and culture events, seeds the QR preview URL and loads
            // survey fields before the first render, so `_surveyFields` is already non-null when
            // `GetLeadAnswerLabel` reads it.
            ViewModel.PropertyChanged += OnVmChanged;
            ViewModel.AutoSaved += OnAutoSaved;
            L10n.CultureChanged += OnCultureChanged;
            ViewModel.QrPreviewUrl = SessionShareUrl.Current;
            LoadSurveyFields();

            if (ViewModel.Use2InchCut)
                NotifyCutStatus();
        }

        private void LoadSurveyFields()
        {
            try
            {
                // Any failure while reading the saved survey leaves an empty list rather than
                // null, which lets `GetLeadAnswerLabel` dereference `_surveyFields` without a
                // check.
                var survey = SettingsService.GetValue<SurveyDataEntry>("SurveyFormData");
                _surveyFields = survey?.Rows ?? new List<SurveyDataRow>();
            }
            catch
            {
                _surveyFields = new();
            }
        }

        /// <summary>Returns product lead answer labels, or empty list.</summary>
        private IReadOnlyList<string> ProductLeadAnswerLabels()
        {
            // The service is looked up once. A separate flag is used instead of testing for null,
            // so a missing registration is not queried again on every call.
            if (!_leadAnswerLabelProviderResolved)
            {
                _leadAnswerLabelProvider = Services.GetService(typeof(ILeadAnswerLabelProvider)) as ILeadAnswerLabelProvider;
                _leadAnswerLabelProviderResolved = true;
            }

            // An exception from the provider is treated like having no labels.
            try { return _leadAnswerLabelProvider?.GetLabels() ?? Array.Empty<string>(); }
            catch { return Array.Empty<string>(); }
        }

        /// <summary>Formats a lead answer label as "Answer N — Label Name", falling back from product labels to survey form data.</summary>
        private string GetLeadAnswerLabel(int answerIndex)
        {
            // `answerIndex` is 1-based. When the provider returns any labels, they take precedence
            // and survey data is never consulted, even for indexes past their end. For example,
            // labels ["Name", ""] with index 2 give plain "Answer 2".
            var productLabels = ProductLeadAnswerLabels();
            if (productLabels.Count > 0)
            {
                if (answerIndex - 1 < productLabels.Count && !string.IsNullOrWhiteSpace(productLabels[answerIndex - 1]))
                    return $"Answer {answerIndex} — {productLabels[answerIndex - 1]}";
                return $"Answer {answerIndex}";
            }
            if (answerIndex - 1 < _surveyFields!.Count)
            {
                var field = _surveyFields[answerIndex - 1];
                // A survey row with a blank label falls back to its field type, so index 1 with an
                // empty label and type "Email" gives "Answer 1 — Email".
                var label = string.IsNullOrWhiteSpace(field.Label) ? field.FieldType : field.Label;
                return $"Answer {answerIndex} — {label}";
            }
            return $"Answer {answerIndex}";
        }

        /// <summary>
        /// The culture event may fire outside the renderer's context, so the re-render is
        /// marshalled through `InvokeAsync`.
        /// </summary>
        private async void OnCultureChanged() => await InvokeAsync(StateHasChanged);

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Once disposed, no further JS interop is attempted.
            if (_disposed) return;

            // One-time JS setup, gated on `_jsReady` rather than `firstRender`. Widths below 768
            // px count as a small screen, which hides the properties panel. Aspect lock and
            // fit-to-view are sent only after `init` succeeds.
            if (!_jsReady)
            {
                _dotNetRef = DotNetObjectReference.Create(this);
                var w = await JS.InvokeAsync<int>("eval", "window.innerWidth");
                _isSmallScreen = w < 768;
                await JS.InvokeVoidAsync("TemplateEditor.init", _dotNetRef, ViewModel.CanvasWidth, ViewModel.CanvasHeight);
                _jsReady = true;
                await JS.InvokeVoidAsync("TemplateEditor.setLockAspectRatio", ViewModel.LockAspectRatio);
                await JS.InvokeVoidAsync("TemplateEditor.fitToView");
                // Auto-hide properties panel on mobile
                if (_isSmallScreen)
                    ViewModel.ShowPropertiesPanel = false;
            }

            // Every render sends a compact JSON projection of the layers (geometry, type, group
            // and lock) plus the canvas size, so the JS view always mirrors the view model.
            var json = JsonSerializer.Serialize(ViewModel.Layers.Select(l => new
            {
                id = l.Id, x = l.X, y = l.Y, width = l.Width, height = l.Height,
                rotation = l.Rotation, type = l.Type,
                groupId = l.GroupId, isLocked = l.IsLocked,
            }));
            await JS.InvokeVoidAsync("TemplateEditor.updateLayers", json);
            await JS.InvokeVoidAsync("TemplateEditor.updateCanvasSize", ViewModel.CanvasWidth, ViewModel.CanvasHeight);
            // Layer-list dragging is bound again on each render while the panel is shown. An
            // `ObjectDisposedException` that arrives during disposal ends this render pass
            // quietly.
            if (ViewModel.ShowLayersPanel && !_disposed)
            {
                try
                {
                    await JS.InvokeVoidAsync("TemplateEditor.initLayerDrag", _dotNetRef);
                }
                catch (ObjectDisposedException) when (_disposed)
                {
                    return;
                }
            }
                 await JS.InvokeVoidAsync("TemplateEditor.initBottomSheetDrag");
            // Hover-video binding is best effort; any failure is ignored.
            try { await JS.InvokeVoidAsync("AiAssetsUtils.bindBrowseHoverVideos", ".te-cover-section"); } catch { }

            // Auto-collapse bottom sheets on mobile
            if (_isSmallScreen)
            {
                // Sheets collapse only on a transition. The left sheet collapses when the layers
                // panel has just opened; the right sheet collapses when the properties panel has
                // just opened or the selection has changed. Both checks compare against the values
                // recorded below.
                if (ViewModel.ShowLayersPanel && !_lastLayersPanelOpen)
                    await JS.InvokeVoidAsync("TemplateEditor.collapseSheet", ".te-panel-left");

                if (ViewModel.ShowPropertiesPanel)
                {
                    var currentId = ViewModel.SelectedLayerId;
                    bool justOpened = !_lastPropertiesPanelOpen;
                    bool selectionChanged = currentId != _lastSelectedLayerId;
                    if (justOpened || selectionChanged)
                        await JS.InvokeVoidAsync("TemplateEditor.collapseSheet", ".te-panel-right");
                }
            }

            // Track state for next render
            _lastSelectedLayerId = ViewModel.SelectedLayerId;
            // Recorded after the checks above so the next render can detect what changed.
            _lastPropertiesPanelOpen = ViewModel.ShowPropertiesPanel;
            _lastLayersPanelOpen = ViewModel.ShowLayersPanel;

            // A video layer with a local or cloud id but no VideoData still needs a blob URL. After
            // the first render, loading renders again only when it filled in some VideoData.
            if (firstRender || ViewModel.Layers.Any(l => l.Type == "video" && string.IsNullOrEmpty(l.VideoData) && (l.VideoLocalId > 0 || !string.IsNullOrEmpty(l.VideoCloudId))))
            {
                // Counting missing videos before and after the load, and re-rendering only when
                // the count changed, avoids endless renders for a blob URL that never loads.
                // Example: 3 missing before and 1 after gives a re-render; 3 after gives none.
                var missingVideoBefore = ViewModel.Layers.Count(l => l.Type == "video" && string.IsNullOrEmpty(l.VideoData));
                await ViewModel.LoadVideoBlobUrlsAsync();
                if (firstRender || ViewModel.Layers.Count(l => l.Type == "video" && string.IsNullOrEmpty(l.VideoData)) != missingVideoBefore)
                    StateHasChanged();
            }

            // Same scheme for image layers that have a cloud id but no `ImageData`.
            if (firstRender || ViewModel.Layers.Any(l => l.Type == "image" && string.IsNullOrEmpty(l.ImageData) && !string.IsNullOrEmpty(l.ImageCloudId)))
            {
                var missingImageBefore = ViewModel.Layers.Count(l => l.Type == "image" && string.IsNullOrEmpty(l.ImageData));
                await ViewModel.RestoreImageDataFromCloudAsync();
                if (firstRender || ViewModel.Layers.Count(l => l.Type == "image" && string.IsNullOrEmpty(l.ImageData)) != missingImageBefore)
                    StateHasChanged();
            }
        }

        [JSInvokable]
        public async Task JsSelectLayer(string id, bool addToSelection)
        {
            // A plain click also selects the rest of the layer's group. On a small screen it swaps
            // the layers panel for the properties panel.
            ViewModel.SelectLayer(id, addToSelection);
            // Shift+click adds to selection without group expansion; normal click expands group members
            if (!addToSelection)
                ViewModel.SelectGroupMembers(id);
            // On mobile, show properties panel when a layer is selected
            if (_isSmallScreen && !addToSelection)
            {
                ViewModel.ShowPropertiesPanel = true;
                ViewModel.ShowLayersPanel = false;
            }
            await InvokeAsync(StateHasChanged);
        }

        [JSInvokable]
        public async Task JsDeselectAll()
        {
            ViewModel.DeselectAll();
            await InvokeAsync(StateHasChanged);
        }

        [JSInvokable]
        public async Task JsPushUndo() { ViewModel.PushUndo(); MarkDirty(); await InvokeAsync(StateHasChanged); }

        [JSInvokable]
        public async Task JsUpdateLayerPosition(string id, double x, double y)
        {
            var layer = ViewModel.FindLayer(id);
            // Coordinates are rounded to one decimal (12.345 becomes 12.3). An unknown id changes
            // nothing, but the template is still marked dirty.
            if (layer != null) { layer.X = Math.Round(x, 1); layer.Y = Math.Round(y, 1); }
            MarkDirty();
            await InvokeAsync(StateHasChanged);
        }

        [JSInvokable]
        public async Task JsUpdateGroupDrag(string id, double x, double y, double dx, double dy)
        {
            // The dragged layer receives absolute coordinates, while the other members of its
            // group shift by the deltas, e.g. dx=5 moves a member at x=10 to 15. This method does
            // not call `MarkDirty`.
            var layer = ViewModel.FindLayer(id);
            if (layer != null) { layer.X = Math.Round(x, 1); layer.Y = Math.Round(y, 1); }
            if (layer?.GroupId != null)
                foreach (var gl in ViewModel.Layers.Where(gl => gl.GroupId == layer.GroupId && gl.Id != id))
                { gl.X = Math.Round(gl.X + dx, 1); gl.Y = Math.Round(gl.Y + dy, 1); }
            await InvokeAsync(StateHasChanged);
        }

        [JSInvokable]
        public async Task JsUpdateGroupSize(string json)
        {
            try
            {
                // Each item carries an id, x, y, w, h and an optional r. Width and height are
                // clamped to at least 1 before rounding (w=0.2 becomes 1). If the JSON is
                // malformed, deserialization throws before any layer is touched; the exception is
                // swallowed and the template is still marked dirty.
                var items = JsonSerializer.Deserialize<List<GroupSizeItem>>(json);
                if (items != null)
                    foreach (var item in items)
                    {
                        var l = ViewModel.FindLayer(item.id);
                        if (l != null)
                        {
                            l.X = Math.Round(item.x, 1); l.Y = Math.Round(item.y, 1);
                            l.Width = Math.Round(Math.Max(1, item.w), 1); l.Height = Math.Round(Math.Max(1, item.h), 1);
                            if (item.r.HasValue) l.Rotation = Math.Round(item.r.Value, 1);
                        }
                    }
            }
            catch { }
            MarkDirty();
            await InvokeAsync(StateHasChanged);
        }

        [JSInvokable]
        public async Task JsUpdateLayerSize(string id, double x, double y, double w, double h)
        {
            var layer = ViewModel.FindLayer(id);
            if (layer != null)
            {
                layer.X = Math.Round(x, 1); layer.Y = Math.Round(y, 1);
                // Maintain aspect ratio if lock is enabled
                if (ViewModel.LockAspectRatio && layer.Width > 0 && layer.Height > 0)
                {
                    var deltaW = Math.Abs(w - layer.Width);
                    var deltaH = Math.Abs(h - layer.Height);
                    if (deltaW >= deltaH)
                    {
                        var ratio = layer.Height / layer.Width;
                        layer.Width = Math.Round(w, 1);
                        layer.Height = Math.Round(w * ratio, 1);
                    }
                    else
                    {
                        var ratio = layer.Width / layer.Height;
                        layer.Height = Math.Round(h, 1);
                        layer.Width = Math.Round(h * ratio, 1);
                    }
                }
                else
                {
                    // A free resize takes both sizes as given and clears the stored aspect ratio
                    // string.
                    layer.Width = Math.Round(w, 1); layer.Height = Math.Round(h, 1);
                    layer.AspectRatio = "";
                }
            }
            MarkDirty();
            await InvokeAsync(StateHasChanged);
        }

        [JSInvokable]
        public async Task JsUpdateLayerRotation(string id, double rotation)
        {
            var layer = ViewModel.FindLayer(id);
            if (layer != null) layer.Rotation = Math.Round(rotation, 1);
            MarkDirty();
            await InvokeAsync(StateHasChanged);
        }

        [JSInvokable]
        public async Task JsUpdateZoom(int percent) { ViewModel.ZoomPercent = percent; await InvokeAsync(StateHasChanged); }

        [JSInvokable]
        public async Task JsDeleteSelectedLayer() { ViewModel.DeleteSelectedLayers(); MarkDirty(); await InvokeAsync(StateHasChanged); }

        /// <summary>
        /// Duplicating is skipped with no selection; otherwise undo is recorded before the copy.
        /// </summary>
        [JSInvokable]
        public async Task JsDuplicateSelectedLayer() { if (ViewModel.SelectedLayerId != null) { ViewModel.PushUndo(); ViewModel.DuplicateSelectedLayers(); MarkDirty(); } await InvokeAsync(StateHasChanged); }

        [JSInvokable]
        public async Task JsUndo() { ViewModel.Undo(); await InvokeAsync(StateHasChanged); }

        [JSInvokable]
        public async Task JsRedo() { ViewModel.Redo(); await InvokeAsync(StateHasChanged); }

        [JSInvokable]
        public async Task JsSetTool(string tool) { ViewModel.ActiveTool = tool; await InvokeAsync(StateHasChanged); }

        [JSInvokable]
        public async Task JsMoveForward() { if (ViewModel.SelectedLayerId != null) { ViewModel.PushUndo(); ViewModel.MoveLayerForward(ViewModel.SelectedLayerId); MarkDirty(); } await InvokeAsync(StateHasChanged); }

        [JSInvokable]
        public async Task JsMoveBackward() { if (ViewModel.SelectedLayerId != null) { ViewModel.PushUndo(); ViewModel.MoveLayerBackward(ViewModel.SelectedLayerId); MarkDirty(); } await InvokeAsync(StateHasChanged); }

        [JSInvokable]
        public async Task JsNudge(double dx, double dy)
        {
            // Nudge adds the raw deltas without rounding. With nothing selected it returns early,
            // with no undo and no re-render.
            var selected = ViewModel.SelectedLayers;
            if (selected.Count == 0) return;
            ViewModel.PushUndo();
            foreach (var layer in selected) { layer.X += dx; layer.Y += dy; }
            MarkDirty();
            await InvokeAsync(StateHasChanged);
        }

        [JSInvokable]
        public async Task JsSelectAll() { ViewModel.SelectAll(); await InvokeAsync(StateHasChanged); }

        [JSInvokable]
        public async Task JsCopy() { ViewModel.CopySelectedLayers(); await InvokeAsync(StateHasChanged); }

        [JSInvokable]
        public async Task JsPaste() { ViewModel.PasteLayers(); MarkDirty(); await InvokeAsync(StateHasChanged); }

        [JSInvokable]
        public async Task JsGroup() { ViewModel.GroupSelectedLayers(); MarkDirty(); await InvokeAsync(StateHasChanged); }

        [JSInvokable]
        public async Task JsUngroup() { ViewModel.UngroupSelectedLayers(); MarkDirty(); await InvokeAsync(StateHasChanged); }

        /// <summary>
        /// Toggling a lock re-renders but does not call `MarkDirty`.
        /// </summary>
        [JSInvokable]
        public async Task JsToggleLock(string id) { ViewModel.ToggleLayerLock(id); await InvokeAsync(StateHasChanged); }

        [JSInvokable]
        public async Task JsToggleGrid() { await ToggleGrid(); await InvokeAsync(StateHasChanged); }

        [JSInvokable]
        public async Task JsZoomToSelection()
        {
            var selected = ViewModel.SelectedLayers;
            if (selected.Count == 0) return;
            // Sends the selected rectangles as JSON for JavaScript to zoom to. No model state
            // changes, so there is no re-render.
            var rects = JsonSerializer.Serialize(selected.Select(l => new { x = l.X, y = l.Y, w = l.Width, h = l.Height }));
            await JS.InvokeVoidAsync("TemplateEditor.zoomToSelection", rects);
        }

        [JSInvokable]
        public async Task JsAltDuplicate()
        {
            // Duplicates only the layer in `SelectedLayerId`, through `DuplicateLayer`.
            if (ViewModel.SelectedLayerId != null)
            {
                ViewModel.DuplicateLayer(ViewModel.SelectedLayerId);
                MarkDirty();
            }
            await InvokeAsync(StateHasChanged);
        }

        // ── Inline text editing ──

        [JSInvokable]
        public async Task JsStartTextEdit(string id)
        {
            // Records which layer is in inline text editing and re-renders.
            _textEditLayerId = id;
            await InvokeAsync(StateHasChanged);
        }

        [JSInvokable]
        public async Task JsPickLayerMedia(string id)
        {
            var layer = ViewModel.FindLayer(id);
            // Unknown or locked layers are ignored.
            if (layer == null || layer.IsLocked) return;
            await PickLayerMediaAsync(layer);
        }

        private async Task PickLayerMediaAsync(TemplateLayer l)
        {
            bool isVideo = l.Type == "video";
            // Only image, logo and video layers accept media; any other type returns at once.
            if (!isVideo && l.Type is not ("image" or "logo")) return;

            try
            {
                // Picks a single file. Cancelling or an empty result returns quietly. The import
                // runs on the thread pool, and a failed import shows an error toast with its
                // message or a localized fallback.
                var result = await FilePicker.PickAsync(isVideo ? GalriVio.UserDataLibrary.Core.Enums.FileType.Video : GalriVio.UserDataLibrary.Core.Enums.FileType.Image, false);
                if (!result.Success || result.FileResults == null || result.FileResults.Count == 0) return;

                var path = result.FileResults[0].FullPath;
                var importResult = await Task.Run(() => MediaHelper.ImportEntityFromPath(path));

                if (!importResult.Success || importResult.File == null)
                {
                    Toast.Show(importResult.Message ?? L10n["FileSelectionFailed"], null, ToastType.Error);
                    return;
                }

                // Undo is recorded only after a successful import, so cancelling leaves the
                // history untouched. A video gets its local id, stream URL and cloud id; an image
                // gets its full-size source and cloud id.
                ViewModel.PushUndo();
                if (isVideo)
                {
                    l.VideoLocalId = importResult.File.LocalId;
                    l.VideoData = MediaHelper.GetVideoStreamUrl(importResult.File.LocalId);
                    l.VideoCloudId = importResult.File.CloudId;
                }
                else
                {
                    l.ImageData = MediaHelper.GetMediaSrcFullSize(importResult.File.LocalId);
                    l.ImageCloudId = importResult.File.CloudId;
                }
                MarkDirty();
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception) { }
        }

        [JSInvokable]
        public async Task JsDropImage(string dataUri)
        {
            // The new layer is taken as the last entry of `Layers` after `AddLayer`, then sized to
            // 300x300.
            ViewModel.PushUndo();
            ViewModel.AddLayer("image");
            var layer = ViewModel.Layers.Last();
            layer.Width = 300; layer.Height = 300;

            // The data URI's bytes are written to a uniquely named temp file, with an extension
            // taken from the MIME type, and imported. On success `ImageData` points to the
            // imported media; on failure or an exception the raw data URI is kept. The temp file
            // is deleted in `finally` either way.
            var bytes = MediaHelper.ExtractBase64Bytes(dataUri);
            if (bytes is not null && bytes.Length > 0)
            {
                var ext = GetExtFromDataUri(dataUri);
                var tmpPath = Path.Combine(Path.GetTempPath(), $"ak_drop_{Guid.NewGuid():N}{ext}");
                try
                {
                    await FileManagementLibrary.Helpers.FileHelper.WriteAllBytesAsync(tmpPath, bytes);
                    var importResult = MediaHelper.ImportEntityFromPath(tmpPath);
                    if (importResult.Success && importResult.File != null)
                        layer.ImageData = MediaHelper.GetMediaSrc(importResult.File.LocalId, importResult.File.FileType);
                    else
                        layer.ImageData = dataUri;
                }
                catch { layer.ImageData = dataUri; }
                finally
                {
                    try { FileManagementLibrary.Helpers.FileHelper.Delete(tmpPath); } catch { }
                }
            }
            else
                layer.ImageData = dataUri;

            MarkDirty();
            await InvokeAsync(StateHasChanged);
        }

        private static string GetExtFromDataUri(string dataUri)
        {
            // The MIME type runs from after "data:" (5 characters) up to the first ';', so
            // "data:image/png;base64,..." gives ".png". No ';' or an unlisted type gives ".jpg".
            var semi = dataUri.IndexOf(';');
            if (semi < 0) return ".jpg";
            var mime = dataUri.Length > 5 ? dataUri.Substring(5, semi - 5) : "";
            return mime switch
            {
                "image/png" => ".png",
                "image/gif" => ".gif",
                "image/webp" => ".webp",
                "image/bmp" => ".bmp",
                _ => ".jpg"
            };
        }

        // ── Layer list drag-and-drop reorder ──────────────────

        [JSInvokable]
        public async Task JsReorderLayer(string layerId, string targetLayerId, bool placeAbove, string targetGroupId)
        {
            // Reordering in the layer list is undoable and marks the template dirty.
            ViewModel.PushUndo();
            ViewModel.MoveLayerRelativeTo(layerId, targetLayerId, placeAbove, targetGroupId);
            MarkDirty();
            await InvokeAsync(StateHasChanged);
        }

        // ── Helpers ──

        private string GetEditorLayerClass(TemplateLayer lyr)
        {
            // Builds a space-separated class list; the trailing space is trimmed.
            string cls = "";
            if (ViewModel.IsLayerSelected(lyr.Id)) cls += "te-layer-selected ";
            if (lyr.IsLocked) cls += "te-layer-locked ";
            if (lyr.GroupId != null) cls += "te-layer-grouped";
            return cls.TrimEnd();
        }

        /// <summary>
        /// Converts pixels to a percentage of the size with four decimals, e.g. px 50 and sz 200
        /// give "25.0000%". Invariant culture keeps the decimal point a dot in CSS.
        /// </summary>
        private static string Pct(double px, int sz) =>
            (px / sz * 100.0).ToString("F4", System.Globalization.CultureInfo.InvariantCulture) + "%";

        /// <summary>
        /// Invariant culture prevents comma decimals in the generated markup.
        /// </summary>
        private static string Inv(double v) => v.ToString(System.Globalization.CultureInfo.InvariantCulture);

        private static string TextBgStyle(TemplateLayer lyr)
        {
            var s = "";
            // The fill becomes a CSS background, with "#7F56D9" passed as the fallback argument,
            // plus padding. A border radius is added only when it is positive.
            if (lyr.Fill != null) s += "background:" + lyr.Fill.ToCssBackground(default, "#7F56D9") + "; padding:4px 8px;";
            if (lyr.BorderRadius > 0) s += $" border-radius:{lyr.BorderRadius}px;";
            return s;
        }
    }
}
