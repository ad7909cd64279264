/*
 * Renders a full-screen drawing editor over a captured photo or video and connects it to a
 * JavaScript drawing module that is called through IJSRuntime under the BoothDraw name. Markup and
 * styles are built in code, and theme colors and background media come from the sharing view
 * model. Tool choices are kept in fields and copied to the view model so they survive reopening.
 * They are forwarded to JavaScript only after initialization has succeeded. Initialization runs
 * once after the first render, when element references exist, and a failure at any step closes the
 * editor. Save and Cancel can be reached from the on-screen buttons and from a remote-control
 * binding, and both end by disposing the JavaScript side and calling CloseDrawing.
 */
using System.Globalization;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Styles;
using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using GalriVio.Client.RemoteControlLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.RemoteControlLibrary.Core.Enums;
using GalriVio.RemoteControlLibrary.Core.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Maui.Devices;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Pages;

/// <summary>
/// Lifecycle order: OnInitialized copies the remembered tool settings, the first render captures
/// element references, and OnAfterRenderAsync starts the JavaScript canvas. Dispose then releases
/// the JavaScript side without waiting for it.
/// </summary>
public class DrawingPage : ComponentBase, IDisposable
{
	/// <summary>
	/// Evaluated once per process because the field is static. Only the Phone idiom counts, so
	/// every other idiom gets the draggable desktop panel. This flag decides both which markup is
	/// emitted and whether initDragPanel is called.
	/// </summary>
	private static readonly bool _isMobile = DeviceInfo.Idiom == DeviceIdiom.Phone;

	/// <summary>
	/// These are filled by the reference captures during rendering, so they are usable only from
	/// the first OnAfterRenderAsync on. Per render, only one of _photoRef and _videoRef is
	/// captured, chosen by IsDrawVideoMode. _handleRef is captured only on non-phone devices, which
	/// matches the JavaScript calls that receive them.
	/// </summary>
	private ElementReference _stageRef, _frameRef, _photoRef, _videoRef, _canvasRef, _panelRef, _handleRef;
	/// <summary>
	/// Local eraser flag. While it is set, no brush chip, palette swatch or custom swatch renders
	/// as active.
	/// </summary>
	private bool _eraser;
	/// <summary>
	/// Set by Save. It shows the overlay, disables both action buttons and disables the remote save
	/// action.
	/// </summary>
	private bool _saving;
	/// <summary>
	/// True only when the JavaScript init call returned true. Every tool handler checks it before
	/// calling JavaScript. It also adds the ready class that fades in the frame and the desktop
	/// panel.
	/// </summary>
	private bool _initOk;
	/// <summary>
	/// Changed only by TogglePanel. It has no effect on desktop markup, because the open class is
	/// added only when _isMobile is true.
	/// </summary>
	private bool _panelExpanded; // mobilde araç paneli açık mı (masaüstünde hep açık)
	/// <summary>
	/// Swatch colors in render order. A color counts as custom when it is not an exact,
	/// case-sensitive string match for one of these entries; for example, a stored "#FF2D55" does
	/// not match "#ff2d55".
	/// </summary>
	private readonly string[] _palette = new string[]
		{ "#ffffff", "#c7c7cc", "#111111", "#ff2d55", "#ff9500", "#ffcc00", "#34c759", "#30d5c8", "#0a84ff", "#5e5ce6", "#af52de", "#ff2d92" };
	/// <summary>
	/// Brush sizes in the units passed to BoothDraw.setBrushSize. Each dot is drawn size + 10
	/// pixels wide, so 4, 10 and 20 give dots of 14, 20 and 30 pixels.
	/// </summary>
	private readonly int[] _sizes = new int[] { 4, 10, 20 };
	/// <summary>
	/// Each entry pairs the key sent to BoothDraw.setBrush with a text key resolved through Texts.
	/// It also holds inline SVG that is rendered raw as a MarkupString inside the brush chip.
	/// </summary>
	private readonly BrushDef[] _brushes = new BrushDef[]
	{
		new("pen", "DrawPen", "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M12 20h9\"/><path d=\"M16.5 3.5a2.12 2.12 0 0 1 3 3L7 19l-4 1 1-4Z\"/></svg>"),
		new("marker", "DrawMarker", "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"m9 11-6 6v3h9l3-3\"/><path d=\"m22 12-4.6 4.6a2 2 0 0 1-2.8 0l-5.2-5.2a2 2 0 0 1 0-2.8L14 4\"/></svg>"),
		new("neon", "DrawNeon", "<svg viewBox=\"0 0 24 24\" fill=\"currentColor\"><path d=\"M12 2.5l1.9 5.1 5.1 1.9-5.1 1.9L12 16.5l-1.9-5.1L5 9.5l5.1-1.9z\"/><circle cx=\"18.5\" cy=\"17.5\" r=\"1.4\"/><circle cx=\"5.5\" cy=\"5.5\" r=\"1.1\"/></svg>"),
		new("spray", "DrawSpray", "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><rect x=\"8\" y=\"9\" width=\"8\" height=\"12\" rx=\"2\"/><path d=\"M10 9V6h4v3\"/><path d=\"M18 4h.01M20 6h.01M20 3h.01\"/></svg>"),
		new("rainbow", "DrawRainbow", "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M22 17a10 10 0 0 0-20 0\"/><path d=\"M6 17a6 6 0 0 1 12 0\"/><path d=\"M10 17a2 2 0 0 1 4 0\"/></svg>")
	};
	private string _activeColor = "#ff2d55"; // fallback; OnInitialized VM'den override eder
	private int _activeSize = 10;
	private string _activeBrush = "neon";

	/// <summary>
	/// All four services are supplied by dependency injection before OnInitialized runs. The null!
	/// initializers only silence nullable warnings.
	/// </summary>
	[Inject] private IAppTelemetry Telemetry { get; set; } = null!;
	[Inject] private IJSRuntime JS { get; set; } = null!;
	/// <summary>
	/// The view model supplies theme CSS, button texts, the base image or video bytes and
	/// previously saved strokes. It also holds the remembered tool settings and the save and close
	/// operations.
	/// </summary>
	[Inject] private SharingPageBlazorViewModel ViewModel { get; set; } = null!;
	[Inject] private IGuestContentTexts Texts { get; set; } = null!;

	/// <summary>
	/// Each builder call carries a fixed sequence number that the renderer uses to match frames
	/// between renders. Conditional branches therefore keep their own numbers instead of sharing
	/// them.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<BoothVariables>(0);
		builder.CloseComponent();
		builder.AddMarkupContent(1, "\r\n");
		builder.OpenComponent<BoothBase>(2);
		builder.CloseComponent();
		builder.AddMarkupContent(3, "\r\n");
		builder.OpenComponent<BoothComponents>(4);
		builder.CloseComponent();
		builder.AddMarkupContent(5, "\r\n");

