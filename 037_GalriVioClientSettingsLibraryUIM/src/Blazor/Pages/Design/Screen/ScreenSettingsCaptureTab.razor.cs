/*
 * Renders the capture-screen design tab: a scaled mock-up of the shooting screen, the settings
 * controls that edit it, and an optional fullscreen copy of the mock-up. BuildRenderTree draws the
 * controls and calls AddPreviewStage, which places the background, live camera box, countdown,
 * thumbnails, logo, a round badge, cancel button and flash border from view-model values on a 3×3
 * cell grid. Controls write to the injected view model, and its PropertyChanged event, plus
 * culture, preview-text and setting events, trigger re-renders. OnAfterRenderAsync starts the
 * camera preview once and re-points the JS poller whenever the camera element may have been
 * remounted. Dispose stops the preview and removes every handler.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Maui.Devices;
using GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Design.Screen;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using System.Collections.Generic;
using System.Globalization;
using System.ComponentModel;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.Design.Screen;

/// <summary>
/// Capture Settings tab: live preview, camera position, on-screen elements, flash effect and extra-background upload.
/// </summary>
public class ScreenSettingsCaptureTab : ComponentBase, IDisposable
{
    /// <summary>
    /// Kamera konumu için izin verilen kenar ortası hücreleri: 1=üst, 3=sol, 5=sağ, 7=alt.
    /// </summary>
    private static readonly int[] _camPosCells = new[] { 1, 3, 5, 7 };

    /// <summary>
    /// Evaluated once per process by the static initializer, so the device idiom is read a single
    /// time. Only the Phone idiom counts as mobile, so tablets and desktops get the smaller desktop
    /// thumbnail sizes and four thumbnails instead of three.
    /// </summary>
    private static readonly bool _isMobile = DeviceInfo.Idiom == DeviceIdiom.Phone;

    private static readonly IReadOnlyList<OptionPickerComponent.OptionItem> _opacityOpts = new[]
    {
        new OptionPickerComponent.OptionItem("100%", "100"),
        new OptionPickerComponent.OptionItem("50%", "50"),
        new OptionPickerComponent.OptionItem("25%", "25"),
    };

    /// <summary>
    /// Emitted first in the render tree, ahead of every preview stage, so the pv-campos classes
    /// that CamPromptPreview assigns (dir-up, dir-down, dir-left, dir-right) have their rules in
    /// the page. The cqw units inside resolve against the nearest size container, which is the
    /// camera box or stage.
    /// </summary>
    private const string PreviewStyles = "<style>\r\n    /* \"Kameraya bak\" kenar feneri ÖNİZLEMESİ — ShootingPage.razor .capture-prompt'un kopyası: karartma ve giriş animasyonu\r\n       yok, ölçüler ve döngüler aynı (cqw = kamera alanı genişliği; container-type bunun için). Uygulamadaki stil değişirse\r\n       burası da güncellenmeli. Renk: --pv-campos-accent (vurgu renginin düz hâli), uygulamada --booth-accent. */\r\n    .pv-campos { position:absolute; inset:0; z-index:5; pointer-events:none; container-type:inline-size; color:#fff; text-align:center; overflow:hidden; }\r\n    .pv-campos-beam { position:absolute; z-index:1; background:linear-gradient(var(--cp-beam-dir, to bottom), color-mix(in srgb, var(--pv-campos-accent) 70%, transparent), transparent); animation: pvCamposBeam 1.4s ease-in-out infinite; }\r\n    .pv-campos.dir-up .pv-campos-beam    { top:0; left:0; right:0; height:16%; --cp-beam-dir: to bottom; }\r\n    .pv-campos.dir-down .pv-campos-beam  { bottom:0; left:0; right:0; height:16%; --cp-beam-dir: to top; }\r\n    .pv-campos.dir-left .pv-campos-beam  { left:0; top:0; bottom:0; width:16%; --cp-beam-dir: to right; }\r\n    .pv-campos.dir-right .pv-campos-beam { right:0; top:0; bottom:0; width:16%; --cp-beam-dir: to left; }\r\n    .pv-campos-lens { position:absolute; z-index:2; width:3.2cqw; height:3.2cqw; border-radius:50%; background:#fff; box-shadow:0 0 0 0.6cqw var(--pv-campos-accent), 0 0 2cqw var(--pv-campos-accent); }\r\n    .pv-campos.dir-up .pv-campos-lens    { top:2.2cqw; left:calc(50% - 1.6cqw); }\r\n    .pv-campos.dir-down .pv-campos-lens  { bottom:2.2cqw; left:calc(50% - 1.6cqw); }\r\n    .pv-campos.dir-left .pv-campos-lens  { left:2.2cqw; top:calc(50% - 1.6cqw); }\r\n    .pv-campos.dir-right .pv-campos-lens { right:2.2cqw; top:calc(50% - 1.6cqw); }\r\n    .pv-campos-lens::after { content:\"\"; position:absolute; inset:-0.6cqw; border-radius:50%; border:0.35cqw solid var(--pv-campos-accent); animation: pvCamposLensRing 1.4s ease-out infinite; }\r\n    .pv-campos-chev { position:absolute; z-index:2; width:clamp(14px, 6.5cqw, 90px); aspect-ratio:1; }\r\n    .pv-campos.dir-up .pv-campos-chev    { top:6.6cqw; left:50%; transform:translateX(-50%); }\r\n    .pv-campos.dir-down .pv-campos-chev  { bottom:6.6cqw; left:50%; transform:translateX(-50%) rotate(180deg); }\r\n    .pv-campos.dir-left .pv-campos-chev  { left:6.6cqw; top:50%; transform:translateY(-50%) rotate(-90deg); }\r\n    .pv-campos.dir-right .pv-campos-chev { right:6.6cqw; top:50%; transform:translateY(-50%) rotate(90deg); }\r\n    .pv-campos-chev svg { width:100%; height:100%; display:block; overflow:visible; filter:drop-shadow(0 0.3cqw 0.8cqw rgba(0,0,0,0.6)); animation: pvCamposNudge 1.4s ease-in-out infinite; }\r\n    .pv-campos-chev polyline { fill:none; stroke:var(--pv-campos-accent); stroke-width:11; stroke-linecap:round; stroke-linejoin:round; }\r\n    .pv-campos-text { position:absolute; left:6%; right:6%; bottom:5cqw; font-size:clamp(10px, 5cqw, 64px); font-weight:800; line-height:1.05; text-shadow:0 2px 16px rgba(0,0,0,0.6); text-wrap:balance; }\r\n    .pv-campos.dir-down .pv-campos-text { bottom:auto; top:5cqw; }\r\n    @keyframes pvCamposBeam { 0%, 100% { opacity: 0.35; } 50% { opacity: 1; } }\r\n    @keyframes pvCamposLensRing { from { transform: scale(1); opacity: 0.9; } to { transform: scale(2.6); opacity: 0; } }\r\n    @keyframes pvCamposNudge { 0%, 100% { transform: translateY(0); opacity: 0.7; } 50% { transform: translateY(-30%); opacity: 1; } }\r\n</style>\r\n\r\n\r\n";

    /// <summary>
    /// Path data for the icon that TemplateFrameMarkup draws inside its badge; it is paired there
    /// with a viewBox of 0 0 519.71 467.72.
    /// </summary>
    private const string TemplateIconPath = "M519.71,21.48v67.01c-1.89,5.4-4.15,10.66-7.45,15.9-5.99,9.51-7.35,20.95-1.84,31.04,8.25,15.11,8.25,32.13-.07,47.27-4.61,8.39-4.26,19.23.22,27.58,8.05,15.01,8.05,31.81,0,46.81-4.48,8.34-4.83,19.19-.22,27.58,8.32,15.14,8.33,32.17.08,47.27-5.51,10.09-4.15,21.530,1.84,31.04,3.3,5.24,5.56,10.5,7.45,15.91v67.01c-2.99,10.23-11.22,21.03-23.31,21.38-20.26.58-39.68.56-60.02-.04-10.78-.32-30.76-22.48-57.36-9.59-18,8.72-37.87,8.93-56,.09-11.21-5.46-24.64-5.07-35.91.26-17.72,8.38-36.94,8.38-54.66,0-11.27-5.32-24.71-5.73-35.91-.28-18.14,8.84-37.99,8.64-56-.08-26.62-12.89-46.6,9.28-57.33,9.58-20.52.59-39.55.67-60.2,0-11.49-.37-22.73-11.79-22.77-23.44L0,380.95c-.05-12.9,20.91-27.53,9.11-49.01-8.26-15.03-8.23-32.16.09-47.25,4.81-8.73,4.06-19.64-.53-28.3-7.68-14.5-7.68-30.9,0-45.4,4.59-8.66,5.34-19.57.53-28.3-8.32-15.09-8.35-32.22-.09-47.25C20.91,113.98-.05,99.33,0,86.43L.27,23.64C.32,11.29,12.06-.03,24,0l59.2.14c10.29.02,30.57,22.57,57.33,9.6,17.99-8.72,37.87-8.91,55.99-.08,11.22,5.47,24.63,5.05,35.92-.28,17.7-8.36,36.95-8.36,54.65,0,11.29,5.34,24.69,5.74,35.92.27,18.11-8.83,38.01-8.62,55.99.09C405.78,22.71,426.04.15,436.38.15l60.01-.03c12.1,0,20.34,11.15,23.32,21.37ZM457.27,74.51c-.47-5.54-3.64-8.47-8.73-8.47H71c-5.32,0-8.72,3.54-8.72,8.83v317.66c0,5.3,3.39,8.83,8.72,8.83h377.55c5.32,0,8.72-3.54,8.72-8.84V74.51Z";

    /// <summary>
    /// Receives the screen_design_preview_* events from the fullscreen toggles and the hotspot
    /// clicks, each tagged with tab=capture.
    /// </summary>
    [Inject] private IAppTelemetry Telemetry { get; set; } = default!;
    /// <summary>
    /// Supplies the localized texts shown inside the mock-up, such as the cancel caption and the
    /// look-at-camera prompt; its Changed event triggers a re-render.
    /// </summary>
    [Inject] private ScreenPreviewTextResolver PreviewText { get; set; } = default!;
    /// <summary>
    /// Read directly at render time for WelcomeDashPos, WelcomeDashOpacity and
    /// CaptureTemplateFramePreview, which this view model does not expose.
    /// </summary>
    [Inject] private ISettingsService SettingsService { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private SettingsL10n L10n { get; set; } = default!;
    /// <summary>
    /// Holds all capture-tab state and the camera pipeline. It is loaded in OnInitialized, and this
    /// component disposes it in Dispose.
    /// </summary>
    [Inject] private ScreenSettingsCaptureViewModel ViewModel { get; set; } = default!;

    /// <summary>
    /// Cancelled first in Dispose so that an OnAfterRenderAsync still awaiting
    /// StartCameraPreviewAsync can see, after the await, that the component is gone.
    /// </summary>
    private readonly CancellationTokenSource _startCts = new CancellationTokenSource();

    /// <summary>
    /// True while the fullscreen overlay is shown. It also feeds the camera signal, so opening or
    /// closing the overlay retargets the poller to the other camera element.
    /// </summary>
    private bool _showPreviewFs;
    private bool _prevShowPreviewFs;

    // Set once the first live camera frame has arrived; hides the
    // camera placeholder and its tinted background.
    private bool _camLive;

    // One-shot guard: the camera-preview pipeline is started exactly once per
    // component lifetime (on the first render that needs it), not on every render.
    private bool _camStarted;

    // Last (CapturePreviewVisible, FillMode, Size, fullscreen) signal seen —
    // used to detect "a remount/refit happened" without reacting to unrelated
    // renders (e.g. slider drags, element position changes).
    private string? _lastCamSignal;

    /// <summary>
    /// Rebuilt on every access rather than cached, so the labels follow the current L10n culture
    /// after CultureChanged re-renders. The values Large, Medium and Small stay fixed and are what
    /// the view model and the size checks in AddPreviewStage compare against.
    /// </summary>
    private System.Collections.Generic.IReadOnlyList<global::GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components.OptionPickerComponent.OptionItem> _sizeOpts =>
        new[]
        {
            new GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components.OptionPickerComponent.OptionItem(L10n["Large"],  "Large"),
            new GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components.OptionPickerComponent.OptionItem(L10n["Medium"], "Medium"),
            new GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components.OptionPickerComponent.OptionItem(L10n["Small"],  "Small"),
        };

    /// <summary>
    /// Also rebuilt per access for localized labels. The FullScreen label maps to the value
    /// Fullscreen, with a lower-case s, which is the string the picker writes back through
    /// SetPvFillMode.
    /// </summary>
    private System.Collections.Generic.IReadOnlyList<global::GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components.OptionPickerComponent.OptionItem> _fillOpts =>
        new[]
        {
            new GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components.OptionPickerComponent.OptionItem(L10n["Cover"],      "Cover"),
            new GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components.OptionPickerComponent.OptionItem(L10n["FullScreen"], "Fullscreen"),
            new GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components.OptionPickerComponent.OptionItem(L10n["Fit"],        "Fit"),
        };

    /// <summary>
    /// Draws four blocks: the sticky inline preview with its reset and fullscreen actions, one
    /// settings section per overlay element, the background picker and opacity slider, and, when
    /// _showPreviewFs is set, the fullscreen overlay. Sequence numbers 0–65 are literal and unique
    /// within this method. The helpers restart their own numbering from 0.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.AddMarkupContent(0, PreviewStyles);

        // Sticky preview with reset / fullscreen actions
        __builder.OpenElement(1, "div");
        __builder.AddAttribute(2, "class", "settings-section preview-sticky");
        AddSectionLabel(__builder, "ScreenPreview", "ScreenPreviewDesc");
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "settings-cards");
        __builder.OpenElement(5, "div");
        __builder.AddAttribute(6, "class", "capture-preview");
        __builder.OpenElement(7, "div");
        // container-type:size makes this box the container that every cqw and cqmin length in the
        // stage resolves against, so the mock-up scales with the preview card.
        // PreviewContainerStyle from the view model is appended last and can override the earlier
        // declarations.
        __builder.AddAttribute(8, "style", "position:relative;width:100%;height:100%;overflow:hidden;container-type:size;" + ViewModel.PreviewContainerStyle);
        AddPreviewStage(__builder, fullscreen: false);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.OpenElement(9, "div");
        __builder.AddAttribute(10, "class", "preview-actions");
        __builder.OpenElement(11, "span");
        __builder.AddAttribute(12, "class", "preview-reset-link");
        // Reset only opens the view model's confirmation modal. Nothing is changed until the modal
        // is confirmed.
        __builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ViewModel.OpenResetModalAsync()));
        __builder.AddMarkupContent(14, "<svg width=\"13\" height=\"13\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><polyline points=\"1 4 1 10 7 10\"></polyline><path d=\"M3.51 15a9 9 0 1 0 2.13-9.36L1 10\"></path></svg> ");
        __builder.AddContent(15, L10n["ResetToDefaults"]);
        __builder.CloseElement();
        __builder.AddMarkupContent(16, " ");
        __builder.OpenElement(17, "button");
        __builder.AddAttribute(18, "class", "preview-fullscreen-btn");
        __builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenPreviewFullscreen));
        __builder.AddMarkupContent(20, "<svg width=\"13\" height=\"13\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><polyline points=\"15 3 21 3 21 9\"></polyline><polyline points=\"9 21 3 21 3 15\"></polyline><line x1=\"21\" y1=\"3\" x2=\"14\" y2=\"10\"></line><line x1=\"3\" y1=\"21\" x2=\"10\" y2=\"14\"></line></svg> ");
        __builder.AddContent(21, L10n["FullScreen"]);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();

        // Live preview position, size and fill
        OpenSection(__builder, "sect-live", "LivePreview", "CaptureLivePreviewDesc");
        __builder.OpenElement(22, "div");
        __builder.AddAttribute(23, "class", "pos-row");
        // The grid is locked, showing only an on/off state bound to PvEnabled, when the preview
        // fills the camera area: in fullscreen fill mode, or at Large size unless Fit is chosen.
        // Example: PvSize Large with PvFit false gives a locked grid, while Large with PvFit true
        // gives the normal 3×3 cell picker.
        if (ViewModel.PvFullscreen || (ViewModel.PvSize == "Large" && !ViewModel.PvFit))
        {
            __builder.OpenComponent<PositionGridComponent>(24);
            __builder.AddComponentParameter(25, "Locked", true);
            __builder.AddComponentParameter(26, "LockedOn", ViewModel.PvEnabled);
            __builder.AddComponentParameter(27, "LockedOnChanged", EventCallback.Factory.Create<bool>(this, v => ViewModel.SetPvEnabled(v)));
            __builder.CloseComponent();
        }
        else
        {
            __builder.OpenComponent<PositionGridComponent>(28);
            __builder.AddComponentParameter(29, "ActiveIndex", ViewModel.PreviewGridIndex);
            __builder.AddComponentParameter(30, "ActiveIndexChanged", EventCallback.Factory.Create<int>(this, i => ViewModel.SetPreviewGridIndex(i)));
            // When no cell is active (ActiveIndex is -1), the grid's default-on cell falls back to
            // 4, the centre, so switching the preview on starts it centred.
            __builder.AddComponentParameter(31, "DefaultOnIndex", ViewModel.PreviewPos.ActiveIndex >= 0 ? ViewModel.PreviewPos.ActiveIndex : 4);
            __builder.CloseComponent();
        }
        // The size picker is disabled in fullscreen fill mode because size has no effect there.
        // GetLivePreviewStyle and AddLivePreview treat fullscreen like Large.
        AddOptionPicker(__builder, ViewModel.PvSize, v => ViewModel.SetPvSize(v), _sizeOpts, disabled: ViewModel.PvFullscreen);
        AddOptionPicker(__builder, ViewModel.PvFillMode, v => ViewModel.SetPvFillMode(v), _fillOpts);
        __builder.CloseElement();
        CloseSection(__builder);

        // Camera position
        OpenSection(__builder, "sect-campos", "CameraPosition", "CameraPositionDesc");
        __builder.OpenElement(32, "div");
        __builder.AddAttribute(33, "class", "pos-row");
        __builder.OpenComponent<PositionGridComponent>(34);
        __builder.AddComponentParameter(35, "ActiveIndex", ViewModel.CameraPositionIndex);
        __builder.AddComponentParameter(36, "ActiveIndexChanged", EventCallback.Factory.Create<int>(this, i => ViewModel.SetCameraPositionIndex(i)));
        // Restricts the camera position to the four edge-middle cells. DefaultOnIndex 1 turns it
        // on at the top edge, which is also what CamPosCss shows for any index other than 3, 5 or
        // 7.
        __builder.AddComponentParameter(37, "AllowedIndexes", _camPosCells);
        __builder.AddComponentParameter(38, "DefaultOnIndex", 1);
        __builder.CloseComponent();
        __builder.CloseElement();
        CloseSection(__builder);

        // Live preview opacity
        OpenSection(__builder, null, "LivePreviewOpacity", "LivePreviewOpacityDesc");
        // Slider events go to handlers that parse the raw input value, and the view model setter
        // then raises PropertyChanged, which re-renders the tab.
        AddSliderRow(__builder, ViewModel.LivePreviewOpacity, false, HandleLivePreviewOpacityChange);
        CloseSection(__builder);

        // Template frame overlay
        OpenSection(__builder, null, "TemplateFramePreview", "TemplateFramePreviewDesc");
        // The switch writes CaptureTemplateFramePreview through the settings service. This
        // component notices the change through AnyValueChanged, not through the view model.
        AddSwitch(__builder, "CaptureTemplateFramePreview");
        CloseSection(__builder);

        // Flash effect
        OpenSection(__builder, null, "FlashEffect", "FlashEffectDesc");
        AddSwitch(__builder, "FlashEffectEnabled");
        AddSubLabel(__builder, "FlashThickness");
        // Both flash sliders are disabled, but still rendered with their values, while the flash
        // effect is off.
        AddSliderRow(__builder, ViewModel.FlashThickness, !ViewModel.FlashEnabled, HandleFlashThicknessChange);
        AddSubLabel(__builder, "Color");
        // The colour slider uses a cool-to-warm gradient track. Passing swatchColor makes
        // AddSliderRow draw a circle filled with the resulting FlashColor instead of the numeric
        // percentage.
        AddSliderRow(__builder, ViewModel.FlashColorTemp, !ViewModel.FlashEnabled, HandleFlashColorChange,
            trackStyle: "background: linear-gradient(to right, #DCEBFF 0%, #FFFFFF 50%, #FFDCB4 100%);",
            swatchColor: ViewModel.FlashColor);
        CloseSection(__builder);

        // Countdown
        OpenSection(__builder, "sect-countdown", "Countdown", "CaptureCountdownDesc");
        __builder.OpenElement(39, "div");
        __builder.AddAttribute(40, "class", "pos-row");
        AddPositionGrid(__builder, ViewModel.CountdownPos.ActiveIndex, i => ViewModel.SetCountdownPos(i));
        AddOptionPicker(__builder, ViewModel.CountdownSize, v => ViewModel.SetCountdownSize(v), _sizeOpts);
        __builder.CloseElement();
        CloseSection(__builder);

        // Photo thumbnails
        OpenSection(__builder, "sect-thumbs", "PhotoThumbnails", "CapturePhotoThumbnailsDesc");
        __builder.OpenElement(41, "div");
        __builder.AddAttribute(42, "class", "pos-row");
        AddPositionGrid(__builder, ViewModel.ThumbPos.ActiveIndex, i => ViewModel.SetThumbPos(i));
        AddOptionPicker(__builder, ViewModel.ThumbSize, v => ViewModel.SetThumbSize(v), _sizeOpts);
        __builder.CloseElement();
        CloseSection(__builder);

        // Logo
        OpenSection(__builder, "sect-logo", "Logo", "LogoDesc");
        __builder.OpenElement(43, "div");
        __builder.AddAttribute(44, "class", "pos-row");
        AddPositionGrid(__builder, ViewModel.LogoPos.ActiveIndex, i => ViewModel.SetLogoPos(i), defaultOnIndex: 1);
        AddOptionPicker(__builder, ViewModel.LogoSize, v => ViewModel.SetLogoSize(v), _sizeOpts);
        __builder.CloseElement();
        CloseSection(__builder);

        // Cancel button
        OpenSection(__builder, "sect-cancel", "CancelButton", "CaptureCancelButtonDesc");
        AddPositionGrid(__builder, ViewModel.CancelPos.ActiveIndex, i => ViewModel.SetCancelPos(i));
        CloseSection(__builder);

        // Custom background
        OpenSection(__builder, null, "CustomBackground", "CustomBackgroundDesc");
        // Stores the upload under CaptureScreenExtraBackground, accepts images or videos, and
        // falls back to the UIDefaultBackground setting. The view model's HasBackground,
        // IsBackgroundVideo and BackgroundMediaSrc decide what the stage draws.
        __builder.OpenComponent<FilePickerSettingComponent>(45);
        __builder.AddComponentParameter(46, "SettingKey", "CaptureScreenExtraBackground");
        __builder.AddComponentParameter(47, "Title", L10n["Background"]);
        __builder.AddComponentParameter(48, "Description", L10n["UploadBgDesc"]);
        __builder.AddComponentParameter(49, "AllowedFileTypes", "Image,Video");
        __builder.AddComponentParameter(50, "ShowToggle", true);
        __builder.AddComponentParameter(51, "ShowRestoreButton", true);
        __builder.AddComponentParameter(52, "DefaultOn", true);
        __builder.AddComponentParameter(53, "DefaultImageSrc", BoothBackgroundDefaults.Sample);
        __builder.AddComponentParameter(54, "FallbackSettingKey", "UIDefaultBackground");
        __builder.CloseComponent();
        CloseSection(__builder);

        // Background opacity
        OpenSection(__builder, null, "BackgroundOpacity", "BackgroundOpacityDesc");
        // Background opacity is editable only when a background exists. The value becomes the CSS
        // opacity of the background image or video through Opacity().
        AddSliderRow(__builder, ViewModel.BgOpacity, !ViewModel.HasBackground, HandleBgOpacityChange);
        CloseSection(__builder);

        // The overlay closes on a backdrop click. The close button and the stage both stop click
        // propagation: the button so one click does not run ClosePreviewFullscreen twice and log
        // two close events, the stage so clicks inside the preview leave it open.
        if (_showPreviewFs)
        {
            __builder.OpenElement(55, "div");
            __builder.AddAttribute(56, "class", "preview-fs-overlay active");
            __builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePreviewFullscreen));
            __builder.OpenElement(58, "button");
            __builder.AddAttribute(59, "class", "preview-fs-close");
            __builder.AddEventStopPropagationAttribute(60, "onclick", true);
            __builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePreviewFullscreen));
            __builder.AddMarkupContent(62, "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>");
            __builder.CloseElement();
            __builder.OpenElement(63, "div");
            __builder.AddEventStopPropagationAttribute(64, "onclick", true);
            // The width is the smallest of 85% of the viewport width, 1200px, and 85% of the
            // viewport height times the ratio, so the aspect-ratio box also fits vertically.
            // Example: on a 1000px-tall viewport with ratio 1.78, the height term is 850 × 1.78 =
            // 1513px, so 85vw or 1200px decides the width.
            __builder.AddAttribute(65, "style", "width: min(85vw, 1200px, calc(85vh * var(--screen-ratio-num, 1.78))); aspect-ratio: var(--screen-ratio, 16/9); border-radius: 8px; overflow:hidden; position:relative; container-type: size; " + ViewModel.PreviewContainerStyle);
            AddPreviewStage(__builder, fullscreen: true);
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }

    /// <summary>
    /// Opens two elements, the section div with its label and then the cards container, and leaves
    /// both open for the caller's controls. Every call must be matched by CloseSection, which
    /// closes exactly those two. A null id omits the id attribute, so only sections with an id can
    /// be scroll targets for the hotspots.
    /// </summary>
    private void OpenSection(RenderTreeBuilder builder, string? id, string titleKey, string descKey)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-section");
        if (id != null)
            builder.AddAttribute(2, "id", id);
        AddSectionLabel(builder, titleKey, descKey);
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "settings-cards");
    }

    private static void CloseSection(RenderTreeBuilder builder)
    {
        builder.CloseElement();
        builder.CloseElement();
    }

    private void AddSectionLabel(RenderTreeBuilder builder, string titleKey, string descKey)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-label");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "settings-label-title");
        builder.AddContent(4, L10n[titleKey]);
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "settings-label-desc");
        builder.AddContent(7, L10n[descKey]);
        builder.CloseElement();
        builder.CloseElement();
    }

    private void AddSubLabel(RenderTreeBuilder builder, string key)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-label-desc");
        builder.AddAttribute(2, "style", "margin-top:14px;");
        builder.AddContent(3, L10n[key]);
        builder.CloseElement();
    }

    /// <summary>
    /// The SwitchSettingComponent reads and writes the setting named by key itself, defaulting to
    /// off. This component passes no current value and gets no callback.
    /// </summary>
    private static void AddSwitch(RenderTreeBuilder builder, string key)
    {
        builder.OpenComponent<SwitchSettingComponent>(0);
        builder.AddComponentParameter(1, "Key", key);
        builder.AddComponentParameter(2, "DefaultValue", false);
        builder.AddComponentParameter(3, "TextOnKey", "On");
        builder.AddComponentParameter(4, "TextOffKey", "Off");
        builder.CloseComponent();
    }

    /// <summary>
    /// DefaultOnIndex is passed only when given, so otherwise the grid component's own default
    /// applies. The onChanged action is wrapped in an EventCallback bound to this component, so
    /// every change also re-renders the tab.
    /// </summary>
    private void AddPositionGrid(RenderTreeBuilder builder, int activeIndex, Action<int> onChanged, int? defaultOnIndex = null)
    {
        builder.OpenComponent<PositionGridComponent>(0);
        builder.AddComponentParameter(1, "ActiveIndex", activeIndex);
        builder.AddComponentParameter(2, "ActiveIndexChanged", EventCallback.Factory.Create(this, onChanged));
        if (defaultOnIndex.HasValue)
            builder.AddComponentParameter(3, "DefaultOnIndex", defaultOnIndex.Value);
        builder.CloseComponent();
    }

    private void AddOptionPicker(RenderTreeBuilder builder, string value, Action<string> onChanged,
        IReadOnlyList<OptionPickerComponent.OptionItem> options, bool? disabled = null)
    {
        builder.OpenComponent<OptionPickerComponent>(0);
        builder.AddComponentParameter(1, "Value", value);
        builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create(this, onChanged));
        builder.AddComponentParameter(3, "Options", options);
        if (disabled.HasValue)
            builder.AddComponentParameter(4, "Disabled", disabled.Value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Draws a 0–100 range input followed by either the value with a % sign or, when swatchColor is
    /// set, a colour circle. The class becomes "slider-row slider-disabled" when disabled, and
    /// "slider-row " with a trailing space otherwise.
    /// </summary>
    private void AddSliderRow(RenderTreeBuilder builder, int value, bool disabled, Action<ChangeEventArgs> onInput,
        string? trackStyle = null, string? swatchColor = null)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "slider-row " + (disabled ? "slider-disabled" : ""));
        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "type", "range");
        builder.AddAttribute(4, "class", "range-slider");
        builder.AddAttribute(5, "min", "0");
        builder.AddAttribute(6, "max", "100");
        builder.AddAttribute(7, "value", value);
        builder.AddAttribute(8, "disabled", disabled);
        if (trackStyle != null)
            builder.AddAttribute(9, "style", trackStyle);
        builder.AddAttribute(10, "oninput", EventCallback.Factory.Create(this, onInput));
        builder.CloseElement();
        if (swatchColor == null)
        {
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "slider-value");
            builder.AddContent(13, value);
            builder.AddContent(14, "%");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "style", "display:inline-block; width:22px; height:22px; border-radius:50%; flex-shrink:0; background:" + swatchColor + "; border:2px solid rgba(255,255,255,0.45); box-shadow:0 1px 4px rgba(0,0,0,0.3);");
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Uses three consecutive sequence numbers, sequence to sequence+2, for click, mouse-enter and
    /// mouse-leave. Callers must leave that gap free.
    /// </summary>
    private void AddHotspot(RenderTreeBuilder builder, int sequence, string sectionId, string hoverId)
    {
        builder.AddAttribute(sequence, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ScrollToSection(sectionId)));
        builder.AddAttribute(sequence + 1, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetHover(hoverId)));
        builder.AddAttribute(sequence + 2, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, ClearHover));
    }

    /// <summary>
    /// Places an overlay element; in the inline preview it also becomes a hotspot that scrolls to its section.
    /// </summary>
    private void AddPlacement(RenderTreeBuilder builder, int sequence, string positionStyle, string sectionId, string hoverId, bool fullscreen)
    {
        // The fullscreen copy gets only the position style, with no hotspot, pointer cursor or
        // hover outline, and uses just the first sequence number.
        if (fullscreen)
        {
            builder.AddAttribute(sequence, "style", positionStyle);
            return;
        }
        // Inline layout: the hotspot takes sequence+1 to sequence+3 and the style takes
        // sequence+4. Example: countdown passes 13, so the handlers use 14–16, the style uses 17,
        // and the ring element continues at 18. Thumbnails (40→45), logo (48→53) and cancel
        // (62→67) leave the same five-number gap.
        AddHotspot(builder, sequence + 1, sectionId, hoverId);
        builder.AddAttribute(sequence + 4, "style", positionStyle + " cursor:pointer; " + HoverOutline(hoverId));
    }

    /// <summary>
    /// Maps a 0–100 percentage to a CSS opacity using invariant culture, so the decimal point stays
    /// a dot in locales that use a comma. Example: 20 gives "0.2", 55 gives "0.55" and 100 gives
    /// "1".
    /// </summary>
    private static string Opacity(int percent) => (percent / 100d).ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>
    /// Draws layers in document order: background, live camera box, countdown, thumbnails, logo,
    /// badge, cancel button, then the flash border, which sets z-index 6 itself. An element with a
    /// negative ActiveIndex is switched off and not drawn at all.
    /// </summary>
    private void AddPreviewStage(RenderTreeBuilder builder, bool fullscreen)
    {
        if (ViewModel.HasBackground)
        {
            string bgOpacity = Opacity(ViewModel.BgOpacity);
            if (ViewModel.IsBackgroundVideo)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "style", "position: absolute; inset: 0; opacity: " + bgOpacity + "; pointer-events: none;");
                builder.OpenElement(2, "video");
                builder.AddAttribute(3, "src", ViewModel.BackgroundMediaSrc);
                builder.AddAttribute(4, "autoplay");
                builder.AddAttribute(5, "muted");
                builder.AddAttribute(6, "loop");
                builder.AddAttribute(7, "playsinline");
                builder.AddAttribute(8, "style", "width: 100%; height: 100%; object-fit: cover;");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(9, "img");
                builder.AddAttribute(10, "src", ViewModel.BackgroundMediaSrc);
                builder.AddAttribute(11, "style", "position: absolute; inset: 0; width: 100%; height: 100%; object-fit: cover; opacity: " + bgOpacity + "; pointer-events: none;");
                builder.CloseElement();
            }
        }

        if (ViewModel.CapturePreviewVisible)
            AddLivePreview(builder, fullscreen);

        if (ViewModel.CountdownPos.ActiveIndex >= 0)
        {
            // Any CountdownSize other than Small or Medium, including an unexpected value, falls
            // through to the Large sizes 11.3cqw and 5.6cqw.
            string ringSize = ViewModel.CountdownSize == "Small" ? "7.2cqw" : ViewModel.CountdownSize == "Medium" ? "9.2cqw" : "11.3cqw";
            string digitSize = ViewModel.CountdownSize == "Small" ? "3.3cqw" : ViewModel.CountdownSize == "Medium" ? "4.4cqw" : "5.6cqw";
            builder.OpenElement(12, "div");
            AddPlacement(builder, 13, GetElementPositionStyle(ViewModel.CountdownPos.ActiveIndex), "sect-countdown", "countdown", fullscreen);
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "style", "width:" + ringSize + ";height:" + ringSize + ";position:relative;display:flex;align-items:center;justify-content:center;");
            builder.OpenElement(20, "svg");
            builder.AddAttribute(21, "viewBox", "0 0 44 44");
            builder.AddAttribute(22, "width", "100%");
            builder.AddAttribute(23, "height", "100%");
            builder.AddAttribute(24, "style", "position:absolute;top:0;left:0;transform:rotate(-90deg);");
            builder.AddMarkupContent(25, "<circle cx=\"22\" cy=\"22\" r=\"18\" fill=\"none\" stroke=\"rgba(255,255,255,0.1)\" stroke-width=\"3\"></circle>");
            builder.OpenElement(26, "circle");
            builder.AddAttribute(27, "cx", "22");
            builder.AddAttribute(28, "cy", "22");
            builder.AddAttribute(29, "r", "18");
            builder.AddAttribute(30, "fill", "none");
            builder.AddAttribute(31, "stroke", ViewModel.PreviewCountdownColor);
            // The ring's radius of 18 gives a circumference of about 2π×18 ≈ 113.1. The dash
            // offset of 28 hides about a quarter, so roughly three quarters of the ring shows. The
            // -90° rotation on the svg makes the arc start at the top.
            builder.AddAttribute(32, "stroke-width", "3");
            builder.AddAttribute(33, "stroke-linecap", "round");
            builder.AddAttribute(34, "stroke-dasharray", "113.1");
            builder.AddAttribute(35, "stroke-dashoffset", "28");
            builder.CloseElement();
            builder.CloseElement();
            string primary = ViewModel.PreviewPrimaryColor;
            // A gradient cannot be a text colour, so a primary colour starting with
            // linear-gradient or radial-gradient is painted as a background clipped to the text
            // with a transparent fill. Any other value is used as a plain color.
            string digitStyle = primary.StartsWith("linear-gradient") || primary.StartsWith("radial-gradient")
                ? $"font-size:{digitSize};font-weight:700;position:relative;background:{primary};-webkit-background-clip:text;-webkit-text-fill-color:transparent;"
                : $"font-size:{digitSize};font-weight:700;color:{primary};position:relative;";
            builder.OpenElement(36, "span");
            builder.AddAttribute(37, "style", digitStyle);
            builder.AddContent(38, "3");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        if (ViewModel.ThumbPos.ActiveIndex >= 0)
        {
            // Any ThumbSize other than Small or Large uses the medium size, for example 13cqw on
            // phones and 4.1cqw otherwise.
            string thumbSize = _isMobile
                ? (ViewModel.ThumbSize == "Small" ? "10cqw" : ViewModel.ThumbSize == "Large" ? "18cqw" : "13cqw")
                : (ViewModel.ThumbSize == "Small" ? "3.1cqw" : ViewModel.ThumbSize == "Large" ? "5.6cqw" : "4.1cqw");
            string gap = _isMobile ? "1.5cqw" : "0.5cqw";
            int thumbCount = _isMobile ? 3 : 4;
            int thumbIndex = ViewModel.ThumbPos.ActiveIndex;
            // Cells 3 and 5 are the middle-left and middle-right edges, where the placeholder
            // thumbnails stack in a column. Every other cell lays them out in a row.
            bool vertical = thumbIndex == 3 || thumbIndex == 5;
            string thumbStyle = GetElementPositionStyle(thumbIndex) + " display: flex; flex-direction: " + (vertical ? "column" : "row") + "; gap: " + gap + ";";
            builder.OpenElement(39, "div");
            AddPlacement(builder, 40, thumbStyle, "sect-thumbs", "thumbs", fullscreen);
            for (int n = 0; n < thumbCount; n++)
            {
                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "style", "width:" + thumbSize + ";height:" + thumbSize + ";background:rgba(255,255,255,0.08);border:1px solid rgba(255,255,255,0.15);border-radius:0.5cqw;flex-shrink:0;");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        if (ViewModel.LogoPos.ActiveIndex >= 0)
        {
            // Logo height goes through CQ, so it follows --preview-cqw-scale, while max-width
            // stays at a plain 40cqw.
            string logoHeight = ViewModel.LogoSize == "Large" ? CQ(15.4) : ViewModel.LogoSize == "Medium" ? CQ(11.3) : CQ(8.2);
            builder.OpenElement(47, "div");
            AddPlacement(builder, 48, GetElementPositionStyle(ViewModel.LogoPos.ActiveIndex), "sect-logo", "logo", fullscreen);
            builder.OpenElement(53, "img");
            builder.AddAttribute(54, "src", ViewModel.HasLogo ? ViewModel.LogoMediaSrc : "img/defaultlogo.png");
            builder.AddAttribute(55, "style", "height:" + logoHeight + ";width:auto;max-width:40cqw;object-fit:contain;");
            builder.CloseElement();
            builder.CloseElement();
        }

        // The badge is read straight from the settings service, defaulting to cell 7 (bottom
        // centre) and "100". It is not a hotspot and has no hover outline. Any opacity setting
        // other than "50" or "25" draws fully opaque, and "0" hides the badge just as a negative
        // position does.
        int dashPos = SettingsService.GetValue<int?>("WelcomeDashPos").GetValueOrDefault(7);
        string dashOpacitySetting = SettingsService.GetValue<string>("WelcomeDashOpacity") ?? "100";
        string dashOpacity = dashOpacitySetting == "50" ? "0.5" : dashOpacitySetting == "25" ? "0.25" : "1";
        if (dashPos >= 0 && dashOpacitySetting != "0")
        {
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "style", GetElementPositionStyle(dashPos) + " opacity: " + dashOpacity + ";");
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "style", "width: " + CQ(11.3) + "; height: " + CQ(11.3) + "; border-radius: 50%; background: rgba(255,255,255,0.18); border: 1px solid rgba(255,255,255,0.45); display: flex; align-items: center; justify-content: center; box-sizing: border-box;");
            builder.AddMarkupContent(60, "<svg viewBox=\"0 0 24 24\" width=\"50%\" height=\"50%\" fill=\"none\" stroke=\"rgba(255,255,255,0.9)\" stroke-width=\"2.5\" stroke-linecap=\"round\"><rect x=\"3\" y=\"11\" width=\"18\" height=\"11\" rx=\"2\" ry=\"2\"></rect><path d=\"M7 11V7a5 5 0 0110 0v4\"></path></svg>");
            builder.CloseElement();
            builder.CloseElement();
        }

        if (ViewModel.CancelPos.ActiveIndex >= 0)
        {
            builder.OpenElement(61, "div");
            AddPlacement(builder, 62, GetElementPositionStyle(ViewModel.CancelPos.ActiveIndex), "sect-cancel", "cancel", fullscreen);
            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "style", "padding:0.5cqw 1.8cqw;" + ViewModel.PreviewBtnStyle + " border-radius:1cqw; font-size:1.3cqw;font-weight:500;white-space:nowrap;");
            // The caption comes from PreviewText under GeneralCancel, so it updates when the
            // resolver raises Changed.
            builder.AddContent(69, PreviewText.Get("GeneralCancel"));
            builder.CloseElement();
            builder.CloseElement();
        }

        if (ViewModel.FlashEnabled)
        {
            // Thickness 0–100 maps to a border of 5–22 cqmin. Example: 60 gives 5 + 60 × 0.17 =
            // 15.2, so the border is 15.2cqmin, the radius is 15.2cqmin × 1.4, and both glows blur
            // 15.2cqmin × 1.05. Invariant culture keeps the decimal point a dot.
            string width = (5d + ViewModel.FlashThickness * 0.17).ToString("0.##", CultureInfo.InvariantCulture);
            string color = ViewModel.FlashColor;
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "style",
                "position:absolute; inset:2cqmin; pointer-events:none; z-index:6; box-sizing:border-box; " +
                "border: " + width + "cqmin solid " + color + "; " +
                "border-radius: calc(" + width + "cqmin * 1.4); " +
                "box-shadow: 0 0 calc(" + width + "cqmin * 1.05) " + color + ", inset 0 0 calc(" + width + "cqmin * 1.05) " + color + ";");
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Builds the camera box in two layers: the box that is positioned and sized, and an inner box
    /// holding the camera surface, the template frame and the camera-position prompt. Until the
    /// first frame arrives, a placeholder label sits beside them.
    /// </summary>
    private void AddLivePreview(RenderTreeBuilder builder, bool fullscreen)
    {
        int rotation = ViewModel.CameraRotationDegrees;
        string rotationStyle = rotation != 0 ? $"transform: rotate({rotation}deg); transform-origin: center;" : "";
        int index = ViewModel.PreviewPos.ActiveIndex;
        // Only cell 4, where index / 3 and index % 3 are both 1, marks the preview as centred. A
        // negative index gives "0".
        string centered = index >= 0 && index / 3 == 1 && index % 3 == 1 ? "1" : "0";
        // data-pv-size is empty for fullscreen or Large, and otherwise carries Medium or Small.
        // data-pv-fit is always "0" here, and fill mode is passed separately on the inner box.
        string sizeAttr = ViewModel.PvFullscreen || ViewModel.PvSize == "Large" ? "" : ViewModel.PvSize;
        string opacity = "opacity: " + Opacity(ViewModel.LivePreviewOpacity) + ";";

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pv-mockup");
        builder.AddAttribute(2, "id", "cameraPreviewSlot");
        builder.AddAttribute(3, "data-pv-size", sizeAttr);
        builder.AddAttribute(4, "data-pv-center", centered);
        builder.AddAttribute(5, "data-pv-fit", "0");
        builder.AddAttribute(6, "data-cam-portrait", ViewModel.IsCameraPortrait ? "1" : "0");
        if (fullscreen)
        {
            builder.AddAttribute(7, "style", GetLivePreviewStyle(index, true) + " overflow:hidden; " + opacity);
        }
        else
        {
            AddHotspot(builder, 8, "sect-live", "live");
            // The hotspot occupies sequence numbers 8–10, so the style follows at 11. The
            // fullscreen branch uses 7 instead and has no handlers.
            builder.AddAttribute(11, "style", GetLivePreviewStyle(index, false) + " cursor:pointer; overflow:hidden; " + opacity + " " + HoverOutline("live"));
        }

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "data-fill-mode", ViewModel.PvFillMode);
        builder.AddAttribute(14, "style", "position:relative; flex-shrink:0; overflow:hidden; border-radius:6px;");
        // These ids must match CamElementId, which rebuilds them as camId plus "-canvas" or "-img"
        // for the poller. Changing either side alone leaves the poller pointed at an element that
        // does not exist.
        string camId = fullscreen ? "capture-cam-fs" : "capture-cam";
        if (ViewModel.UseCanvasPreview)
            builder.AddMarkupContent(15, $"<canvas id=\"{camId}-canvas\" style=\"position:absolute; inset:0; width:100%; height:100%; object-fit:cover;\"></canvas>");
        else
            builder.AddMarkupContent(16, $"<img id=\"{camId}-img\" src=\"data:image/gif;base64,R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7\" alt style=\"position:absolute; inset:0; width:100%; height:100%; object-fit:cover;\">");
        if (TemplatePreviewOn)
            builder.AddMarkupContent(17, TemplateFrameMarkup(fullscreen));
        // The prompt is placed inside the inner camera box, so its beam, lens and text line up
        // with the camera surface rather than the whole stage.
        builder.AddContent(18, CamPromptPreview);
        builder.CloseElement();

        // Shown until OnFirstCameraFrame sets _camLive. Example caption: a Fit preview rotated 90
        // degrees reads "LIVE · FIT · 90°", and with no rotation the third part is empty. The
        // rotation is applied to this placeholder content.
        if (!_camLive)
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "style", "display: flex; flex-direction: column; align-items: center; justify-content: center; position:relative; z-index:1; " + rotationStyle);
            builder.OpenElement(21, "svg");
            builder.AddAttribute(22, "width", CQ(3.6));
            builder.AddAttribute(23, "height", CQ(3.6));
            builder.AddAttribute(24, "viewBox", "0 0 24 24");
            builder.AddAttribute(25, "fill", "none");
            builder.AddAttribute(26, "stroke", "rgba(127,86,217,0.7)");
            builder.AddAttribute(27, "stroke-width", "2");
            builder.AddAttribute(28, "stroke-linecap", "round");
            builder.AddAttribute(29, "stroke-linejoin", "round");
            builder.AddMarkupContent(30, "<path d=\"M23 19a2 2 0 01-2 2H3a2 2 0 01-2-2V8a2 2 0 012-2h4l2-3h6l2 3h4a2 2 0 012 2z\"></path><circle cx=\"12\" cy=\"13\" r=\"4\"></circle>");
            builder.CloseElement();
            builder.OpenElement(31, "span");
            builder.AddAttribute(32, "style", "font-size: " + CQ(1.3) + "; color: rgba(127,86,217,0.75); margin-top: " + CQ(0.5) + "; letter-spacing: " + (fullscreen ? "0.8px" : "0.5px") + "; text-transform: uppercase; font-weight: 600;");
            builder.AddContent(33, "LIVE · ");
            builder.AddContent(34, ViewModel.PvFullscreen ? "FULLSCREEN" : ViewModel.PvFit ? "FIT" : "COVER");
            builder.AddContent(35, rotation != 0 ? $" · {rotation}°" : "");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private static string TemplateFrameMarkup(bool fullscreen)
    {
        // The tuple switches all pixel measurements at once: inset, border, corner radius, badge
        // top, badge size, badge radius and icon width and height. Fullscreen uses (4, 8, 6, 12,
        // 44, 11, 27, 24) and the inline preview uses (3, 6, 5, 8, 32, 9, 20, 18).
        var (inset, border, radius, top, box, boxRadius, iconWidth, iconHeight) = fullscreen
            ? (4, 8, 6, 12, 44, 11, 27, 24)
            : (3, 6, 5, 8, 32, 9, 20, 18);
        return $"<div style=\"position:absolute; inset:{inset}px; z-index:3; pointer-events:none; border:{border}px solid rgba(185,185,195,0.85); border-radius:{radius}px;\"></div>"
            + $"<div style=\"position:absolute; top:{top}px; left:50%; transform:translateX(-50%); z-index:4; pointer-events:none; width:{box}px; height:{box}px; border-radius:{boxRadius}px; border:1.5px solid rgba(127,86,217,0.9); background:rgba(12,10,29,0.8); display:flex; align-items:center; justify-content:center;\">"
            + $"<svg width=\"{iconWidth}\" height=\"{iconHeight}\" viewBox=\"0 0 519.71 467.72\" fill=\"rgba(255,255,255,0.95)\"><path d=\"{TemplateIconPath}\"></path></svg></div>";
    }

    /// <summary>
    /// Only flips the flag and logs. The EventCallback created with this component as receiver
    /// re-renders the tab afterwards, and OnAfterRenderAsync then sees the changed signal and
    /// retargets the camera.
    /// </summary>
    private void OpenPreviewFullscreen()
    {
        _showPreviewFs = true;
        Telemetry.Log("screen_design_preview_fullscreen_opened",
            ("tab", "capture"));
    }
    private void ClosePreviewFullscreen() { _showPreviewFs = false; Telemetry.Log("screen_design_preview_fullscreen_closed", ("tab", "capture")); }


    /// <summary>
    /// Maps a 0–8 cell to absolute CSS, with row = index / 3 and column = index % 3, offsetting
    /// 3.7% from the top or bottom and 2.08% from the left or right. Centre rows and columns use
    /// 50% plus a -50% translate. Example: 5 gives "position: absolute; top: 50%; right: 2.08%;
    /// transform: translateY(-50%);". A negative index hides the element.
    /// </summary>
    private string GetElementPositionStyle(int index)
    {
        if (index < 0) return "display: none;";
        int row = index / 3; // 0=top, 1=middle, 2=bottom
        int col = index % 3; // 0=left, 1=center, 2=right
        string top = row switch { 0 => "top: 3.7%;", 2 => "bottom: 3.7%;", _ => "top: 50%;" };
        string left = col switch { 0 => "left: 2.08%;", 2 => "right: 2.08%;", _ => "left: 50%;" };
        var transforms = new System.Collections.Generic.List<string>();
        if (row == 1) transforms.Add("translateY(-50%)");
        if (col == 1) transforms.Add("translateX(-50%)");
        var transform = transforms.Count > 0 ? $" transform: {string.Join(" ", transforms)};" : "";
        return $"position: absolute; {top} {left}{transform}";
    }
    /// <summary>
    /// A negative index is treated as the centre cell (1,1). The cell chooses both the box position
    /// and the flex alignment of its content. The tinted background and border are kept only until
    /// the camera is live.
    /// </summary>
    private string GetLivePreviewStyle(int index, bool fullscreenView = false)
    {
        string chrome = (_camLive ? "" : "background: rgba(127,86,217,0.12); border: 1px solid rgba(127,86,217,0.4); ")
            + "display: flex; flex-direction: column; align-items: center; justify-content: center;";

        // In fullscreen/Large the preview covers the whole camera area, so the position only
        // picks the content's alignment within it.
        int rowF = index >= 0 ? index / 3 : 1, colF = index >= 0 ? index % 3 : 1;
        string alignItemsF = colF switch { 0 => "flex-start", 2 => "flex-end", _ => "center" };
        string justifyContentF = rowF switch { 0 => "flex-start", 2 => "flex-end", _ => "center" };
        string alignF = $" align-items: {alignItemsF}; justify-content: {justifyContentF};";
        // For fullscreen or Large, the box fills the stage and only the alignment varies. Example:
        // index 2 gives "position: absolute; inset: 0; …" followed by "align-items: flex-end;
        // justify-content: flex-start;".
        if (ViewModel.PvFullscreen || ViewModel.PvSize == "Large")
            return $"position: absolute; inset: 0; {chrome}{alignF}";

        int row = rowF;
        int col = colF;
        var transforms = new System.Collections.Generic.List<string>();
        if (row == 1) transforms.Add("translateY(-50%)");
        if (col == 1) transforms.Add("translateX(-50%)");
        var transform = transforms.Count > 0 ? $" transform: {string.Join(" ", transforms)};" : "";
        string top = row switch { 0 => "top: 3.7%;", 2 => "bottom: 3.7%;", _ => "top: 50%;" };
        string left = col switch { 0 => "left: 2.08%;", 2 => "right: 2.08%;", _ => "left: 50%;" };

        return $"position: absolute; {top} {left}{transform} border-radius: 6px; {chrome}{alignF}";
    }


    /// <summary>
    /// Kamera alanı genişliğine (cqw) göre, --preview-cqw-scale ile ölçeklenen CSS uzunluğu.
    /// </summary>
    private static string CQ(double v) => $"calc({v.ToString(CultureInfo.InvariantCulture)} * var(--preview-cqw-scale, 1) * 1cqw)";

    /// <summary>
    /// "Kameraya bak" kenar feneri önizlemesindeki yön (kamera konumu dizini: 1=üst, 3=sol, 5=sağ, 7=alt).
    /// </summary>
    private string CamPosCss => ViewModel.CameraPositionIndex switch { 7 => "down", 3 => "left", 5 => "right", _ => "up" };

    /// <summary>
    /// Canlı önizleme üzerinde kameranın bulunduğu kenara oturan kenar feneri: renkli ışın şeridi,
    /// beyaz lens, chevron ve 'kameraya bak' metni. Kamera konumu kapalıysa kart hiç çizilmez.
    /// </summary>
    private RenderFragment CamPromptPreview => __builder =>
    {
        // A negative CameraPositionIndex means the camera position is off, so nothing is emitted.
        if (ViewModel.CameraPositionIndex < 0) return;
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "pv-campos dir-" + CamPosCss);
        // The accent comes from PreviewPrimaryColor1, not PreviewPrimaryColor as used by the
        // countdown digit, so the beam's color-mix works on a solid colour.
        __builder.AddAttribute(2, "style", "--pv-campos-accent:" + ViewModel.PreviewPrimaryColor1 + ";");
        __builder.AddAttribute(3, "aria-hidden", "true");
        __builder.AddMarkupContent(4, "<span class=\"pv-campos-beam\"></span><span class=\"pv-campos-lens\"></span>\r\n                ");
        __builder.AddMarkupContent(5, "<div class=\"pv-campos-chev\"><svg viewBox=\"0 0 100 60\"><polyline points=\"18,48 50,16 82,48\"></polyline></svg></div>\r\n                ");
        __builder.OpenElement(6, "div");
        __builder.AddAttribute(7, "class", "pv-campos-text");
        __builder.AddContent(8, PreviewText.Get("ShootingScreenLookAtCamera"));
        __builder.CloseElement();
        __builder.CloseElement();
    };

    protected override void OnInitialized()
    {
        // Settings are loaded and the JS runtime is handed to the view model before the first
        // render. Both are needed before OnAfterRenderAsync calls StartCameraPreviewAsync.
        ViewModel.LoadSettings();
        ViewModel.SetJSRuntime(JS);
        // Every subscription made here is removed in Dispose. A handler added without a matching
        // removal would keep this component reachable from the longer-lived services.
        ViewModel.FirstFrameReceived += OnFirstCameraFrame;
        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
        // Preview texts come from the resolver; re-render when they change.
        PreviewText.Changed += OnPreviewTextChanged;
        // CaptureTemplateFramePreview toggles the template frame overlay in the preview;
        // re-render when it changes.
        SettingsService.AnyValueChanged += OnTemplatePreviewSettingChanged;
    }

    /// <summary>
    /// Read on each render rather than cached, because AnyValueChanged only asks for a re-render
    /// and passes no value to store.
    /// </summary>
    private bool TemplatePreviewOn => SettingsService.GetValue<bool>("CaptureTemplateFramePreview");

    private void OnTemplatePreviewSettingChanged(object? sender, GalriVio.Client.SettingsLibrary.Models.SettingValueChangedEventArgs e)
    {
        // AnyValueChanged fires for every setting, so all other keys are ignored to avoid
        // re-rendering the whole tab on unrelated changes.
        if (e.Key != "CaptureTemplateFramePreview") return;
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The early return makes the handler idempotent, so later frame events cause no re-render.
    /// InvokeAsync runs StateHasChanged on the component's dispatcher, so the event may be raised
    /// from any thread.
    /// </summary>
    private void OnFirstCameraFrame()
    {
        if (_camLive) return;
        _camLive = true;
        _ = InvokeAsync(StateHasChanged);
    }

    private async void OnPreviewTextChanged() => await InvokeAsync(StateHasChanged);

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_showPreviewFs && !_prevShowPreviewFs) { _prevShowPreviewFs = true; }
        else if (!_showPreviewFs) { _prevShowPreviewFs = false; }

        // After every render with a video background, the JS function playVideosInSelector is
        // called with the selector for autoplay videos. That includes video elements newly
        // rendered in the fullscreen overlay.
        if (ViewModel.IsBackgroundVideo)
            await JS.InvokeVoidAsync("playVideosInSelector", "video[autoplay]");

        // Start the camera-preview pipeline once, on the first render that
        // actually needs it (Capture preview visible). Later renders only
        // re-point the poller when the preview was remounted — never duplicate
        // the frame stream. Guarded by a cancellation token so a disposal
        // while StartCameraPreviewAsync is still awaiting can't leave an
        // unowned camera stream behind.
        var signal = $"{ViewModel.CapturePreviewVisible}|{ViewModel.PvFillMode}|{ViewModel.PvSize}|{_showPreviewFs}";
        var remounted = _lastCamSignal is null || _lastCamSignal != signal;
        if (ViewModel.CapturePreviewVisible)
        {
            // _camStarted is set only after the await completes, so Dispose takes the
            // StopCameraPreview path only for a start that finished.
            if (!_camStarted)
            {
                await ViewModel.StartCameraPreviewAsync(_startCts.Token);
                _camStarted = true;
            }
            // When Dispose ran during the await, the method returns before retargeting and before
            // recording the signal, so no poller is pointed at the removed element.
            if (_startCts.IsCancellationRequested)
            {
                // Disposed while we were still starting: make sure the VM's
                // resources are released here, before returning.
                ViewModel.CleanupOwnedResources();
                return;
            }
            // The first render that shows the preview always counts as remounted, because the
            // signal is null or differs. Retargeting runs after any start, so the poller is
            // attached to the element that now exists.
            if (remounted)
                await RetargetCameraAsync(CamElementId(_showPreviewFs));
        }
        // The signal is recorded even while the preview is hidden. Making CapturePreviewVisible
        // true later changes the signal's first part and forces a retarget.
        _lastCamSignal = signal;
    }

    /// <summary>
    /// Fullscreen preview uses a different camera element id — re-point the
    /// poller at it instead of restarting the whole preview.
    /// </summary>
    private string CamElementId(bool fullscreen)
    {
        // The img ids are used when the preview does not draw to a canvas, and the canvas ids
        // otherwise. Each must equal the id AddLivePreview emitted for the same mode.
        if (!ViewModel.UseCanvasPreview)
            return fullscreen ? "capture-cam-fs-img" : "capture-cam-img";
        return fullscreen ? "capture-cam-fs-canvas" : "capture-cam-canvas";
    }

    private async Task RetargetCameraAsync(string elementId)
    {
        try
        {
            // With an MJPEG stream and a non-empty URL, the poller is started against that URL.
            // Otherwise it is only initialised on the element. In both cases the saved brightness
            // is reapplied afterwards.
            if (ViewModel.UseMjpegStream && !string.IsNullOrEmpty(ViewModel.MjpegStreamUrl))
                await JS.InvokeVoidAsync("CameraPoller.start", ViewModel.MjpegStreamUrl, elementId, ViewModel.UseCanvasPreview);
            else
                await JS.InvokeVoidAsync("CameraPoller.init", elementId, ViewModel.UseCanvasPreview);
            await ViewModel.ApplySavedBrightnessAsync();
        }
        catch { /* preview canvas may not exist yet on first render */ }
    }

    /// <summary>
    /// Any view-model property change re-renders the whole tab. That includes changes raised by the
    /// slider and picker handlers, after which the EventCallback also re-renders.
    /// </summary>
    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e)
    {
        await InvokeAsync(StateHasChanged);
    }

    private async void OnCultureChanged()
    {
        await InvokeAsync(StateHasChanged);
    }

    private void HandleBgOpacityChange(ChangeEventArgs e)
    {
        // Values that cannot be parsed fall back to fixed defaults: 20 for background opacity, 100
        // for live preview opacity, 60 for flash thickness and 100 for colour. The range inputs
        // themselves send 0–100.
        ViewModel.BgOpacity = int.TryParse(e.Value?.ToString(), out var val) ? val : 20;
    }

    private void HandleLivePreviewOpacityChange(ChangeEventArgs e)
    {
        ViewModel.LivePreviewOpacity = int.TryParse(e.Value?.ToString(), out var val) ? val : 100;
    }

    private void HandleFlashThicknessChange(ChangeEventArgs e)
    {
        ViewModel.FlashThickness = int.TryParse(e.Value?.ToString(), out var val) ? val : 60;
    }

    private void HandleFlashColorChange(ChangeEventArgs e)
    {
        ViewModel.FlashColorTemp = int.TryParse(e.Value?.ToString(), out var val) ? val : 100;
    }

    private async Task ScrollToSection(string sectionId)
    {
        // The hover is cleared before the scroll, so the dashed outline is not drawn again on the
        // next render.
        _hoverElement = null;  // clear before scroll to prevent hover from restoring
        Telemetry.Log("screen_design_preview_hotspot_clicked",
            ("tab", "capture"), ("section", sectionId));
        // Serialising sectionId to JSON turns it into a quoted JavaScript string literal for
        // document.getElementById. The optional chaining makes a missing section id do nothing
        // instead of throwing in the page.
        await JS.InvokeVoidAsync("eval", $"document.getElementById({JsonSerializer.Serialize(sectionId)})?.scrollIntoView({{behavior:'smooth',block:'center'}})");
    }

    private string? _hoverElement;

    private void SetHover(string id) => _hoverElement = id;
    private void ClearHover() => _hoverElement = null;

    /// <summary>
    /// Only the element whose hover id matches _hoverElement gets the dashed outline. The
    /// EventCallback re-render after mouse-enter or mouse-leave updates it.
    /// </summary>
    private string HoverOutline(string id) =>
        _hoverElement == id
            ? "outline: 2px dashed rgba(127,86,217,0.6); outline-offset: 3px; border-radius: 4px;"
            : "";

    /// <summary>
    /// The order matters. Cancelling first lets a pending start detect disposal. A started preview
    /// is stopped and its JS poller stopped without awaiting, because Dispose is synchronous, while
    /// a never-started one only has its resources released. The view model is disposed last, after
    /// all handlers are detached.
    /// </summary>
    public void Dispose()
    {
        try { _startCts.Cancel(); } catch { }
        try { _ = JS.InvokeVoidAsync("pauseAllAutoplayVideos"); } catch { }
        ViewModel.FirstFrameReceived -= OnFirstCameraFrame;
        if (_camStarted)
        {
            ViewModel.StopCameraPreview();
            // Dispose can't await JS, so stopping the poller stays
            // fire-and-forget (best effort).
            try { _ = JS.InvokeVoidAsync("CameraPoller.stop"); } catch { }
        }
        else
        {
            // The preview was never started; release whatever the
            // view model already holds.
            ViewModel.CleanupOwnedResources();
        }
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
        PreviewText.Changed -= OnPreviewTextChanged;
        SettingsService.AnyValueChanged -= OnTemplatePreviewSettingChanged;
        ViewModel.Dispose();
    }
}
