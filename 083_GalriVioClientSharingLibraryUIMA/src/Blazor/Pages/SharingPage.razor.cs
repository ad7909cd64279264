/*
 * Renders a booth's result-and-sharing screen: the current result image or video, share, print and
 * custom action buttons, a QR code, gallery and progress stacks, and overlays for email, phone,
 * print quantity, country choice and alerts. Displayed state comes from the injected view model.
 * OnInitialized subscribes to its events, StateChanged triggers re-renders, and its input and
 * alert requests open this page's overlays. After every render a chain of script calls binds
 * navigation, swipe, video loading and muting, and script calls back through a
 * DotNetObjectReference. A remote binding mirrors the page as a KioskState and routes remote
 * action ids into the same view model calls.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.InAppLibrary.Enums;
using GalriVio.Client.InAppLibrary.Interfaces;
using GalriVio.Client.InAppLibrary.Models;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Styles;
using GalriVio.Client.InAppLibrary.UI.MAUI.Helpers;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.Audio;
using GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.Styles;
using GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SharingLibrary.UI.MAUI.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Maui.Devices;
using GalriVio.RemoteControlLibrary.Core.Enums;
using GalriVio.RemoteControlLibrary.Core.Models;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using GalriVio.Client.RemoteControlLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.Helpers;
using GalriVio.Client.SmsServiceLibrary.Helpers;
using System.Diagnostics;
using System.Globalization;

namespace GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.Pages
{
	public class SharingPage : ComponentBase, IDisposable
	{
		[Inject] private IAppTelemetry Telemetry { get; set; } = default!;
		
		/// <summary>
		/// All script calls go through this runtime. Several pass script text built in this class
		/// to eval; the rest call named functions on AiAssetsUtils, SwipeNav or the window.
		/// </summary>
		[Inject] private IJSRuntime JS { get; set; } = default!;
		/// <summary>
		/// Source of nearly everything rendered. Its StateChanged, ShowInputRequested,
		/// ShowAlertRequested and HideInputRequested events are attached in OnInitialized and
		/// detached in Dispose, so this page only reacts while it is alive.
		/// </summary>
		[Inject] private SharingPageBlazorViewModel ViewModel { get; set; } = default!;
		/// <summary>
		/// Localized texts for the Uploading label, the country picker title and the remote Close,
		/// CountryCode and Cancel labels. Where the remote needs a value, a null result falls back
		/// to fixed English text.
		/// </summary>
		[Inject] private IGuestTexts Texts { get; set; } = default!;
		/// <summary>
		/// Set first in Dispose. It is checked after each await in the render chain, in the timer
		/// callback, in OnStateChanged, in OnResultSwipe and before the last re-render of a custom
		/// action, so work that outlives the component stops instead of touching a disposed page.
		/// </summary>
		private bool _disposed;
		/// <summary>
		/// Input overlay state: which form is shown, its title, the quantity cap and the values
		/// typed so far. OnShowInputRequested resets all of them. They are edited on screen or
		/// through ApplyRemoteInput, and they are passed to ViewModel.SubmitInput on send.
		/// </summary>
		private bool _isInputOpen;
		private FormInputType _inputType;
		/// <summary>
		/// A null cap means none was supplied. IncreaseQuantity then falls back to ten steps,
		/// ApplyRemoteInput to 99, and the remote option list to 10 entries.
		/// </summary>
		private int? _inputMax;
		private string _inputTitle = string.Empty;
		/// <summary>
		/// On-screen typing stores the phone text exactly as entered. Only remote input strips it
		/// down to digits.
		/// </summary>
		private string _phone = string.Empty;
		/// <summary>
		/// _countryCode holds the dial code that is sent with a phone number, and _countryIso holds
		/// the two-letter code used to look up the selected country. SelectCountry and
		/// ApplyRemoteInput always set both together.
		/// </summary>
		private string _countryCode = string.Empty;
		private string _countryIso = string.Empty;
		private string _email = string.Empty;

		/// <summary>
		/// The +/- buttons move _quantity in whole multiples of _quantityStep, starting at one
		/// step. Remote input can set any value from 1 to the cap.
		/// </summary>
		private int _quantity = 1;
		private int _quantityStep = 1;
		private bool _isAlertOpen;
		private string _alertTitle = string.Empty;
		private string _alertMessage = string.Empty;
		/// <summary>
		/// While true, the photo frame is darkened, the small QR box is hidden with
		/// visibility:hidden so it keeps its layout space, and the enlarged QR card is rendered.
		/// </summary>
		private bool _isQrExpanded;
		private bool _isFullscreenOpen;
		/// <summary>
		/// While false, the result video stays mounted but collapsed to zero size, and the still
		/// image stands in for it. OnSharingVideoReady sets it; OnStateChanged clears it whenever
		/// the video source changes.
		/// </summary>
		private bool _videoReady;
		/// <summary>
		/// Last video source seen by OnStateChanged, or empty when no video is visible. A
		/// difference from the current source is what resets _videoReady.
		/// </summary>
		private string _loadedVideoSrc = string.Empty;
		/// <summary>
		/// Created once and reused for SwipeNav.attach and loadSharingVideo, so script holds a
		/// single handle to this instance until Dispose releases it.
		/// </summary>
		private DotNetObjectReference<SharingPage>? _selfRef;
		/// <summary>
		/// Script run through eval against the inline video inside #photoFrame. The first pauses it
		/// if it is playing; the second plays it if it is paused and swallows a rejected play()
		/// promise, so a refused autoplay raises no script error.
		/// </summary>
		private const string PauseInlineResultVideoJs = "(function(){var v=document.querySelector('#photoFrame video');if(v&&!v.paused)v.pause();})()";
		private const string ResumeInlineResultVideoJs = "(function(){var v=document.querySelector('#photoFrame video');if(v&&v.paused){var p=v.play();if(p&&p.catch)p.catch(function(){});}})()";
		/// <summary>
		/// Remote action ids shared by BuildRemoteState, which offers them, and ExecuteRemoteAsync,
		/// which handles them. Both sides read the same constants, so the ids stay in step.
		/// </summary>
		private const string RemoteDone = "done";
		private const string RemoteUseAgain = "useagain";

		/// <summary>
		/// Values stored by LogStateSnapshot for comparison on its next call. _stateLogInitialized
		/// stays false until the first snapshot seeds them.
		/// </summary>
		private bool _prevPrintVisible;
		private bool _prevResultLoadingVisible;
		private bool _prevResultVideoVisible;
		private string _prevResultImageSrc = string.Empty;
		private string _prevResultVideoSrc = string.Empty;
		private bool _prevErrorStatus;
		private bool _stateLogInitialized;

		/// <summary>
		/// Loading flag as of the last state change. OnStateChanged compares against it so it acts
		/// only on transitions into and out of loading.
		/// </summary>
		private bool _wasResultLoading;
		/// <summary>
		/// Keeps Dispose from playing the thank-you voice more than once for this instance.
		/// </summary>
		private bool _thankYouPlayed;
		/// <summary>
		/// Processing timer state. The timer ticks once a second while the result loads. The
		/// seconds shown under the spinner are computed from _processingStartedAt rather than
		/// counted, so a late or missed tick does not make the number drift.
		/// </summary>
		private System.Threading.Timer? _processingTimer;
		private DateTime? _processingStartedAt;
		private int _processingElapsedSeconds;
		/// <summary>
		/// Counts OnAfterRenderAsync calls; each count is handed to the render chain as its pass
		/// number.
		/// </summary>
		private int _renderPassNo;

		/// <summary>
		/// Caches for the Arm*Handler and *InputHandler properties. Each handler is built on first
		/// use and the same instance is handed to the renderer on every later render.
		/// </summary>
		private Action? _armInput;
		private Action? _armAlert;
		private Action? _armFullscreen;
		private Action? _armQr;
		private Action<ChangeEventArgs>? _emailInput;
		private Action<ChangeEventArgs>? _phoneInput;

		/// <summary>
		/// One guard per overlay. It is marked opened when its overlay opens and armed by
		/// pointerdown on that overlay's layer, and the matching Close method consults it whenever
		/// the close comes from the backdrop.
		/// </summary>
		private readonly BackdropGuard _inputBackdrop = new();
		private readonly BackdropGuard _alertBackdrop = new();
		private readonly BackdropGuard _fullscreenBackdrop = new();
		private readonly BackdropGuard _qrBackdrop = new();

		/// <summary>
		/// Every SharingActionInfo registration resolved from the container.
		/// BuildCustomSharingActions reduces them to _customSharingActions once, in OnInitialized.
		/// </summary>
		[Inject] private IEnumerable<SharingActionInfo> RegisteredSharingActions { get; set; } = default!;
		private List<SharingActionInfo> _customSharingActions = new();
		/// <summary>
		/// Ids of custom actions whose click handler is still running. It blocks a second click on
		/// the same action and drives that button's spinner and disabled state.
		/// </summary>
		private readonly HashSet<string> _busyActionIds = new();

		/// <summary>
		/// Deduplicates registrations by Id, skipping null or empty ids, and keeps the last one for
		/// a repeated id. Only then does it keep Enabled entries, ordered by Order. Example: A
		/// (order 2), B (order 1), then A again (order 0, disabled) leaves only B, because the
		/// second A replaced the first before the Enabled filter ran.
		/// </summary>
		private void BuildCustomSharingActions()
		{
			var byId = new Dictionary<string, SharingActionInfo>();
			foreach (var a in RegisteredSharingActions)
			{
				if (string.IsNullOrEmpty(a.Id))
					continue;
				if (byId.ContainsKey(a.Id))
					Trace.WriteLine($"[SharingPage] duplicate sharing action '{a.Id}' — last registration wins");
				byId[a.Id] = a;
			}
			_customSharingActions = byId.Values
				.Where(a => a.Enabled)
				.OrderBy(a => a.Order)
				.ToList();
		}

		/// <summary>
		/// The label is looked up by key and resource on every render rather than stored with the
		/// action.
		/// </summary>
		private static string ResolveActionLabel(SharingActionInfo action) =>
			LocalizationService.GetValue(action.LabelKey, action.Resource);

		/// <summary>
		/// An action is busy while its own click is running here, or while its optional IsBusy
		/// callback returns true. A null callback counts as not busy.
		/// </summary>
		private bool IsActionBusy(SharingActionInfo action) =>
			_busyActionIds.Contains(action.Id) || (action.IsBusy?.Invoke() ?? false);

		/// <summary>
		/// Runs a custom action's click. It returns at once if that id is already running.
		/// Otherwise it marks the id busy and re-renders so the spinner shows during the await,
		/// logs the selection, and awaits OnClicked when one is set. Exceptions are traced instead
		/// of reaching the renderer. The finally block always clears the busy mark, and skips the
		/// final re-render if the page was disposed while awaiting.
		/// </summary>
		private async Task InvokeSharingActionAsync(SharingActionInfo action)
		{
			if (_busyActionIds.Contains(action.Id))
				return;
			_busyActionIds.Add(action.Id);
			StateHasChanged();
			try
			{
				// The method is logged as "custom:" followed by the id, so an action with id
				// "kiosk" appears as "custom:kiosk".
				Telemetry.Log("share_option_selected", ("method", "custom:" + action.Id), ("result_count", ViewModel.ResultCount));
				if (action.OnClicked != null)
					await action.OnClicked.Invoke();
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"[SharingPage] custom sharing action '{action.Id}' threw {ex.GetType().Name}: {ex.Message}");
			}
			finally
			{
				_busyActionIds.Remove(action.Id);
				if (!_disposed)
					StateHasChanged();
			}
		}

		/// <summary>
		/// Builds the whole screen by hand with RenderTreeBuilder. The numeric sequence arguments
		/// identify each source position for Blazor's diff; they stay fixed and ascend in source
		/// order, so a new element needs numbers of its own. Output order: style components, remote
		/// binding, the themed style block, background, timeout bar, result frame, action and
		/// sharing columns, QR box, fullscreen and expanded-QR overlays, gallery, logo, dashboard
		/// button, progress stack, then the input, country-picker and alert overlays.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// The five style components are emitted before this page's own style element, so its
			// rules come later in the document.
			builder.OpenComponent<BoothVariables>(0);
			builder.CloseComponent();
			builder.AddMarkupContent(1, "\r\n");
			builder.OpenComponent<BoothBase>(2);
			builder.CloseComponent();
			builder.AddMarkupContent(3, "\r\n");
			builder.OpenComponent<BoothComponents>(4);
			builder.CloseComponent();
			builder.AddMarkupContent(5, "\r\n");
			builder.OpenComponent<BoothLayout>(6);
			builder.CloseComponent();
			builder.AddMarkupContent(7, "\r\n");
			builder.OpenComponent<SharingStyles>(8);
			builder.CloseComponent();
			builder.AddMarkupContent(9, "\r\n\r\n");

			// Gives the remote binding this screen's key and the setting names for its background
			// and opacity. It also gets two callbacks: BuildRemoteState describes what the remote
			// shows, and ExecuteRemoteAsync runs what the remote sends back.
			builder.OpenComponent<RemoteScreenBinding>(10);
			builder.AddComponentParameter(11, "BackgroundKey", "SharingScreenBackground");
			builder.AddComponentParameter(12, "OpacityKey", "SharingBgOpacity");
			builder.AddComponentParameter(13, "ScreenKey", "sharing");
			builder.AddComponentParameter(14, "Build", new Func<KioskState>(BuildRemoteState));
			builder.AddComponentParameter(15, "Execute", new Func<string, IReadOnlyDictionary<string, string>?, Task<bool>>(ExecuteRemoteAsync));
			builder.CloseComponent();
			builder.AddMarkupContent(16, "\r\n\r\n");

			// Theme values from the view model are written into CSS custom properties on :root at
			// each render, so a changed setting shows on the next render. The fixed text after
			// them holds this page's own overrides.
			builder.OpenElement(17, "style");
			builder.AddMarkupContent(18, "\r\n\t:root {\r\n\t\t--booth-bg: ");
			builder.AddContent(19, ViewModel.BackgroundColorStyle);
			builder.AddMarkupContent(20, ";\r\n\t\t--booth-btn-primary: ");
			builder.AddContent(21, ViewModel.ButtonBgCss);
			builder.AddMarkupContent(22, ";\r\n\t\t--booth-accent: ");
			builder.AddContent(23, ViewModel.AccentCss);
			builder.AddMarkupContent(24, ";\r\n\t\t--booth-secondary: ");
			builder.AddContent(25, ViewModel.SecondaryCss);
			builder.AddMarkupContent(26, ";\r\n\t\t--booth-accent-gradient: ");
			builder.AddContent(27, ViewModel.AccentGradientCss);
			builder.AddMarkupContent(28, ";\r\n\t\t--booth-text-primary: ");
			builder.AddContent(29, ViewModel.ButtonTextColor);
			builder.AddMarkupContent(30, ";\r\n\t\t--booth-text-secondary: ");
			builder.AddContent(31, ViewModel.ButtonTextColor);
			builder.AddMarkupContent(32, ";\r\n\t}\r\n\r\n\t/* Dialog (e-posta/telefon/adet + uyarı) metinleri: başlık Primary, mesaj Secondary renginden\r\n\t   okunur. Önceden ikisi de sayfanın --booth-text-primary/-secondary'sinden geliyordu, o da bu\r\n\t   sayfada Button Text ayarına bağlı (yukarıdaki satırlar) — yani \"Invalid Email\" başlığı ile alt\r\n\t   yazısı buton yazı rengini takip ediyordu. Metin rengi buton ayarına değil, tema renklerine\r\n\t   bağlı olmalı.\r\n\r\n\t   Doğrudan var(--booth-accent/-secondary) DEĞİL, okunurluk süzgecinden geçmiş hali: kart her\r\n\t   temada koyu cam olduğu için koyu Primary/Secondary kullanan preset'lerde (\"minimal light\")\r\n\t   başlık zeminde kayboluyordu → o durumda beyaza düşer (bkz. ReadableOnDarkCard). */\r\n\t.share-form-overlay .form-title { color: ");
			builder.AddContent(33, ViewModel.AccentOnCardCss);
			builder.AddMarkupContent(34, "; }\r\n\t.share-form-overlay .form-alert-message { color: ");
			builder.AddContent(35, ViewModel.SecondaryOnCardCss);
			builder.AddMarkupContent(36, "; }\r\n\r\n\t/* Send / OK butonu yazısı: SharingStyles'ta sabit #fff. Açık renk Button BG'de (ör. beyaz buton)\r\n\t   beyaz üstüne beyaz kalıyor ve okunmuyordu → renk Button BG parlaklığına göre siyah/beyaz\r\n\t   seçiliyor (ButtonForegroundCss). Koyu butonlarda davranış eskisiyle aynı (beyaz). */\r\n\t.share-form-overlay .form-btn { color: ");
			builder.AddContent(37, ViewModel.ButtonForegroundCss);
			builder.AddMarkupContent(38, "; }\r\n\r\n\t/* Ülke kodu butonu: SharingStyles yalnız input'u biçimlendiriyor — telefon kutusuyla aynı\r\n\t   yükseklik/kenarlık burada veriliyor ki ikisi tek hatta otursun. */\r\n\t.share-form-overlay .country-select {\r\n\t\tflex: 0 0 auto;\r\n\t\twidth: 132px;\r\n\t\tdisplay: flex; align-items: center; justify-content: space-between; gap: 6px;\r\n\t\tpadding: 14px 10px;\r\n\t\tborder-radius: 12px;\r\n\t\tborder: 1.5px solid var(--booth-card-border);\r\n\t\tbackground: var(--booth-card-bg);\r\n\t\tcolor: #fff;\r\n\t\tfont-size: 15px;\r\n\t\tfont-family: inherit;\r\n\t\ttext-align: left;\r\n\t\toutline: none;\r\n\t\tcursor: pointer;\r\n\t\ttouch-action: manipulation;\r\n\t}\r\n\t.share-form-overlay .country-select svg { width: 16px; height: 16px; flex-shrink: 0; }\r\n\t.share-form-overlay .country-select-value { overflow: hidden; text-overflow: ellipsis; white-space: nowrap; }\r\n\r\n\t/* Seçici katmanı: liste yüksekliği bizde — native açılır listenin ekranı kaplaması bu yüzden\r\n\t   bırakıldı. Kaydırma dokunmatikte parmakla, momentum'lu. */\r\n\t.country-picker-sheet { width: 340px; }\r\n\t.country-list {\r\n\t\tmax-height: 46vh;\r\n\t\toverflow-y: auto;\r\n\t\t-webkit-overflow-scrolling: touch;\r\n\t\tdisplay: flex; flex-direction: column; gap: 2px;\r\n\t}\r\n\t.country-item {\r\n\t\twidth: 100%;\r\n\t\tpadding: 13px 12px;\r\n\t\tborder: none;\r\n\t\tborder-radius: 10px;\r\n\t\tbackground: transparent;\r\n\t\tcolor: #fff;\r\n\t\tfont-size: 15px; font-family: inherit; text-align: left;\r\n\t\tcursor: pointer;\r\n\t\ttouch-action: manipulation;\r\n\t}\r\n\t.country-item:active { background: var(--booth-glass); }\r\n\t.country-item.active { background: var(--booth-glass-strong); font-weight: 600; }\r\n\r\n\t/* Kart içi metinler (e-posta/telefon kutusu, adet sayısı, +/- ve X ikonları) buton ÜSTÜNDE değil,\r\n\t   koyu cam kartın (--booth-card-bg) üstünde duruyor — ama hepsi --booth-text-primary okuyor ve o\r\n\t   değişken bu sayfada Button Text'e bağlı (yukarıda). Button Text siyah seçilince kutuya yazılan\r\n\t   adres ve baskı adedi koyu zeminde kayboluyordu. Kart içinde değişkeni booth varsayılanına\r\n\t   (BoothVariables: #ffffff) döndürüyoruz; kart tasarımı her temada koyu cam olduğu için beyaz\r\n\t   metin garantili okunur. Accent'e bağlamıyoruz: Primary pastel/açık tonlarda gövde metni için\r\n\t   düşük kontrast kalıyor, başlık gibi vurgu öğelerine uygun. */\r\n\t.share-form-overlay { --booth-text-primary: #ffffff; }\r\n\r\n\t/* Draw çipi: diğer paylaşım ikonlarının hepsinin kendi renkli çipi var (.share-btn-icon.email,\r\n\t   .print, .sms ...) ve beyaz SVG o çipin üstünde duruyor — eksik olan tek çip Draw'ınkiydi (ne\r\n\t   SharingStyles'ta ne design reposunda tanımlı). Çipsiz kalınca ikon doğrudan butonun zemininde\r\n\t   (--booth-btn-primary) duruyor ve sabit #fff rengiyle açık renk Button BG'de kayboluyordu.\r\n\t   Eksik çip tamamlandı → ikon her temada okunur, buton dizisi de tutarlı. Boya aracı olduğu için\r\n\t   tek hue yerine renk-paleti çağrışımlı çok duraklı gradient. */\r\n\t.share-btn-icon.draw {\r\n\t\tbackground: linear-gradient(135deg, #F79009, #F63D68 35%, #7A5AF8 70%, #2E90FA);\r\n\t}\r\n\r\n\t/* Result ileri/geri okları beyaz çerçevede görünmüyordu (glass arka plan).\r\n\t   Arka plan Button BG'ye, ikon Button Text'e bağlandı → her temada görünür. */\r\n\t.result-nav {\r\n\t\tbackground: var(--booth-btn-primary);\r\n\t\tborder-color: transparent;\r\n\t\tcolor: var(--booth-text-primary);\r\n\t}\r\n\t.result-nav:hover {\r\n\t\tbackground: var(--booth-btn-primary);\r\n\t\tfilter: brightness(1.1);\r\n\t}\r\n\t/* Ok konumu JS'ten gelen değişkenlerden okunur (AiAssetsUtils.adjustSharingNav GERÇEK geometriyi\r\n\t   ölçer): SADECE QR ile çakışan ok içeri kayar (--nav-inset-l veya -r), çakışmayan ok 12px'te kalır.\r\n\t   Tahmin/orientation gate yok — ölçüm. */\r\n\t.result-nav.prev { left: var(--nav-inset-l, 12px); }\r\n\t.result-nav.next { right: var(--nav-inset-r, 12px); }\r\n\r\n\t/* Kaydırma jesti (SwipeNav) için: Chromium'da <img> üzerinde parmağı/fareyi sürüklemek NATIVE\r\n\t   image-drag başlatır ve pointer akışını çalar → jest yarıda kesilir. Metin seçimi de aynı şekilde\r\n\t   sürüklemeyi bozar. touch-action'a DOKUNULMUYOR: booth body zaten \"none\" ve efektif değer\r\n\t   atalarla kesişim olduğu için torunda ayrıca yazmak gereksiz (bkz. SharingStyles denetim notu). */\r\n\t.photo-frame img, .photo-frame video {\r\n\t\t-webkit-user-drag: none;\r\n\t\tuser-select: none;\r\n\t\t-webkit-user-select: none;\r\n\t}\r\n\r\n\t/* Watermark overlay — ödeme alınana kadar sonuç fotoğrafının üzerinde.\r\n\t   ID seçici (specificity 1,0,0,0) kullanılır çünkü booth'un kendi\r\n\t   `.sharing-result[data-size=\"large\"] .photo-frame img { max-width:100vw !important }`\r\n\t   kuralı (0,3,1) class-bazlı seçiciyi yeniyordu. ID + !important hepsini kesin ezer →\r\n\t   watermark kareyi tam kaplar (cover), ortalı; yana taşmaz. */\r\n\t#sharingWatermark {\r\n\t\tposition: absolute !important;\r\n\t\tinset: 0 !important;\r\n\t\twidth: 100% !important;\r\n\t\theight: 100% !important;\r\n\t\tmax-width: none !important;\r\n\t\tmax-height: none !important;\r\n\t\tobject-fit: cover !important;\r\n\t\tobject-position: center center !important;\r\n\t\tpointer-events: none;\r\n\t\tz-index: 6;\r\n\t}\r\n\r\n\t/* Galeri yığını: kutu ölçüsü artık Gallery Size ayarından (inline width/height) geliyor →\r\n\t   görseller kutuya oranla ölçeklenmeli. Sınıftaki sabit 110px kalsaydı Medium'da (100px kutu)\r\n\t   dışarı taşar, tıklama alanı yine komşu butonların üstüne yayılırdı. Mobil/tablet bloklarındaki\r\n\t   aynı kural (PlatformResultCss) border-radius küçültmesi için duruyor. WelcomeScreen'de de aynı. */\r\n\t.gallery-btn-stack .gallery-stack img { width: 90%; height: 90%; }\r\n\r\n\t/* Render kuyruğu scroll — ince scrollbar (tüm platformlar) */\r\n\t.progress-stack::-webkit-scrollbar { width: 5px; }\r\n\t.progress-stack::-webkit-scrollbar-track { background: transparent; }\r\n\t.progress-stack::-webkit-scrollbar-thumb { background: rgba(255,255,255,0.22); border-radius: 3px; }\r\n\t.progress-stack::-webkit-scrollbar-thumb:hover { background: rgba(255,255,255,0.35); }\r\n\t");
			// Device-specific result sizing is appended last in the same style element, so it
			// follows the rules of equal specificity above it.
			builder.AddContent(39, PlatformResultCss);
			builder.CloseElement();

			// The background layer renders only when the view model has media. Opacity is
			// formatted with the invariant culture and "0.##", so 0.5 becomes "0.5" and 0.333
			// becomes "0.33" on every locale, never "0,5".
			if (ViewModel.HasBackgroundMedia)
			{
				builder.OpenElement(40, "div");
				builder.AddAttribute(41, "class", "booth-bg");
				builder.AddAttribute(42, "style", "opacity: " + ViewModel.BgOpacity.ToString("0.##", CultureInfo.InvariantCulture) + ";");
				// A video background goes through BoothBackgroundVideo. An image background is a
				// plain img at full opacity inside the faded layer.
				if (ViewModel.IsBackgroundVideo)
				{
					builder.OpenComponent<BoothBackgroundVideo>(43);
					builder.AddComponentParameter(44, "Src", ViewModel.BackgroundMediaSrc);
					// The background video is muted exactly when the result video is visible with
					// its sound on, so only the result is audible then.
					builder.AddComponentParameter(45, "Muted", ViewModel.IsResultVideoVisible && ViewModel.IsResultVideoSoundOn);
					builder.CloseComponent();
				}
				else
				{
					builder.OpenElement(46, "img");
					builder.AddAttribute(47, "src", ViewModel.BackgroundMediaSrc);
					builder.AddAttribute(48, "alt");
					builder.AddAttribute(49, "style", "opacity:1;");
					builder.CloseElement();
				}
				builder.CloseElement();
			}

			builder.OpenComponent<TimeoutBar>(50);
			// The countdown runs only while the result is not loading. When it expires,
			// OnTimeoutExpiredAsync ends the session through Done("timeout").
			builder.AddComponentParameter(51, "IsRunning", !ViewModel.IsResultLoadingVisible);
			builder.AddComponentParameter(52, "OnTimedOut", EventCallback.Factory.Create(this, OnTimeoutExpiredAsync));
			builder.CloseComponent();

			// Each position index becomes inline CSS through ScreenLayoutHelper with the given
			// margins. A negative index means hidden, and the blocks below skip rendering on that
			// check.
			var actionsStyle = ScreenLayoutHelper.GetElementPositionStyle(ViewModel.ActionsPos, "2.5%", "3.5%", false);
			var sharingOptStyle = ScreenLayoutHelper.GetElementPositionStyle(ViewModel.SharingOptPos, "2.5%", "3.5%", false);
			var actionsAlign = GetAlignFromPos(ViewModel.ActionsPos);
			var sharingOptAlign = GetAlignFromPos(ViewModel.SharingOptPos);
			var qrStyle = ScreenLayoutHelper.GetElementPositionStyle(ViewModel.QrPos, "2%", "2%", false);
			var galleryStyle = ScreenLayoutHelper.GetElementPositionStyle(ViewModel.GalleryPos, "2%", "2%", false);
			var logoStyle = ScreenLayoutHelper.GetElementPositionStyle(ViewModel.LogoPos, "2.5%", "3.5%", false);
			var progressStyle = ScreenLayoutHelper.GetElementPositionStyle(ViewModel.ProgressPos, "2.5%", "3.5%", false);
			// The result layer is pinned to the viewport by replacing the helper's "position:
			// absolute;" text with fixed. The replace only matches that exact spelling.
			var resultStyle = ScreenLayoutHelper.GetElementPositionStyle(ViewModel.ResultPos, "0%", "0%", false).Replace("position: absolute;", "position: fixed;");

			builder.OpenElement(53, "div");
			builder.AddAttribute(54, "class", "sharing-result");
			// Lower-cased so it matches the data-size='medium' and 'small' selectors in
			// PlatformResultCss.
			builder.AddAttribute(55, "data-size", ViewModel.ResultSize.ToLower());
			builder.AddAttribute(56, "style", resultStyle + " --result-justify: " + ViewModel.ResultFlexJustify + "; --result-align: " + ViewModel.ResultFlexAlign + "; z-index:5;");
			builder.OpenElement(57, "div");
			// While the QR is expanded the frame gets the photo-darkened class. The id photoFrame
			// is the hook used by SwipeNav, the eval scripts and the image onload helpers.
			builder.AddAttribute(58, "class", "photo-frame " + (_isQrExpanded ? "photo-darkened" : ""));
			builder.AddAttribute(59, "id", "photoFrame");
			// Four cases, in order: a visible result video, a still image, a loading placeholder,
			// and a sample portrait when none applies. A video that is not ready yet is rendered
			// next to the still image (or a placeholder) at zero size. It can load in place, and
			// once _videoReady flips it becomes visible while the image drops out.
			if (ViewModel.IsResultVideoVisible && !string.IsNullOrEmpty(ViewModel.ResultVideoSrc))
			{
				if (!_videoReady)
				{
					if (!string.IsNullOrEmpty(ViewModel.ResultImageSrc))
					{
						builder.OpenElement(60, "img");
						builder.AddAttribute(61, "src", ViewModel.ResultImageSrc);
						builder.AddAttribute(62, "alt", "Result");
						// When the image loads, the AiAssetsUtils helpers repaint the result and
						// re-measure the navigation arrows. The window check makes this a no-op
						// when the script object is absent.
						builder.AddAttribute(63, "onload", "window.AiAssetsUtils && (AiAssetsUtils.fixSharingResultPaint(), AiAssetsUtils.adjustSharingNav())");
						// Keying by source makes a new result create a new element instead of
						// changing the src of the existing one.
						builder.SetKey(ViewModel.ResultImageSrc);
						builder.CloseElement();
					}
					else
					{
						// With a video pending and no still image, an empty placeholder holds the
						// frame's place.
						builder.AddMarkupContent(64, "<div class=\"photo-frame-placeholder\"></div>");
					}
				}
				builder.OpenElement(65, "video");
				builder.AddAttribute(66, "data-video", ViewModel.ResultVideoSrc);
				builder.AddAttribute(67, "src", ViewModel.ResultVideoSrc);
				builder.AddAttribute(68, "poster", ViewModel.ResultImageSrc);
				builder.AddAttribute(69, "autoplay");
				builder.AddAttribute(70, "loop");
				builder.AddAttribute(71, "playsinline");
				// The attribute follows the sound setting. ApplyResultVideoMuteAsync also sets the
				// live muted property from script, because in HTML the muted attribute only sets
				// the default and does not change an element that is already playing.
				builder.AddAttribute(72, "muted", !ViewModel.IsResultVideoSoundOn);
				// Once ready, the empty style lets the video lay out normally. Before that it is
				// absolutely positioned at zero size, out of the layout.
				builder.AddAttribute(73, "style", _videoReady ? "" : "position:absolute;width:0;height:0;overflow:hidden;");
				builder.SetKey(ViewModel.ResultVideoSrc);
				builder.CloseElement();
			}
			else if (!string.IsNullOrEmpty(ViewModel.ResultImageSrc))
			{
				builder.OpenElement(74, "img");
				builder.AddAttribute(75, "src", ViewModel.ResultImageSrc);
				builder.AddAttribute(76, "alt", "Result");
				builder.AddAttribute(77, "onload", "window.AiAssetsUtils && (AiAssetsUtils.fixSharingResultPaint(), AiAssetsUtils.adjustSharingNav())");
				builder.SetKey(ViewModel.ResultImageSrc);
				builder.CloseElement();
			}
			else if (ViewModel.IsResultLoadingVisible)
			{
				builder.AddMarkupContent(78, "<div class=\"photo-frame-placeholder\"></div>");
			}
			else
			{
				// Sample portrait shown when there is no result image, no loading and no visible
				// video.
				builder.AddMarkupContent(79, "<img src=\"img/sample-portrait.jpg\" alt=\"Result\">");
			}

			// The watermark covers the frame only while a result is shown without loading or error
			// and a watermark source exists. The #sharingWatermark rule in the style block sizes
			// it to cover the frame.
			if (ViewModel.IsWatermarkVisible && !ViewModel.IsResultLoadingVisible && !ViewModel.IsErrorStatus && !string.IsNullOrEmpty(ViewModel.WatermarkImageSrc))
			{
				builder.OpenElement(80, "img");
				builder.AddAttribute(81, "id", "sharingWatermark");
				builder.AddAttribute(82, "class", "sharing-watermark");
				builder.AddAttribute(83, "src", ViewModel.WatermarkImageSrc);
				builder.AddAttribute(84, "alt");
				builder.CloseElement();
			}

			// The arrows follow the view model's navigation flags. OnResultSwipe checks the same
			// flags before navigating, so a swipe and the buttons allow the same moves.
			if (ViewModel.IsNavigatePreviousVisible)
			{
				builder.OpenElement(85, "button");
				builder.AddAttribute(86, "class", "result-nav prev");
				// The arrow callbacks go straight to the view model's navigation methods, not
				// through this page.
				builder.AddAttribute(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.NavigatePrevious));
				builder.AddMarkupContent(88, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><polyline points=\"15 18 9 12 15 6\"></polyline></svg>");
				builder.CloseElement();
			}
			if (ViewModel.IsNavigateNextVisible)
			{
				builder.OpenElement(89, "button");
				builder.AddAttribute(90, "class", "result-nav next");
				builder.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.NavigateNext));
				builder.AddMarkupContent(92, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><polyline points=\"9 18 15 12 9 6\"></polyline></svg>");
				builder.CloseElement();
			}

			// Fullscreen is offered only for a finished, error-free result without a watermark
			// that has an image or a playable video. Click propagation is stopped at the button.
			if (!ViewModel.IsResultLoadingVisible && !ViewModel.IsErrorStatus && !ViewModel.IsWatermarkVisible
				&& (!string.IsNullOrEmpty(ViewModel.ResultImageSrc) || (ViewModel.IsResultVideoVisible && !string.IsNullOrEmpty(ViewModel.ResultVideoSrc))))
			{
				builder.OpenElement(93, "button");
				builder.AddAttribute(94, "class", "sharing-fullscreen-btn");
				builder.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenFullscreen));
				builder.AddEventStopPropagationAttribute(96, "onclick", true);
				builder.AddAttribute(97, "aria-label", "Fullscreen");
				builder.AddMarkupContent(98, "<svg viewBox=\"0 0 54 54\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M38.1111 15.8889L52 2M52 2H38.1111M52 2V15.8889M15.8889 15.8889L2 2M2 2L2 15.8889M2 2L15.8889 2M15.8889 38.1111L2 52M2 52H15.8889M2 52L2 38.1111M38.1111 38.1111L52 52M52 52V38.1111M52 52H38.1111\" stroke=\"currentColor\" stroke-width=\"3\" stroke-linecap=\"round\" stroke-linejoin=\"round\"></path></svg>");
				builder.CloseElement();
			}

			// The loading overlay shows the processing text and the seconds counted since loading
			// began, e.g. "12 s".
			if (ViewModel.IsResultLoadingVisible)
			{
				builder.OpenElement(99, "div");
				builder.AddAttribute(100, "class", "sharing-loading-overlay");
				builder.AddMarkupContent(101, "<div class=\"sharing-loading-spinner\"></div>\r\n\t\t\t\t");
				builder.OpenElement(102, "span");
				builder.AddAttribute(103, "class", "sharing-loading-text");
				builder.AddContent(104, ViewModel.ProcessingText);
				builder.CloseElement();
				builder.AddMarkupContent(105, "\r\n\t\t\t\t");
				builder.OpenElement(106, "span");
				builder.AddAttribute(107, "style", "font-size:13px; font-weight:600; letter-spacing:0.08em; color:rgba(255,255,255,0.65); font-variant-numeric:tabular-nums;");
				// The timer callback refreshes this value and posts a re-render each second.
				builder.AddContent(108, _processingElapsedSeconds);
				builder.AddContent(109, " s");
				builder.CloseElement();
				builder.CloseElement();
			}

			// The error overlay shows the view model's title and description. The same error flag
			// also hides the watermark and the fullscreen button above.
			if (ViewModel.IsErrorStatus)
			{
				builder.OpenElement(110, "div");
				builder.AddAttribute(111, "class", "sharing-error-overlay");
				builder.OpenElement(112, "div");
				builder.AddAttribute(113, "class", "sharing-error-card");
				builder.AddMarkupContent(114, "<div class=\"sharing-error-icon\"><svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M10.29 3.86L1.82 18a2 2 0 0 0 1.71 3h16.94a2 2 0 0 0 1.71-3L13.71 3.86a2 2 0 0 0-3.42 0z\"></path><line x1=\"12\" y1=\"9\" x2=\"12\" y2=\"13\"></line><line x1=\"12\" y1=\"17\" x2=\"12.01\" y2=\"17\"></line></svg></div>\r\n\t\t\t\t\t");
				builder.OpenElement(115, "div");
				builder.AddAttribute(116, "class", "sharing-error-title");
				builder.AddContent(117, ViewModel.ErrorTitleText);
				builder.CloseElement();
				builder.AddMarkupContent(118, "\r\n\t\t\t\t\t");
				builder.OpenElement(119, "div");
				builder.AddAttribute(120, "class", "sharing-error-desc");
				builder.AddContent(121, ViewModel.ErrorDescText);
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();

			// Action column with Done and Use Again. A Pill shape gives the buttons 22px corners,
			// and any other shape gives 12px. Alignment, the data-anchor and the scale origin all
			// come from the same position index.
			if (ViewModel.ActionsPos >= 0)
			{
				var actionRadius = ViewModel.ActionShape == "Pill" ? "22px" : "12px";
				builder.OpenElement(122, "div");
				builder.AddAttribute(123, "id", "sharingActions");
				builder.AddAttribute(124, "data-anchor", GetVAnchorFromPos(ViewModel.ActionsPos));
				builder.AddAttribute(125, "style", actionsStyle + " z-index:10;");
				builder.OpenElement(126, "div");
				builder.AddAttribute(127, "style", "display:flex; flex-direction:column; align-items:" + actionsAlign + "; gap:8px; transform:scale(var(--so-scale,1)); transform-origin:" + GetScaleOriginFromPos(ViewModel.ActionsPos) + ";");
				// Done shows its text when descriptions are on. Otherwise station mode shows a
				// back arrow and other modes show a check mark.
				if (ViewModel.ShowDone)
				{
					builder.OpenElement(128, "button");
					builder.AddAttribute(129, "class", "sharing-action-btn done");
					builder.AddAttribute(130, "style", "border-radius:" + actionRadius + ";");
					builder.AddAttribute(131, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.Done("button")));
					if (ViewModel.ShowActionDesc)
					{
						builder.AddContent(132, ViewModel.DoneButtonText);
					}
					else if (ViewModel.IsStationMode)
					{
						builder.AddMarkupContent(133, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" style=\"width:22px;height:22px;display:inline-block;vertical-align:middle;\"><line x1=\"19\" y1=\"12\" x2=\"5\" y2=\"12\"></line><polyline points=\"12 19 5 12 12 5\"></polyline></svg>");
					}
					else
					{
						builder.AddMarkupContent(134, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" style=\"width:22px;height:22px;display:inline-block;vertical-align:middle;\"><polyline points=\"20 6 9 17 4 12\"></polyline></svg>");
					}
					builder.CloseElement();
				}
				// Use Again needs the setting, retake mode and reusable captures together.
				// BuildRemoteState applies the same three conditions to the remote's Use Again
				// button.
				if (ViewModel.ShowUseAgain && ViewModel.IsRetakeButton && ViewModel.HasReusableCaptures)
				{
					builder.OpenElement(135, "button");
					builder.AddAttribute(136, "class", "sharing-action-btn use-again");
					builder.AddAttribute(137, "style", "border-radius:" + actionRadius + ";");
					builder.AddAttribute(138, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.ReUse));
					if (ViewModel.ShowActionDesc)
					{
						builder.AddContent(139, ViewModel.UseAgainButtonText);
					}
					else
					{
						builder.AddMarkupContent(140, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" style=\"width:22px;height:22px;display:inline-block;vertical-align:middle;\"><polyline points=\"1 4 1 10 7 10\"></polyline><path d=\"M3.51 15a9 9 0 1 0 2.13-9.36L1 10\"></path></svg>");
					}
					builder.CloseElement();
				}
				builder.CloseElement();
				builder.CloseElement();
			}

			// The sharing column appears when built-in options, drawing or at least one custom
			// action exists and its position is not hidden. Draw and Print do not depend on the
			// online flag. Email, SMS, WhatsApp, native share, save and QR render only when online
			// sharing options are visible. Pill gives 22px corners and any other shape 10px.
			if ((ViewModel.IsSharingOptionsVisible || ViewModel.IsDrawVisible || _customSharingActions.Count > 0) && ViewModel.SharingOptPos >= 0)
			{
				var shareRadius = ViewModel.SharingShape == "Pill" ? "22px" : "10px";
				builder.OpenElement(141, "div");
				builder.AddAttribute(142, "id", "sharingOptions");
				builder.AddAttribute(143, "data-anchor", GetVAnchorFromPos(ViewModel.SharingOptPos));
				builder.AddAttribute(144, "style", sharingOptStyle + " z-index:10;");
				builder.OpenElement(145, "div");
				builder.AddAttribute(146, "style", "display:flex; flex-direction:column; align-items:" + sharingOptAlign + "; gap:6px; transform:scale(var(--so-scale,1)); transform-origin:" + GetScaleOriginFromPos(ViewModel.SharingOptPos) + ";");
				if (ViewModel.IsDrawVisible)
				{
					builder.OpenElement(147, "button");
					builder.AddAttribute(148, "class", "share-btn-card");
					builder.AddAttribute(149, "style", "border-radius:" + shareRadius + ";");
					builder.AddAttribute(150, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.OpenDrawing));
					builder.AddMarkupContent(151, "<span class=\"share-btn-icon draw\"><svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M9.06 11.9l8.07-8.06a2.85 2.85 0 1 1 4.03 4.03l-8.06 8.08\"></path><path d=\"M7.07 14.94c-1.66 0-3 1.35-3 3.02 0 1.33-2.5 1.52-2 2.02 1.08 1.1 2.49 2.02 4 2.02 2.2 0 4-1.8 4-4.04a3.01 3.01 0 0 0-3-3.02z\"></path></svg></span>");
					if (ViewModel.ShowSharingDesc)
					{
						builder.OpenElement(152, "span");
						builder.AddAttribute(153, "class", "share-btn-label");
						builder.AddContent(154, ViewModel.DrawButtonText);
						builder.CloseElement();
					}
					builder.CloseElement();
				}
				if (ViewModel.IsPrintVisible)
				{
					builder.OpenElement(155, "button");
					builder.AddAttribute(156, "class", "share-btn-card");
					builder.AddAttribute(157, "style", "border-radius:" + shareRadius + ";");
					builder.AddAttribute(158, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.ShowPrint));
					builder.AddMarkupContent(159, "<span class=\"share-btn-icon print\"><svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M6 9V2h12v7\"></path><path d=\"M6 18H4a2 2 0 0 1-2-2v-5a2 2 0 0 1 2-2h16a2 2 0 0 1 2 2v5a2 2 0 0 1-2 2h-2\"></path><rect x=\"6\" y=\"14\" width=\"12\" height=\"8\"></rect></svg></span>");
					if (ViewModel.ShowSharingDesc)
					{
						// In print error state with a non-empty message, the label shows that
						// message instead of the print text. The remaining-count text is appended
						// in both cases.
						var printLabel = ViewModel.IsPrintErrorState && !string.IsNullOrEmpty(ViewModel.PrintErrorMessage)
							? ViewModel.PrintErrorMessage
							: ViewModel.PrintButtonText;
						builder.OpenElement(160, "span");
						builder.AddAttribute(161, "class", "share-btn-label");
						builder.AddContent(162, printLabel + ViewModel.PrintRemainingCountText);
						builder.CloseElement();
					}
					// The combine badge is added to the print button whenever the view model asks
					// for it.
					if (ViewModel.ShowCombineBadge)
					{
						builder.OpenElement(163, "span");
						builder.AddAttribute(164, "class", "share-btn-badge");
						builder.AddContent(165, ViewModel.CombineBadgeText);
						builder.CloseElement();
					}
					builder.CloseElement();
				}
				if (ViewModel.IsOnlineSharingOptionsVisible)
				{
					if (ViewModel.IsEmailVisible)
					{
						builder.OpenElement(166, "button");
						builder.AddAttribute(167, "class", "share-btn-card");
						builder.AddAttribute(168, "style", "border-radius:" + shareRadius + ";");
						builder.AddAttribute(169, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.ShowEmail));
						builder.AddMarkupContent(170, "<span class=\"share-btn-icon email\"><svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M4 4h16v16H4z\"></path><path d=\"m22 6-10 7L2 6\"></path></svg></span>");
						if (ViewModel.ShowSharingDesc)
						{
							builder.OpenElement(171, "span");
							builder.AddAttribute(172, "class", "share-btn-label");
							builder.AddContent(173, ViewModel.EmailButtonText);
							builder.CloseElement();
						}
						builder.CloseElement();
					}
					if (ViewModel.IsSmsVisible)
					{
						builder.OpenElement(174, "button");
						builder.AddAttribute(175, "class", "share-btn-card");
						builder.AddAttribute(176, "style", "border-radius:" + shareRadius + ";");
						builder.AddAttribute(177, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.ShowSms));
						builder.AddMarkupContent(178, "<span class=\"share-btn-icon sms\"><svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M21 15a2 2 0 0 1-2 2H7l-4 4V5a2 2 0 0 1 2-2h14a2 2 0 0 1 2 2z\"></path></svg></span>");
						if (ViewModel.ShowSharingDesc)
						{
							builder.OpenElement(179, "span");
							builder.AddAttribute(180, "class", "share-btn-label");
							builder.AddContent(181, ViewModel.SmsButtonText);
							builder.CloseElement();
						}
						builder.CloseElement();
					}
					if (ViewModel.IsWhatsappVisible)
					{
						builder.OpenElement(182, "button");
						builder.AddAttribute(183, "class", "share-btn-card");
						builder.AddAttribute(184, "style", "border-radius:" + shareRadius + ";");
						builder.AddAttribute(185, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.ShowWhatsapp));
						builder.AddMarkupContent(186, "<span class=\"share-btn-icon whatsapp\"><svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M21 11.5a8.5 8.5 0 0 1-12.5 7.5L3 21l2-5.5A8.5 8.5 0 1 1 21 11.5z\"></path></svg></span>");
						if (ViewModel.ShowSharingDesc)
						{
							builder.OpenElement(187, "span");
							builder.AddAttribute(188, "class", "share-btn-label");
							builder.AddContent(189, ViewModel.WhatsAppButtonText);
							builder.CloseElement();
						}
						builder.CloseElement();
					}
					if (ViewModel.IsNativeShareVisible)
					{
						builder.OpenElement(190, "button");
						builder.AddAttribute(191, "class", "share-btn-card");
						builder.AddAttribute(192, "style", "border-radius:" + shareRadius + ";");
						// Unlike the other share handlers, this one passes the mouse event on to
						// ShareNative.
						builder.AddAttribute(193, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => ViewModel.ShareNative(e)));
						builder.AddMarkupContent(194, "<span class=\"share-btn-icon export\"><svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M4 12v8a2 2 0 0 0 2 2h12a2 2 0 0 0 2-2v-8\"></path><polyline points=\"16 6 12 2 8 6\"></polyline><line x1=\"12\" y1=\"2\" x2=\"12\" y2=\"15\"></line></svg></span>");
						if (ViewModel.ShowSharingDesc)
						{
							builder.OpenElement(195, "span");
							builder.AddAttribute(196, "class", "share-btn-label");
							builder.AddContent(197, ViewModel.NativeShareButtonText);
							builder.CloseElement();
						}
						builder.CloseElement();
					}
					if (ViewModel.IsSaveToDeviceVisible)
					{
						builder.OpenElement(198, "button");
						builder.AddAttribute(199, "class", "share-btn-card");
						builder.AddAttribute(200, "style", "border-radius:" + shareRadius + ";");
						// The button is disabled while a save runs, with a spinner in place of the
						// icon, so another tap cannot start a second save.
						builder.AddAttribute(201, "disabled", ViewModel.IsSavingToDevice);
						builder.AddAttribute(202, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.SaveToDevice));
						builder.OpenElement(203, "span");
						builder.AddAttribute(204, "class", "share-btn-icon export");
						if (ViewModel.IsSavingToDevice)
						{
							builder.AddMarkupContent(205, "<span class=\"share-btn-spinner\"></span>");
						}
						else
						{
							builder.AddMarkupContent(206, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M21 15v4a2 2 0 0 1-2 2H5a2 2 0 0 1-2-2v-4\"></path><polyline points=\"7 10 12 15 17 10\"></polyline><line x1=\"12\" y1=\"15\" x2=\"12\" y2=\"3\"></line></svg>");
						}
						builder.CloseElement();
						if (ViewModel.ShowSharingDesc)
						{
							builder.OpenElement(207, "span");
							builder.AddAttribute(208, "class", "share-btn-label");
							builder.AddContent(209, ViewModel.SaveToDeviceButtonText);
							builder.CloseElement();
						}
						builder.CloseElement();
					}
					if (ViewModel.IsQrVisible)
					{
						builder.OpenElement(210, "button");
						builder.AddAttribute(211, "class", "share-btn-card");
						builder.AddAttribute(212, "style", "border-radius:" + shareRadius + ";");
						builder.AddAttribute(213, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnQrButtonClicked));
						builder.AddMarkupContent(214, "<span class=\"share-btn-icon airdrop\"><svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><rect x=\"3\" y=\"3\" width=\"7\" height=\"7\"></rect><rect x=\"14\" y=\"3\" width=\"7\" height=\"7\"></rect><rect x=\"3\" y=\"14\" width=\"7\" height=\"7\"></rect><path d=\"M14 14h3v3h-3zM17 17h4v4h-4zM14 20h3v1h-3z\"></path></svg></span>");
						if (ViewModel.ShowSharingDesc)
						{
							builder.OpenElement(215, "span");
							builder.AddAttribute(216, "class", "share-btn-label");
							builder.AddContent(217, ViewModel.QRButtonText);
							builder.CloseElement();
						}
						builder.CloseElement();
					}
				}
				// Custom actions follow the built-in buttons, in their Order. A null IsVisible or
				// IsEnabled callback means visible and enabled, and a busy action is disabled and
				// shows a spinner. Keying by action id keeps each button tied to its own element
				// when others appear or disappear between renders.
				foreach (var action in _customSharingActions)
				{
					if (!(action.IsVisible?.Invoke() ?? true))
						continue;
					var busy = IsActionBusy(action);
					var enabled = (action.IsEnabled?.Invoke() ?? true) && !busy;
					builder.OpenElement(218, "button");
					builder.AddAttribute(219, "class", "share-btn-card");
					builder.AddAttribute(220, "style", "border-radius:" + shareRadius + ";");
					builder.AddAttribute(221, "disabled", !enabled);
					builder.AddAttribute(222, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => InvokeSharingActionAsync(action)));
					builder.SetKey(action.Id);
					builder.OpenElement(223, "span");
					builder.AddAttribute(224, "class", "share-btn-icon " + action.IconCssClass);
					if (busy)
					{
						builder.AddMarkupContent(225, "<span class=\"share-btn-spinner\"></span>");
					}
					else
					{
						// IconSvg is inserted as raw markup through MarkupString rather than
						// encoded text, so the registration supplies the SVG element itself.
						builder.AddContent(226, new MarkupString(action.IconSvg));
					}
					builder.CloseElement();
					if (ViewModel.ShowSharingDesc)
					{
						builder.OpenElement(227, "span");
						builder.AddAttribute(228, "class", "share-btn-label");
						builder.AddContent(229, ResolveActionLabel(action));
						builder.CloseElement();
					}
					builder.CloseElement();
				}
				builder.CloseElement();
				builder.CloseElement();
			}

			// Small QR box. It never renders on phones, and otherwise only when QR display and QR
			// are both enabled and its position is not hidden. Large maps to 200px, Medium to
			// 130px and anything else to 100px. Clicking the box expands the QR without the
			// payment check that OnQrButtonClicked makes.
			if (ViewModel.IsQrCodeDisplayVisibleAndQrVisible && ViewModel.QrPos >= 0 && !_isMobile)
			{
				var qrBoxSize = ViewModel.QrSize == "Large" ? "200px" : ViewModel.QrSize == "Medium" ? "130px" : "100px";
				builder.OpenElement(230, "div");
				builder.AddAttribute(231, "id", "sharingQr");
				builder.AddAttribute(232, "style", qrStyle + " z-index:10; display:flex; flex-direction:column; align-items:center; gap:6px; cursor:pointer; " + (_isQrExpanded ? "visibility:hidden;" : ""));
				builder.AddAttribute(233, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenQrExpand));
				builder.OpenElement(234, "div");
				builder.AddAttribute(235, "class", "qr-box");
				builder.AddAttribute(236, "style", "width:" + qrBoxSize + "; height:" + qrBoxSize + ";");
				// While the QR image is still being produced, a spinner takes its place.
				if (ViewModel.IsResultQRLoadingVisible)
				{
					builder.AddMarkupContent(237, "<div style=\"width:100%;height:100%;display:flex;align-items:center;justify-content:center;background:rgba(0,0,0,0.15);border-radius:8px;\"><div class=\"sharing-loading-spinner\"></div></div>");
				}
				else
				{
					builder.OpenElement(238, "img");
					builder.AddAttribute(239, "src", ViewModel.ResultQrImageSrc);
					builder.AddAttribute(240, "alt", "QR");
					builder.AddAttribute(241, "style", "width:100%;height:100%;object-fit:contain;");
					builder.CloseElement();
				}
				builder.CloseElement();
				if (ViewModel.ShowQrDesc)
				{
					builder.OpenElement(242, "span");
					builder.AddAttribute(243, "class", "qr-label");
					builder.AddAttribute(244, "style", "font-size: " + (ViewModel.QrSize == "Large" ? "18px" : "12px") + "; max-width:" + qrBoxSize + "; text-align:center; white-space:normal; overflow-wrap:break-word; line-height:1.25;");
					builder.AddContent(245, ViewModel.ScanToDownloadText);
					builder.CloseElement();
				}
				// While the current media uploads, the percentage sets both the progress bar width
				// and the "Uploading n%" text under the QR.
				if (ViewModel.IsCurrentMediaSyncing)
				{
					builder.OpenElement(246, "div");
					builder.AddAttribute(247, "style", "width:" + qrBoxSize + "; display:flex; flex-direction:column; align-items:center; gap:3px;");
					builder.OpenElement(248, "div");
					builder.AddAttribute(249, "style", "width:100%; height:6px; background:rgba(255,255,255,0.15); border-radius:4px; overflow:hidden;");
					builder.OpenElement(250, "div");
					builder.AddAttribute(251, "style", "height:100%; width:" + ViewModel.CurrentMediaSyncProgressPercent.ToString() + "%; background:var(--booth-accent); transition:width 0.3s ease;");
					builder.CloseElement();
					builder.CloseElement();
					builder.AddMarkupContent(252, "\r\n\t\t\t\t");
					builder.OpenElement(253, "span");
					builder.AddAttribute(254, "style", "font-size:10px; font-weight:600; letter-spacing:0.06em; color:rgba(255,255,255,0.7); font-variant-numeric:tabular-nums;");
					builder.AddContent(255, Texts.Get("Uploading"));
					builder.AddContent(256, " ");
					builder.AddContent(257, ViewModel.CurrentMediaSyncProgressPercent);
					builder.AddMarkupContent(258, "%\r\n\t\t\t\t");
					builder.CloseElement();
					builder.CloseElement();
				}
				builder.CloseElement();
			}

			// Fullscreen overlay. Pointerdown on the overlay arms the fullscreen guard, and
			// pointerup calls CloseFullscreen("backdrop"), which closes only if the guard allows.
			// The media repeats the inline choice of video or image, and the QR box repeats too,
			// except on phones.
			if (_isFullscreenOpen)
			{
				builder.OpenElement(259, "div");
				builder.AddAttribute(260, "class", "sharing-fs-overlay");
				builder.AddAttribute(261, "onpointerdown", EventCallback.Factory.Create<PointerEventArgs>(this, ArmFullscreenHandler));
				builder.AddAttribute(262, "onpointerup", EventCallback.Factory.Create<PointerEventArgs>(this, () => CloseFullscreen("backdrop")));
				if (ViewModel.IsResultVideoVisible && !string.IsNullOrEmpty(ViewModel.ResultVideoSrc))
				{
					builder.OpenElement(263, "video");
					builder.AddAttribute(264, "class", "sharing-fs-media");
					builder.AddAttribute(265, "data-video", ViewModel.ResultVideoSrc);
					builder.AddAttribute(266, "src", ViewModel.ResultVideoSrc);
					builder.AddAttribute(267, "poster", ViewModel.ResultImageSrc);
					builder.AddAttribute(268, "autoplay");
					builder.AddAttribute(269, "loop");
					builder.AddAttribute(270, "playsinline");
					builder.AddAttribute(271, "muted", !ViewModel.IsResultVideoSoundOn);
					builder.CloseElement();
				}
				else if (!string.IsNullOrEmpty(ViewModel.ResultImageSrc))
				{
					builder.OpenElement(272, "img");
					builder.AddAttribute(273, "class", "sharing-fs-media");
					builder.AddAttribute(274, "src", ViewModel.ResultImageSrc);
					builder.AddAttribute(275, "alt", "Result");
					builder.CloseElement();
				}
				if (ViewModel.IsQrCodeDisplayVisibleAndQrVisible && !_isMobile)
				{
					builder.OpenElement(276, "div");
					builder.AddAttribute(277, "class", "sharing-fs-qr");
					builder.OpenElement(278, "div");
					builder.AddAttribute(279, "class", "qr-box");
					if (ViewModel.IsResultQRLoadingVisible)
					{
						builder.AddMarkupContent(280, "<div style=\"width:100%;height:100%;display:flex;align-items:center;justify-content:center;\"><div class=\"sharing-loading-spinner\"></div></div>");
					}
					else
					{
						builder.OpenElement(281, "img");
						builder.AddAttribute(282, "src", ViewModel.ResultQrImageSrc);
						builder.AddAttribute(283, "alt", "QR");
						builder.AddAttribute(284, "style", "width:100%;height:100%;object-fit:contain;");
						builder.CloseElement();
					}
					builder.CloseElement();
					if (ViewModel.ShowQrDesc)
					{
						builder.OpenElement(285, "span");
						builder.AddAttribute(286, "class", "qr-label");
						builder.AddAttribute(287, "style", "max-width:140px; text-align:center; white-space:normal; overflow-wrap:break-word; line-height:1.25;");
						builder.AddContent(288, ViewModel.ScanToDownloadText);
						builder.CloseElement();
					}
					builder.CloseElement();
				}
				builder.CloseElement();
				builder.AddMarkupContent(289, "\r\n\t");
				builder.OpenElement(290, "button");
				builder.AddAttribute(291, "class", "sharing-fs-minimize");
				builder.AddAttribute(292, "onpointerup", EventCallback.Factory.Create<PointerEventArgs>(this, () => CloseFullscreen("minimize_button")));
				// Both pointer events are stopped at the minimize button. Its close passes
				// "minimize_button", which skips the guard.
				builder.AddEventStopPropagationAttribute(293, "onpointerup", true);
				builder.AddEventStopPropagationAttribute(294, "onpointerdown", true);
				builder.AddAttribute(295, "aria-label", "Minimize");
				builder.AddMarkupContent(296, "<svg viewBox=\"0 0 54 54\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M38.1111 15.8889L52 2M52 2H38.1111M52 2V15.8889M15.8889 15.8889L2 2M2 2L2 15.8889M2 2L15.8889 2M15.8889 38.1111L2 52M2 52H15.8889M2 52L2 38.1111M38.1111 38.1111L52 52M52 52V38.1111M52 52H38.1111\" stroke=\"currentColor\" stroke-width=\"3\" stroke-linecap=\"round\" stroke-linejoin=\"round\"></path></svg>");
				builder.CloseElement();
			}

			// Expanded QR. The backdrop and the card both arm on pointerdown and close through the
			// guard on pointerup, so a deliberate tap on either collapses it, while a release
			// within 500 ms of opening does not.
			if (_isQrExpanded)
			{
				builder.OpenElement(297, "div");
				builder.AddAttribute(298, "class", "qr-expand-backdrop");
				builder.AddAttribute(299, "onpointerdown", EventCallback.Factory.Create<PointerEventArgs>(this, ArmQrHandler));
				builder.AddAttribute(300, "onpointerup", EventCallback.Factory.Create<PointerEventArgs>(this, () => CloseQrExpand("backdrop")));
				builder.CloseElement();
				builder.AddMarkupContent(301, "\r\n\t");
				builder.OpenElement(302, "div");
				builder.AddAttribute(303, "class", "qr-expand-card");
				builder.AddAttribute(304, "onpointerdown", EventCallback.Factory.Create<PointerEventArgs>(this, ArmQrHandler));
				builder.AddAttribute(305, "onpointerup", EventCallback.Factory.Create<PointerEventArgs>(this, () => CloseQrExpand("backdrop")));
				builder.OpenElement(306, "div");
				builder.AddAttribute(307, "class", "qr-expand-box");
				if (ViewModel.IsResultQRLoadingVisible)
				{
					builder.AddMarkupContent(308, "<div style=\"width:100%;height:100%;display:flex;align-items:center;justify-content:center;background:rgba(0,0,0,0.15);border-radius:8px;\"><div class=\"sharing-loading-spinner\"></div></div>");
				}
				else
				{
					builder.OpenElement(309, "img");
					builder.AddAttribute(310, "src", ViewModel.ResultQrImageSrc);
					builder.AddAttribute(311, "alt", "QR");
					builder.CloseElement();
				}
				builder.CloseElement();
				builder.AddMarkupContent(312, "\r\n\t\t");
				builder.OpenElement(313, "span");
				builder.AddAttribute(314, "class", "qr-expand-label");
				builder.AddAttribute(315, "style", "max-width:260px; text-align:center; white-space:normal; overflow-wrap:break-word; line-height:1.3;");
				builder.AddContent(316, ViewModel.ScanToDownloadText);
				builder.CloseElement();
				if (ViewModel.IsCurrentMediaSyncing)
				{
					builder.OpenElement(317, "div");
					builder.AddAttribute(318, "style", "display:flex; flex-direction:column; align-items:center; gap:4px; margin-top:10px; min-width:220px;");
					builder.OpenElement(319, "div");
					builder.AddAttribute(320, "style", "width:100%; height:8px; background:rgba(255,255,255,0.15); border-radius:4px; overflow:hidden;");
					builder.OpenElement(321, "div");
					builder.AddAttribute(322, "style", "height:100%; width:" + ViewModel.CurrentMediaSyncProgressPercent.ToString() + "%; background:var(--booth-accent); transition:width 0.3s ease;");
					builder.CloseElement();
					builder.CloseElement();
					builder.AddMarkupContent(323, "\r\n\t\t\t\t");
					builder.OpenElement(324, "span");
					builder.AddAttribute(325, "style", "font-size:12px; font-weight:600; letter-spacing:0.06em; color:rgba(255,255,255,0.7); font-variant-numeric:tabular-nums;");
					builder.AddContent(326, Texts.Get("Uploading"));
					builder.AddContent(327, " ");
					builder.AddContent(328, ViewModel.CurrentMediaSyncProgressPercent);
					builder.AddMarkupContent(329, "%\r\n\t\t\t\t");
					builder.CloseElement();
					builder.CloseElement();
				}
				builder.CloseElement();
			}

			// Gallery shortcut, sized by device and the Large setting: phones 65/55px, tablets
			// 120/90px, other devices 124/100px. Missing thumbnails fall back to bundled sample
			// images, and click propagation stops at the link.
			if (ViewModel.GalleryPos >= 0 && ViewModel.HasGalleryItems)
			{
				var galleryBoxSize = _isMobile
					? (ViewModel.GallerySize == "Large" ? "65px" : "55px")
					: _isTablet
						? (ViewModel.GallerySize == "Large" ? "120px" : "90px")
						: (ViewModel.GallerySize == "Large" ? "124px" : "100px");
				builder.OpenElement(330, "a");
				builder.AddAttribute(331, "id", "sharingGallery");
				builder.AddAttribute(332, "class", "gallery-btn gallery-btn-stack " + (ViewModel.ShowGalleryDesc ? "show-label" : ""));
				builder.AddAttribute(333, "style", "bottom:auto; " + galleryStyle + " z-index:10; width:" + galleryBoxSize + ";");
				builder.AddAttribute(334, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.OpenGallery));
				builder.AddEventStopPropagationAttribute(335, "onclick", true);
				builder.OpenElement(336, "div");
				builder.AddAttribute(337, "class", "gallery-stack");
				builder.AddAttribute(338, "style", "width:" + galleryBoxSize + "; height:" + galleryBoxSize + ";");
				builder.OpenElement(339, "img");
				builder.AddAttribute(340, "class", "gallery-stack-back");
				builder.AddAttribute(341, "src", string.IsNullOrEmpty(ViewModel.GalleryBackThumbnailSrc) ? "img/sample-portrait.jpg" : ViewModel.GalleryBackThumbnailSrc);
				builder.AddAttribute(342, "alt");
				builder.CloseElement();
				builder.AddMarkupContent(343, "\r\n\t\t\t");
				builder.OpenElement(344, "img");
				builder.AddAttribute(345, "class", "gallery-stack-front");
				builder.AddAttribute(346, "src", string.IsNullOrEmpty(ViewModel.GalleryMainThumbnailSrc) ? "img/sample-landscape.jpg" : ViewModel.GalleryMainThumbnailSrc);
				builder.AddAttribute(347, "alt");
				builder.CloseElement();
				builder.CloseElement();
				if (ViewModel.ShowGalleryDesc)
				{
					builder.OpenElement(348, "span");
					builder.AddAttribute(349, "class", "gallery-stack-label");
					builder.AddContent(350, ViewModel.GalleryText);
					builder.CloseElement();
				}
				builder.CloseElement();
			}

			// LogoSizePx is inserted as is after "height:". The width follows the image's aspect
			// ratio and is capped at 40% of the viewport width.
			if (ViewModel.LogoPos >= 0)
			{
				builder.OpenElement(351, "div");
				builder.AddAttribute(352, "style", logoStyle + " z-index:10;");
				builder.OpenElement(353, "img");
				builder.AddAttribute(354, "src", ViewModel.LogoMediaSrc);
				builder.AddAttribute(355, "alt", "Logo");
				builder.AddAttribute(356, "style", "height:" + ViewModel.LogoSizePx + ";width:auto;max-width:40vw;object-fit:contain;");
				builder.CloseElement();
				builder.CloseElement();
			}

			// The dashboard button is rendered unconditionally.
			builder.OpenComponent<DashboardButtonComponent>(357);
			builder.CloseComponent();

			// The progress list scrolls after a fixed number of rows. On phones that is 5 rows of
			// 38px plus 4 gaps of 6px, i.e. 214px. Elsewhere it is 10 rows of 54px plus 9 gaps,
			// i.e. 594px.
			if (ViewModel.ProgressPos >= 0 && ViewModel.ProgressResults?.Count > 0)
			{
				var progressMaxHeight = _isMobile ? "calc(5 * 38px + 4 * 6px)" : "calc(10 * 54px + 9 * 6px)";
				var progressWidth = _isMobile ? "min-width:140px; max-width:185px;" : "min-width:180px; max-width:260px;";
				builder.OpenElement(358, "div");
				builder.AddAttribute(359, "class", "progress-stack");
				builder.AddAttribute(360, "style", progressStyle + " z-index:10; display:flex; flex-direction:column; gap:6px; " + progressWidth + " max-height:" + progressMaxHeight + "; overflow-y:auto; overflow-x:hidden;");
				// One ProgressComponent is rendered per result in the view model's list.
				foreach (ProcessResult result in ViewModel.ProgressResults)
				{
					builder.OpenComponent<ProgressComponent>(361);
					builder.AddComponentParameter(362, "Result", result);
					builder.CloseComponent();
				}
				builder.CloseElement();
			}

			// Input overlay. Pressing the outer layer arms the input guard and releasing it closes
			// through that guard, while the inner card stops click and pointer events so taps
			// inside never reach the outer layer. The body depends on the input type: an email
			// field, the print +/- counter, or for every other type the country button and phone
			// field.
			if (_isInputOpen)
			{
				builder.OpenElement(363, "div");
				builder.AddAttribute(364, "class", "form-overlay open");
				builder.AddAttribute(365, "onpointerdown", EventCallback.Factory.Create<PointerEventArgs>(this, ArmInputHandler));
				builder.AddAttribute(366, "onpointerup", EventCallback.Factory.Create<PointerEventArgs>(this, () => CloseInput("backdrop")));
				builder.OpenElement(367, "div");
				builder.AddAttribute(368, "class", "share-form-overlay open");
				builder.AddEventStopPropagationAttribute(369, "onclick", true);
				builder.AddEventStopPropagationAttribute(370, "onpointerup", true);
				builder.AddEventStopPropagationAttribute(371, "onpointerdown", true);
				builder.OpenElement(372, "div");
				builder.AddAttribute(373, "class", "form-header");
				builder.AddAttribute(374, "style", "display:flex;align-items:center;justify-content:space-between;");
				builder.OpenElement(375, "span");
				builder.AddAttribute(376, "class", "form-title");
				builder.AddContent(377, _inputTitle);
				builder.CloseElement();
				builder.AddMarkupContent(378, "\r\n\t\t\t\t");
				builder.OpenElement(379, "button");
				builder.AddAttribute(380, "class", "form-close");
				builder.AddAttribute(381, "onpointerup", EventCallback.Factory.Create<PointerEventArgs>(this, () => CloseInput("x_button")));
				builder.AddAttribute(382, "aria-label", "Close");
				builder.AddMarkupContent(383, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line></svg>");
				builder.CloseElement();
				builder.CloseElement();
				if (_inputType == FormInputType.Email)
				{
					// Inputs are one-way. value is written from the field, and oninput stores the
					// typed text back through the cached handler.
					builder.OpenElement(384, "input");
					builder.AddAttribute(385, "type", "email");
					builder.AddAttribute(386, "placeholder", "Enter your email");
					builder.AddAttribute(387, "value", _email);
					builder.AddAttribute(388, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, EmailInputHandler));
					builder.CloseElement();
				}
				else if (_inputType == FormInputType.Print)
				{
					builder.OpenElement(389, "div");
					builder.AddAttribute(390, "class", "print-copies");
					builder.AddAttribute(391, "style", "display:flex;align-items:center;justify-content:center;gap:12px;");
					builder.OpenElement(392, "button");
					builder.AddAttribute(393, "class", "copy-btn");
					// The +/- buttons act on pointerup, like the other controls in the overlay.
					builder.AddAttribute(394, "onpointerup", EventCallback.Factory.Create<PointerEventArgs>(this, DecreaseQuantity));
					builder.AddContent(395, "−");
					builder.CloseElement();
					builder.AddMarkupContent(396, "\r\n\t\t\t\t\t");
					builder.OpenElement(397, "span");
					builder.AddAttribute(398, "class", "copy-count");
					builder.AddContent(399, _quantity);
					builder.CloseElement();
					builder.AddMarkupContent(400, "\r\n\t\t\t\t\t");
					builder.OpenElement(401, "button");
					builder.AddAttribute(402, "class", "copy-btn");
					builder.AddAttribute(403, "onpointerup", EventCallback.Factory.Create<PointerEventArgs>(this, IncreaseQuantity));
					builder.AddContent(404, "+");
					builder.CloseElement();
					builder.CloseElement();
				}
				else
				{
					builder.OpenElement(405, "div");
					builder.AddAttribute(406, "class", "phone-input-row");
					builder.AddAttribute(407, "style", "display:flex;gap:8px;");
					builder.OpenElement(408, "button");
					builder.AddAttribute(409, "class", "country-select");
					// Opening the picker leaves the phone form open underneath it.
					builder.AddAttribute(410, "onpointerup", EventCallback.Factory.Create<PointerEventArgs>(this, OpenCountryPicker));
					builder.OpenElement(411, "span");
					builder.AddAttribute(412, "class", "country-select-value");
					builder.AddContent(413, SelectedCountryDisplay);
					builder.CloseElement();
					builder.AddMarkupContent(414, "\r\n\t\t\t\t\t\t");
					builder.AddMarkupContent(415, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><polyline points=\"6 9 12 15 18 9\"></polyline></svg>");
					builder.CloseElement();
					builder.AddMarkupContent(416, "\r\n\t\t\t\t\t");
					builder.OpenElement(417, "input");
					builder.AddAttribute(418, "type", "tel");
					builder.AddAttribute(419, "placeholder", "Phone number");
					builder.AddAttribute(420, "value", _phone);
					builder.AddAttribute(421, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, PhoneInputHandler));
					builder.CloseElement();
					builder.CloseElement();
				}
				// Send submits whichever form is open through SubmitInput.
				builder.OpenElement(422, "button");
				builder.AddAttribute(423, "class", "form-btn");
				builder.AddAttribute(424, "onpointerup", EventCallback.Factory.Create<PointerEventArgs>(this, SubmitInput));
				builder.AddContent(425, ViewModel.SendButtonText);
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
			}

			// The country picker sits above the input form at z-index 60 and has no backdrop
			// close; it closes through its X button or by choosing a country.
			if (_isCountryPickerOpen)
			{
				builder.OpenElement(426, "div");
				builder.AddAttribute(427, "class", "form-overlay open");
				builder.AddAttribute(428, "style", "z-index:60;");
				builder.OpenElement(429, "div");
				builder.AddAttribute(430, "class", "share-form-overlay open country-picker-sheet");
				builder.AddEventStopPropagationAttribute(431, "onpointerup", true);
				builder.AddEventStopPropagationAttribute(432, "onpointerdown", true);
				builder.OpenElement(433, "div");
				builder.AddAttribute(434, "class", "form-header");
				builder.AddAttribute(435, "style", "display:flex;align-items:center;justify-content:space-between;");
				builder.OpenElement(436, "span");
				builder.AddAttribute(437, "class", "form-title");
				builder.AddContent(438, CountryPickerTitle);
				builder.CloseElement();
				builder.AddMarkupContent(439, "\r\n\t\t\t\t");
				builder.OpenElement(440, "button");
				builder.AddAttribute(441, "class", "form-close");
				builder.AddAttribute(442, "onpointerup", EventCallback.Factory.Create<PointerEventArgs>(this, CloseCountryPicker));
				builder.AddAttribute(443, "aria-label", "Close");
				builder.AddMarkupContent(444, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line></svg>");
				builder.CloseElement();
				builder.CloseElement();
				builder.AddMarkupContent(445, "\r\n\t\t\t");
				builder.OpenElement(446, "div");
				builder.AddAttribute(447, "class", "country-list");
				// BoothCountries puts the current country first. The active class marks the entry
				// whose ISO code equals _countryIso.
				foreach (var country in BoothCountries)
				{
					builder.OpenElement(448, "button");
					builder.AddAttribute(449, "class", "country-item " + (country.Iso2 == _countryIso ? "active" : ""));
					// Each lambda captures its own country, because a C# foreach creates a new
					// loop variable on every iteration.
					builder.AddAttribute(450, "onpointerup", EventCallback.Factory.Create<PointerEventArgs>(this, () => SelectCountry(country)));
					builder.AddContent(451, country.Display);
					builder.CloseElement();
				}
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
			}

			// The alert follows the same arm-and-close pattern as the input overlay. The X and OK
			// buttons pass their own sources and bypass the guard.
			if (_isAlertOpen)
			{
				builder.OpenElement(452, "div");
				builder.AddAttribute(453, "class", "form-overlay open");
				builder.AddAttribute(454, "onpointerdown", EventCallback.Factory.Create<PointerEventArgs>(this, ArmAlertHandler));
				builder.AddAttribute(455, "onpointerup", EventCallback.Factory.Create<PointerEventArgs>(this, () => CloseAlert("backdrop")));
				builder.OpenElement(456, "div");
				builder.AddAttribute(457, "class", "share-form-overlay open");
				builder.AddEventStopPropagationAttribute(458, "onclick", true);
				builder.AddEventStopPropagationAttribute(459, "onpointerup", true);
				builder.AddEventStopPropagationAttribute(460, "onpointerdown", true);
				builder.OpenElement(461, "div");
				builder.AddAttribute(462, "class", "form-header");
				builder.AddAttribute(463, "style", "display:flex;align-items:center;justify-content:space-between;");
				builder.OpenElement(464, "span");
				builder.AddAttribute(465, "class", "form-title");
				builder.AddContent(466, _alertTitle);
				builder.CloseElement();
				builder.AddMarkupContent(467, "\r\n\t\t\t\t");
				builder.OpenElement(468, "button");
				builder.AddAttribute(469, "class", "form-close");
				builder.AddAttribute(470, "onpointerup", EventCallback.Factory.Create<PointerEventArgs>(this, () => CloseAlert("x_button")));
				builder.AddAttribute(471, "aria-label", "Close");
				builder.AddMarkupContent(472, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line></svg>");
				builder.CloseElement();
				builder.CloseElement();
				builder.AddMarkupContent(473, "\r\n\t\t\t");
				builder.OpenElement(474, "div");
				builder.AddAttribute(475, "class", "form-alert-message");
				builder.AddAttribute(476, "style", "line-height:1.5;");
				builder.AddContent(477, _alertMessage);
				builder.CloseElement();
				builder.AddMarkupContent(478, "\r\n\t\t\t");
				builder.OpenElement(479, "button");
				builder.AddAttribute(480, "class", "form-btn");
				builder.AddAttribute(481, "onpointerup", EventCallback.Factory.Create<PointerEventArgs>(this, () => CloseAlert("ok_button")));
				builder.AddContent(482, "OK");
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
			}
		}

		/// <summary>
		/// Script chain run after every render. On the first render it attaches the JS runtime to
		/// the view model and binds the navigation arrows. Every render then re-initialises video
		/// hover, re-measures the arrows and reattaches swipe. A visible video that is not ready
		/// starts loadSharingVideo; otherwise a finished image gets a forced layout read. The mute
		/// state is applied last. _disposed is rechecked after each await because disposal can
		/// happen while a call is in flight.
		/// </summary>
		private async Task RunAfterRenderChainAsync(bool firstRender, int pass)
		{
			if (_disposed)
				return;
			if (firstRender)
			{
				// The view model receives the JS runtime only after the first render, once script
				// interop is available to the page.
				await ViewModel.AttachJsRuntimeAsync();
				if (_disposed)
					return;
				await JS.InvokeVoidAsync($"AiAssetsUtils.bindSharingNav");
			}
			if (_disposed)
				return;
			await JS.InvokeVoidAsync($"AiAssetsUtils.initVideoHover");
			if (_disposed)
				return;
			await JS.InvokeVoidAsync($"AiAssetsUtils.adjustSharingNav");
			if (_disposed)
				return;
			// OnResultSwipe is the method SwipeNav is told to call back. The same reference is
			// reused by the video loader below.
			_selfRef ??= DotNetObjectReference.Create(this);
			await JS.InvokeVoidAsync($"SwipeNav.attach", "#photoFrame", _selfRef, nameof(OnResultSwipe));
			if (_disposed)
				return;
			if (ViewModel.IsResultVideoVisible && !string.IsNullOrEmpty(ViewModel.ResultVideoSrc) && !_videoReady)
			{
				_selfRef ??= DotNetObjectReference.Create(this);
				// OnSharingVideoReady is the [JSInvokable] method that sets _videoReady. This
				// reference is how script can reach it.
				await JS.InvokeVoidAsync($"AiAssetsUtils.loadSharingVideo", _selfRef);
			}
			else if (!ViewModel.IsResultLoadingVisible && !string.IsNullOrEmpty(ViewModel.ResultImageSrc))
			{
				// Reading offsetHeight makes the browser compute layout for the frame. Any failure
				// of this call is ignored.
				try { await JS.InvokeVoidAsync("eval", "void document.getElementById('photoFrame')?.offsetHeight"); } catch { }
			}
			if (_disposed)
				return;
			await ApplyResultVideoMuteAsync();
		}

		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			// Each call takes the next pass number before the chain starts.
			var pass = ++_renderPassNo;
			await RunAfterRenderChainAsync(firstRender, pass);
		}
		
		/// <summary>
		/// The device class is read once per process. Phone and tablet change the extra CSS, QR
		/// visibility, gallery size and progress limits.
		/// </summary>
		private static readonly bool _isMobile = DeviceInfo.Idiom == DeviceIdiom.Phone;
		private static readonly bool _isTablet = DeviceInfo.Idiom == DeviceIdiom.Tablet;

		/// <summary>
		/// Extra CSS by device. Phones and tablets get size caps on the result frame for each
		/// data-size and orientation, and phones also get smaller buttons and progress rows. These
		/// are verbatim interpolated strings, so literal CSS braces are written doubled.
		/// </summary>
		private string PlatformResultCss
		{
			get
			{
				if (_isMobile)
				{
					return $@"
.photo-frame img,.photo-frame video{{max-width:calc(100vw - 10px);max-height:max(calc(100vh - 90px), 60vh);}}
.photo-frame-placeholder{{max-width:calc(100vw - 10px);}}
.sharing-result[data-size='medium'] .photo-frame{{flex-shrink:0!important;max-width:calc(100vw - 10px)!important;}}
.sharing-result[data-size='medium'] .photo-frame img,
.sharing-result[data-size='medium'] .photo-frame video{{max-height:max(calc(100vh - 150px), 55vh);max-width:calc(100vw - 10px);}}
.sharing-result[data-size='small'] .photo-frame img,
.sharing-result[data-size='small'] .photo-frame video{{max-height:max(calc(100vh - 320px), 45vh);max-width:calc(100vw - 10px);}}
@media (orientation: portrait) {{
  /* Portrait mobile: Medium 85vw / Small 73vw — Sharing preview ile birebir oran. Large kuralı SharingStyles tarafında handle ediliyor (width:100vw + flex-shrink:0). */
  .sharing-result[data-size='medium'] .photo-frame{{max-width:85vw!important;}}
  .sharing-result[data-size='medium'] .photo-frame img,
  .sharing-result[data-size='medium'] .photo-frame video {{ max-width: 85vw !important; }}
  .sharing-result[data-size='small'] .photo-frame img,
  .sharing-result[data-size='small'] .photo-frame video {{ max-width: 73vw !important; }}
}}
@media (orientation: landscape) {{
  .sharing-result[data-size='medium'] .photo-frame img,
  .sharing-result[data-size='medium'] .photo-frame video {{ max-height: 85vh !important; }}
  .sharing-result[data-size='small'] .photo-frame img,
  .sharing-result[data-size='small'] .photo-frame video {{ max-height: 70vh !important; }}
}}
.sharing-action-btn{{padding:9px 12px!important;font-size:13px!important;min-height:36px!important;}}
.share-btn-card{{padding:5px 8px!important;}}
.share-btn-icon{{width:24px!important;height:24px!important;}}
.share-btn-icon svg{{width:12px!important;height:12px!important;}}
.share-btn-label{{font-size:11px!important;}}
.gallery-btn-stack .gallery-stack img{{width:90%!important;height:90%!important;border-radius:10px!important;}}
/* Progress (render kuyruğu) mobilde daha minnoş — satır ~38px olur, 5 satır sığar sonra scroll */
.progress-component{{padding:5px 8px!important;gap:7px!important;border-radius:9px!important;}}
.progress-component-image{{width:26px!important;height:26px!important;border-radius:6px!important;}}
.progress-component-name{{font-size:10.5px!important;}}
.progress-component-queued,.progress-component-complete,.progress-component-viewmedia{{font-size:10px!important;}}
.progress-component-divider{{height:16px!important;}}
.progress-component-bar-wrap{{width:54px!important;}}
/* Loading overlay metni: sarma/ortalama/line-height kuralları artık SharingStyles baz CSS'inde
   (tüm platformlarda geçerli). Burada yalnız mobile-özel punto küçültmesi kalıyor. */
.sharing-loading-text{{font-size:12px!important;}}
";
				}
				// Tablet caps leave 300px of width beside the result, compared with 10px on
				// phones.
				if (_isTablet)
				{
					return $@"
.photo-frame img,.photo-frame video{{max-width:calc(100vw - 300px);max-height:max(calc(100vh - 140px), 60vh);}}
.photo-frame-placeholder{{max-width:calc(100vw - 300px);}}
.sharing-result[data-size='medium'] .photo-frame{{flex-shrink:0!important;max-width:calc(100vw - 300px)!important;}}
.sharing-result[data-size='medium'] .photo-frame img,
.sharing-result[data-size='medium'] .photo-frame video{{max-height:max(calc(100vh - 160px), 55vh);max-width:calc(100vw - 300px);}}
.sharing-result[data-size='small'] .photo-frame img,
.sharing-result[data-size='small'] .photo-frame video{{max-height:max(calc(100vh - 280px), 45vh);max-width:calc(100vw - 300px);}}
@media (orientation: portrait) {{
  /* Portrait tablet: Medium 85vw / Small 73vw — Sharing preview ile birebir oran */
  .sharing-result[data-size='medium'] .photo-frame{{max-width:85vw!important;}}
  .sharing-result[data-size='medium'] .photo-frame img,
  .sharing-result[data-size='medium'] .photo-frame video {{ max-width: 85vw !important; }}
  .sharing-result[data-size='small'] .photo-frame img,
  .sharing-result[data-size='small'] .photo-frame video {{ max-width: 73vw !important; }}
}}
.gallery-btn-stack .gallery-stack img{{width:90%!important;height:90%!important;border-radius:10px!important;}}
";
				}
				// Other devices add nothing and keep the base stylesheet sizes.
				return string.Empty;
			}
		}

		/// <summary>
		/// QR button in the sharing column. The view model first decides whether a paid download is
		/// needed and navigates there. The QR expands only when it did not, and the outcome is
		/// logged as went_to_payment.
		/// </summary>
		private void OnQrButtonClicked()
		{
			var wentToPayment = ViewModel.TryNavigateToPaymentForDownload();
			Telemetry.Event("share_option_selected");
			Telemetry.Log("share_option_selected", ("method", "qr"), ("result_count", ViewModel.ResultCount), ("went_to_payment", wentToPayment));
			if (wentToPayment)
				return;
			_isQrExpanded = true;
			_qrBackdrop.MarkOpened();
		}

		/// <summary>
		/// Expands the QR from the small box and logs the result count. Unlike OnQrButtonClicked,
		/// it does not ask the view model about payment first.
		/// </summary>
		private void OpenQrExpand()
		{
			Telemetry.Event("sharing_qr_expanded");
			Telemetry.Log("sharing_qr_expanded", ("result_count", ViewModel.ResultCount));
			_isQrExpanded = true;
			_qrBackdrop.MarkOpened();
		}

		/// <summary>
		/// Backdrop closes go through the QR guard and are logged as suppressed when refused. Any
		/// other source closes at once.
		/// </summary>
		private void CloseQrExpand(string source = "backdrop")
		{
			if (source == "backdrop" && !_qrBackdrop.ConsumeCloseAllowed())
			{
				LogBackdropSuppressed("qr");
				return;
			}
			Telemetry.Event("sharing_qr_collapsed");
			Telemetry.Log("sharing_qr_collapsed");
			_isQrExpanded = false;
		}

		/// <summary>
		/// Called by the SwipeNav script with a direction. Positive means next; zero or negative
		/// means previous. A direction is ignored while its arrow is hidden, so a swipe never goes
		/// further than the buttons allow.
		/// </summary>
		[JSInvokable]
		public void OnResultSwipe(int direction)
		{
			if (_disposed)
				return;
			if (direction > 0)
			{
				if (!ViewModel.IsNavigateNextVisible)
					return;
				ViewModel.NavigateNext("swipe");
			}
			else
			{
				if (!ViewModel.IsNavigatePreviousVisible)
					return;
				ViewModel.NavigatePrevious("swipe");
			}
		}

		/// <summary>
		/// Script callback for when the result video can be shown. Muting is reapplied with force,
		/// and the re-render is posted through InvokeAsync because the call need not arrive on the
		/// renderer's context. Both are started without awaiting.
		/// </summary>
		[JSInvokable]
		public void OnSharingVideoReady()
		{
			_videoReady = true;
			_ = ApplyResultVideoMuteAsync(force: true);
			_ = InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Reads the view model's flags and sources. Once a first snapshot exists, it compares them
		/// with the values stored by the previous call, then stores the current values for the next
		/// one. Null sources are stored as empty strings.
		/// </summary>
		private void LogStateSnapshot(string trigger)
		{
			var loading = ViewModel.IsResultLoadingVisible;
			var videoVis = ViewModel.IsResultVideoVisible;
			var imgSrc = ViewModel.ResultImageSrc ?? string.Empty;
			var videoSrc = ViewModel.ResultVideoSrc ?? string.Empty;
			var err = ViewModel.IsErrorStatus;
			var print = ViewModel.IsPrintVisible;
			var printErr = ViewModel.IsPrintErrorState;
			var shareOpt = ViewModel.IsSharingOptionsVisible;
			var onlineShareOpt = ViewModel.IsOnlineSharingOptionsVisible;
			var qrLoading = ViewModel.IsResultQRLoadingVisible;
			var syncing = ViewModel.IsCurrentMediaSyncing;
			var syncPct = ViewModel.CurrentMediaSyncProgressPercent;
			string changes = string.Empty;
			if (_stateLogInitialized)
			{
				if (_prevResultLoadingVisible != loading) changes += $" loading {_prevResultLoadingVisible}→{loading};";
				if (_prevResultVideoVisible != videoVis) changes += $" videoVisible {_prevResultVideoVisible}→{videoVis};";
				if (_prevResultImageSrc != imgSrc) changes += $" imgSrc changed (len {_prevResultImageSrc.Length}→{imgSrc.Length});";
				if (_prevResultVideoSrc != videoSrc) changes += $" videoSrc changed (len {_prevResultVideoSrc.Length}→{videoSrc.Length});";
				if (_prevErrorStatus != err) changes += $" err {_prevErrorStatus}→{err};";
				if (_prevPrintVisible != print) changes += $" PRINT {_prevPrintVisible}→{print};";
			}
			_prevResultLoadingVisible = loading;
			_prevResultVideoVisible = videoVis;
			_prevResultImageSrc = imgSrc;
			_prevResultVideoSrc = videoSrc;
			_prevErrorStatus = err;
			_prevPrintVisible = print;
			_stateLogInitialized = true;
		}

		/// <summary>
		/// Each handler is built once on first use and cached in its field. NonRenderingEvent.Wrap
		/// is applied to the guard's Arm method or to the field setter for typed text.
		/// </summary>
		private Action ArmInputHandler => _armInput ??= NonRenderingEvent.Wrap(_inputBackdrop.Arm);
		private Action ArmAlertHandler => _armAlert ??= NonRenderingEvent.Wrap(_alertBackdrop.Arm);
		private Action ArmFullscreenHandler => _armFullscreen ??= NonRenderingEvent.Wrap(_fullscreenBackdrop.Arm);
		private Action ArmQrHandler => _armQr ??= NonRenderingEvent.Wrap(_qrBackdrop.Arm);
		/// <summary>
		/// A null input value is stored as an empty string.
		/// </summary>
		private Action<ChangeEventArgs> EmailInputHandler => _emailInput ??=
			NonRenderingEvent.Wrap<ChangeEventArgs>(e => _email = e.Value?.ToString() ?? string.Empty);
		private Action<ChangeEventArgs> PhoneInputHandler => _phoneInput ??=
			NonRenderingEvent.Wrap<ChangeEventArgs>(e => _phone = e.Value?.ToString() ?? string.Empty);

		/// <summary>
		/// Second-level overlay over the phone form. CloseInput, OnHideInputRequested and a fresh
		/// OnShowInputRequested all close it along with the form.
		/// </summary>
		private bool _isCountryPickerOpen;

		private string CountryPickerTitle => Texts.Get("CountryCode");

		/// <summary>
		/// Shows the matched country's display text, or the bare dial code when _countryIso matches
		/// no country.
		/// </summary>
		private string SelectedCountryDisplay => SelectedCountry?.Display ?? _countryCode;

		private CountryDialCodes.Country? SelectedCountry => CountryDialCodes.CountryFromIso2(_countryIso);

		/// <summary>
		/// Country list with the current choice pinned first and removed from the rest. The choice
		/// is found by ISO code, or failing that by dial code. If neither matches, the view model's
		/// list is returned unchanged.
		/// </summary>
		private IEnumerable<CountryDialCodes.Country> BoothCountries
		{
			get
			{
				var pinned = SelectedCountry ?? CountryDialCodes.FromDialCode(_countryCode);
				if (pinned is not null)
					return new[] { pinned }.Concat(ViewModel.Countries.Where(c => c.Iso2 != pinned.Iso2));
				return ViewModel.Countries;
			}
		}

		/// <summary>
		/// The picker handlers set their flag and post a re-render through InvokeAsync.
		/// </summary>
		private void OpenCountryPicker()
		{
			_isCountryPickerOpen = true;
			_ = InvokeAsync(StateHasChanged);
		}

		private void CloseCountryPicker()
		{
			_isCountryPickerOpen = false;
			_ = InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Choosing a country sets the dial code and ISO code together and closes the picker,
		/// leaving the phone form open.
		/// </summary>
		private void SelectCountry(CountryDialCodes.Country country)
		{
			_countryCode = country.DialCode;
			_countryIso = country.Iso2;
			_isCountryPickerOpen = false;
			_ = InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Writes remote values into the open form according to its input type. It returns false
		/// only when no arguments arrived; missing keys and unparsable values are skipped and still
		/// return true. A country applies only if its ISO code is in the view model's list. The
		/// phone keeps digits only, so "(555) 12-34" becomes "5551234". A quantity is clamped to 1
		/// through the cap, or 99 without one, so "150" with no cap gives 99.
		/// </summary>
		private bool ApplyRemoteInput(IReadOnlyDictionary<string, string>? args)
		{
			if (args is null) return false;
			switch (_inputType)
			{
				case FormInputType.Email:
					if (args.TryGetValue("email", out var email))
						_email = email ?? string.Empty;
					break;
				// Relational pattern: it matches every input type whose value is below Email, and
				// this branch treats all of them as phone entry.
				case < FormInputType.Email:
					if (args.TryGetValue("country", out var iso))
					{
						var match = ViewModel.Countries.FirstOrDefault(x => x.Iso2 == iso);
						if (match is not null)
						{
							_countryIso = match.Iso2;
							_countryCode = match.DialCode;
						}
					}
					if (args.TryGetValue("phone", out var phone))
						_phone = new string((phone ?? string.Empty).Where(char.IsDigit).ToArray());
					break;
				// All remaining input types are treated as quantity entry.
				default:
					if (args.TryGetValue("quantity", out var qty) && int.TryParse(qty, NumberStyles.Integer, CultureInfo.InvariantCulture, out var q))
						_quantity = Math.Clamp(q, 1, _inputMax ?? 99);
					break;
			}
			return true;
		}

		/// <summary>
		/// Small factory for the remote buttons listed in a KioskState.
		/// </summary>
		private static RemoteAction Act(string id, string label, RemoteActionStyle style) => new()
		{
			Id = id,
			Label = label,
			Style = style
		};

		/// <summary>
		/// Maps a remote action id to the same calls the on-screen buttons make and returns true
		/// when the action was taken. Done, Use Again and the share ids run without checking
		/// visibility. The overlay ids apply only while their overlay is open, and otherwise fall
		/// through to false. They pass the X or OK source so the backdrop guard cannot block them,
		/// and they call StateHasChanged themselves because they do not arrive through a UI event.
		/// </summary>
		private Task<bool> ExecuteRemoteAsync(string actionId, IReadOnlyDictionary<string, string>? args)
		{
			switch (actionId)
			{
				case RemoteDone:
					ViewModel.Done("remote");
					return Task.FromResult(true);
				case RemoteUseAgain:
					ViewModel.ReUse();
					return Task.FromResult(true);
				case "print":
					ViewModel.ShowPrint();
					return Task.FromResult(true);
				case "email":
					ViewModel.ShowEmail();
					return Task.FromResult(true);
				case "sms":
					ViewModel.ShowSms();
					return Task.FromResult(true);
				case "whatsapp":
					ViewModel.ShowWhatsapp();
					return Task.FromResult(true);
				case "alert_ok":
					if (_isAlertOpen) { CloseAlert(source: "ok_button"); StateHasChanged(); return Task.FromResult(true); }
					break;
				case "input_close":
					if (_isInputOpen) { CloseInput(source: "x_button"); StateHasChanged(); return Task.FromResult(true); }
					break;
				case "submitFields":
					if (_isInputOpen)
					{
						if (!ApplyRemoteInput(args))
							return Task.FromResult(false); // bozuk alan — telefon QR formu açık kalır
						// After the fields are applied, submission takes the same path as the
						// on-screen Send button.
						SubmitInput();
						StateHasChanged();
						return Task.FromResult(true);
					}
					break;
			}
			return Task.FromResult(false);
		}

		/// <summary>
		/// Describes the screen for the remote with a fixed precedence: an open alert first, then
		/// an open input form, and otherwise the share link with the buttons currently visible
		/// here, with Done added last as the primary action.
		/// </summary>
		private KioskState BuildRemoteState()
		{
			if (_isAlertOpen)
				return new KioskState
				{
					Title = _alertTitle,
					Body = _alertMessage,
					Actions = { Act("alert_ok", Texts.Get("Close") ?? "OK", RemoteActionStyle.Primary) }
				};
			if (_isInputOpen)
				return BuildRemoteInputState();

			// The remote gets the share URL with the scan-to-download text as its title.
			var state = new KioskState
			{
				ShareUrl = ViewModel.RemoteShareUrl,
				Title = ViewModel.ScanToDownloadText
			};
			if (ViewModel.ShowUseAgain && ViewModel.IsRetakeButton && ViewModel.HasReusableCaptures)
				state.Actions.Add(Act(RemoteUseAgain, ViewModel.UseAgainButtonText, RemoteActionStyle.Flow));
			if (ViewModel.IsPrintVisible)
				state.Actions.Add(Act("print", ViewModel.PrintButtonText, RemoteActionStyle.Flow));
			if (ViewModel.IsEmailVisible)
				state.Actions.Add(Act("email", ViewModel.EmailButtonText, RemoteActionStyle.Flow));
			if (ViewModel.IsSmsVisible)
				state.Actions.Add(Act("sms", ViewModel.SmsButtonText, RemoteActionStyle.Flow));
			if (ViewModel.IsWhatsappVisible)
				state.Actions.Add(Act("whatsapp", ViewModel.WhatsAppButtonText, RemoteActionStyle.Flow));
			if (ViewModel.ShowDone)
				state.Actions.Add(Act(RemoteDone, ViewModel.DoneButtonText, RemoteActionStyle.Primary));
			return state;
		}

		/// <summary>
		/// Remote form that mirrors the input overlay: an email field, a country select plus a
		/// phone field, or a quantity select, always followed by a Cancel action. Quantity options
		/// run from 1 to the cap, or to 10 without one, and never number fewer than one: a cap of 3
		/// gives 1, 2, 3, and a cap of 0 gives just 1.
		/// </summary>
		private KioskState BuildRemoteInputState()
		{
			var state = new KioskState
			{
				Title = _inputTitle,
				Fields = new List<RemoteField>()
			};
			switch (_inputType)
			{
				case FormInputType.Email:
					state.Fields.Add(new RemoteField
					{
						Id = "email",
						Label = _inputTitle,
						Kind = RemoteFieldKind.Email,
						Required = true,
						Value = _email
					});
					break;
				// Same relational pattern as ApplyRemoteInput, so the remote form and the apply
				// step agree on which types are phone entry.
				case < FormInputType.Email:
					state.Fields.Add(new RemoteField
					{
						Id = "country",
						Label = Texts.Get("CountryCode") ?? "Country",
						Kind = RemoteFieldKind.Select,
						Value = SelectedCountry?.Iso2 ?? _countryIso,
						Options = BoothCountries.Select(c => new RemoteChoice { Id = c.Iso2, Label = c.Display }).ToList()
					});
					state.Fields.Add(new RemoteField
					{
						Id = "phone",
						Label = _inputTitle,
						Kind = RemoteFieldKind.Phone,
						Required = true,
						Value = _phone
					});
					break;
				default:
					var qMax = Math.Max(1, _inputMax ?? 10);
					state.Fields.Add(new RemoteField
					{
						Id = "quantity",
						Label = _inputTitle,
						Kind = RemoteFieldKind.Select,
						Required = true,
						Value = _quantity.ToString(CultureInfo.InvariantCulture),
						Options = Enumerable.Range(1, qMax)
							.Select(n => new RemoteChoice { Id = n.ToString(CultureInfo.InvariantCulture), Label = n.ToString(CultureInfo.InvariantCulture) })
							.ToList()
					});
					break;
			}
			// Cancel comes back as input_close, which ExecuteRemoteAsync turns into CloseInput
			// with the x_button source.
			state.Actions.Add(Act("input_close", Texts.Get("Cancel") ?? "Cancel", RemoteActionStyle.Flow));
			return state;
		}

		/// <summary>
		/// Maps a 3x3 position index to flex alignment by column: 0, 3 and 6 give flex-start, 1, 4
		/// and 7 give center, and 2, 5 and 8 give flex-end. A negative (hidden) index gives
		/// flex-start.
		/// </summary>
		private string GetAlignFromPos(int index)
		{
			if (index < 0) return "flex-start";
			int col = index % 3;
			if (col == 1) return "center";
			if (col == 0) return "flex-start"; // left
			return "flex-end"; // right
		}

		private string GetScaleOriginFromPos(int index)
		{
			// index: 0..8 (TopLeft → BottomRight), -1 = Hidden; CSS transform-origin "x y" döner.
			if (index < 0) return "center center";
			// Row and column of the same 3x3 grid. For example, index 7 is row 2, column 1, which
			// gives "center bottom".
			int row = index / 3;
			int col = index % 3;
			string hOrigin = col == 2 ? "right" : col == 0 ? "left" : "center";
			string vOrigin = row == 2 ? "bottom" : row == 0 ? "top" : "center";
			return $"{hOrigin} {vOrigin}";
		}

		private string GetVAnchorFromPos(int index)
		{
			// index: 0..8 (TopLeft=0..BottomRight=8), -1 = gizli. Satır (index/3):
			// 0=üst, 1=orta, 2=alt.
			if (index < 0) return "center";
			// Uses only the row: 0-2 give top, 3-5 center and 6-8 bottom. The result is written as
			// the data-anchor of the button columns.
			int row = index / 3;
			return row == 2 ? "bottom" : row == 0 ? "top" : "center";
		}

		/// <summary>
		/// Builds the custom action list, then subscribes to the view model's events before calling
		/// Initialize, so events raised during initialization already reach this page. Removing
		/// each handler first is a no-op when it is not attached, and it prevents a double
		/// subscription if this runs again on the same instance. If the result is already loading,
		/// the timer and the processing voice start here, because no later transition into loading
		/// would start them.
		/// </summary>
		protected override void OnInitialized()
		{
			_disposed = false;
			BuildCustomSharingActions();
			ViewModel.StateChanged -= OnStateChanged;
			ViewModel.ShowInputRequested -= OnShowInputRequested;
			ViewModel.ShowAlertRequested -= OnShowAlertRequested;
			ViewModel.HideInputRequested -= OnHideInputRequested;

			ViewModel.StateChanged += OnStateChanged;
			ViewModel.ShowInputRequested += OnShowInputRequested;
			ViewModel.ShowAlertRequested += OnShowAlertRequested;
			ViewModel.HideInputRequested += OnHideInputRequested;

			ViewModel.Initialize();
			_wasResultLoading = ViewModel.IsResultLoadingVisible;
			LogStateSnapshot("OnInitialized");

			if (_wasResultLoading)
			{
				StartProcessingTimer();
				// The settings and audio services are resolved through ServiceHelper at the moment
				// of the call, with "VoiceProcessing" as the voice key.
				VoiceGuidanceHelper.PlayVoiceIfEnabled(ServiceHelper.GetService<ISettingsService>(), ServiceHelper.GetService<GalriVio.Client.AudioProcessorLibrary.Services.AudioProcessorLocalService>(), "VoiceProcessing");
			}
		}

		/// <summary>
		/// Handler for the view model's StateChanged. A new or cleared video source resets
		/// _videoReady, so the next video stays hidden until its ready callback. Leaving loading
		/// plays the after-processing voice and stops the timer; entering loading starts it. The
		/// re-render is posted through InvokeAsync because the event may be raised off the
		/// renderer's context.
		/// </summary>
		private void OnStateChanged()
		{
			if (_disposed)
				return;
			var newVideoSrc = ViewModel.IsResultVideoVisible ? ViewModel.ResultVideoSrc : string.Empty;
			if (_loadedVideoSrc != newVideoSrc)
			{
				_loadedVideoSrc = newVideoSrc;
				_videoReady = false;
			}

			var isLoadingNow = ViewModel.IsResultLoadingVisible;
			if (_wasResultLoading && !isLoadingNow)
			{
				VoiceGuidanceHelper.PlayVoiceIfEnabled(ServiceHelper.GetService<ISettingsService>(), ServiceHelper.GetService<GalriVio.Client.AudioProcessorLibrary.Services.AudioProcessorLocalService>(), "VoiceAfterProcessing");
				StopProcessingTimer();
			}
			else if (!_wasResultLoading && isLoadingNow)
			{
				StartProcessingTimer();
			}
			_wasResultLoading = isLoadingNow;
			LogStateSnapshot("OnStateChanged");
			_ = InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Restarts the elapsed count at zero, disposing any earlier timer first so only one ticks.
		/// The first tick comes after 1000 ms and then every 1000 ms. Elapsed time is truncated to
		/// whole seconds, so 2.9 s shows as 2.
		/// </summary>
		private void StartProcessingTimer()
		{
			_processingStartedAt = DateTime.UtcNow;
			_processingElapsedSeconds = 0;
			_processingTimer?.Dispose();
			_processingTimer = new System.Threading.Timer(_ =>
			{
				var startedAt = _processingStartedAt;
				if (_disposed || !startedAt.HasValue)
					return;
				_processingElapsedSeconds = (int)(DateTime.UtcNow - startedAt.Value).TotalSeconds;
				_ = InvokeAsync(StateHasChanged);
			}, null, 1000, 1000);
		}

		/// <summary>
		/// Clearing the start time makes a tick already in flight return without updating the
		/// count.
		/// </summary>
		private void StopProcessingTimer()
		{
			_processingTimer?.Dispose();
			_processingTimer = null;
			_processingStartedAt = null;
		}

		/// <summary>
		/// Opens a fresh form. All typed values are cleared, the country fields are reset to the
		/// view model's defaults, and the picker is closed. A step of 0 or less becomes 1, and the
		/// quantity starts at one step, e.g. step 5 starts at 5. The guard is marked opened so the
		/// press that triggered the form cannot close it.
		/// </summary>
		private void OnShowInputRequested(object? sender, ShowInputGroupEventArgs e)
		{
			_inputType = e.InputType;
			_inputTitle = e.TitleText;
			_inputMax = e.MaxValue;
			_phone = string.Empty;
			_countryCode = ViewModel.DefaultCountryCode;
			_countryIso = ViewModel.DefaultCountryIso;
			_isCountryPickerOpen = false;
			_email = string.Empty;
			_quantityStep = Math.Max(1, e.Step);
			_quantity = _quantityStep;
			_isInputOpen = true;
			_inputBackdrop.MarkOpened();
			Telemetry.Event("share_input_opened");
			Telemetry.Log("share_input_opened", ("input_type", _inputType.ToString()));
			_ = InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Title and message are passed through TelemetryScrub before logging, while the alert
		/// itself displays the unscrubbed text.
		/// </summary>
		private void OnShowAlertRequested(object? sender, ShowAlertEventArgs e)
		{
			Telemetry.Log("ui_message_shown",
				("surface", "booth_alert"),
				("severity", "Error"),
				("title", AppInformationLibrary.Services.TelemetryScrub.Scrub(e.Title)),
				("message", AppInformationLibrary.Services.TelemetryScrub.Scrub(e.Message)));
			_alertTitle = e.Title;
			_alertMessage = e.Message;
			_isAlertOpen = true;
			_alertBackdrop.MarkOpened();
			_ = InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// The view model's hide request closes the form and the picker directly, with no guard and
		/// no dismissal telemetry.
		/// </summary>
		private void OnHideInputRequested(object? sender, EventArgs e)
		{
			_isInputOpen = false;
			_isCountryPickerOpen = false;
			_ = InvokeAsync(StateHasChanged);
		}

		private void LogBackdropSuppressed(string overlay) =>
			Telemetry.Log("backdrop_close_suppressed", ("overlay", overlay));

		/// <summary>
		/// A backdrop close needs an armed, timely guard. The X button and the remote input_close
		/// pass "x_button" and close at once. Closing the form also closes the country picker.
		/// </summary>
		private void CloseInput(string source = "backdrop")
		{
			if (source == "backdrop" && !_inputBackdrop.ConsumeCloseAllowed())
			{
				LogBackdropSuppressed("input");
				return;
			}
			Telemetry.Event("share_input_dismissed");
			Telemetry.Log("share_input_dismissed", ("source", source), ("input_type", _inputType.ToString()));
			_isInputOpen = false;
			_isCountryPickerOpen = false;
		}

		/// <summary>
		/// Same gate for the alert. The logged dismissal also records whether print is in an error
		/// state.
		/// </summary>
		private void CloseAlert(string source = "backdrop")
		{
			if (source == "backdrop" && !_alertBackdrop.ConsumeCloseAllowed())
			{
				LogBackdropSuppressed("alert");
				return;
			}
			Telemetry.Event("share_alert_dismissed");
			Telemetry.Log("share_alert_dismissed", ("source", source), ("is_print_error_state", ViewModel.IsPrintErrorState));
			_isAlertOpen = false;
		}

		/// <summary>
		/// Builds script that sets the live muted property on both the inline result video and the
		/// fullscreen media element.
		/// </summary>
		private static string SetResultVideoMutedJs(bool muted)
		{
			var boolStr = muted ? "true" : "false";
			return "(function(){var m=" + boolStr + ";document.querySelectorAll('#photoFrame video,.sharing-fs-media').forEach(function(v){v.muted=m;});})()";
		}

		/// <summary>
		/// Last applied video source, mute flag and fullscreen flag, e.g. "clip.mp4|True|False". A
		/// matching signature skips the script call.
		/// </summary>
		private string _lastMuteSignature = string.Empty;

		/// <summary>
		/// Applies the sound setting to the playing videos through script. Nothing happens without
		/// a visible video source, and an unchanged signature skips the call unless force is set.
		/// The signature is stored only after the call succeeds, so a failed call is retried on the
		/// next render. Script errors are swallowed.
		/// </summary>
		private async Task ApplyResultVideoMuteAsync(bool force = false)
		{
			if (!ViewModel.IsResultVideoVisible || string.IsNullOrEmpty(ViewModel.ResultVideoSrc))
				return;
			var muted = !ViewModel.IsResultVideoSoundOn;
			var signature = $"{ViewModel.ResultVideoSrc}|{muted}|{_isFullscreenOpen}";
			if (!force && signature == _lastMuteSignature)
				return;
			try
			{
				await JS.InvokeVoidAsync("eval", SetResultVideoMutedJs(muted));
				_lastMuteSignature = signature;
			}
			catch { }
		}

		/// <summary>
		/// Opens fullscreen and pauses the inline video so it does not keep playing under the
		/// overlay, then reapplies the mute state with force. A failed pause is ignored.
		/// </summary>
		private async Task OpenFullscreen()
		{
			Telemetry.Event("sharing_fullscreen_opened");
			Telemetry.Log("sharing_fullscreen_opened", ("is_result_video_visible", ViewModel.IsResultVideoVisible), ("current_result_index", ViewModel.CurrentResultIndex));
			_isFullscreenOpen = true;
			_fullscreenBackdrop.MarkOpened();
			try
			{
				await JS.InvokeVoidAsync("eval", PauseInlineResultVideoJs);
			}
			catch
			{
			}
			await ApplyResultVideoMuteAsync(force: true);
		}

		/// <summary>
		/// Backdrop closes pass through the fullscreen guard, while the minimize button closes at
		/// once. On close the inline video resumes and the mute state is reapplied with force.
		/// </summary>
		private async Task CloseFullscreen(string source = "backdrop")
		{
			if (source == "backdrop" && !_fullscreenBackdrop.ConsumeCloseAllowed())
			{
				LogBackdropSuppressed("fullscreen");
				return;
			}
			Telemetry.Event("sharing_fullscreen_closed");
			Telemetry.Log("sharing_fullscreen_closed", ("source", source));
			_isFullscreenOpen = false;
			try
			{
				await JS.InvokeVoidAsync("eval", ResumeInlineResultVideoJs);
			}
			catch
			{
			}
			await ApplyResultVideoMuteAsync(force: true);
		}

		/// <summary>
		/// On timeout the session ends like a press of the Done button, tagged "timeout", and a
		/// re-render is posted.
		/// </summary>
		private async Task OnTimeoutExpiredAsync()
		{
			ViewModel.Done("timeout");
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Adds one step while the result stays within the cap, or within ten steps when there is
		/// no cap. With step 5 and cap 20 the count goes 5, 10, 15, 20, and then stays at 20
		/// because 25 would exceed it. Every press is logged, changed or not. Failures go to the
		/// crash reporter so the overlay keeps working.
		/// </summary>
		private void IncreaseQuantity()
		{
			try
			{
				var max = _inputMax ?? (10 * _quantityStep); // fallback — normalde IsQuantity input'ta _inputMax dolu geliyor
				if (_quantity + _quantityStep <= max)
				{
					_quantity += _quantityStep;
				}
				Telemetry.Log("share_print_quantity_changed", ("direction", "increase"), ("quantity", _quantity));
			}
			catch (Exception ex)
			{
				ReportQuantityCrash(ex, nameof(IncreaseQuantity));
			}
		}

		/// <summary>
		/// Subtracts one step only while at least one step would remain, so the floor is one step.
		/// With step 5, 20 goes to 15, 10 and 5, and at 5 it stays.
		/// </summary>
		private void DecreaseQuantity()
		{
			try
			{
				if (_quantity - _quantityStep >= _quantityStep)
				{
					_quantity -= _quantityStep;
				}
				Telemetry.Log("share_print_quantity_changed", ("direction", "decrease"), ("quantity", _quantity));
			}
			catch (Exception ex)
			{
				ReportQuantityCrash(ex, nameof(DecreaseQuantity));
			}
		}

		/// <summary>
		/// Sends the form to the view model with the email trimmed. On success this method leaves
		/// the form open; closing then comes from HideInputRequested or CloseInput. If the view
		/// model throws, the error is reported and the form is closed.
		/// </summary>
		private void SubmitInput()
		{
			try
			{
				ViewModel.SubmitInput(_inputType, _phone, _countryCode, _email.Trim(), _quantity);
			}
			catch (Exception ex)
			{
				ReportQuantityCrash(ex, nameof(SubmitInput));
				_isInputOpen = false;
			}
		}

		/// <summary>
		/// Hands the exception to the crash handler service when one resolves, tagged with the
		/// calling method. Any failure in reporting is swallowed so the page stays usable.
		/// </summary>
		private void ReportQuantityCrash(Exception ex, string where)
		{
			try
			{
				ServiceHelper.GetService<UserDataLibrary.Services.ErrorReporting.CrashHandlerService>()
					?.HandleGlobalException(ex, $"SharingPage.{where}");
			}
			catch
			{
				// reporter unavailable — keep the UI alive
			}
		}

		/// <summary>
		/// _disposed is set first so pending render chains, timer ticks and swipes stop. The
		/// thank-you voice plays once unless the view model asked to suppress it, and that request
		/// is consumed here. Then the events are detached, the object reference is released, and
		/// the script hooks are undone without awaiting.
		/// </summary>
		public void Dispose()
		{
			_disposed = true;
			StopProcessingTimer();
			if (ViewModel.SuppressThankYouOnce)
			{
				ViewModel.SuppressThankYouOnce = false;
			}
			else if (!_thankYouPlayed)
			{
				_thankYouPlayed = true;
				VoiceGuidanceHelper.PlayVoiceIfEnabled(ServiceHelper.GetService<ISettingsService>(), ServiceHelper.GetService<GalriVio.Client.AudioProcessorLibrary.Services.AudioProcessorLocalService>(), "VoiceThankYou");
			}
			ViewModel.StateChanged -= OnStateChanged;
			ViewModel.ShowInputRequested -= OnShowInputRequested;
			ViewModel.ShowAlertRequested -= OnShowAlertRequested;
			ViewModel.HideInputRequested -= OnHideInputRequested;
			// Swipe detach is started before the object reference is disposed.
			try { _ = JS.InvokeVoidAsync("SwipeNav.detach", "#photoFrame"); } catch { }
			_selfRef?.Dispose();
			_ = JS.InvokeVoidAsync("AiAssetsUtils.destroyVideoHover");
			_ = JS.InvokeVoidAsync("AiAssetsUtils.unbindSharingNav");
			// The global pauseAllAutoplayVideos function is called last and not awaited.
			_ = JS.InvokeVoidAsync("pauseAllAutoplayVideos");
		}

		/// Closes an overlay from its backdrop only when the press started on it (armed),
		/// not too long ago, and not right after the overlay opened.
		private sealed class BackdropGuard
		{
			/// <summary>
			/// A close is allowed only when the arming press came within 2000 ms and the release is
			/// at least 500 ms after opening. Opened at 0 ms: a press at 300 released at 310 is
			/// refused; a press at 800 released at 900 closes; a press at 800 released at 3000 is
			/// refused as stale.
			/// </summary>
			private const int OpenGraceMs = 500;
			private const int ArmTtlMs = 2000;

			/// <summary>
			/// DateTime.MinValue marks an overlay that was never opened or never armed.
			/// </summary>
			private DateTime _openedAtUtc = DateTime.MinValue;
			private DateTime _armedAtUtc = DateTime.MinValue;

			/// <summary>
			/// Opening clears any leftover arm, so a press from an earlier use cannot close the new
			/// overlay.
			/// </summary>
			public void MarkOpened()
			{
				_openedAtUtc = DateTime.UtcNow;
				_armedAtUtc = DateTime.MinValue;
			}

			public void Arm()
			{
				_armedAtUtc = DateTime.UtcNow;
			}

			/// <summary>
			/// Each check consumes the arm, so one press allows at most one close, and a release
			/// without a fresh pointerdown is refused.
			/// </summary>
			public bool ConsumeCloseAllowed()
			{
				var armedAt = _armedAtUtc;
				_armedAtUtc = DateTime.MinValue;
				if (armedAt == DateTime.MinValue)
					return false;
				var now = DateTime.UtcNow;
				if ((now - armedAt).TotalMilliseconds > ArmTtlMs)
					return false;
				return (now - _openedAtUtc).TotalMilliseconds >= OpenGraceMs;
			}
		}
	}
}
