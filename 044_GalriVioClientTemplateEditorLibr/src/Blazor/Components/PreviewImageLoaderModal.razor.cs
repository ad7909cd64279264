/*
 * Renders a modal for choosing a preview image for a template layer from a file upload, a camera
 * capture or a gallery, and passes the chosen image to the parent through OnConfirm. The markup is
 * built by hand in BuildRenderTree, and every visible state is read from the injected view model.
 * OnParametersSet copies IsOpen and TargetLayer into that view model and subscribes once to its
 * StateChanged event and gallery collection changes, both of which schedule a re-render. After
 * each render while the modal is open, the gallery source is refreshed and then a JavaScript
 * masonry layout is either initialized or rebuilt on the gallery container. Cancel, Confirm and
 * the overlay clear the pending media, and Dispose removes the event handlers.
 */
using System.Collections.Generic;
using System.Globalization;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Models;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Services;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.UserDataLibrary.Core.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// Renders nothing while IsOpen is false, so the gallery container and its masonry layout leave the
/// DOM on every close.
/// </summary>
public class PreviewImageLoaderModal : ComponentBase, IDisposable
{
    [Inject]
    private PreviewImageLoaderViewModel ViewModel { get; set; } = default!;

    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    [Inject]
    private FilePickerService FilePicker { get; set; } = default!;

    [Inject]
    private SettingsL10n L10n { get; set; } = default!;

    [Parameter]
    public bool IsOpen { get; set; }

    [Parameter]
    public TemplateLayer? TargetLayer { get; set; }