		// Registers this screen under the key "drawing" with the remote-control component. It
		// hands over one delegate that describes the available actions and one that runs them.
		builder.OpenComponent<RemoteScreenBinding>(6);
		builder.AddComponentParameter(7, "ScreenKey", "drawing");
		builder.AddComponentParameter(8, "Build", new Func<KioskState>(BuildRemoteState));
		builder.AddComponentParameter(9, "Execute", new Func<string, IReadOnlyDictionary<string, string?>, Task<bool>>(ExecuteRemoteAsync));
		builder.CloseComponent();
		builder.AddMarkupContent(10, "\r\n\r\n");

		// The style block is emitted again on every render, so changes to the view model's
		// background, accent, button and accent-foreground values apply on the next render.
		builder.OpenElement(11, "style");
		builder.AddMarkupContent(12, "\r\n\t.draw-page {\r\n\t\tposition: fixed;\r\n\t\tinset: 0;\r\n\t\tz-index: 50;\r\n\t\tdisplay: flex;\r\n\t\tflex-direction: column;\r\n\t\tbackground: ");
		builder.AddContent(13, ViewModel.BackgroundColorStyle);
		builder.AddMarkupContent(14, ";\r\n\t\t--draw-accent: ");
		builder.AddContent(15, ViewModel.AccentCss);
		builder.AddMarkupContent(16, ";\r\n\t\t--draw-btn: ");
		builder.AddContent(17, ViewModel.ButtonBgCss);
		builder.AddMarkupContent(18, ";\r\n\t\t--draw-text: ");
		builder.AddContent(19, ViewModel.ButtonTextColor);
		builder.AddMarkupContent(20, ";\r\n\t\ttouch-action: manipulation;\r\n\t}\r\n\r\n\t/* İçerik booth-bg (z-index:0) üstünde kalsın diye stage konumlu + z-index:1. */\r\n\t.draw-stage {\r\n\t\tposition: relative;\r\n\t\tz-index: 1;\r\n\t\tflex: 1 1 auto;\r\n\t\tdisplay: flex;\r\n\t\talign-items: center;\r\n\t\tjustify-content: center;\r\n\t\tmin-height: 0;\r\n\t\tpadding: 8px 16px;\r\n\t\toverflow: hidden;\r\n\t}\r\n\r\n\t.draw-frame {\r\n\t\tposition: relative;\r\n\t\tline-height: 0;\r\n\t\tborder-radius: 14px;\r\n\t\toverflow: hidden;\r\n\t\tbox-shadow: 0 12px 40px rgba(0,0,0,0.45);\r\n\t\t/* BoothDraw.init foto'yu yükleyip canvas'ı boyutlandırana kadar frame gizli — aksi halde\r\n\t\t   canvas'ın default 300x150 boyutu shadow+border ile \"boş transparent kutu\" flash'ı yapıyor.\r\n\t\t   _initOk (init tamamlandı) → .ready ile fade-in. */\r\n\t\topacity: 0;\r\n\t\ttransition: opacity 160ms ease;\r\n\t}\r\n\r\n\t.draw-frame.ready {\r\n\t\topacity: 1;\r\n\t}\r\n\r\n\t.draw-frame .draw-photo {\r\n\t\tposition: absolute;\r\n\t\tinset: 0;\r\n\t\twidth: 100%;\r\n\t\theight: 100%;\r\n\t\tobject-fit: cover;\r\n\t\tz-index: 1;\r\n\t\tpointer-events: none;\r\n\t}\r\n\r\n\t.draw-frame .canvas-container {\r\n\t\tposition: relative;\r\n\t\tz-index: 2;\r\n\t}\r\n\r\n\t.draw-frame canvas {\r\n\t\ttouch-action: none;\r\n\t}\r\n\r\n\t/* Sürüklenebilir toolbar paneli — renk + araçlar + kaydet/iptal tek blok.\r\n\t   Konum JS transform:translate ile taşınır (initDragPanel), localStorage'a kaydedilir. */\r\n\t.draw-panel {\r\n\t\tposition: fixed;\r\n\t\tleft: 0;\r\n\t\ttop: 0;\r\n\t\tz-index: 60;\r\n\t\tdisplay: flex;\r\n\t\tflex-direction: column;\r\n\t\tgap: 10px;\r\n\t\talign-items: center;\r\n\t\tpadding: 4px 16px 14px;\r\n\t\tbackground: rgba(18,18,24,0.55);\r\n\t\tbackdrop-filter: blur(14px);\r\n\t\t-webkit-backdrop-filter: blur(14px);\r\n\t\tborder: 1px solid rgba(255,255,255,0.10);\r\n\t\tborder-radius: 20px;\r\n\t\tbox-shadow: 0 12px 44px rgba(0,0,0,0.5);\r\n\t\twill-change: transform;\r\n\t\tuser-select: none;\r\n\t\t-webkit-user-select: none;\r\n\t}\r\n\r\n\t/* Masaüstü panel foto hazır olana kadar gizli → frame+foto ile AYNI ANDA belirir (panel'in foto'dan\r\n\t   önce gelip boş ortaya bakması önlenir). Mobil panel ayrı (display:none/flex ile _panelExpanded'a\r\n\t   bağlı) — :not(.mobile) ile dokunulmuyor. _initOk → .ready ile fade-in. */\r\n\t.draw-panel:not(.mobile) {\r\n\t\topacity: 0;\r\n\t\ttransition: opacity 160ms ease;\r\n\t}\r\n\r\n\t.draw-panel:not(.mobile).ready {\r\n\t\topacity: 1;\r\n\t}\r\n\r\n\t.draw-drag-handle {\r\n\t\twidth: 100%;\r\n\t\tdisplay: flex;\r\n\t\talign-items: center;\r\n\t\tjustify-content: center;\r\n\t\tgap: 8px;\r\n\t\tpadding: 6px 0 2px;\r\n\t\tcursor: move;\r\n\t\ttouch-action: none;\r\n\t\tcolor: rgba(255,255,255,0.55);\r\n\t}\r\n\r\n\t.draw-drag-handle .grip {\r\n\t\twidth: 46px;\r\n\t\theight: 5px;\r\n\t\tborder-radius: 3px;\r\n\t\tbackground: rgba(255,255,255,0.4);\r\n\t}\r\n\r\n\t.draw-drag-handle .grip-icon {\r\n\t\twidth: 16px;\r\n\t\theight: 16px;\r\n\t\topacity: 0.6;\r\n\t}\r\n\r\n\t.draw-toolbar {\r\n\t\tflex: 0 0 auto;\r\n\t\tdisplay: flex;\r\n\t\tflex-direction: column;\r\n\t\tgap: 12px;\r\n\t\talign-items: center;\r\n\t\tpadding: 2px 0 0;\r\n\t}\r\n\r\n\t/* Bölümlü satır: sol etiket + içerik (Fırça / Renk / Kalınlık). */\r\n\t.draw-row {\r\n\t\tdisplay: flex;\r\n\t\talign-items: center;\r\n\t\tgap: 12px;\r\n\t\twidth: 100%;\r\n\t}\r\n\r\n\t.draw-label {\r\n\t\tflex: 0 0 auto;\r\n\t\tmin-width: 64px;\r\n\t\tfont-size: 11px;\r\n\t\tfont-weight: 700;\r\n\t\tletter-spacing: 0.06em;\r\n\t\ttext-transform: uppercase;\r\n\t\tcolor: rgba(255,255,255,0.6);\r\n\t}\r\n\r\n\t.draw-brushes {\r\n\t\tdisplay: flex;\r\n\t\tgap: 7px;\r\n\t\tflex-wrap: wrap;\r\n\t\talign-items: center;\r\n\t}\r\n\r\n\t.draw-brush-btn {\r\n\t\tdisplay: inline-flex;\r\n\t\tflex-direction: column;\r\n\t\talign-items: center;\r\n\t\tgap: 3px;\r\n\t\tmin-width: 56px;\r\n\t\tpadding: 7px 6px;\r\n\t\tborder: none;\r\n\t\tborder-radius: 12px;\r\n\t\tbackground: rgba(255,255,255,0.12);\r\n\t\t/* Seçili olmayan çip koyu cam (rgba beyaz %12) — yazı/ikon butonun değil kartın üstünde\r\n\t\t   duruyor, o yüzden Button Text'e DEĞİL sabit beyaza bağlı. Button Text siyah seçildiğinde\r\n\t\t   fırça adları koyu camda kayboluyordu. Seçili haldeki renk .active kuralında. */\r\n\t\tcolor: #fff;\r\n\t\tfont-size: 10px;\r\n\t\tfont-weight: 600;\r\n\t\tcursor: pointer;\r\n\t\ttouch-action: manipulation;\r\n\t\ttransition: background 120ms ease;\r\n\t}\r\n\r\n\t.draw-brush-btn svg { width: 20px; height: 20px; }\r\n\r\n\t/* Seçili çipin zemini Primary (--draw-accent). Sabit #fff, Primary açık renk seçildiğinde\r\n\t   (ör. beyaz) fırça ikonunu ve adını görünmez yapıyordu → renk Primary'nin parlaklığına göre\r\n\t   siyah/beyaz seçiliyor (AccentForegroundCss). Koyu Primary'de davranış eskisiyle aynı. */\r\n\t.draw-brush-btn.active {\r\n\t\tbackground: var(--draw-accent);\r\n\t\tcolor: ");
		builder.AddContent(21, ViewModel.AccentForegroundCss);
		builder.AddMarkupContent(22, ";\r\n\t}\r\n\r\n\t.draw-brush-btn.eraser {\r\n\t\tmargin-left: 4px;\r\n\t\tbackground: rgba(255,255,255,0.06);\r\n\t}\r\n\r\n\t/* Silgi aktif olduğunda accent vurgusu — .eraser kuralı .active'i ezmesin diye\r\n\t   daha yüksek specificity (0,3,0) ile açıkça belirt. */\r\n\t.draw-brush-btn.eraser.active {\r\n\t\tbackground: var(--draw-accent);\r\n\t\tcolor: ");
		builder.AddContent(23, ViewModel.AccentForegroundCss);
		builder.AddMarkupContent(24, ";\r\n\t\tbox-shadow: 0 0 0 2px rgba(255,255,255,0.35);\r\n\t}\r\n\r\n\t.draw-mini-tools {\r\n\t\tdisplay: flex;\r\n\t\tgap: 8px;\r\n\t\tmargin-left: auto;\r\n\t}\r\n\r\n\t.draw-colors {\r\n\t\tdisplay: flex;\r\n\t\tgap: 10px;\r\n\t\tflex-wrap: wrap;\r\n\t\talign-items: center;\r\n\t\t/* Tam 7 swatch üstte, kalan 6 altta → panel daralır. 370px hem content-box (44px/swatch)\r\n\t\t   hem border-box (38px/swatch) durumunda 7 sığdırıp 8.'yi alt satıra iter. */\r\n\t\tmax-width: 370px;\r\n\t}\r\n\r\n\t.draw-swatch {\r\n\t\twidth: 38px;\r\n\t\theight: 38px;\r\n\t\tborder-radius: 50%;\r\n\t\tborder: 3px solid rgba(255,255,255,0.55);\r\n\t\tcursor: pointer;\r\n\t\tpadding: 0;\r\n\t\ttransition: transform 120ms ease, border-color 120ms ease;\r\n\t\ttouch-action: manipulation;\r\n\t}\r\n\r\n\t.draw-swatch.active {\r\n\t\ttransform: scale(1.18);\r\n\t\tborder-color: #fff;\r\n\t\tbox-shadow: 0 0 0 2px var(--draw-accent);\r\n\t}\r\n\r\n\t/* Custom renk seçici — rainbow gösterge + üzerinde şeffaf native color input.\r\n\t   span elementi olduğu için inline-block şart (yoksa width/height yok sayılır, swatch çöker). */\r\n\t.draw-swatch.custom {\r\n\t\tdisplay: inline-block;\r\n\t\tposition: relative;\r\n\t\toverflow: hidden;\r\n\t\tbackground: conic-gradient(#ff2d55, #ff9500, #ffcc00, #34c759, #30d5c8, #0a84ff, #af52de, #ff2d55);\r\n\t}\r\n\r\n\t.draw-swatch.custom input {\r\n\t\tposition: absolute;\r\n\t\tinset: -6px;\r\n\t\twidth: calc(100% + 12px);\r\n\t\theight: calc(100% + 12px);\r\n\t\topacity: 0;\r\n\t\tborder: none;\r\n\t\tpadding: 0;\r\n\t\tcursor: pointer;\r\n\t}\r\n\r\n\t.draw-tools {\r\n\t\tdisplay: flex;\r\n\t\tgap: 10px;\r\n\t\talign-items: center;\r\n\t\tflex-wrap: wrap;\r\n\t\tjustify-content: center;\r\n\t}\r\n\r\n\t.draw-tool {\r\n\t\tdisplay: inline-flex;\r\n\t\talign-items: center;\r\n\t\tgap: 7px;\r\n\t\tpadding: 9px 14px;\r\n\t\tborder-radius: 12px;\r\n\t\tborder: none;\r\n\t\tfont-size: 14px;\r\n\t\tfont-weight: 600;\r\n\t\tbackground: rgba(255,255,255,0.14);\r\n\t\t/* Fırça çipleriyle aynı gerekçe: koyu cam zemin → sabit beyaz, Button Text'e bağlanmaz. */\r\n\t\tcolor: #fff;\r\n\t\tcursor: pointer;\r\n\t\ttouch-action: manipulation;\r\n\t}\r\n\r\n\t.draw-tool.active {\r\n\t\tbackground: var(--draw-accent);\r\n\t\tcolor: ");
		builder.AddContent(25, ViewModel.AccentForegroundCss);
		builder.AddMarkupContent(26, ";\r\n\t}\r\n\r\n\t.draw-tool svg { width: 18px; height: 18px; }\r\n\r\n\t.draw-size {\r\n\t\tdisplay: inline-flex;\r\n\t\talign-items: center;\r\n\t\tgap: 8px;\r\n\t}\r\n\r\n\t.draw-size-dot {\r\n\t\tborder-radius: 50%;\r\n\t\tbackground: rgba(255,255,255,0.85);\r\n\t\tcursor: pointer;\r\n\t\tborder: 2px solid transparent;\r\n\t\ttouch-action: manipulation;\r\n\t}\r\n\r\n\t.draw-size-dot.active { border-color: var(--draw-accent); background: #fff; }\r\n\r\n\t.draw-actions {\r\n\t\tflex: 0 0 auto;\r\n\t\tdisplay: flex;\r\n\t\tgap: 12px;\r\n\t\tpadding: 2px 0 0;\r\n\t\tjustify-content: center;\r\n\t}\r\n\r\n\t.draw-action-btn {\r\n\t\tmin-width: 150px;\r\n\t\tpadding: 14px 22px;\r\n\t\tborder-radius: 14px;\r\n\t\tborder: none;\r\n\t\tfont-size: 16px;\r\n\t\tfont-weight: 700;\r\n\t\tcursor: pointer;\r\n\t\ttouch-action: manipulation;\r\n\t}\r\n\r\n\t/* Cancel koyu cam zeminli (Save'in aksine Button BG kullanmıyor) → yazısı da beyaz.\r\n\t   Save butonu Button BG + Button Text ikilisini kullanmaya devam ediyor, orası operatörün\r\n\t   ayarladığı gibi kalmalı. */\r\n\t.draw-action-btn.cancel {\r\n\t\tbackground: rgba(255,255,255,0.16);\r\n\t\tcolor: #fff;\r\n\t}\r\n\r\n\t.draw-action-btn.save {\r\n\t\tbackground: var(--draw-btn);\r\n\t\tcolor: var(--draw-text);\r\n\t}\r\n\r\n\t.draw-action-btn:disabled { opacity: 0.5; }\r\n\r\n\t/* Kaydetme overlay'i (video re-encode bekleme). */\r\n\t.draw-saving-overlay {\r\n\t\tposition: fixed;\r\n\t\tinset: 0;\r\n\t\tz-index: 100;\r\n\t\tdisplay: flex;\r\n\t\tflex-direction: column;\r\n\t\talign-items: center;\r\n\t\tjustify-content: center;\r\n\t\tgap: 18px;\r\n\t\tbackground: rgba(10, 10, 15, 0.72);\r\n\t\tbackdrop-filter: blur(6px);\r\n\t\t-webkit-backdrop-filter: blur(6px);\r\n\t}\r\n\r\n\t.draw-saving-spinner {\r\n\t\twidth: 54px;\r\n\t\theight: 54px;\r\n\t\tborder-radius: 50%;\r\n\t\tborder: 4px solid rgba(255, 255, 255, 0.18);\r\n\t\tborder-top-color: var(--draw-accent);\r\n\t\tanimation: draw-spin 0.9s linear infinite;\r\n\t\twill-change: transform;\r\n\t}\r\n\r\n\t@keyframes draw-spin { to { transform: rotate(360deg); } }\r\n\r\n\t.draw-saving-text {\r\n\t\tfont-size: 16px;\r\n\t\tfont-weight: 600;\r\n\t\tletter-spacing: 0.02em;\r\n\t\tcolor: #fff;\r\n\t}\r\n\r\n\t/* ── MOBİL: sağ-üst araç butonu (FAB) + kompakt popup ── */\r\n\t/* FAB sağ üstte (alt-orta dashboard butonuyla çakışmaz). Dokununca popup açılır. */\r\n\t.draw-fab {\r\n\t\tposition: fixed;\r\n\t\ttop: 12px;\r\n\t\tright: 12px;\r\n\t\tz-index: 70;\r\n\t\twidth: 48px;\r\n\t\theight: 48px;\r\n\t\tborder-radius: 50%;\r\n\t\tborder: 1px solid rgba(255,255,255,0.15);\r\n\t\tbackground: var(--draw-btn);\r\n\t\tcolor: var(--draw-text);\r\n\t\tdisplay: flex;\r\n\t\talign-items: center;\r\n\t\tjustify-content: center;\r\n\t\tcursor: pointer;\r\n\t\tbox-shadow: 0 8px 24px rgba(0,0,0,0.4);\r\n\t\tbackdrop-filter: blur(10px);\r\n\t\t-webkit-backdrop-filter: blur(10px);\r\n\t\ttouch-action: manipulation;\r\n\t}\r\n\t.draw-fab svg { width: 22px; height: 22px; }\r\n\t.draw-fab.open { background: rgba(28,28,36,0.92); color: #fff; }\r\n\r\n\t/* Mobil popup — sağ üstten açılan kompakt kart. Kapalıyken gizli (sadece FAB görünür). */\r\n\t.draw-panel.mobile {\r\n\t\tleft: auto;\r\n\t\ttop: 68px;\r\n\t\tright: 10px;\r\n\t\tbottom: auto;\r\n\t\ttransform: none;\r\n\t\twidth: min(86vw, 320px);\r\n\t\tmax-height: 76vh;\r\n\t\toverflow-y: auto;\r\n\t\tgap: 8px;\r\n\t\tpadding: 12px;\r\n\t\tborder-radius: 16px;\r\n\t\tdisplay: none;\r\n\t}\r\n\t.draw-panel.mobile.open {\r\n\t\tdisplay: flex;\r\n\t\tanimation: draw-pop 160ms ease;\r\n\t}\r\n\t@keyframes draw-pop {\r\n\t\tfrom { opacity: 0; transform: translateY(-8px) scale(0.96); }\r\n\t\tto   { opacity: 1; transform: translateY(0) scale(1); }\r\n\t}\r\n\r\n\t/* Popup içi kompakt ölçüler — etiket üstte, içerik altta (dar kart için dikey akış). */\r\n\t.draw-panel.mobile .draw-toolbar { width: 100%; gap: 10px; }\r\n\t.draw-panel.mobile .draw-row { gap: 6px; flex-wrap: wrap; }\r\n\t.draw-panel.mobile .draw-label { min-width: 100%; font-size: 9px; letter-spacing: 0.08em; }\r\n\t.draw-panel.mobile .draw-brushes { gap: 5px; }\r\n\t.draw-panel.mobile .draw-brush-btn { min-width: 42px; padding: 5px 4px; font-size: 8.5px; border-radius: 10px; gap: 2px; }\r\n\t.draw-panel.mobile .draw-brush-btn svg { width: 16px; height: 16px; }\r\n\t.draw-panel.mobile .draw-colors { max-width: none; gap: 7px; }\r\n\t.draw-panel.mobile .draw-swatch { width: 27px; height: 27px; border-width: 2px; }\r\n\t.draw-panel.mobile .draw-size { gap: 6px; }\r\n\t.draw-panel.mobile .draw-mini-tools { gap: 6px; margin-left: auto; }\r\n\t.draw-panel.mobile .draw-tool { padding: 6px 8px; font-size: 11px; gap: 4px; border-radius: 10px; }\r\n\t.draw-panel.mobile .draw-tool svg { width: 14px; height: 14px; }\r\n\t.draw-panel.mobile .draw-actions { width: 100%; gap: 8px; }\r\n\t.draw-panel.mobile .draw-action-btn { flex: 1; min-width: 0; padding: 11px 12px; font-size: 14px; border-radius: 12px; }\r\n");
		builder.CloseElement();
		builder.AddMarkupContent(27, "\r\n\r\n");

