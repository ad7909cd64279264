/*
 * Renders the Welcome tab of the screen settings: a live mock-up of the welcome screen at the top,
 * followed by setting sections whose controls write to ScreenSettingsWelcomeViewModel, which holds
 * the values and raises PropertyChanged. RenderPreviewStage builds the mock-up from view-model
 * state, sized in container-query units through CQ and CQL, and builds it a second time inside a
 * modal overlay while full-screen preview is open. Clicking a mock-up element scrolls to its
 * section, and hovering over it draws an outline. One camera feed is started after the first
 * render that shows it, and OnAfterRenderAsync points it through the JavaScript CameraPoller at a
 * canvas or img element whose id depends on canvas mode and full-screen state. OnInitialized loads
 * settings and subscribes to events that trigger a re-render, and Dispose cancels a pending start,
 * stops or cleans up the camera, unsubscribes and disposes the view model.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.ComponentModel;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.ViewModels.ScreenSettings;
using GalriVio.Client.SettingsLibrary.Interfaces;
using Microsoft.Maui;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers;
using GalriVio.Client.SettingsLibrary.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Pages.ScreenSettings
{
    public class ScreenSettingsWelcomeTab : ComponentBase, IDisposable
    {
        /// <summary>
        /// Services are injected by the Blazor container before OnInitialized runs, so the
        /// null-forgiving initialisers only silence the compiler and are never observed.
        /// </summary>
        [Inject] private IAppTelemetry Telemetry { get; set; } = null!;
        [Inject] private ScreenPreviewTextResolver PreviewText { get; set; } = null!;
        [Inject] private ISettingsService SettingsService { get; set; } = null!;
        [Inject] private IJSRuntime JS { get; set; } = null!;
        [Inject] private SettingsL10n L10n { get; set; } = null!;
        /// <summary>
        /// The view model holds every setting shown on this tab, and Dispose disposes it, so this
        /// component treats the injected instance as its own.
        /// </summary>
        [Inject] private ScreenSettingsWelcomeViewModel ViewModel { get; set; } = null!;

        /// <summary>
        /// True while the full-screen overlay is shown. It also picks which camera element id the
        /// feed targets and is part of the change signal in OnAfterRenderAsync, so toggling it
        /// re-targets the feed.
        /// </summary>
        private bool _showPreviewFs = false;

        // ---- Live camera preview state (Welcome = single feed) ----
        private readonly CancellationTokenSource _startCts = new();
        /// <summary>
        /// Starts false and flips to true once, on the first camera frame. Until then the camera
        /// slot shows a placeholder icon and fill-mode caption instead of only the feed.
        /// </summary>
        private bool _camLive;
        /// <summary>
        /// Set after StartCameraPreviewAsync returns, so the preview is started at most once per
        /// component. Dispose uses it to choose between stopping the preview and only cleaning up
        /// owned resources.
        /// </summary>
        private bool _camStarted;
        /// <summary>
        /// Snapshot of visibility, fill mode and full-screen state from the previous render.
        /// Starting as null guarantees the first visible render re-targets the feed.
        /// </summary>
        private string? _lastCamSignal;
        /// <summary>
        /// Brightness already sent to the camera. int.MinValue is outside the knob's -50..50 range,
        /// so it can never match a real value by chance.
        /// </summary>
        private int _lastBrightness = int.MinValue;
        /// <summary>
        /// Id of the mock-up element under the pointer, or null. HoverOutline compares against it
        /// and ScrollToSection clears it.
        /// </summary>
        private string? _hoverElement;
        /// <summary>
        /// Static readonly, so the device idiom is read once per process rather than on every
        /// render.
        /// </summary>
        private static readonly bool _isMobile = Microsoft.Maui.Devices.DeviceInfo.Idiom == Microsoft.Maui.Devices.DeviceIdiom.Phone;

        /// <summary>
        /// Read from the current display on every call, so rotating the device is picked up on the
        /// next render.
        /// </summary>
        private static bool ScreenIsPortrait
        {
            get
            {
                var d = Microsoft.Maui.Devices.DeviceDisplay.Current.MainDisplayInfo;
                // A square display (Height equal to Width) counts as portrait here.
                return d.Height >= d.Width;
            }
        }

        /// <summary>
        /// Builds a CSS length scaled to the preview container's width, e.g. CQ(8.6) gives
        /// "calc(8.6 * var(--preview-cqw-scale, 1) * 1cqw)". The invariant culture keeps the
        /// decimal point a dot even under cultures that write 8,6.
        /// </summary>
        private static string CQ(double v) => "calc(" + v.ToString(CultureInfo.InvariantCulture) + " * var(--preview-cqw-scale, 1) * 1cqw)";
        /// <summary>
        /// Same as CQ but scaled by --preview-cqw-scale-lg, which the gallery width and label sizes
        /// use. Both variables fall back to 1 when unset.
        /// </summary>
        private static string CQL(double v) => "calc(" + v.ToString(CultureInfo.InvariantCulture) + " * var(--preview-cqw-scale-lg, 1) * 1cqw)";
        /// <summary>
        /// These option lists are expression-bodied properties, so every render rebuilds them from
        /// L10n and the labels follow a culture change. The second argument is the stored value the
        /// view model receives.
        /// </summary>
        private IReadOnlyList<OptionPickerComponent.OptionItem> _sizeOpts => new[]
        {
            new OptionPickerComponent.OptionItem(L10n["Large"], "Large"),
            new OptionPickerComponent.OptionItem(L10n["Medium"], "Medium"),
            new OptionPickerComponent.OptionItem(L10n["Small"], "Small"),
        };
        private IReadOnlyList<OptionPickerComponent.OptionItem> _alignOpts => new[]
        {
            new OptionPickerComponent.OptionItem(L10n["AlignLeft"], "Left"),
            new OptionPickerComponent.OptionItem(L10n["AlignCenter"], "Center"),
            new OptionPickerComponent.OptionItem(L10n["AlignRight"], "Right"),
        };
        /// <summary>
        /// The stored value "Fullscreen" differs in case from the "FullScreen" localisation key.
        /// BuildRenderTree compares CamFillMode against "Fullscreen" and "Fit", so these values
        /// must stay as written.
        /// </summary>
        private IReadOnlyList<OptionPickerComponent.OptionItem> _camFillOpts => new[]
        {
            new OptionPickerComponent.OptionItem(L10n["Cover"], "Cover"),
            new OptionPickerComponent.OptionItem(L10n["FullScreen"], "Fullscreen"),
            new OptionPickerComponent.OptionItem(L10n["Fit"], "Fit"),
        };
        private IReadOnlyList<OptionPickerComponent.OptionItem> _camExposureOpts => new[]
        {
            new OptionPickerComponent.OptionItem(L10n["Brighter"], "Brighter"),
            new OptionPickerComponent.OptionItem(L10n["Default"], "Default"),
            new OptionPickerComponent.OptionItem(L10n["Darker"], "Darker"),
        };
        private IReadOnlyList<OptionPickerComponent.OptionItem> _sbShapeOpts => new[]
        {
            new OptionPickerComponent.OptionItem(L10n["Circle"], "Circle"),
            new OptionPickerComponent.OptionItem(L10n["Square"], "Square"),
        };
        private IReadOnlyList<OptionPickerComponent.OptionItem> _sbStyleOpts => new[]
        {
            new OptionPickerComponent.OptionItem(L10n["Outline"], "Outline"),
            new OptionPickerComponent.OptionItem(L10n["Fill"], "Fill"),
            new OptionPickerComponent.OptionItem(L10n["IconOnly"], "IconOnly"),
        };
        /// <summary>
        /// Only two sizes are offered here. The gallery width in RenderPreviewStage treats anything
        /// other than "Large" as the smaller width.
        /// </summary>
        private IReadOnlyList<OptionPickerComponent.OptionItem> _galSizeOpts => new[]
        {
            new OptionPickerComponent.OptionItem(L10n["Large"], "Large"),
            new OptionPickerComponent.OptionItem(L10n["Medium"], "Medium"),
        };
        /// <summary>
        /// Static because the labels are literal percentages that need no localisation. The values
        /// are the strings the dashboard opacity setting compares against.
        /// </summary>
        private static readonly IReadOnlyList<OptionPickerComponent.OptionItem> _opacityOpts = new[]
        {
            new OptionPickerComponent.OptionItem("100%", "100"),
            new OptionPickerComponent.OptionItem("50%", "50"),
            new OptionPickerComponent.OptionItem("25%", "25"),
        };

        /// <summary>
        /// Opens the overlay by setting the flag. The Blazor event callback re-renders afterwards,
        /// and the next OnAfterRenderAsync sees a new signal and moves the feed to the overlay's
        /// element.
        /// </summary>
        private void OpenPreviewFullscreen()
        {
            _ = GC.GetTotalMemory(false) / 1024 / 1024;
            _ = System.Environment.WorkingSet / 1024 / 1024;
            // The overlay's stage renders on the next pass because BuildRenderTree checks this
            // flag at its end.
            _showPreviewFs = true;
            _ = GC.GetTotalMemory(false) / 1024 / 1024;
            Telemetry.Log("screen_design_preview_fullscreen_opened", ("tab", "welcome"));
        }

        /// <summary>
        /// Closing changes the camera signal again, so the feed is re-targeted back to the inline
        /// preview element after the re-render.
        /// </summary>
        private void ClosePreviewFullscreen()
        {
            _showPreviewFs = false;
            Telemetry.Log("screen_design_preview_fullscreen_closed", ("tab", "welcome"));
        }

        /// <summary>
        /// True only when both the call-to-action grid and the session-buttons grid report index 4,
        /// the case the property name calls centre. The stage then stacks the two in one wrapper
        /// instead of positioning each on its own.
        /// </summary>
        private bool BothAtCenter => ViewModel.CtaPos.ActiveIndex == 4 && ViewModel.SessionBtnsPos.ActiveIndex == 4;

        /// <summary>
        /// Passes the two fixed percentage strings used throughout this tab, with the final flag
        /// always false. Only the camera box computes that flag from device state.
        /// </summary>
        private string GetElementPositionStyle(int index)
        {
            return ScreenLayoutHelper.GetElementPositionStyle(index, "2.08%", "3.7%", false);
        }

        // Returns position style for the camera preview element.
        private string GetCameraPreviewStyle(int index, bool fullscreenView = false)
        {
            // Color overlay
            string bg = ViewModel.CamBrighter ? "0.25" : ViewModel.CamDarker ? "0.07" : "0.15";
            // The overlay alpha pair follows the exposure choice: Brighter gives 0.25/0.65, Darker
            // 0.07/0.20, and anything else 0.15/0.45. Brighter wins if both flags are set.
            string border = ViewModel.CamBrighter ? "0.65" : ViewModel.CamDarker ? "0.20" : "0.45";
            string overlayStyle = $"background: rgba(124,58,237,{bg}); border: 1px solid rgba(124,58,237,{border}); " +
                                  $"display: flex; flex-direction: column; align-items: center; justify-content: center;";


            // Fullscreen and Fit ignore the position index and fill the stage, edge to edge or
            // inset by 4%. Fullscreen is checked first, so it wins if both flags are set.
            if (ViewModel.CamFullscreen)
                return $"position: absolute; inset: 0; {overlayStyle}";
            if (ViewModel.CamFit)
                return $"position: absolute; inset: 4%; border-radius: 4px; {overlayStyle}";


            // For Cover the box goes through the shared position helper. The last argument is true
            // only on a phone held portrait while the camera is landscape.
            string posStyle = ScreenLayoutHelper.GetElementPositionStyle(index, "2.08%", "3.7%",
                _isMobile && ScreenIsPortrait && !ViewModel.CamIsPortrait);

            // The height is fixed at a third of the stage, and the width follows from the aspect
            // ratio: 9/16 when the camera is portrait, 16/9 otherwise.
            string sizeStyle = ViewModel.CamIsPortrait
                ? "height: 33.333%; aspect-ratio: 9/16; width: auto;"
                : "height: 33.333%; aspect-ratio: 16/9; width: auto;";

            return $"{posStyle} {sizeStyle} border-radius: 6px; {overlayStyle}";
        }

        /// <summary>
        /// Font size comes from CtaSize: Large gives CQ(8.6), Medium CQ(6.0), and any other value,
        /// including null, falls back to the small CQ(4.5).
        /// </summary>
        private string GetCtaStyle(bool fullscreenView = false)
        {
            string fontSize = ViewModel.CtaSize switch
            {
                "Large" => CQ(8.6),
                "Medium" => CQ(6.0),
                _ => CQ(4.5)
            };
            // Lower-cased because the stored values are "Left", "Center" and "Right" while CSS
            // expects lower case. A null value falls back to "center".
            string align = ViewModel.CtaAlign?.ToLower() ?? "center";

            // A gradient is clipped to the text; a solid colour is applied directly.
            string color = ViewModel.PreviewPrimaryColor;
            // max-content width lets the text set the box size, and the 92cqw cap keeps long text
            // inside the stage.
            string baseStyle = $"font-weight: 800; letter-spacing: -0.02em; font-size: {fontSize}; text-align: {align}; " +
                               $"width: max-content; max-width: 92cqw;";

            // Only a value that starts with a linear or radial gradient is clipped to the text.
            // Anything else, such as "#fff", is used as a plain colour.
            if (color.StartsWith("linear-gradient") || color.StartsWith("radial-gradient"))
                return baseStyle + $" background: {color}; -webkit-background-clip: text; -webkit-text-fill-color: transparent;";
            else
                return baseStyle + $" color: {color};";
        }

        // ---- Rendering ----

        private const string BlankGifSrc = "data:image/gif;base64,R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7";
        /// <summary>
        /// SVG child markup shared by the camera placeholder and the photo session button. The svg
        /// wrapper with stroke settings is built around it at each use.
        /// </summary>
        private const string CameraIconPaths = "<path d=\"M23 19a2 2 0 01-2 2H3a2 2 0 01-2-2V8a2 2 0 012-2h4l2-3h6l2 3h4a2 2 0 012 2z\"></path><circle cx=\"12\" cy=\"13\" r=\"4\"></circle>";
        private const string GifFrameIconPath = "<rect x=\"2\" y=\"4\" width=\"20\" height=\"16\" rx=\"2\"></rect>";
        private const string VideoIconPaths = "<polygon points=\"23 7 16 12 23 17 23 7\"></polygon><rect x=\"1\" y=\"5\" width=\"15\" height=\"14\" rx=\"2\"></rect>";
        private const string BoomerangIconPath = "<path d=\"M18.178 8c5.096 0 5.096 8 0 8-5.095 0-7.133-8-12.739-8-4.585 0-4.585 8 0 8 5.606 0 7.644-8 12.74-8z\"></path>";
        /// <summary>
        /// Complete svg for the dashboard lock. Its size is 50% of the circular badge drawn around
        /// it.
        /// </summary>
        private const string LockIconSvg = "<svg viewBox=\"0 0 24 24\" width=\"50%\" height=\"50%\" fill=\"none\" stroke=\"rgba(255,255,255,0.9)\" stroke-width=\"2.5\" stroke-linecap=\"round\"><rect x=\"3\" y=\"11\" width=\"18\" height=\"11\" rx=\"2\" ry=\"2\"></rect><path d=\"M7 11V7a5 5 0 0110 0v4\"></path></svg>";
        private const string ResetIconSvg = "<svg width=\"13\" height=\"13\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><polyline points=\"1 4 1 10 7 10\"></polyline><path d=\"M3.51 15a9 9 0 1 0 2.13-9.36L1 10\"></path></svg>";
        private const string FullscreenIconSvg = "<svg width=\"13\" height=\"13\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><polyline points=\"15 3 21 3 21 9\"></polyline><polyline points=\"9 21 3 21 3 15\"></polyline><line x1=\"21\" y1=\"3\" x2=\"14\" y2=\"10\"></line><line x1=\"3\" y1=\"21\" x2=\"10\" y2=\"14\"></line></svg>";
        private const string CloseIconSvg = "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>";
        private const string TextInputIconMarkup = "<span class=\"input-icon\"><svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M4 12h8\"></path><path d=\"M4 18V6\"></path><path d=\"M12 18V6\"></path><path d=\"M17 12l3-2v8\"></path></svg></span>";

        /// <summary>
        /// Rebuilds the whole tab each render. The preview section comes first, then each settings
        /// section in its own region, and the full-screen overlay last.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The dashboard lock position and opacity are read from the settings service on each
            // render rather than from the view model. A missing position falls back to index 7 and
            // a missing opacity to "100".
            int dashPos = SettingsService.GetValue<int?>("WelcomeDashPos") ?? 7;
            string dashOpacity = SettingsService.GetValue<string>("WelcomeDashOpacity") ?? "100";
            // Maps the stored percent to a CSS alpha: "50" gives 0.5, "25" gives 0.25, and any
            // other value gives 1. The value "0" is handled separately in RenderPreviewStage,
            // which then hides the lock.
            string dashAlpha = dashOpacity == "50" ? "0.5" : dashOpacity == "25" ? "0.25" : "1";

            // Screen preview
            builder.OpenElement(0, "div");
            // preview-sticky is a CSS class on this first section only.
            builder.AddAttribute(1, "class", "settings-section preview-sticky");
            // The label helper opens its own region at sequence 2, so its internal numbering
            // cannot clash with the sequence numbers used here.
            RenderSectionLabel(builder, 2, "ScreenPreview", "ScreenPreviewDesc");
            // Outer structure: settings-cards, then capture-preview holding the sized stage, then
            // the actions row with reset and full-screen controls.
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "settings-cards");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "capture-preview");
            builder.OpenElement(7, "div");
            // container-type inline-size makes this box the container that every cqw unit in the
            // stage resolves against. PreviewContainerStyle, appended last, comes from the view
            // model.
            builder.AddAttribute(8, "style", "position:relative;width:100%;height:100%;overflow:hidden;container-type:inline-size;" + ViewModel.PreviewContainerStyle);
            // Inline, non-full-screen stage: its elements get hotspots and hover outlines.
            RenderPreviewStage(builder, 9, false, dashPos, dashOpacity, dashAlpha);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "preview-actions");
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "preview-reset-link");
            // Reset only opens the view model's confirmation modal; this component resets nothing
            // itself.
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.OpenResetModalAsync()));
            builder.AddMarkupContent(15, ResetIconSvg);
            builder.AddContent(16, L10n["ResetToDefaults"]);
            builder.CloseElement();
            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "class", "preview-fullscreen-btn");
            // Opening full screen is the only place _showPreviewFs becomes true.
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenPreviewFullscreen));
            builder.AddMarkupContent(20, FullscreenIconSvg);
            builder.AddContent(21, L10n["FullScreen"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Live camera preview
            RenderSettingsSection(builder, 30, "sect-camera", "LiveCameraPreview", "LiveCameraPreviewDesc", cards =>
            {
                // Fullscreen and Fit fill the whole stage, so a locked grid with an on/off toggle
                // bound to CamFsEnabled replaces the normal position choice. Cover uses the
                // regular nine-cell style grid.
                cards.OpenElement(0, "div");
                cards.AddAttribute(1, "class", "pos-row");
                // Sequence numbers 2–5 and 6 belong to different branches, so Blazor never matches
                // the locked grid's frames against the normal grid's.
                if (ViewModel.CamFillMode is "Fullscreen" or "Fit")
                {
                    cards.OpenComponent<PositionGridComponent>(2);
                    cards.AddComponentParameter(3, "Locked", true);
                    cards.AddComponentParameter(4, "LockedOn", ViewModel.CamFsEnabled);
                    cards.AddComponentParameter(5, "LockedOnChanged", EventCallback.Factory.Create<bool>(this, v => ViewModel.SetCamFsEnabled(v)));
                    cards.CloseComponent();
                }
                else
                {
                    RenderPositionGrid(cards, 6, ViewModel.CameraPos.ActiveIndex, i => ViewModel.SetCameraPos(i));
                }
                RenderOptionPicker(cards, 7, ViewModel.CamFillMode, v => ViewModel.SetCamFillMode(v), _camFillOpts);
                cards.OpenElement(8, "div");
                cards.AddAttribute(9, "class", "pos-options");
                cards.AddAttribute(10, "style", "display:flex; flex-direction:column; align-items:center; justify-content:center; gap:6px; padding:8px 10px;");
                // Brightness knob limited to -50..50 in steps of 1. A change goes to
                // SetCamBrightness, and OnAfterRenderAsync then pushes it to the camera.
                cards.OpenComponent<RotaryKnobComponent>(11);
                cards.AddComponentParameter(12, "Value", ViewModel.CamBrightness);
                cards.AddComponentParameter(13, "Min", -50);
                cards.AddComponentParameter(14, "Max", 50);
                cards.AddComponentParameter(15, "Step", 1);
                cards.AddComponentParameter(16, "SizePx", 72);
                cards.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<int>(this, v => ViewModel.SetCamBrightness(v)));
                cards.CloseComponent();
                cards.OpenElement(18, "span");
                cards.AddAttribute(19, "class", "pos-opt-label");
                cards.AddAttribute(20, "style", "text-align:center;");
                cards.AddContent(21, L10n["Brightness"]);
                cards.CloseElement();
                cards.CloseElement();
                cards.CloseElement();
            });

            // Live preview opacity
            RenderSettingsSection(builder, 31, null, "LivePreviewOpacity", "LivePreviewOpacityDesc", cards =>
                RenderSlider(cards, 0, ViewModel.CamPreviewVisible, ViewModel.LivePreviewOpacity, HandleLivePreviewOpacityChange));

            // Call to action
            RenderSettingsSection(builder, 32, "sect-cta", "CallToAction", "CallToActionDesc", cards =>
            {
                cards.OpenElement(0, "div");
                cards.AddAttribute(1, "class", "pos-row");
                // Each grid and picker gets its own sequence inside this fragment, and each helper
                // opens a region, so the sequence numbers restart at 0 inside the helper.
                RenderPositionGrid(cards, 2, ViewModel.CtaPos.ActiveIndex, i => ViewModel.SetCtaPos(i));
                RenderOptionPicker(cards, 3, ViewModel.CtaSize, v => ViewModel.SetCtaSize(v), _sizeOpts);
                RenderOptionPicker(cards, 4, ViewModel.CtaAlign, v => ViewModel.SetCtaAlign(v), _alignOpts);
                cards.CloseElement();
            });

            // Custom text
            RenderSettingsSection(builder, 33, null, "CustomText", "CustomTextDesc", cards =>
            {
                // Free text bound by hand: the value comes from CustomTextValue and is written
                // back on change.
                cards.OpenElement(0, "div");
                cards.AddAttribute(1, "class", "input-with-icon");
                cards.AddMarkupContent(2, TextInputIconMarkup);
                cards.OpenElement(3, "input");
                cards.AddAttribute(4, "type", "text");
                cards.AddAttribute(5, "class", "form-input");
                cards.AddAttribute(6, "value", ViewModel.CustomTextValue);
                // The HTML change event fires when the input is committed, not on every keystroke.
                // A null value is stored as an empty string.
                cards.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ViewModel.CustomTextValue = e.Value?.ToString() ?? string.Empty));
                cards.AddAttribute(8, "placeholder", "Touch to Start");
                cards.CloseElement();
                cards.CloseElement();
            });

            // Session buttons
            RenderSettingsSection(builder, 34, "sect-session-btns", "SessionButtons", "SessionButtonsDesc", cards =>
            {
                cards.OpenElement(0, "div");
                cards.AddAttribute(1, "class", "pos-row");
                RenderPositionGrid(cards, 2, ViewModel.SessionBtnsPos.ActiveIndex, i => ViewModel.SetSessionBtnsPos(i));
                // Passing both the current flag and a setter turns on the picker's header toggle
                // for showing labels under the session buttons.
                RenderOptionPicker(cards, 3, ViewModel.SbShape, v => ViewModel.SetSbShape(v), _sbShapeOpts,
                    ViewModel.SbShowLabels, v => ViewModel.SbShowLabels = v);
                RenderOptionPicker(cards, 4, ViewModel.SbStyle, v => ViewModel.SetSbStyle(v), _sbStyleOpts);
                cards.CloseElement();
            });

            // Rendered without parameters; whatever it shows is decided inside the component.
            builder.OpenComponent<TouchToStartSetting>(35);
            builder.CloseComponent();

            // Gallery
            RenderSettingsSection(builder, 36, "sect-gallery", "Gallery", "GalleryDesc", cards =>
            {
                cards.OpenElement(0, "div");
                cards.AddAttribute(1, "class", "pos-row");
                RenderPositionGrid(cards, 2, ViewModel.GalleryPos.ActiveIndex, i => ViewModel.SetGalleryPos(i));
                // Same header-toggle pattern as the session buttons, bound to GalShowLabels.
                RenderOptionPicker(cards, 3, ViewModel.GalSize, v => ViewModel.SetGalSize(v), _galSizeOpts,
                    ViewModel.GalShowLabels, v => ViewModel.GalShowLabels = v);
                cards.CloseElement();
            });

            // Logo
            RenderSettingsSection(builder, 37, "sect-logo", "Logo", "LogoDesc", cards =>
            {
                cards.OpenElement(0, "div");
                cards.AddAttribute(1, "class", "pos-row");
                // The logo grid is the only one given a DefaultOnIndex, here 1.
                RenderPositionGrid(cards, 2, ViewModel.LogoPos.ActiveIndex, i => ViewModel.SetLogoPos(i), 1);
                RenderOptionPicker(cards, 3, ViewModel.LogoSize, v => ViewModel.SetLogoSize(v), _sizeOpts);
                cards.CloseElement();
            });

            // Custom background
            RenderSettingsSection(builder, 38, null, "CustomBackground", "CustomBackgroundDesc", cards =>
            {
                // The picker saves under WelcomeScreenBackground and accepts images or video. The
                // UIDefaultBackground setting and the bundled sample image serve as fallbacks.
                cards.OpenComponent<FilePickerSettingComponent>(0);
                cards.AddComponentParameter(1, "SettingKey", "WelcomeScreenBackground");
                cards.AddComponentParameter(2, "Title", L10n["Background"]);
                cards.AddComponentParameter(3, "Description", L10n["UploadBgDesc"]);
                cards.AddComponentParameter(4, "AllowedFileTypes", "Image,Video");
                cards.AddComponentParameter(5, "ShowToggle", true);
                cards.AddComponentParameter(6, "ShowRestoreButton", true);
                cards.AddComponentParameter(7, "DefaultOn", true);
                cards.AddComponentParameter(8, "DefaultImageSrc", BoothBackgroundDefaults.Sample);
                cards.AddComponentParameter(9, "FallbackSettingKey", "UIDefaultBackground");
                cards.CloseComponent();
            });

            // Background opacity
            RenderSettingsSection(builder, 39, null, "BackgroundOpacity", "BackgroundOpacityDesc", cards =>
                RenderSlider(cards, 0, ViewModel.HasBackground, ViewModel.WelcomeBgOpacity, HandleBgOpacityChange));

            // The overlay renders a second copy of the stage. CamElementId gives its camera
            // element a different id from the inline copy, so both can exist in the DOM at once.
            if (_showPreviewFs)
            {
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "preview-fs-overlay active");
                // A click on the dark backdrop closes the overlay.
                builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePreviewFullscreen));
                builder.OpenElement(43, "button");
                builder.AddAttribute(44, "class", "preview-fs-close");
                // Stopping propagation keeps this click from also reaching the backdrop handler,
                // which would close a second time and log a second telemetry event.
                builder.AddEventStopPropagationAttribute(45, "onclick", true);
                builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePreviewFullscreen));
                builder.AddMarkupContent(47, CloseIconSvg);
                builder.CloseElement();
                builder.OpenElement(48, "div");
                // Clicks inside the stage stop here, so interacting with the preview does not
                // close the overlay.
                builder.AddEventStopPropagationAttribute(49, "onclick", true);
                // The width is the smallest of 85% of viewport width, 1200px, and 85% of viewport
                // height times the screen ratio. With the aspect ratio applied, the stage's height
                // therefore stays within 85vh; the default ratio is 16/9.
                builder.AddAttribute(50, "style", "width: min(85vw, 1200px, calc(85vh * var(--screen-ratio-num, 1.78))); aspect-ratio: var(--screen-ratio, 16/9); border-radius: 8px; overflow:hidden; position:relative; container-type: inline-size; " + ViewModel.PreviewContainerStyle);
                // Full-screen copy: no hotspots and no hover outlines.
                RenderPreviewStage(builder, 51, true, dashPos, dashOpacity, dashAlpha);
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Converts a 0–100 percent to a CSS opacity string: 20 gives "0.2", 55 gives "0.55", 5
        /// gives "0.05", and 100 gives "1", because trailing zeros are dropped.
        /// </summary>
        private static string FormatOpacity(int percent)
            => (percent / 100d).ToString("0.##", CultureInfo.InvariantCulture);

        /// <summary>
        /// Adds click, enter and leave handlers at sequence, sequence+1 and sequence+2, so each
        /// caller skips three numbers afterwards (for example 23 here, then 26 for the style).
        /// </summary>
        private void AddHotspot(RenderTreeBuilder builder, int sequence, string sectionId, string hoverId)
        {
            // The section id must match an id set through RenderSettingsSection, or the scroll
            // finds no element and does nothing.
            builder.AddAttribute(sequence, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ScrollToSection(sectionId)));
            builder.AddAttribute(sequence + 1, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetHover(hoverId)));
            builder.AddAttribute(sequence + 2, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, ClearHover));
        }

        /// <summary>
        /// Wrapped in a region so callers can pass any sequence number while the label's internal
        /// numbers stay fixed.
        /// </summary>
        private void RenderSectionLabel(RenderTreeBuilder builder, int sequence, string titleKey, string descKey)
        {
            builder.OpenRegion(sequence);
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
            builder.CloseRegion();
        }

        /// <summary>
        /// An optional id marks the section as a hotspot scroll target; sections without one render
        /// no id attribute. The cards fragment is rendered inside the settings-cards div.
        /// </summary>
        private void RenderSettingsSection(RenderTreeBuilder builder, int sequence, string? id, string titleKey, string descKey, RenderFragment cards)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "settings-section");
            if (id != null)
                builder.AddAttribute(2, "id", id);
            RenderSectionLabel(builder, 3, titleKey, descKey);
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "settings-cards");
            builder.AddContent(6, cards);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The change callback is bound to this component, so Blazor re-renders it after the grid
        /// reports a new index.
        /// </summary>
        private void RenderPositionGrid(RenderTreeBuilder builder, int sequence, int activeIndex, Action<int> onChanged, int? defaultOnIndex = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<PositionGridComponent>(0);
            builder.AddComponentParameter(1, "ActiveIndex", activeIndex);
            builder.AddComponentParameter(2, "ActiveIndexChanged", EventCallback.Factory.Create(this, onChanged));
            // DefaultOnIndex is sent only when the caller gives one, so the other grids keep the
            // component's own default.
            if (defaultOnIndex.HasValue)
                builder.AddComponentParameter(3, "DefaultOnIndex", defaultOnIndex.Value);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void RenderOptionPicker(RenderTreeBuilder builder, int sequence, string? value, Action<string> onChanged,
            IReadOnlyList<OptionPickerComponent.OptionItem> options, bool? labelsShown = null, Action<bool>? onLabelsShownChanged = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<OptionPickerComponent>(0);
            builder.AddComponentParameter(1, "Value", value);
            builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create(this, onChanged));
            builder.AddComponentParameter(3, "Options", options);
            // The label toggle appears only when both the current value and a setter are supplied.
            // Supplying just one leaves the header without it.
            if (labelsShown.HasValue && onLabelsShownChanged != null)
            {
                builder.AddComponentParameter(4, "ShowHeaderToggle", true);
                builder.AddComponentParameter(5, "HeaderToggleLabel", L10n["ShowLabels"]);
                builder.AddComponentParameter(6, "HeaderToggleValue", labelsShown.Value);
                builder.AddComponentParameter(7, "HeaderToggleValueChanged", EventCallback.Factory.Create(this, onLabelsShownChanged));
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// A 0–100 range input that raises the handler on every drag step (oninput). The number
        /// beside it shows the model value from this render, not the raw input.
        /// </summary>
        private void RenderSlider(RenderTreeBuilder builder, int sequence, bool enabled, int value, Action<ChangeEventArgs> onInput)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            // A disabled slider also gets the slider-disabled class on its row, so the styling can
            // dim the whole row along with the input.
            builder.AddAttribute(1, "class", "slider-row " + (!enabled ? "slider-disabled" : ""));
            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "type", "range");
            builder.AddAttribute(4, "class", "range-slider");
            builder.AddAttribute(5, "min", "0");
            builder.AddAttribute(6, "max", "100");
            builder.AddAttribute(7, "value", value);
            builder.AddAttribute(8, "disabled", !enabled);
            builder.AddAttribute(9, "oninput", EventCallback.Factory.Create(this, onInput));
            builder.CloseElement();
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "slider-value");
            builder.AddContent(12, value);
            builder.AddContent(13, "%");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>Renders the welcome screen mock-up; the inline copy links each element to its settings section.</summary>
        private void RenderPreviewStage(RenderTreeBuilder builder, int sequence, bool fullscreen, int dashPos, string dashOpacity, string dashAlpha)
        {
            // Layers are emitted in a fixed order: background, camera, call to action and session
            // buttons, gallery, logo, dashboard lock. The sequence bands differ per layer, so
            // toggling one layer does not disturb how the others are diffed.
            builder.OpenRegion(sequence);

            // Background
            if (ViewModel.HasBackground)
            {
                // The same opacity string is used for the video wrapper and the image, so the two
                // background types look alike at the same setting.
                string bgOpacity = FormatOpacity(ViewModel.WelcomeBgOpacity);
                // Video and image use separate sequence ranges (0–8 and 9–11), so switching media
                // type replaces the element rather than patching one into the other.
                if (ViewModel.IsBackgroundVideo)
                {
                    builder.OpenElement(0, "div");
                    builder.AddAttribute(1, "style", "position: absolute; inset: 0; opacity: " + bgOpacity + "; pointer-events: none;");
                    builder.OpenElement(2, "video");
                    builder.AddAttribute(3, "src", ViewModel.BackgroundMediaSrc);
                    // Browsers generally allow autoplay only for muted video, and playsinline
                    // keeps mobile browsers from going full screen. OnAfterRenderAsync also starts
                    // playback through JavaScript.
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

            // Camera feed
            if (ViewModel.CamPreviewVisible)
            {
                // The camera slot's opacity comes from the live-preview opacity slider, e.g. 60
                // becomes "0.6".
                string camOpacity = FormatOpacity(ViewModel.LivePreviewOpacity);
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "id", "cameraPreviewSlot");
                // Only the inline copy gets a hotspot and a hover outline; the full-screen copy
                // gets just its style.
                if (fullscreen)
                {
                    builder.AddAttribute(22, "style", GetCameraPreviewStyle(ViewModel.CameraPos.ActiveIndex, true) + " overflow:hidden; opacity: " + camOpacity + ";");
                }
                else
                {
                    AddHotspot(builder, 23, "sect-camera", "camera");
                    builder.AddAttribute(26, "style", GetCameraPreviewStyle(ViewModel.CameraPos.ActiveIndex, false) + " cursor:pointer; overflow:hidden; opacity: " + camOpacity + "; " + HoverOutline("camera"));
                }
                builder.OpenElement(27, "div");
                // The data-fill-mode attribute is always "Fullscreen" whatever CamFillMode holds;
                // the outer slot's style is what applies the chosen fill.
                builder.AddAttribute(28, "data-fill-mode", "Fullscreen");
                builder.AddAttribute(29, "style", "position:absolute; inset:0; overflow:hidden; display:flex; align-items:center; justify-content:center;");
                // The id is chosen by canvas mode and full-screen flag and must match what
                // RetargetCameraAsync passes to CameraPoller, or frames go to no element.
                string camId = CamElementId(fullscreen);
                // The element is emitted as raw markup, which Blazor does not diff inside, so
                // scripts can draw into it between renders as long as the markup string stays the
                // same.
                if (ViewModel.UseCanvasPreview)
                    builder.AddMarkupContent(30, "<canvas id=\"" + camId + "\" style=\"position:absolute; inset:0; width:100%; height:100%; object-fit:cover;\"></canvas>");
                else
                    builder.AddMarkupContent(31, "<img id=\"" + camId + "\" src=\"" + BlankGifSrc + "\" alt style=\"position:absolute; inset:0; width:100%; height:100%; object-fit:cover;\">");
                builder.CloseElement();
                // The icon and caption are a placeholder shown until the first frame arrives.
                // After that _camLive stays true and they are not rendered again.
                if (!_camLive)
                {
                    builder.OpenElement(32, "svg");
                    builder.AddAttribute(33, "width", CQ(3.75));
                    builder.AddAttribute(34, "height", CQ(3.75));
                    builder.AddAttribute(35, "viewBox", "0 0 24 24");
                    builder.AddAttribute(36, "fill", "none");
                    builder.AddAttribute(37, "stroke", "rgba(255,255,255,0.8)");
                    builder.AddAttribute(38, "stroke-width", "1.5");
                    builder.AddAttribute(39, "stroke-linecap", "round");
                    builder.AddAttribute(40, "stroke-linejoin", "round");
                    builder.AddAttribute(41, "style", "position:relative; z-index:1;");
                    builder.AddMarkupContent(42, CameraIconPaths);
                    builder.CloseElement();
                    builder.OpenElement(43, "span");
                    builder.AddAttribute(44, "style", "position:relative; z-index:1; font-size: " + CQ(1.15) + "; color: rgba(255,255,255,0.65); margin-top: " + CQ(0.6) +
                                                      "; letter-spacing: " + (fullscreen ? "0.8px" : "0.6px") + "; text-transform: uppercase; font-weight: 500;");
                    builder.AddContent(45, "CAMERA · ");
                    // The caption follows the same precedence as GetCameraPreviewStyle: Fullscreen
                    // before Fit, otherwise Cover.
                    builder.AddContent(46, ViewModel.CamFullscreen ? "FULLSCREEN" : ViewModel.CamFit ? "FIT" : "COVER");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Call to action and session buttons
            if (BothAtCenter)
            {
                // The shared wrapper is centred by translating it back by half its own size. The
                // call to action and the buttons stack in a column inside it, so they never
                // overlap.
                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "style", "position: absolute; left: 50%; top: 50%; transform: translate(-50%, -50%); display: flex; flex-direction: column; align-items: center; gap: 0;");
                builder.OpenElement(52, "div");
                if (fullscreen)
                {
                    builder.AddAttribute(53, "style", GetCtaStyle(true));
                }
                else
                {
                    AddHotspot(builder, 54, "sect-cta", "cta");
                    builder.AddAttribute(57, "style", GetCtaStyle(false) + " cursor:pointer; " + HoverOutline("cta"));
                }
                // The shown text comes from PreviewText, not from CustomTextValue, and re-renders
                // when PreviewText raises Changed.
                builder.AddContent(58, PreviewText.Get("TouchToStartText"));
                builder.CloseElement();
                // An empty position prefix makes the button row flow inside the centred wrapper
                // instead of being absolutely placed.
                RenderSessionButtons(builder, 59, fullscreen, "");
                builder.CloseElement();
            }
            else
            {
                // A negative index hides the element in the preview, and the same check guards the
                // session buttons, gallery and logo.
                if (ViewModel.CtaPos.ActiveIndex >= 0)
                {
                    // The outer div carries the position and the hotspot, while the inner div
                    // carries the text styling from GetCtaStyle.
                    string ctaPos = GetElementPositionStyle(ViewModel.CtaPos.ActiveIndex);
                    builder.OpenElement(60, "div");
                    if (fullscreen)
                    {
                        builder.AddAttribute(61, "style", ctaPos);
                    }
                    else
                    {
                        AddHotspot(builder, 62, "sect-cta", "cta");
                        builder.AddAttribute(65, "style", ctaPos + " cursor:pointer; " + HoverOutline("cta"));
                    }
                    builder.OpenElement(66, "div");
                    builder.AddAttribute(67, "style", GetCtaStyle(fullscreen));
                    builder.AddContent(68, PreviewText.Get("TouchToStartText"));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                if (ViewModel.SessionBtnsPos.ActiveIndex >= 0)
                    RenderSessionButtons(builder, 69, fullscreen, GetElementPositionStyle(ViewModel.SessionBtnsPos.ActiveIndex) + " ");
            }

            // Gallery
            if (ViewModel.GalleryPos.ActiveIndex >= 0)
            {
                // Large gives CQL(23.1), and any other size gives CQL(16.7).
                string galleryWidth = ViewModel.GalSize == "Large" ? CQL(23.1) : CQL(16.7);
                // galleryStyle ends with a semicolon, which is why the inline branch can append
                // "cursor:pointer" with no separator.
                string galleryStyle = GetElementPositionStyle(ViewModel.GalleryPos.ActiveIndex) + " width:" + galleryWidth +
                                      ";display:flex;flex-direction:column;align-items:center;gap:" + CQ(1.5) + ";";
                builder.OpenElement(80, "div");
                if (fullscreen)
                {
                    builder.AddAttribute(81, "style", galleryStyle);
                }
                else
                {
                    AddHotspot(builder, 82, "sect-gallery", "gallery");
                    builder.AddAttribute(85, "style", galleryStyle + "cursor:pointer; " + HoverOutline("gallery"));
                }
                builder.OpenElement(86, "img");
                builder.AddAttribute(87, "src", "img/gallery.png");
                builder.AddAttribute(88, "style", "width:100%;aspect-ratio:1;border-radius:" + CQ(0.4) + ";");
                builder.CloseElement();
                // The label colour uses the preview button text colour, not the session label
                // colour.
                if (ViewModel.GalShowLabels)
                {
                    builder.OpenElement(89, "span");
                    builder.AddAttribute(90, "style", "font-size:" + CQL(3.3) + ";color:" + ViewModel.PreviewBtnTextColor + ";white-space:nowrap;");
                    builder.AddContent(91, PreviewText.Get("GeneralGallery"));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Logo
            if (ViewModel.LogoPos.ActiveIndex >= 0)
            {
                // Logo height is CQ(15.4) for Large, CQ(11.3) for Medium, and CQ(8.2) for anything
                // else. Width follows the image's ratio, capped at 40cqw.
                string logoHeight = ViewModel.LogoSize == "Large" ? CQ(15.4) : ViewModel.LogoSize == "Medium" ? CQ(11.3) : CQ(8.2);
                string logoPos = GetElementPositionStyle(ViewModel.LogoPos.ActiveIndex);
                builder.OpenElement(95, "div");
                if (fullscreen)
                {
                    builder.AddAttribute(96, "style", logoPos);
                }
                else
                {
                    AddHotspot(builder, 97, "sect-logo", "logo");
                    builder.AddAttribute(100, "style", logoPos + " cursor:pointer; " + HoverOutline("logo"));
                }
                builder.OpenElement(101, "img");
                // Without an uploaded logo, the bundled default logo is shown so the position and
                // size can still be judged.
                builder.AddAttribute(102, "src", ViewModel.HasLogo ? ViewModel.LogoMediaSrc : "img/defaultlogo.png");
                builder.AddAttribute(103, "style", "height:" + logoHeight + ";width:auto;max-width:40cqw;object-fit:contain;");
                builder.CloseElement();
                builder.CloseElement();
            }

            // Dashboard lock
            if (dashPos >= 0 && dashOpacity != "0")
            {
                builder.OpenElement(110, "div");
                builder.AddAttribute(111, "style", GetElementPositionStyle(dashPos) + " opacity: " + dashAlpha + ";");
                builder.OpenElement(112, "div");
                builder.AddAttribute(113, "style", "width: " + CQ(11.3) + "; height: " + CQ(11.3) + "; border-radius: 50%; background: rgba(255,255,255,0.18); border: 1px solid rgba(255,255,255,0.45); display: flex; align-items: center; justify-content: center; box-sizing: border-box;");
                builder.AddMarkupContent(114, LockIconSvg);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseRegion();
        }

        /// <summary>
        /// Builds the tile style once and shares it across all four buttons. positionPrefix is
        /// either the absolute position or empty when the row sits in the centred wrapper.
        /// </summary>
        private void RenderSessionButtons(RenderTreeBuilder builder, int sequence, bool fullscreen, string positionPrefix)
        {
            // Square tiles get a small corner radius; any other shape value gives a circle.
            string radius = ViewModel.SbShape == "Square" ? CQ(4.6) : "50%";
            // Only Fill (or any value other than IconOnly and Outline) gets the button background
            // colour. IconOnly also drops the border in the next line.
            string background = ViewModel.SbStyle is "IconOnly" or "Outline" ? "transparent" : ViewModel.PreviewBtnBgCss;
            string border = ViewModel.SbStyle == "IconOnly" ? "none" : CQ(0.2) + " solid " + ViewModel.PreviewBtnBorderColor;
            string iconColor = ViewModel.PreviewSessionIconColor;
            string tileStyle = "width:" + CQ(14.4) + ";height:" + CQ(14.4) + ";border-radius:" + radius + ";background:" + background +
                               ";border:" + border + ";display:flex;align-items:center;justify-content:center;";
            string rowStyle = positionPrefix + "display: flex; gap: " + CQ(4.1) + "; align-items: flex-start;";

            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            if (fullscreen)
            {
                builder.AddAttribute(1, "style", rowStyle);
            }
            else
            {
                AddHotspot(builder, 2, "sect-session-btns", "session-btns");
                builder.AddAttribute(5, "style", rowStyle + " cursor:pointer; " + HoverOutline("session-btns"));
            }
            // The four buttons are emitted in fixed order: photo, GIF, video, boomerang. Only the
            // GIF tile sets gifLabel to add text over its frame icon.
            RenderSessionButton(builder, 6, tileStyle, iconColor, CameraIconPaths, false, "WelcomePhotoText");
            RenderSessionButton(builder, 7, tileStyle, iconColor, GifFrameIconPath, true, "WelcomeGifText");
            RenderSessionButton(builder, 8, tileStyle, iconColor, VideoIconPaths, false, "WelcomeVideoText");
            RenderSessionButton(builder, 9, tileStyle, iconColor, BoomerangIconPath, false, "WelcomeBoomerangText");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Each button is its own region, so the four calls can reuse the same inner sequence
        /// numbers.
        /// </summary>
        private void RenderSessionButton(RenderTreeBuilder builder, int sequence, string tileStyle, string iconColor, string iconMarkup, bool gifLabel, string labelKey)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "display:flex;flex-direction:column;align-items:center;gap:" + CQ(2.6) + ";");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "style", tileStyle);
            builder.OpenElement(4, "svg");
            builder.AddAttribute(5, "width", "50%");
            builder.AddAttribute(6, "height", "50%");
            builder.AddAttribute(7, "viewBox", "0 0 24 24");
            builder.AddAttribute(8, "fill", "none");
            builder.AddAttribute(9, "stroke", iconColor);
            builder.AddAttribute(10, "stroke-width", "2");
            builder.AddAttribute(11, "stroke-linecap", "round");
            builder.AddAttribute(12, "stroke-linejoin", "round");
            builder.AddMarkupContent(13, iconMarkup);
            // The "GIF" text is drawn inside the frame rectangle at its centre. stroke none keeps
            // the inherited svg stroke from outlining the letters.
            if (gifLabel)
            {
                builder.OpenElement(14, "text");
                builder.AddAttribute(15, "x", "12");
                builder.AddAttribute(16, "y", "16");
                builder.AddAttribute(17, "font-size", "8");
                builder.AddAttribute(18, "text-anchor", "middle");
                builder.AddAttribute(19, "fill", iconColor);
                builder.AddAttribute(20, "stroke", "none");
                builder.AddAttribute(21, "font-weight", "bold");
                builder.AddContent(22, "GIF");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            // Labels use SbShowLabels, which the session-button picker's header toggle sets.
            if (ViewModel.SbShowLabels)
            {
                builder.OpenElement(23, "span");
                builder.AddAttribute(24, "style", "font-size:" + CQ(3.6) + ";color:" + ViewModel.PreviewSessionLabelColor + ";white-space:nowrap;");
                builder.AddContent(25, PreviewText.Get(labelKey));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseRegion();
        }

        // ---- Lifecycle ----

        protected override void OnInitialized()
        {
            // Settings load before the first render, and SetJSRuntime is called before
            // OnAfterRenderAsync can start the camera, because the view model's camera calls need
            // the runtime.
            ViewModel.LoadSettings();
            ViewModel.SetJSRuntime(JS);
            // Four subscriptions are made here, and Dispose removes each of them.
            ViewModel.FirstFrameReceived += OnFirstCameraFrame;
            ViewModel.PropertyChanged += OnViewModelChanged;
            L10n.CultureChanged += OnCultureChanged;
            PreviewText.Changed += OnPreviewTextChanged;
        }

        /// <summary>
        /// The event may arrive off the renderer's context, hence InvokeAsync. The guard means only
        /// the first frame triggers this re-render.
        /// </summary>
        private void OnFirstCameraFrame()
        {
            if (_camLive) return;
            _camLive = true;
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// The async void handlers below wrap InvokeAsync(StateHasChanged) so an event from any
        /// thread queues a render on the component's context.
        /// </summary>
        private async void OnPreviewTextChanged()
        {
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Runs after every render and keeps the camera feed in step with the DOM. The camera
        /// starts once, is re-targeted when the signal changes, and otherwise only gets brightness
        /// updates.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Play welcome background videos (autoplay videos after Blazor transition).
            if (ViewModel.IsBackgroundVideo)
                await JS.InvokeVoidAsync("playVideosInSelector", "video[autoplay]");

            // The signal joins visibility, fill mode and full-screen state, e.g.
            // "True|Cover|False". A change in any part means the target element may have been
            // replaced, so the feed must be re-targeted.
            var signal = $"{ViewModel.CamPreviewVisible}|{ViewModel.CamFillMode}|{_showPreviewFs}";
            if (ViewModel.CamPreviewVisible)
            {
                if (!_camStarted)
                {
                    // Started with the component's token. If Dispose cancels it during this await,
                    // the check below stops any further camera calls.
                    await ViewModel.StartCameraPreviewAsync(_startCts.Token);
                    _camStarted = true;
                }
                if (_startCts.IsCancellationRequested)
                {
                    // Cleans up after a start that completed while the component was being
                    // disposed, and returns without recording the signal.
                    ViewModel.CleanupOwnedResources();
                    return;
                }

                if (signal != _lastCamSignal)
                {
                    // Re-targeting also applies the saved brightness, so the current brightness is
                    // only recorded afterwards, to keep the branch below from applying it again.
                    await RetargetCameraAsync(CamElementId(_showPreviewFs));
                    _lastBrightness = ViewModel.CamBrightness; // establish; retarget itself applies
                }
                else if (ViewModel.CamBrightness != _lastBrightness)
                {
                    _lastBrightness = ViewModel.CamBrightness;
                    await ViewModel.ApplySavedBrightnessAsync();
                }
            }
            // Recorded even while the preview is hidden, so showing it again changes the signal
            // from "False|…" to "True|…" and re-targets the feed.
            _lastCamSignal = signal;
        }

        /// <summary>DOM <c>&lt;img&gt;</c> vs direct-canvas tile the active feed renders into.</summary>
        private string CamElementId(bool fullscreen)
        {
            // Four ids in total: canvas or img, each in an inline and a full-screen variant. They
            // must match the markup ids that RenderPreviewStage emits.
            if (!ViewModel.UseCanvasPreview) return fullscreen ? "welcome-cam-fs-img" : "welcome-cam-img";
            return fullscreen ? "welcome-cam-fs-canvas" : "welcome-cam-canvas";
        }

        /// <summary>
        /// Points the JavaScript poller at the given element, then reapplies brightness. Any
        /// exception from either step is swallowed, so a failed re-target leaves the rendered tab
        /// as it is.
        /// </summary>
        private async Task RetargetCameraAsync(string elementId)
        {
            try
            {
                // The MJPEG path is used only when it is enabled and a URL is present; otherwise
                // the poller is initialised without a stream URL.
                if (ViewModel.UseMjpegStream && !string.IsNullOrEmpty(ViewModel.MjpegStreamUrl))
                    await JS.InvokeVoidAsync("CameraPoller.start", ViewModel.MjpegStreamUrl, elementId, ViewModel.UseCanvasPreview);
                else
                    await JS.InvokeVoidAsync("CameraPoller.init", elementId, ViewModel.UseCanvasPreview);
                await ViewModel.ApplySavedBrightnessAsync();
            }
            catch { }
        }

        private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e)
        {
            await InvokeAsync(StateHasChanged);
        }

        private async void OnCultureChanged()
        {
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// A value that does not parse falls back to 20, for example a null or empty value.
        /// </summary>
        private void HandleBgOpacityChange(ChangeEventArgs e)
        {
            ViewModel.WelcomeBgOpacity = int.TryParse(e.Value?.ToString(), out int v) ? v : 20;
        }

        /// <summary>
        /// A value that does not parse falls back to full opacity, 100.
        /// </summary>
        private void HandleLivePreviewOpacityChange(ChangeEventArgs e)
        {
            ViewModel.LivePreviewOpacity = int.TryParse(e.Value?.ToString(), out int v) ? v : 100;
        }

        /// <summary>
        /// Clears the hover first so the outline does not stay after the click, logs the section,
        /// then scrolls the section into view centred and smoothly.
        /// </summary>
        private async Task ScrollToSection(string sectionId)
        {
            _hoverElement = null;
            Telemetry.Log("screen_design_preview_hotspot_clicked", ("tab", "welcome"), ("section", sectionId));
            // Serializing the id produces a quoted, escaped JavaScript string literal ("sect-cta"
            // becomes "\"sect-cta\""). The optional chaining makes a missing element a no-op.
            await JS.InvokeVoidAsync("eval", $"document.getElementById({JsonSerializer.Serialize(sectionId)})?.scrollIntoView({{behavior:'smooth',block:'center'}})");
        }

        private void SetHover(string id) { _hoverElement = id; }
        private void ClearHover() { _hoverElement = null; }
        /// <summary>
        /// Only the element whose hover id matches gets the dashed outline. The ids are camera,
        /// cta, session-btns, gallery and logo.
        /// </summary>
        private string HoverOutline(string id)
            => _hoverElement == id ? "outline: 2px dashed rgba(127,86,217,0.6); outline-offset: 3px; border-radius: 4px;" : "";

        /// <summary>
        /// Order matters: cancelling first lets a camera start still in progress see the token in
        /// OnAfterRenderAsync and clean up there. The view model is disposed last, after every
        /// handler is removed.
        /// </summary>
        public void Dispose()
        {
            // Each JavaScript call is wrapped so a failure there does not stop the remaining
            // teardown steps.
            try { _startCts.Cancel(); } catch { }
            try { JS.InvokeVoidAsync("pauseAllAutoplayVideos"); } catch { }
            ViewModel.FirstFrameReceived -= OnFirstCameraFrame;
            // A started preview is stopped both in the view model and in the JavaScript poller. If
            // it never started, only resources the view model owns are released.
            if (_camStarted)
            {
                ViewModel.StopCameraPreview();
                try { JS.InvokeVoidAsync("CameraPoller.stop"); } catch { }
            }
            else ViewModel.CleanupOwnedResources();
            ViewModel.PropertyChanged -= OnViewModelChanged;
            L10n.CultureChanged -= OnCultureChanged;
            PreviewText.Changed -= OnPreviewTextChanged;
            ViewModel.Dispose();
        }
    }
}
