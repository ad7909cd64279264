/*
 * Renders the booth screen shell from an IBoothChromeSource: shared style components, a style
 * block that maps Source colors onto CSS custom properties, then stacked layers for screen taps,
 * welcome background, live camera preview, logo, gallery button, guest QR, dashboard button, child
 * content, attention grabber and pause screen. OnInitialized hands the JS runtime to Source and
 * subscribes to its StateChanged and FirstFrameReceived events, both of which trigger a re-render;
 * DisposeAsync unsubscribes. After the first render the component enters full screen, starts the
 * camera preview and the JS CameraPoller. After each render it restarts attention-grabber video
 * playback when the video source changes.
 */
using System.Globalization;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Styles;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.SettingsLibrary.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using IAsyncDisposable = System.IAsyncDisposable;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Components
{
    /// <summary>
    /// Booth ekranı chrome'u — her alan source üzerinden gelir;
    /// tablet ve mobile shell'lerde ortak kullanılır.
    /// </summary>
    public class BoothScreenChrome : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Required: rendering and every lifecycle method dereference Source without a null check,
        /// so it must be set before OnInitialized runs.
        /// </summary>
        [Parameter, EditorRequired] public IBoothChromeSource Source { get; set; } = default!;
        [Parameter] public RenderFragment? ChildContent { get; set; }
        /// <summary>
        /// Invoked with the string "overlay" by the full-screen tap layer; that layer is rendered
        /// only while a delegate is attached.
        /// </summary>
        [Parameter] public EventCallback<string> OnScreenTapped { get; set; }

        [Inject] private IJSRuntime JS { get; set; } = default!;
        /// <summary>
        /// Static, so it is read once per process; on phones the gallery button size comes from
        /// GalSize, elsewhere from GalButtonSize.
        /// </summary>
        private static readonly bool _isMobile = Microsoft.Maui.Devices.DeviceInfo.Idiom == Microsoft.Maui.Devices.DeviceIdiom.Phone;
        /// <summary>
        /// Stays false until Source raises FirstFrameReceived; while false the camera layer sits at
        /// z-index 6 with a spinner, and afterwards it drops to z-index 3. The shown code never
        /// sets it back to false.
        /// </summary>
        private bool _cameraReady = false;
        /// <summary>
        /// Set first in DisposeAsync and checked after the awaits in OnAfterRenderAsync, so the
        /// first-render camera start and the poller calls are skipped once disposal has begun.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// The id camera-preview-img is the element id passed to CameraPoller.start and
        /// CameraPoller.init, so the two must stay in sync.
        /// </summary>
        private const string CameraPlaceholderMarkup =
            "<img id=\"camera-preview-img\" src=\"data:image/gif;base64,R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7\" alt style=\"position:absolute; inset:0; width:100%; height:100%; object-fit:cover;\">";

        /// <summary>
        /// Begins with ";" and "}": it ends the last --booth-text-secondary value and closes the
        /// :root block opened in the style element, then adds fixed rules for the gallery stack and
        /// the camera loading spinner. It must remain the last content of that style element.
        /// </summary>
        private const string StaticStyles =
            ";\r\n    }\r\n\r\n    /* Gallery stack: container explicit kare → image'lar % ile ölçeklenir */\r\n    .gallery-stack img { width: 90%; height: 90%; }\r\n\r\n    .cam-loading-overlay {\r\n        position: absolute; inset: 0; z-index: 2;\r\n        backdrop-filter: blur(14px); -webkit-backdrop-filter: blur(14px);\r\n        display: flex; align-items: center; justify-content: center;\r\n    }\r\n    .cam-loading-spinner {\r\n        width: 32px; height: 32px;\r\n        border: 2.5px solid rgba(255,255,255,0.25);\r\n        border-top-color: rgba(255,255,255,0.8);\r\n        border-radius: 50%;\r\n        animation: camSpin 0.75s linear infinite;\r\n    }\r\n    @keyframes camSpin { to { transform: rotate(360deg); } }\r\n";

        /// <summary>
        /// Formats with at most two decimals and the invariant culture, so the decimal separator is
        /// always "." even on comma-decimal locales, which CSS would not parse; e.g. 0.756 gives
        /// "0.76", 0.5 gives "0.5" and 1.0 gives "1".
        /// </summary>
        private static string Fmt(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);

        /// <summary>
        /// Layering relies on both DOM order and explicit z-index values: tap layer 4, camera 3 or
        /// 6, logo and gallery 5, QR 10, dashboard wrapper 9500, attention grabber 10000. Each
        /// sequence number is a fixed constant per call site so the renderer can diff consistently
        /// between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // The shared style components are emitted before the dynamic style element, so the
            // variables and rules below appear later in the document.
            __builder.OpenComponent<BoothVariables>(0);
            __builder.CloseComponent();
            __builder.AddMarkupContent(1, "\r\n");
            __builder.OpenComponent<BoothBase>(2);
            __builder.CloseComponent();
            __builder.AddMarkupContent(3, "\r\n");
            __builder.OpenComponent<BoothComponents>(4);
            __builder.CloseComponent();
            __builder.AddMarkupContent(5, "\r\n");
            __builder.OpenComponent<BoothLayout>(6);
            __builder.CloseComponent();
            __builder.AddMarkupContent(7, "\r\n");
            __builder.OpenComponent<PauseStyles>(8);
            __builder.CloseComponent();
            __builder.AddMarkupContent(9, "\r\n\r\n");

            // CSS değişkenleri source renklerine bağlanır
            __builder.OpenElement(10, "style");
            // Each markup/content pair writes one "--name: value" declaration; the :root block is
            // left open here and closed by StaticStyles.
            __builder.AddMarkupContent(11, "\r\n    :root {\r\n        --booth-bg: ");
            __builder.AddContent(12, Source.BackgroundColorStyle);
            __builder.AddMarkupContent(13, ";\r\n        --ak-bg: ");
            __builder.AddContent(14, Source.BackgroundColor);
            __builder.AddMarkupContent(15, ";\r\n        --ak-primary: ");
            __builder.AddContent(16, Source.PrimaryColor);
            __builder.AddMarkupContent(17, ";\r\n        --ak-secondary: ");
            __builder.AddContent(18, Source.SecondaryColor);
            __builder.AddMarkupContent(19, ";\r\n        --ak-btn-text: ");
            __builder.AddContent(20, Source.ButtonTextColor);
            __builder.AddMarkupContent(21, ";\r\n\r\n        /* Booth runtime değişkenleri — settings renklerine bağla */\r\n        --booth-accent-rgb: ");
            __builder.AddContent(22, Source.PrimaryColorRgb);
            __builder.AddMarkupContent(23, ";\r\n        --booth-accent-alt-rgb: ");
            __builder.AddContent(24, Source.ButtonBgColorRgb);
            __builder.AddMarkupContent(25, ";\r\n        --booth-accent: ");
            __builder.AddContent(26, Source.PrimaryColor);
            __builder.AddMarkupContent(27, ";\r\n        --booth-accent-alt: ");
            __builder.AddContent(28, Source.ButtonBgColor);
            __builder.AddMarkupContent(29, ";\r\n        --booth-accent-gradient: ");
            __builder.AddContent(30, Source.AccentGradientCss);
            __builder.AddMarkupContent(31, ";\r\n        --booth-cta-gradient: ");
            __builder.AddContent(32, Source.CtaGradientCss);
            __builder.AddMarkupContent(33, ";\r\n        --booth-btn-primary: ");
            __builder.AddContent(34, Source.ButtonBgCss);
            __builder.AddMarkupContent(35, ";\r\n        --booth-countdown-stroke: ");
            __builder.AddContent(36, Source.CountdownColor);
            __builder.AddMarkupContent(37, ";\r\n        --booth-text-secondary: ");
            // --booth-text-secondary reuses ButtonTextColor, the same value written to
            // --ak-btn-text.
            __builder.AddContent(38, Source.ButtonTextColor);
            __builder.AddMarkupContent(39, StaticStyles);
            __builder.CloseElement();

            // Ekrana dokunma katmanı
            if (OnScreenTapped.HasDelegate && !Source.IsAttentionGrabberVisible && !Source.IsPaused)
            {
                // A transparent fixed layer covering the whole screen catches taps on empty areas;
                // it is omitted while the attention grabber or the pause screen is shown, since
                // both draw their own full-screen layers.
                __builder.OpenElement(40, "div");
                __builder.AddAttribute(41, "style", "position: fixed; inset: 0; z-index: 4;");
                // Creating the callback with this as receiver makes the component re-render after
                // the handler's task completes.
                __builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnScreenTapped.InvokeAsync("overlay")));
                __builder.CloseElement();
            }

            // Welcome arka planı
            if (Source.HasBackgroundMedia)
            {
                __builder.OpenElement(43, "div");
                __builder.AddAttribute(44, "class", "booth-bg");
                // The welcome opacity is applied to the wrapper, so both the video and the image
                // branch inherit it.
                __builder.AddAttribute(45, "style", "opacity: " + Fmt(Source.WelcomeBgOpacity) + ";");
                if (Source.IsBackgroundVideo)
                {
                    // The welcome video is muted while the attention grabber is up, or while
                    // paused with the pause screen showing its own background video; e.g. paused
                    // with the pause screen enabled but an image pause background gives muted =
                    // false.
                    bool muted = Source.IsAttentionGrabberVisible
                        || (Source.IsPaused && Source.IsPauseScreenEnabled && Source.HasPauseBackground && Source.IsPauseBackgroundVideo);
                    __builder.OpenComponent<BoothBackgroundVideo>(46);
                    __builder.AddComponentParameter(47, "Src", Source.BackgroundMediaSrc);
                    __builder.AddComponentParameter(48, "Muted", muted);
                    __builder.CloseComponent();
                }
                else
                {
                    __builder.OpenElement(49, "img");
                    __builder.AddAttribute(50, "src", Source.BackgroundMediaSrc);
                    __builder.AddAttribute(51, "alt");
                    // The image itself stays fully opaque; the wrapper above carries
                    // WelcomeBgOpacity.
                    __builder.AddAttribute(52, "style", "opacity:1;");
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }

            // Canlı kamera önizlemesi
            if (Source.IsLiveCameraVisible)
            {
                __builder.OpenElement(53, "div");
                __builder.AddAttribute(54, "id", "cameraBg");
                // Before the first frame, z-index 6 puts the preview and its spinner above the
                // logo and gallery (5); afterwards z-index 3 places it below the tap layer (4), so
                // taps over the preview reach the tap layer. GetCameraStyle output comes first and
                // must end with a complete declaration, since z-index follows directly.
                __builder.AddAttribute(55, "style", Source.GetCameraStyle() + " z-index: " + (_cameraReady ? 3 : 6).ToString()
                    + "; overflow: hidden; opacity: " + Fmt(Source.LivePreviewOpacity) + ";");
                __builder.OpenElement(56, "div");
                __builder.AddAttribute(57, "id", "camera-preview-slot");
                __builder.AddAttribute(58, "data-fill-mode", "Fullscreen");
                __builder.AddAttribute(59, "style", "position:absolute; inset:0; overflow:hidden; display:flex; align-items:center; justify-content:center;");
                __builder.AddMarkupContent(60, CameraPlaceholderMarkup);
                // The blurred spinner overlay is shown only until the first camera frame arrives.
                if (!_cameraReady)
                {
                    __builder.AddMarkupContent(61, "<div class=\"cam-loading-overlay\"><div class=\"cam-loading-spinner\"></div></div>");
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }

            // Logo
            if (Source.LogoPos >= 0)
            {
                __builder.OpenElement(62, "div");
                // A negative LogoPos hides the logo; any non-negative value is turned into
                // positioning CSS by ScreenLayoutHelper.
                __builder.AddAttribute(63, "style", ScreenLayoutHelper.GetElementPositionStyle(Source.LogoPos, "2.5%", "3.5%", false) + " z-index: 5;");
                __builder.OpenElement(64, "img");
                __builder.AddAttribute(65, "src", Source.LogoMediaSrc);
                __builder.AddAttribute(66, "alt", "Logo");
                __builder.AddAttribute(67, "style", "height: " + Source.LogoSizePx + "; width: auto; max-width: 40vw; object-fit: contain;");
                __builder.CloseElement();
                __builder.CloseElement();
            }

            // Galeri butonu
            if (Source.IsGalleryButtonVisible && Source.GalleryPos >= 0)
            {
                // On phones GalSize "Large" gives "90px" and any other value, including null,
                // gives "65px"; on other devices GalButtonSize is used as given. The same value
                // sizes the anchor width and the square stack box.
                string galSize = _isMobile ? (Source.GalSize == "Large" ? "90px" : "65px") : Source.GalButtonSize;
                __builder.OpenElement(68, "a");
                __builder.AddAttribute(69, "style", ScreenLayoutHelper.GetElementPositionStyle(Source.GalleryPos, "2.5%", "3.5%", false)
                    + " z-index: 5; display: flex; flex-direction: column; align-items: center; gap: 6px; cursor: pointer; text-decoration: none; width: " + galSize + ";");
                __builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Source.NavigateToGallery()));
                // Stops the click from bubbling to ancestor elements after NavigateToGallery is
                // called.
                __builder.AddEventStopPropagationAttribute(71, "onclick", true);
                __builder.OpenElement(72, "div");
                __builder.AddAttribute(73, "class", "gallery-stack");
                __builder.AddAttribute(74, "style", "width: " + galSize + "; height: " + galSize + ";");
                __builder.OpenElement(75, "img");
                __builder.AddAttribute(76, "class", "gallery-stack-back");
                // A null or empty thumbnail falls back to a bundled sample image; the front image
                // below does the same.
                __builder.AddAttribute(77, "src", string.IsNullOrEmpty(Source.GalleryBackThumbnailSrc) ? "img/sample-portrait.jpg" : Source.GalleryBackThumbnailSrc);
                __builder.AddAttribute(78, "alt");
                // With pointer events disabled on the images, clicks land on the enclosing anchor
                // and trigger its handler.
                __builder.AddAttribute(79, "style", "pointer-events: none;");
                __builder.CloseElement();
                __builder.AddMarkupContent(80, "\r\n            ");
                __builder.OpenElement(81, "img");
                __builder.AddAttribute(82, "class", "gallery-stack-front");
                __builder.AddAttribute(83, "src", string.IsNullOrEmpty(Source.GalleryMainThumbnailSrc) ? "img/sample-landscape.jpg" : Source.GalleryMainThumbnailSrc);
                __builder.AddAttribute(84, "alt");
                __builder.AddAttribute(85, "style", "pointer-events: none;");
                __builder.CloseElement();
                __builder.CloseElement();
                if (Source.GalShowLabels)
                {
                    __builder.OpenElement(86, "span");
                    __builder.AddAttribute(87, "class", "gallery-stack-label");
                    __builder.AddContent(88, Source.GalleryText);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }

            // Misafir QR
            if (Source.IsGuestQRVisible)
            {
                __builder.OpenElement(89, "div");
                __builder.AddAttribute(90, "class", "sharing-qr");
                __builder.AddAttribute(91, "style", "position: absolute; top: 2.5%; left: 2.5%; z-index: 10;");
                __builder.AddMarkupContent(92, "<div class=\"qr-box\"></div>\r\n        ");
                __builder.OpenElement(93, "div");
                __builder.AddAttribute(94, "class", "qr-label");
                __builder.AddContent(95, Source.QrInstructionText);
                __builder.CloseElement();
                __builder.CloseElement();
            }

            // Dashboard butonu
            __builder.OpenElement(96, "div");
            __builder.AddAttribute(97, "style", "position: relative; z-index: 9500;");
            __builder.OpenComponent<DashboardButtonComponent>(98);
            // While paused the dashboard button reads the pause position and opacity keys,
            // otherwise the welcome keys; its wrapper's z-index 9500 keeps it above every other
            // layer here except the attention grabber.
            __builder.AddComponentParameter(99, "PosKey", Source.IsPaused ? "PauseDashPos" : "WelcomeDashPos");
            __builder.AddComponentParameter(100, "OpacityKey", Source.IsPaused ? "PauseDashOpacity" : "WelcomeDashOpacity");
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(101, "\r\n\r\n");

            // Child content is placed after the dashboard button and before the attention grabber
            // and pause layers, so those later layers follow it in DOM order.
            __builder.AddContent(102, ChildContent);

            // Attention grabber
            if (Source.IsAttentionGrabberVisible)
            {
                __builder.OpenElement(103, "div");
                __builder.AddAttribute(104, "class", "attention-grabber-overlay");
                __builder.AddAttribute(105, "style", "position: fixed; inset: 0; z-index: 10000; background: #000; display: flex; align-items: center; justify-content: center; cursor: pointer;");
                // A tap anywhere on the overlay dismisses it with reason "tap"; the video branch
                // also dismisses with "video_ended" when playback finishes.
                __builder.AddAttribute(106, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Source.DismissAttentionGrabber("tap")));
                if (Source.IsAttentionGrabberVideo)
                {
                    __builder.OpenElement(107, "video");
                    __builder.AddAttribute(108, "id", "attentionGrabberVideo");
                    __builder.AddAttribute(109, "src", Source.AttentionGrabberMediaSrc);
                    __builder.AddAttribute(110, "autoplay");
                    __builder.AddAttribute(111, "playsinline");
                    __builder.AddAttribute(112, "disablepictureinpicture");
                    __builder.AddAttribute(113, "disableremoteplayback");
                    __builder.AddAttribute(114, "preload", "auto");
                    __builder.AddAttribute(115, "onended", EventCallback.Factory.Create<EventArgs>(this, () => Source.DismissAttentionGrabber("video_ended")));
                    // A plain string attribute, so it runs as an inline browser handler rather
                    // than a .NET callback; the video starts at opacity 0 and fades in over 100ms
                    // once it is actually playing.
                    __builder.AddAttribute(116, "onplaying", "this.style.opacity=1");
                    __builder.AddAttribute(117, "style", "width: 100%; height: 100%; object-fit: cover; pointer-events: none; background: #000; opacity: 0; transition: opacity 100ms;");
                    // Keying on the media source makes the renderer replace the video element when
                    // the source changes instead of reusing the old one.
                    __builder.SetKey(Source.AttentionGrabberMediaSrc);
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(118, "img");
                    __builder.AddAttribute(119, "src", Source.AttentionGrabberMediaSrc);
                    __builder.AddAttribute(120, "alt");
                    __builder.AddAttribute(121, "style", "width: 100%; height: 100%; object-fit: cover; pointer-events: none;");
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }

            // Pause ekranı
            if (Source.IsPaused)
            {
                __builder.OpenElement(122, "div");
                __builder.AddAttribute(123, "class", "pause-overlay");
                // When paused with the pause screen disabled, only an empty pause-overlay div is
                // rendered.
                if (Source.IsPauseScreenEnabled)
                {
                    __builder.OpenElement(124, "div");
                    __builder.AddAttribute(125, "class", "pause-overlay-bg-color");
                    __builder.AddAttribute(126, "style", "background: " + Source.BackgroundColor + ";");
                    __builder.CloseElement();
                    if (Source.HasPauseBackground)
                    {
                        // Formatted once and shared by the video and image branches.
                        string pauseOpacity = Fmt(Source.PauseBgOpacity);
                        if (Source.IsPauseBackgroundVideo)
                        {
                            __builder.OpenComponent<BoothBackgroundVideo>(127);
                            __builder.AddComponentParameter(128, "Src", Source.PauseBackgroundMediaSrc);
                            __builder.AddComponentParameter(129, "CssClass", "pause-overlay-media");
                            __builder.AddComponentParameter(130, "Style", "opacity: " + pauseOpacity + ";");
                            __builder.CloseComponent();
                        }
                        else
                        {
                            __builder.OpenElement(131, "img");
                            __builder.AddAttribute(132, "class", "pause-overlay-media");
                            __builder.AddAttribute(133, "src", Source.PauseBackgroundMediaSrc);
                            __builder.AddAttribute(134, "alt");
                            __builder.AddAttribute(135, "style", "opacity: " + pauseOpacity + ";");
                            __builder.CloseElement();
                        }
                    }
                    if (Source.PauseLogoPos >= 0)
                    {
                        __builder.OpenElement(136, "div");
                        __builder.AddAttribute(137, "class", "pause-logo-slot");
                        __builder.AddAttribute(138, "style", ScreenLayoutHelper.GetElementPositionStyle(Source.PauseLogoPos, "2.5%", "3.5%", false));
                        __builder.OpenElement(139, "img");
                        __builder.AddAttribute(140, "class", "pause-logo-img");
                        // The pause logo reuses LogoMediaSrc but has its own position and size.
                        __builder.AddAttribute(141, "src", Source.LogoMediaSrc);
                        __builder.AddAttribute(142, "alt", "Logo");
                        __builder.AddAttribute(143, "style", "height: " + Source.PauseLogoSizePx + "; width: auto; max-width: 40vw;");
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    if (Source.PauseContentPos >= 0)
                    {
                        __builder.OpenElement(144, "div");
                        __builder.AddAttribute(145, "class", "pause-content-slot");
                        __builder.AddAttribute(146, "style", ScreenLayoutHelper.GetElementPositionStyle(Source.PauseContentPos, "2.5%", "3.5%", false));
                        __builder.OpenElement(147, "div");
                        // PauseContentTextAlign serves both as the CSS text-align value and as a
                        // class suffix, e.g. "center" gives text-align: center and class
                        // pause-text-align-center.
                        __builder.AddAttribute(148, "style", "text-align: " + Source.PauseContentTextAlign + ";");
                        __builder.OpenElement(149, "h1");
                        __builder.AddAttribute(150, "class", "pause-title");
                        __builder.AddContent(151, Source.PauseTitle);
                        __builder.CloseElement();
                        __builder.AddMarkupContent(152, "\r\n                        ");
                        __builder.OpenElement(153, "div");
                        __builder.AddAttribute(154, "class", "pause-text pause-text-align-" + Source.PauseContentTextAlign);
                        // Casting to MarkupString inserts PauseText as raw HTML, whereas
                        // PauseTitle above is added as encoded text.
                        __builder.AddContent(155, (MarkupString)Source.PauseText);
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                }
                __builder.CloseElement();
            }
        }

        /// <summary>
        /// Runs before the first render, so Source has the JS runtime before any camera call; each
        /// subscription here is removed in DisposeAsync.
        /// </summary>
        protected override void OnInitialized()
        {
            Source.SetJSRuntime(JS);
            Source.StateChanged += OnSourceStateChanged;
            Source.FirstFrameReceived += OnFirstFrameReceived;
        }

        /// <summary>
        /// InvokeAsync runs StateHasChanged on the renderer's dispatcher, so Source may raise its
        /// events from any thread.
        /// </summary>
        private void OnSourceStateChanged() => InvokeAsync(StateHasChanged);
        private void OnFirstFrameReceived()
        {
            _cameraReady = true;
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Holds the source for which video playback was last started; it is cleared whenever the
        /// grabber is hidden, so the same source plays again the next time the grabber appears.
        /// </summary>
        private string? _lastAttentionGrabberSrc;
        // attentionGrabberVideo elementini sesli oynatmayı dener;
        // tarayıcı sesli oynatmayı engellerse sessiz oynatır.
        private const string AttentionGrabberPlayJs =
            "(function(){var v=document.getElementById('attentionGrabberVideo');if(!v)return;v.playsInline=true;v.muted=false;v.volume=1;var p=v.play();if(p&&p.catch)p.catch(function(){v.muted=true;var q=v.play();if(q&&q.catch)q.catch(function(){});});})()";

        /// <summary>
        /// Has two parts: a playback check for the attention-grabber video after every render, and
        /// one-time full-screen and camera setup after the first render.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Yalnız kaynak gerçekten değiştiğinde oynatmayı yeniden başlat.
            if (Source.IsAttentionGrabberVisible && Source.IsAttentionGrabberVideo
                && !string.IsNullOrEmpty(Source.AttentionGrabberMediaSrc)
                && _lastAttentionGrabberSrc != Source.AttentionGrabberMediaSrc)
            {
                // Recorded before the delay, so renders during the 150ms wait do not start a
                // second playback.
                _lastAttentionGrabberSrc = Source.AttentionGrabberMediaSrc;
                try
                {
                    // Video elementinin yerleşmesi için kısa gecikme.
                    await Task.Delay(150);
                    // Runs the playback script through the browser's eval; any failure in the
                    // delay or the call is ignored.
                    await JS.InvokeVoidAsync("eval", AttentionGrabberPlayJs);
                }
                catch { }
            }
            else if (!Source.IsAttentionGrabberVisible)
            {
                _lastAttentionGrabberSrc = null;
            }

            // Later renders stop here; the full-screen switch and camera start happen only once,
            // after a 100ms wait.
            if (!firstRender) return;
            await Task.Delay(100);
            await GalriVio.Client.InAppLibrary.UI.MAUI.Helpers.FullScreenHelper.EnterFullScreenAsync(0);
            // Disposal can happen during the awaits above, so the flag is rechecked before
            // starting the camera.
            if (_disposed) return;
            if (Source.IsLiveCameraVisible)
            {
                // The preview is started before the poller is attached, and outside the try, so
                // its exceptions are not swallowed. The poller uses the MJPEG URL only when
                // UseMjpegStream is true and the URL is non-empty; otherwise it calls
                // CameraPoller.init. Saved brightness is applied afterwards.
                await Source.StartCameraPreviewAsync();
                if (_disposed) return;
                try
                {
                    if (Source.UseMjpegStream && !string.IsNullOrEmpty(Source.MjpegStreamUrl))
                        await JS.InvokeVoidAsync("CameraPoller.start", Source.MjpegStreamUrl, "camera-preview-img", false);
                    else
                        await JS.InvokeVoidAsync("CameraPoller.init", "camera-preview-img", false);
                    await Source.ApplySavedBrightnessAsync();
                }
                catch { }
            }
        }

        /// <summary>
        /// Sets _disposed first so pending first-render steps stop, stops the preview and the JS
        /// poller when the live camera is visible, ignoring poller errors, then detaches both
        /// Source handlers.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            _disposed = true;
            if (Source.IsLiveCameraVisible)
            {
                Source.StopCameraPreview();
                try { await JS.InvokeVoidAsync("CameraPoller.stop"); } catch { }
            }
            Source.StateChanged -= OnSourceStateChanged;
            Source.FirstFrameReceived -= OnFirstFrameReceived;
        }
    }
}