		builder.OpenElement(28, "div");
		builder.AddAttribute(29, "class", "draw-page");

		// Background media layer behind the stage. Its opacity is formatted with the invariant
		// culture so the CSS always uses a dot as decimal separator; for example, 0.456 becomes
		// "0.46" and 1 becomes "1".
		if (ViewModel.HasBackgroundMedia)
		{
			builder.OpenElement(30, "div");
			builder.AddAttribute(31, "class", "booth-bg");
			builder.AddAttribute(32, "style", $"opacity: {ViewModel.BgOpacity.ToString("0.##", CultureInfo.InvariantCulture)};");
			// Video backgrounds use the BoothBackgroundVideo component. Any other media is shown
			// as an image with empty alt text.
			if (ViewModel.IsBackgroundVideo)
			{
				builder.OpenComponent<BoothBackgroundVideo>(33);
				builder.AddComponentParameter(34, "Src", ViewModel.BackgroundMediaSrc);
				builder.CloseComponent();
			}
			else
			{
				builder.OpenElement(35, "img");
				builder.AddAttribute(36, "src", ViewModel.BackgroundMediaSrc);
				builder.AddAttribute(37, "alt");
				builder.AddAttribute(38, "style", "opacity:1;");
				builder.CloseElement();
			}
			builder.CloseElement();
		}

		builder.OpenComponent<DashboardButtonComponent>(39);
		builder.CloseComponent();

		// Full-screen overlay that shows from Save's immediate re-render until CloseDrawing. It
		// uses the same DrawSaving text key that replaces the save button label.
		if (_saving)
		{
			builder.OpenElement(40, "div");
			builder.AddAttribute(41, "class", "draw-saving-overlay");
			builder.AddMarkupContent(42, "<div class=\"draw-saving-spinner\"></div>\r\n\t\t\t");
			builder.OpenElement(43, "span");
			builder.AddAttribute(44, "class", "draw-saving-text");
			builder.AddContent(45, Texts.Get("DrawSaving"));
			builder.CloseElement();
			builder.CloseElement();
		}

		// Sahne: foto/video + üstündeki çizim canvas'ı.
		builder.OpenElement(46, "div");
		builder.AddAttribute(47, "class", "draw-stage");
		builder.AddElementReferenceCapture(48, r => _stageRef = r);
		builder.OpenElement(49, "div");
		// The ready class is added only after init has succeeded, so the frame stays transparent
		// until the canvas has been sized.
		builder.AddAttribute(50, "class", $"draw-frame {(_initOk ? "ready" : "")}");
		builder.AddElementReferenceCapture(51, r => _frameRef = r);
		// Video mode renders a looping, inline, autoplaying video element. Sound is not set here;
		// it is passed to BoothDraw.initVideo as a mute flag.
		if (ViewModel.IsDrawVideoMode)
		{
			builder.OpenElement(52, "video");
			builder.AddAttribute(53, "class", "draw-photo");
			builder.AddAttribute(54, "loop");
			builder.AddAttribute(55, "playsinline");
			builder.AddAttribute(56, "autoplay");
			builder.AddElementReferenceCapture(57, r => _videoRef = r);
			builder.CloseElement();
		}
		else
		{
			builder.OpenElement(58, "img");
			builder.AddAttribute(59, "class", "draw-photo");
			builder.AddAttribute(60, "alt", "");
			builder.AddElementReferenceCapture(61, r => _photoRef = r);
			builder.CloseElement();
		}
		// The drawing surface. BoothDraw receives this reference together with the stage and the
		// photo or video element.
		builder.OpenElement(62, "canvas");
		builder.AddElementReferenceCapture(63, r => _canvasRef = r);
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();

		// Phone layout only: a floating button opens and closes the tool panel and swaps its icon
		// between a close mark and the pen.
		if (_isMobile)
		{
			builder.OpenElement(64, "button");
			builder.AddAttribute(65, "type", "button");
			builder.AddAttribute(66, "class", $"draw-fab {(_panelExpanded ? "open" : "")}");
			// Because the EventCallback is created with this as receiver, the component re-renders
			// after TogglePanel returns. That re-render is what updates the open class and the
			// icon.
			builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePanel));
			builder.AddAttribute(68, "title", T("DrawBrush"));
			builder.AddAttribute(69, "aria-label", T("DrawBrush"));
			if (_panelExpanded)
			{
				builder.AddMarkupContent(70, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.4\" stroke-linecap=\"round\"><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line></svg>");
			}
			else
			{
				builder.AddMarkupContent(71, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M12 20h9\"></path><path d=\"M16.5 3.5a2.12 2.12 0 0 1 3 3L7 19l-4 1 1-4Z\"></path></svg>");
			}
			builder.CloseElement();
		}

		// Araç paneli (masaüstünde sürüklenebilir, mobilde FAB ile açılan popup).
		builder.OpenElement(72, "div");
		// Class example: on a phone with the panel open this yields "draw-panel mobile open ", and
		// on desktop after init it yields "draw-panel  ready". Extra spaces in a class list have
		// no effect.
		builder.AddAttribute(73, "class", $"draw-panel {(_isMobile ? "mobile" : "")} {(_isMobile && _panelExpanded ? "open" : "")} {(!_isMobile && _initOk ? "ready" : "")}");
		builder.AddElementReferenceCapture(74, r => _panelRef = r);

		// The drag handle exists only on desktop, which matches the initDragPanel call that needs
		// _handleRef.
		if (!_isMobile)
		{
			builder.OpenElement(75, "div");
			builder.AddAttribute(76, "class", "draw-drag-handle");
			builder.AddAttribute(77, "title", Texts.Get("DrawMove"));
			builder.AddElementReferenceCapture(78, r => _handleRef = r);
			builder.AddMarkupContent(79, "<span class=\"grip\"></span>\r\n\t\t\t");
			builder.AddMarkupContent(80, "<svg class=\"grip-icon\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><circle cx=\"9\" cy=\"6\" r=\"1.6\"></circle><circle cx=\"15\" cy=\"6\" r=\"1.6\"></circle><circle cx=\"9\" cy=\"12\" r=\"1.6\"></circle><circle cx=\"15\" cy=\"12\" r=\"1.6\"></circle><circle cx=\"9\" cy=\"18\" r=\"1.6\"></circle><circle cx=\"15\" cy=\"18\" r=\"1.6\"></circle></svg>");
			builder.CloseElement();
		}

		builder.OpenElement(81, "div");
		builder.AddAttribute(82, "class", "draw-toolbar");

		// Fırça satırı
		builder.OpenElement(83, "div");
		builder.AddAttribute(84, "class", "draw-row");
		builder.OpenElement(85, "span");
		builder.AddAttribute(86, "class", "draw-label");
		builder.AddContent(87, T("DrawBrush"));
		builder.CloseElement();
		builder.AddMarkupContent(88, "\r\n\t\t\t");
		builder.OpenElement(89, "div");
		builder.AddAttribute(90, "class", "draw-brushes");
		// Each lambda captures that iteration's own brush, so every chip calls SelectBrush with
		// its own key. A chip shows as active only when its key is the active brush and the eraser
		// is off.
		foreach (var brush in _brushes)
		{
			builder.OpenElement(91, "button");
			builder.AddAttribute(92, "class", $"draw-brush-btn {(brush.Key == _activeBrush && !_eraser ? "active" : "")}");
			builder.AddAttribute(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectBrush(brush.Key)));
			builder.AddAttribute(94, "title", T(brush.Loc));
			builder.AddContent(95, (MarkupString)brush.Icon);
			builder.AddMarkupContent(96, "\r\n\t\t\t\t\t\t");
			builder.OpenElement(97, "span");
			builder.AddContent(98, T(brush.Loc));
			builder.CloseElement();
			builder.CloseElement();
		}
		// The eraser chip toggles instead of selecting. Its active class depends on _eraser alone.
		builder.OpenElement(99, "button");
		builder.AddAttribute(100, "class", $"draw-brush-btn eraser {(_eraser ? "active" : "")}");
		builder.AddAttribute(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleEraser));
		builder.AddAttribute(102, "title", T("DrawEraser"));
		builder.AddMarkupContent(103, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M20 20H7L3 16a2 2 0 0 1 0-3l9-9a2 2 0 0 1 3 0l5 5a2 2 0 0 1 0 3l-8 8\"></path></svg>\r\n\t\t\t\t\t");
		builder.OpenElement(104, "span");
		builder.AddContent(105, T("DrawEraser"));
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(106, "\r\n\r\n\t\t");

		// Renk satırı
		builder.OpenElement(107, "div");
		builder.AddAttribute(108, "class", "draw-row");
		builder.OpenElement(109, "span");
		builder.AddAttribute(110, "class", "draw-label");
		builder.AddContent(111, T("DrawColor"));
		builder.CloseElement();
		builder.AddMarkupContent(112, "\r\n\t\t\t");
		builder.OpenElement(113, "div");
		builder.AddAttribute(114, "class", "draw-colors");
		// Same pattern as the brushes: each swatch passes its own color string, and no swatch is
		// active while the eraser is on.
		foreach (var color in _palette)
		{
			builder.OpenElement(115, "button");
			builder.AddAttribute(116, "class", $"draw-swatch {(color == _activeColor && !_eraser ? "active" : "")}");
			builder.AddAttribute(117, "style", $"background:{color};");
			builder.AddAttribute(118, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectColor(color)));
			builder.CloseElement();
		}
		// Custom picker: a transparent native color input laid over a gradient swatch. The input's
		// value shows the active color. The swatch is active when that color is outside the
		// palette and the eraser is off.
		builder.OpenElement(119, "span");
		builder.AddAttribute(120, "class", $"draw-swatch custom {(IsCustomActive ? "active" : "")}");
		builder.AddAttribute(121, "title", T("DrawCustomColor"));
		builder.OpenElement(122, "input");
		builder.AddAttribute(123, "type", "color");
		builder.AddAttribute(124, "value", _activeColor);
		// ChangeEventArgs.Value can be null. In that case null is passed on and SelectCustomColor
		// ignores it.
		builder.AddAttribute(125, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SelectCustomColor(e.Value?.ToString())));
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(126, "\r\n\r\n\t\t");

		// Kalınlık + geri al / temizle satırı
		builder.OpenElement(127, "div");
		builder.AddAttribute(128, "class", "draw-row");
		builder.OpenElement(129, "span");
		builder.AddAttribute(130, "class", "draw-label");
		builder.AddContent(131, T("DrawSize"));
		builder.CloseElement();
		builder.AddMarkupContent(132, "\r\n\t\t\t");
		builder.OpenElement(133, "div");
		builder.AddAttribute(134, "class", "draw-size");
		// Size dots are matched by exact value. A remembered size that is not in _sizes leaves
		// every dot inactive, but it is still sent to JavaScript after init.
		foreach (var size in _sizes)
		{
			builder.OpenElement(135, "button");
			builder.AddAttribute(136, "class", $"draw-size-dot {(size == _activeSize ? "active" : "")}");
			builder.AddAttribute(137, "style", $"width:{size + 10}px; height:{size + 10}px;");
			builder.AddAttribute(138, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectSize(size)));
			builder.CloseElement();
		}
		builder.CloseElement();
		builder.AddMarkupContent(139, "\r\n\t\t\t");
		builder.OpenElement(140, "div");
		builder.AddAttribute(141, "class", "draw-mini-tools");
		// Undo and Clear have no active state. They log, and they act on the canvas only after
		// init has succeeded.
		builder.OpenElement(142, "button");
		builder.AddAttribute(143, "class", "draw-tool");
		builder.AddAttribute(144, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Undo));
		builder.AddAttribute(145, "title", T("DrawUndo"));
		builder.AddMarkupContent(146, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><polyline points=\"1 4 1 10 7 10\"></polyline><path d=\"M3.51 15a9 9 0 1 0 2.13-9.36L1 10\"></path></svg>\r\n\t\t\t\t\t");
		builder.AddContent(147, T("DrawUndo"));
		builder.CloseElement();
		builder.AddMarkupContent(148, "\r\n\t\t\t\t");
		builder.OpenElement(149, "button");
		builder.AddAttribute(150, "class", "draw-tool");
		builder.AddAttribute(151, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearAll));
		builder.AddAttribute(152, "title", T("DrawClear"));
		builder.AddMarkupContent(153, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><polyline points=\"3 6 5 6 21 6\"></polyline><path d=\"M19 6l-1 14a2 2 0 0 1-2 2H8a2 2 0 0 1-2-2L5 6\"></path><path d=\"M10 11v6M14 11v6\"></path></svg>\r\n\t\t\t\t\t");
		builder.AddContent(154, T("DrawClear"));
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(155, "\r\n\r\n\t");

		// İptal / Kaydet
		builder.OpenElement(156, "div");
		builder.AddAttribute(157, "class", "draw-actions");
		builder.OpenElement(158, "button");
		builder.AddAttribute(159, "class", "draw-action-btn cancel");
		builder.AddAttribute(160, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
		// Both actions are disabled while saving. Together with the guard at the top of Save, this
		// stops a second save from the page.
		builder.AddAttribute(161, "disabled", _saving);
		builder.AddContent(162, ViewModel.DrawCancelButtonText);
		builder.CloseElement();
		builder.AddMarkupContent(163, "\r\n\t\t");
		builder.OpenElement(164, "button");
		builder.AddAttribute(165, "class", "draw-action-btn save");
		builder.AddAttribute(166, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
		builder.AddAttribute(167, "disabled", _saving);
		builder.AddContent(168, _saving ? Texts.Get("DrawSaving") : ViewModel.DrawSaveButtonText);
		builder.CloseElement();
		builder.CloseElement();

		builder.CloseElement();
		builder.CloseElement();
	}

	/// <summary>
	/// Shorthand for Texts.Get, used by the panel labels and titles.
	/// </summary>
	private string T(string key) => Texts.Get(key);

	/// <summary>
	/// Opens or closes the mobile popup. No explicit re-render is needed, because the button's
	/// EventCallback triggers one.
	/// </summary>
	private void TogglePanel()
	{
		_panelExpanded = !_panelExpanded;
		Telemetry.Log("drawing_panel_toggled", ("is_open", _panelExpanded));
	}

	/// <summary>
	/// True when the eraser is off and the active color is not a palette entry. For example,
	/// "#123456" from the picker lights the custom swatch and no palette swatch.
	/// </summary>
	private bool IsCustomActive => !_eraser && Array.IndexOf(_palette, _activeColor) < 0;

	/// <summary>
	/// Runs before the first render, so the first markup already marks the remembered brush, color
	/// and size as active.
	/// </summary>
	protected override void OnInitialized()
	{
		// Son kullanılan araçları hatırla — draw her açılışında varsayılana dönme.
		_activeBrush = ViewModel.LastBrush;
		_activeColor = ViewModel.LastColor;
		_activeSize  = ViewModel.LastSize;
	}

	/// <summary>
	/// Runs the JavaScript setup only on the first call, because element references are unset
	/// before the first render completes.
	/// </summary>
	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		if (!firstRender)
		{
			return;
		}

		try
		{
			// Drag-panel setup runs first and does not depend on the media. It passes a storage
			// key under which the panel position is kept.
			if (!_isMobile)
			{
				await JS.InvokeVoidAsync("BoothDraw.initDragPanel", _panelRef, _handleRef, "boothDrawPanelPos");
			}

			bool ok;
			// Both branches fetch bytes from the view model. On null or empty data they close at
			// once and skip the JavaScript init.
			if (ViewModel.IsDrawVideoMode)
			{
				var videoBytes = await ViewModel.GetDrawTargetVideoBytesAsync();
				if (videoBytes is null || videoBytes.Length == 0)
				{
					ViewModel.CloseDrawing();
					return;
				}
				ok = await JS.InvokeAsync<bool>(
					"BoothDraw.initVideo",
					_canvasRef, _stageRef, _videoRef, videoBytes, "video/mp4", !ViewModel.IsResultVideoSoundOn);
				_initOk = ok;
			}
			else
			{
				var baseBytes = await ViewModel.GetDrawBaseImageBytesAsync();
				if (baseBytes is null || baseBytes.Length == 0)
				{
					ViewModel.CloseDrawing();
					return;
				}
				// The MIME type is chosen by LooksLikePng, and any data that does not match is
				// labeled JPEG.
				var mime = LooksLikePng(baseBytes) ? "image/png" : "image/jpeg";
				ok = await JS.InvokeAsync<bool>(
					"BoothDraw.init",
					_canvasRef, _stageRef, _photoRef, baseBytes, mime);
				_initOk = ok;
			}

			// After a successful init, saved strokes are restored first and then the current
			// brush, color and size are pushed. The fields are read after the awaits, so a tool
			// picked while init was pending is the one applied. OnAfterRenderAsync does not
			// re-render on its own, so the ready classes appear only after the explicit re-render
			// below.
			if (_initOk)
			{
				var existingJson = ViewModel.GetDrawStrokesJson();
				if (!string.IsNullOrEmpty(existingJson))
				{
					await JS.InvokeVoidAsync("BoothDraw.loadStrokes", existingJson);
				}
				// Aracı/rengi Draw'un kendi fırça (BoothDraw) API'sine aktar — NOT DrawingCanvas.*.
				await JS.InvokeVoidAsync("BoothDraw.setBrush", _activeBrush);
				await JS.InvokeVoidAsync("BoothDraw.setColor", _activeColor);
				await JS.InvokeVoidAsync("BoothDraw.setBrushSize", _activeSize);
				// Panelin ilk paintte gizli kalmasını düzelt — ilk paintle sırayla ready'e geçer.
				await InvokeAsync(StateHasChanged);
				// Returning here skips the CloseDrawing below, which is reached only when init
				// returned false.
				return;
			}

			// Init başarısız → defansif: boş shell flash'ı olmasın diye sessiz kapat.
			ViewModel.CloseDrawing();
		}
		catch
		{
			// JS init hatası → sessiz kapat.
			ViewModel.CloseDrawing();
		}
	}

	/// <summary>
	/// Compares the first four bytes with fixed values. The length check requires more than four
	/// bytes, so an array of exactly four bytes never matches.
	/// </summary>
	private static bool LooksLikePng(byte[] b)
		=> b.Length > 4 && b[0] == 137 && b[1] == 80 && b[2] == 78 && b[3] == 71;

	/// <summary>
	/// Stores the key locally and in the view model, turns off the local eraser flag and logs. It
	/// forwards the key to BoothDraw only after init has succeeded; before that, OnAfterRenderAsync
	/// sends the stored value.
	/// </summary>
	private async Task SelectBrush(string key)
	{
		_activeBrush = key;
		ViewModel.LastBrush = key;
		// Silgi iken bir fırçaya geçer geçmez silgiden çıkar.
		_eraser = false;
		Telemetry.Log("drawing_brush_selected", ("brush", key));
		if (_initOk) await JS.InvokeVoidAsync("BoothDraw.setBrush", key);
	}

	/// <summary>
	/// Palette path. It follows the same order as SelectBrush, and its telemetry marks the color as
	/// not custom.
	/// </summary>
	private async Task SelectColor(string c)
	{
		_activeColor = c;
		ViewModel.LastColor = c;
		// Bir renge dokununca silgiden çık.
		_eraser = false;
		Telemetry.Log("drawing_color_selected", ("color", c), ("is_custom", false));
		if (_initOk) await JS.InvokeVoidAsync("BoothDraw.setColor", c);
	}

	/// <summary>
	/// Picker path: null or blank values are dropped without changing any state. Otherwise it
	/// mirrors SelectColor, with the custom flag set in telemetry.
	/// </summary>
	private async Task SelectCustomColor(string? value)
	{
		if (string.IsNullOrWhiteSpace(value))
		{
			return;
		}
		_activeColor = value;
		ViewModel.LastColor = value;
		_eraser = false;
		Telemetry.Log("drawing_color_selected", ("color", value), ("is_custom", true));
		if (_initOk) await JS.InvokeVoidAsync("BoothDraw.setColor", value);
	}

	/// <summary>
	/// Unlike brush and color changes, a size change leaves eraser mode as it is.
	/// </summary>
	private async Task SelectSize(int s)
	{
		_activeSize = s;
		ViewModel.LastSize = s;
		Telemetry.Log("drawing_size_selected", ("size", s));
		if (_initOk) await JS.InvokeVoidAsync("BoothDraw.setBrushSize", s);
	}

	/// <summary>
	/// Sends the new flag value, so JavaScript receives true when eraser mode is entered and false
	/// when it is left.
	/// </summary>
	private async Task ToggleEraser()
	{
		_eraser = !_eraser;
		Telemetry.Log("drawing_eraser_toggled", ("is_active", _eraser));
		if (_initOk) await JS.InvokeVoidAsync("BoothDraw.setEraser", _eraser);
	}

	/// <summary>
	/// Telemetry is logged even when init has not succeeded and the JavaScript call is skipped.
	/// </summary>
	private async Task Undo()
	{
		Telemetry.Log("drawing_undo");
		if (_initOk) await JS.InvokeVoidAsync("BoothDraw.undo");
	}

	/// <summary>
	/// Same gating as Undo: the clear request reaches BoothDraw only after a successful init.
	/// </summary>
	private async Task ClearAll()
	{
		Telemetry.Log("drawing_cleared");
		if (_initOk) await JS.InvokeVoidAsync("BoothDraw.clear");
	}

	/// <summary>
	/// Logs both an event and a detailed entry. It then starts JavaScript disposal without waiting
	/// for it and closes the drawing.
	/// </summary>
	private void Cancel()
	{
		Telemetry.Event("drawing_cancelled");
		Telemetry.Log("drawing_cancelled",
			("is_draw_video_mode", ViewModel.IsDrawVideoMode), ("has_existing_drawn_result", ViewModel.HasExistingDrawnResult));
		_ = SafeDisposeJsAsync();
		ViewModel.CloseDrawing();
	}

	/// <summary>
	/// Returns early when a save is already running or init never succeeded. Otherwise it asks
	/// JavaScript whether strokes exist. With no strokes and no existing drawn result, it closes
	/// without saving; in every other case it exports and saves, then disposes and closes.
	/// </summary>
	private async Task Save()
	{
		if (_saving || !_initOk)
		{
			return;
		}
		_saving = true;

		// Boş çizim → PNG almaya/kaydetmeye gerek yok.
		bool hasStrokesJs;
		// If the stroke check throws, _saving is cleared so the page is not left locked, and the
		// exception goes on to the caller.
		try
		{
			hasStrokesJs = await JS.InvokeAsync<bool>("BoothDraw.hasStrokes");
		}
		catch
		{
			_saving = false;
			throw;
		}
		// With zero strokes but an existing drawn result, the export and save still run.
		if (!hasStrokesJs && !ViewModel.HasExistingDrawnResult)
		{
			await SafeDisposeJsAsync();
			ViewModel.CloseDrawing();
			return;
		}

		Telemetry.Event("drawing_saved");
		Telemetry.Log("drawing_saved",
			("is_draw_video_mode", ViewModel.IsDrawVideoMode), ("has_existing_drawn_result", ViewModel.HasExistingDrawnResult), ("had_strokes", hasStrokesJs));
		// _saving is already set, and the immediate render before the long awaits shows the
		// overlay and disables both buttons. It is never reset, because every path below ends in
		// CloseDrawing.
		StateHasChanged();
		try
		{
			// Strokes (JSON) her yolda gönder.
			var strokesJson = await JS.InvokeAsync<string>("BoothDraw.getStrokesJson");
			// Video mode exports only the stroke layer and passes it to SaveDrawingVideoAsync.
			// Photo mode exports the composed image for SaveDrawingAsync. In both modes the
			// strokes JSON is saved alongside, and an empty or undecodable export skips the save
			// but still closes.
			if (ViewModel.IsDrawVideoMode)
			{
				var overlayDataUrl = await JS.InvokeAsync<string?>("BoothDraw.exportStrokesPng");
				var overlayBytes = DataUrlToBytes(overlayDataUrl);
				if (overlayBytes is { Length: > 0 })
				{
					await ViewModel.SaveDrawingVideoAsync(overlayBytes, strokesJson);
				}
			}
			else
			{
				var dataUrl = await JS.InvokeAsync<string?>("BoothDraw.exportPng");
				var bytes = DataUrlToBytes(dataUrl);
				if (bytes is { Length: > 0 })
				{
					await ViewModel.SaveDrawingAsync(bytes, strokesJson);
				}
			}
		}
		catch
		{
			// PNG export başarısızsa sessiz devam et → finally kapatır.
		}
		finally
		{
			// Runs after success, after a swallowed export error and after an empty export, so the
			// editor closes once the save path has begun.
			await SafeDisposeJsAsync();
			ViewModel.CloseDrawing();
		}
	}

	/// <summary>
	/// Treats everything after the first comma as base64, or the whole string when there is no
	/// comma. Null or empty input and invalid base64 both return null. A 12-character payload
	/// decodes to 9 bytes.
	/// </summary>
	private static byte[]? DataUrlToBytes(string? dataUrl)
	{
		if (string.IsNullOrEmpty(dataUrl))
		{
			return null;
		}
		var comma = dataUrl.IndexOf(',');
		var b64 = comma >= 0 ? dataUrl[(comma + 1)..] : dataUrl;
		try { return Convert.FromBase64String(b64); }
		catch { return null; }
	}

	/// <summary>
	/// Errors are swallowed because disposal can run more than once per page: after Save or Cancel,
	/// and again from Dispose.
	/// </summary>
	private async Task SafeDisposeJsAsync()
	{
		try { await JS.InvokeVoidAsync("BoothDraw.dispose"); } catch { /* already disposed / JS gone */ }
	}

	/// <summary>
	/// Dispose cannot await, so the JavaScript cleanup is started and left to finish after the
	/// component is gone.
	/// </summary>
	public void Dispose() => _ = SafeDisposeJsAsync();

	// Uzak kontrol: çizimde iken de uzaktan onayla/iptal edilebilsin.
	private KioskState BuildRemoteState() => new()
	{
		Actions =
		{
			new RemoteAction { Id = "save", Label = ViewModel.DrawSaveButtonText, Style = RemoteActionStyle.Primary, Enabled = !_saving },
			new RemoteAction { Id = "cancel", Label = ViewModel.DrawCancelButtonText, Style = RemoteActionStyle.Secondary },
		},
	};

	/// <summary>
	/// Maps remote action ids to the same handlers as the buttons; the matching state lists save,
	/// disabled while saving, and an always-enabled cancel. "save" returns true even when Save
	/// exits early through its guards, and an exception thrown by Save propagates to the caller.
	/// Unknown ids return false, and args is not read.
	/// </summary>
	private async Task<bool> ExecuteRemoteAsync(string actionId, IReadOnlyDictionary<string, string?> args)
	{
		switch (actionId)
		{
			case "save":
				await Save();
				return true;
			case "cancel":
				Cancel();
				return true;
			default:
				return false;
		}
	}

	/// <summary>
	/// Describes one brush chip: Key goes to JavaScript, Loc to the text lookup and Icon into raw
	/// markup.
	/// </summary>
	private record BrushDef(string Key, string Loc, string Icon);
}