    [Parameter]
    public EventCallback<string> OnConfirm { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>
    /// True once MasonryGallery.init has run for the current open session. OnParametersSet resets
    /// it when the modal is closed, so the next open calls init again instead of rebuild.
    /// </summary>
    private bool _masonryInitialized;
    /// <summary>
    /// Keeps repeated OnParametersSet calls from attaching the view model handlers more than once.
    /// </summary>
    private bool _vmEventsSubscribed;

    /// <summary>
    /// Must match the id that RenderGallery writes on the masonry container. If the two differ, the
    /// init and rebuild calls have no element to act on.
    /// </summary>
    private const string MasonrySelector = "#previewImageLoaderMasonry";

    private const string SourceCardStyle =
        "display:flex; flex-direction:column; align-items:center; justify-content:center; gap:8px; padding:24px; border:1px dashed #D0D5DD; border-radius:10px; background:#fff; cursor:pointer;";

    private const string SectionLabelStyle =
        "font-size:11px; font-weight:600; color:#667085; text-transform:uppercase; margin-bottom:8px;";

    private const string SpinnerSvg =
        "<svg width=\"32\" height=\"32\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\" style=\"display:block;\">" +
        "<circle cx=\"12\" cy=\"12\" r=\"9\" fill=\"none\" stroke=\"#E4E7EC\" stroke-width=\"3\"></circle>" +
        "<path d=\"M12 3 A9 9 0 0 1 21 12\" fill=\"none\" stroke=\"#7c3aed\" stroke-width=\"3\" stroke-linecap=\"round\">" +
        "<animateTransform attributeName=\"transform\" attributeType=\"XML\" type=\"rotate\" from=\"0 12 12\" to=\"360 12 12\" dur=\"0.7s\" repeatCount=\"indefinite\"></animateTransform>" +
        "</path></svg>";

    /// <summary>
    /// Emitted after the pending preview block and after the loading placeholder, the two sections
    /// that show the spinner.
    /// </summary>
    private const string SpinKeyframes =
        "<style>@keyframes te-spin {\r\n    to { transform: rotate(360deg); }\r\n}\r\n</style>";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!IsOpen)
            return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal-overlay open");
        // A click on the dimmed overlay closes the modal. The inner modal stops propagation below,
        // so clicks inside it do not reach this handler.
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "modal");
        builder.AddAttribute(5, "style", "max-width:640px");
        // Without this, any click inside the dialog would bubble up to the overlay and run Close,
        // which clears the pending media.
        builder.AddEventStopPropagationAttribute(6, "onclick", true);

        RenderHeader(builder);

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "modal-body");

        RenderSourceCards(builder);

        // A pending image takes precedence over the plain loading placeholder. While loading with
        // a pending image, the preview is dimmed and overlaid with a spinner instead.
        if (!string.IsNullOrEmpty(ViewModel.PendingImage))
            RenderPendingPreview(builder);
        else if (ViewModel.IsLoading)
            RenderLoadingPlaceholder(builder);

        RenderGallery(builder);

        builder.CloseElement();

        RenderFooter(builder);

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "modal-header");
        builder.AddMarkupContent(12,
            "<div class=\"modal-header-left\"><div class=\"modal-title\">Preview Image</div>" +
            "<div class=\"modal-subtitle\">Choose a source</div></div>");
        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "class", "modal-close");
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddMarkupContent(16,
            "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\">" +
            "<line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>");
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderSourceCards(RenderTreeBuilder builder)
    {
        var canCapture = ViewModel.CanCaptureFromCamera;

        builder.OpenElement(20, "div");
        // Uses two equal columns when camera capture is available and a single full-width column
        // for the upload card otherwise.
        builder.AddAttribute(21, "style", "display:grid; grid-template-columns:" + (canCapture ? "1fr 1fr" : "1fr") + "; gap:12px;");

        builder.OpenElement(22, "button");
        builder.AddAttribute(23, "class", "te-source-card");
        builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UploadFromFiles));
        builder.AddAttribute(25, "style", SourceCardStyle);
        builder.AddMarkupContent(26,
            "<svg width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"#667085\" stroke-width=\"2\" stroke-linecap=\"round\">" +
            "<path d=\"M21 15v4a2 2 0 01-2 2H5a2 2 0 01-2-2v-4\"></path><polyline points=\"17 8 12 3 7 8\"></polyline>" +
            "<line x1=\"12\" y1=\"3\" x2=\"12\" y2=\"15\"></line></svg>");
        builder.AddMarkupContent(27, "<span style=\"font-size:13px; font-weight:600; color:#344054;\">Upload From Files</span>");
        builder.CloseElement();

        if (canCapture)
        {
            builder.OpenElement(28, "button");
            builder.AddAttribute(29, "class", "te-source-card");
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CaptureFromCamera));
            builder.AddAttribute(31, "style", SourceCardStyle);
            builder.AddMarkupContent(32,
                "<svg width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"#667085\" stroke-width=\"2\" stroke-linecap=\"round\">" +
                "<path d=\"M23 19a2 2 0 01-2 2H3a2 2 0 01-2-2V8a2 2 0 012-2h4l2-3h6l2 3h4a2 2 0 012 2z\"></path>" +
                "<circle cx=\"12\" cy=\"13\" r=\"4\"></circle></svg>");
            builder.AddMarkupContent(33, "<span style=\"font-size:13px; font-weight:600; color:#344054;\">Capture From Camera</span>");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderPendingPreview(RenderTreeBuilder builder)
    {
        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "style", "margin-top:16px; padding:12px; border:1px solid #E4E7EC; border-radius:10px; background:#F9FAFB;");
        builder.AddMarkupContent(42, "<div style=\"" + SectionLabelStyle + "\">Preview</div>");

        // Only the new image is faded while loading. In before/after mode the original stays at
        // full opacity.
        var dimmed = ViewModel.IsLoading ? "opacity:0.4;" : "";

        // Before shows OriginalImage and After shows PendingImage side by side. The container is
        // positioned relative so the absolute loading overlay covers both images.
        if (ViewModel.HasBeforeAfter)
        {
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "style", "display:grid; grid-template-columns:1fr 1fr; gap:12px; position:relative;");
            RenderLabeledImage(builder, "Before", ViewModel.OriginalImage, "");
            RenderLabeledImage(builder, "After", ViewModel.PendingImage, dimmed);
            if (ViewModel.IsLoading)
                RenderLoadingOverlay(builder);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "style", "display:flex; justify-content:center; position:relative;");
            builder.OpenElement(47, "img");
            builder.AddAttribute(48, "src", ViewModel.PendingImage);
            builder.AddAttribute(49, "alt", "Preview");
            builder.AddAttribute(50, "style", "max-width:100%; max-height:260px; border-radius:8px; object-fit:contain; " + dimmed);
            builder.CloseElement();
            if (ViewModel.IsLoading)
                RenderLoadingOverlay(builder);
            builder.CloseElement();
        }

        // Chroma key colour and threshold inputs appear only for layers whose Type equals
        // "greenscreen" ignoring case, for example "GreenScreen".
        if (TargetLayer is not null && string.Equals(TargetLayer.Type, "greenscreen", StringComparison.OrdinalIgnoreCase))
            RenderChromeKeyControls(builder, TargetLayer);

        // Preview panels are hidden while loading. Each panel receives a new parameter dictionary
        // built on this render, so it sees the current settings JSON.
        if (TargetLayer is not null && !ViewModel.IsLoading)
        {
            foreach (var panel in ViewModel.Panels(LayerEditorPanelPlacement.Preview))
            {
                builder.OpenComponent<DynamicComponent>(51);
                builder.AddComponentParameter(52, "Type", panel.ComponentType);
                builder.AddComponentParameter(53, "Parameters", PreviewPanelParameters());
                builder.CloseComponent();
            }
        }

        var action = ViewModel.Action;
        // The action button needs all three conditions: ActionVisible, an action object, and no
        // load in progress. Its label is localized from the action's key and resource.
        if (ViewModel.ActionVisible && action is not null && !ViewModel.IsLoading)
        {
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "style", "display:flex; justify-content:center; margin-top:10px;");
            builder.OpenElement(56, "button");
            builder.AddAttribute(57, "class", "btn btn-outline btn-md");
            builder.AddAttribute(58, "style", "display:inline-flex; align-items:center; gap:6px;");
            builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RunAction));
            builder.AddMarkupContent(60,
                "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\">" +
                "<path d=\"M5 3a2 2 0 00-2 2v14a2 2 0 002 2h14a2 2 0 002-2V5a2 2 0 00-2-2H5z\"></path><path d=\"M9 3v18\"></path>" +
                "<path d=\"M3 9h18\"></path><path d=\"M3 15h6\"></path><path d=\"M15 15h6\"></path><path d=\"M15 9v6\"></path></svg> ");
            builder.AddContent(61, L10n.Text(action.LabelKey, action.LabelResource));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        // The keyframes style is added after the preview container closes, as a sibling of that
        // container.
        builder.AddMarkupContent(62, SpinKeyframes);
    }

    private void RenderLabeledImage(RenderTreeBuilder builder, string label, string? src, string extraStyle)
    {
        builder.OpenElement(70, "div");
        builder.AddAttribute(71, "style", "display:flex; flex-direction:column; align-items:center; gap:4px;");
        builder.AddMarkupContent(72, "<div style=\"font-size:10px; font-weight:700; color:#667085; text-transform:uppercase;\">" + label + "</div>");
        builder.OpenElement(73, "img");
        builder.AddAttribute(74, "src", src);
        builder.AddAttribute(75, "alt", label);
        // The extra style is appended with a separating space only when it is not empty, so the
        // base style string is never left with a trailing space.
        builder.AddAttribute(76, "style", "max-width:100%; max-height:220px; border-radius:8px; object-fit:contain;" + (extraStyle.Length > 0 ? " " + extraStyle : ""));
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderLoadingOverlay(RenderTreeBuilder builder)
    {
        builder.OpenElement(80, "div");
        builder.AddAttribute(81, "style", "position:absolute; inset:0; display:flex; flex-direction:column; align-items:center; justify-content:center; gap:8px;");
        builder.AddMarkupContent(82, SpinnerSvg);
        builder.OpenElement(83, "div");
        builder.AddAttribute(84, "style", "font-size:12px; color:#344054; font-weight:600; background:rgba(255,255,255,0.92); padding:4px 10px; border-radius:6px; box-shadow:0 1px 3px rgba(16,24,40,0.12); white-space:nowrap;");
        // Shows the current action's own loading text when an action exists and the generic
        // "Loading" text otherwise.
        builder.AddContent(85, LoadingLabel);
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderChromeKeyControls(RenderTreeBuilder builder, TemplateLayer layer)
    {
        builder.OpenElement(90, "div");
        builder.AddAttribute(91, "style", "display:flex; align-items:center; gap:12px; margin-top:10px; padding:8px 12px; border:1px solid #E4E7EC; border-radius:8px; background:#fff;");

        builder.OpenElement(92, "div");
        builder.AddAttribute(93, "style", "display:flex; align-items:center; gap:6px;");
        builder.AddMarkupContent(94, "<label style=\"font-size:11px; font-weight:600; color:#667085;\">Color</label>");
        builder.OpenElement(95, "input");
        builder.AddAttribute(96, "type", "color");
        builder.AddAttribute(97, "value", layer.ChromeKeyColor);
        builder.AddAttribute(98, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChromeKeyColorChanged));
        builder.AddAttribute(99, "style", "width:32px; height:28px; padding:0; border:1px solid #D0D5DD; border-radius:4px; cursor:pointer;");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "style", "display:flex; align-items:center; gap:6px;");
        builder.AddMarkupContent(102, "<label style=\"font-size:11px; font-weight:600; color:#667085;\">Threshold</label>");
        builder.OpenElement(103, "input");
        builder.AddAttribute(104, "type", "number");
        // These bounds match the clamp to 1..255 in OnChromeKeyThresholdChanged. Typed values
        // outside them are still clamped on change.
        builder.AddAttribute(105, "min", "1");
        builder.AddAttribute(106, "max", "255");
        builder.AddAttribute(107, "value", layer.ChromeKeyThreshold);
        builder.AddAttribute(108, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChromeKeyThresholdChanged));
        builder.AddAttribute(109, "style", "width:56px; height:28px; padding:0 6px; border:1px solid #D0D5DD; border-radius:4px; font-size:12px; text-align:center;");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderLoadingPlaceholder(RenderTreeBuilder builder)
    {
        builder.OpenElement(120, "div");
        builder.AddAttribute(121, "style", "margin-top:16px; padding:24px; border:1px solid #E4E7EC; border-radius:10px; background:#F9FAFB; display:flex; flex-direction:column; align-items:center; gap:10px;");
        builder.AddMarkupContent(122, SpinnerSvg);
        builder.OpenElement(123, "div");
        builder.AddAttribute(124, "style", "font-size:12px; color:#667085;");
        builder.AddContent(125, L10n["Loading"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(126, SpinKeyframes);
    }

    private void RenderGallery(RenderTreeBuilder builder)
    {
        builder.OpenElement(130, "div");
        builder.AddAttribute(131, "style", "margin-top:16px;");
        builder.AddMarkupContent(132, "<div style=\"" + SectionLabelStyle + "\">Gallery</div>");

        builder.OpenElement(133, "div");
        builder.AddAttribute(134, "class", "gallery-masonry masonry-loading");
        builder.AddAttribute(135, "id", "previewImageLoaderMasonry");

        // Gives each card a sequential data-order-id of 0, 1, 2 and so on, in the order
        // GalleryItems enumerates them.
        var order = 0;
        foreach (var item in ViewModel.GalleryItems)
        {
            var src = ViewModel.GetMediaSrc(item.MediaLocalId, item.FileType);
            // A zero or negative ratio falls back to 1, which makes a square card. Invariant
            // culture writes 1.5 as "1.5" even in locales that use a decimal comma.
            var aspectRatio = item.AspectRatio > 0d ? item.AspectRatio : 1d;

            builder.OpenElement(136, "div");
            builder.AddAttribute(137, "class", "masonry-item gallery-card");
            builder.AddAttribute(138, "data-order-id", order++);
            builder.AddAttribute(139, "data-aspect-ratio", aspectRatio.ToString(CultureInfo.InvariantCulture));
            builder.AddAttribute(140, "data-height-offset", "0");
            builder.AddAttribute(141, "data-padding-inline", "0");
            // Each card's handler captures its own item, because the foreach variable is fresh on
            // every iteration.
            builder.AddAttribute(142, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnGalleryItemClick(item)));

            builder.OpenElement(143, "div");
            builder.AddAttribute(144, "class", "gallery-card-image");
            // When no source URL resolves, the card is still rendered without an img, and its card
            // panels are still added.
            if (!string.IsNullOrEmpty(src))
            {
                builder.OpenElement(145, "img");
                builder.AddAttribute(146, "src", src);
                builder.AddAttribute(147, "alt", item.Title);
                builder.CloseElement();
            }

            foreach (var panel in ViewModel.GalleryCardPanels)
            {
                builder.OpenComponent<DynamicComponent>(148);
                builder.AddComponentParameter(149, "Type", panel.ComponentType);
                builder.AddComponentParameter(150, "Parameters", new Dictionary<string, object> { ["Item"] = item });
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(160, "div");
        builder.AddAttribute(161, "class", "modal-footer");

        builder.OpenElement(162, "button");
        builder.AddAttribute(163, "class", "btn btn-outline btn-md");
        builder.AddAttribute(164, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddContent(165, "Cancel");
        builder.CloseElement();

        builder.OpenElement(166, "button");
        builder.AddAttribute(167, "class", "btn btn-purple btn-md");
        // Confirm stays disabled until a pending image exists. The Confirm handler repeats this
        // check.
        builder.AddAttribute(168, "disabled", string.IsNullOrEmpty(ViewModel.PendingImage));
        builder.AddAttribute(169, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Confirm));
        builder.AddContent(170, "Confirm");
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // Pushes the parameters into the view model before the next render, so the view model
        // reflects whether the modal is open and which layer it targets.
        ViewModel.IsOpen = IsOpen;
        ViewModel.TargetLayer = TargetLayer;

        // Closing resets the masonry flag, because the container is removed from the DOM while
        // closed.
        if (!IsOpen)
            _masonryInitialized = false;

        if (!_vmEventsSubscribed)
        {
            ViewModel.StateChanged += OnVmStateChanged;
            ViewModel.GalleryItems.CollectionChanged += OnGalleryItemsChanged;
            _vmEventsSubscribed = true;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!IsOpen)
            return;

        // When UpdateGallerySource returns true, the handler is removed and re-added. This leaves
        // exactly one subscription on the collection that GalleryItems now returns. The masonry
        // call is skipped, and the forced re-render runs this method again, which then reaches the
        // layout step.
        if (ViewModel.UpdateGallerySource())
        {
            ViewModel.GalleryItems.CollectionChanged -= OnGalleryItemsChanged;
            ViewModel.GalleryItems.CollectionChanged += OnGalleryItemsChanged;
            StateHasChanged();
            return;
        }

        // Waits 50 ms before each JavaScript layout call on this render pass.
        await Task.Delay(50);

        if (!_masonryInitialized)
        {
            // On the first render of an open session, the layout is created with these options:
            // 140 px columns, a 10 px gutter, 4 px inline padding and a 200 ms animation. Later
            // renders only call rebuild on the same container.
            await JS.InvokeVoidAsync("MasonryGallery.init", MasonrySelector, new
            {
                itemSelector             = ".masonry-item",
                columnWidth              = 140,
                gutter                   = 10,
                containerPaddingInline   = 4,
                animationDuration        = 200,
                hideProgressiveInitially = false,
            });
            _masonryInitialized = true;
        }
        else
        {
            await JS.InvokeVoidAsync("MasonryGallery.rebuild", MasonrySelector);
        }
    }

    private void OnVmStateChanged()
    {
        // InvokeAsync runs StateHasChanged on the renderer's dispatcher, so the event can be
        // raised from any thread. The returned task is deliberately discarded.
        _ = InvokeAsync(StateHasChanged);
    }

    private void OnGalleryItemsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Any add, remove or reset in the gallery collection schedules a re-render. The re-render
        // then leads to a masonry rebuild in OnAfterRenderAsync.
        _ = InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        // Unsubscribes from the collection GalleryItems returns at the time of disposal.
        ViewModel.GalleryItems.CollectionChanged -= OnGalleryItemsChanged;
        ViewModel.StateChanged                   -= OnVmStateChanged;
    }

    private void OnGalleryItemClick(IGalleryItemBase item)
    {
        // Selection is delegated entirely to the view model. Any resulting state change arrives
        // through StateChanged.
        ViewModel.SelectFromGallery(item);
    }

    private Task RunAction() => ViewModel.RunActionAsync();

    private string LoadingLabel
    {
        get
        {
            var action = ViewModel.Action;
            return action is null
                ? L10n["Loading"]
                : L10n.Text(action.LoadingKey, action.LoadingResource);
        }
    }

    /// <summary>
    /// Builds a new dictionary on each call. SettingsJsonChanged writes the edited JSON back into
    /// TargetLayer.LayerSettingsJsonRaw when a layer is set, and re-renders in every case.
    /// </summary>
    private Dictionary<string, object?> PreviewPanelParameters() => new()
    {
        ["SettingsJson"] = TargetLayer?.LayerSettingsJsonRaw,
        ["SettingsJsonChanged"] = EventCallback.Factory.Create<string>(this, json =>
        {
            if (TargetLayer is not null)
                TargetLayer.LayerSettingsJsonRaw = json;

            StateHasChanged();
        }),
        ["ActionVisible"] = ViewModel.ActionVisible,
    };

    private async Task UploadFromFiles()
    {
        // Any exception from picking or importing is swallowed and clears IsLoading. No re-render
        // is requested from the catch block.
        try
        {
            var result = await FilePicker.PickAsync(FileType.Image, false);
            // A cancelled or failed pick, or an empty file list, returns before IsLoading is set.
            if (!result.Success || result.FileResults is null || result.FileResults.Count == 0)
                return;

            ViewModel.IsLoading = true;
            // Renders the loading state before the import call runs.
            StateHasChanged();

            // Only the first picked file is imported. The media is applied only when the import
            // reports success, but IsLoading is cleared either way.
            var (success, mediaId) = ViewModel.ImportFromPath(result.FileResults[0].FullPath);
            if (success)
                ViewModel.SetUploadedMedia(mediaId);

            ViewModel.IsLoading = false;
            StateHasChanged();
        }
        catch (Exception) { ViewModel.IsLoading = false; }
    }

    private void CaptureFromCamera()
    {
        // This method sets IsLoading but does not reset it. The capture call runs synchronously,
        // with no await.
        ViewModel.IsLoading = true;
        ViewModel.CaptureFromCamera();
    }

    private async Task Confirm()
    {
        // Guards against an empty pending image even if the disabled button is bypassed.
        if (string.IsNullOrEmpty(ViewModel.PendingImage))
            return;

        // The pending image is passed to the parent first and cleared afterwards. This handler
        // does not call OnClose, so closing depends on the parent changing IsOpen.
        await OnConfirm.InvokeAsync(ViewModel.PendingImage!);
        ViewModel.ClearMedia();
    }

    private async Task Close()
    {
        // Pending media is cleared before the parent is notified, so a reopened modal starts
        // without a leftover image.
        ViewModel.ClearMedia();
        await OnClose.InvokeAsync();
    }

    private void OnChromeKeyColorChanged(ChangeEventArgs e)
    {
        if (TargetLayer is not null)
            TargetLayer.ChromeKeyColor = e.Value?.ToString() ?? "#00FF00";
    }

    private void OnChromeKeyThresholdChanged(ChangeEventArgs e)
    {
        // Text that does not parse leaves the threshold unchanged. Parsed values are clamped, so
        // 300 becomes 255, 0 becomes 1, and "abc" is ignored.
        if (TargetLayer is not null && int.TryParse(e.Value?.ToString(), out var v))
            TargetLayer.ChromeKeyThreshold = Math.Clamp(v, 1, 255);
    }
}
