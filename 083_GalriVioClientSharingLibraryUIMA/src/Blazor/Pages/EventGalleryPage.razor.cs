/*
 * Renders a masonry photo gallery for a booth screen from the injected view model: theme values go
 * into an inline stylesheet, each session result becomes a tile, and header buttons switch between
 * action-selection, hidden (delete) mode and normal browsing. Collection and per-item property
 * changes all go through a one-shot timer, so a burst of changes causes a single re-render. Each
 * render then calls OnAfterRenderAsync, which initializes or rebuilds the JavaScript masonry
 * layout and then plays queued full-screen "pop" overlays for newly arrived sessions. The pop
 * bookkeeping is static, so the sessions present when the gallery is first seeded stay marked as
 * seen across page instances. Other timers refresh relative-time labels, promote pending imports
 * and clear bulk-action notices, and Dispose stops all of them and unhooks every handler.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.InAppLibrary.UI.MAUI.Helpers;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Styles;
using GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.Styles;
using GalriVio.Client.SessionManagementLibrary.Models.ViewModels;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.RemoteControlLibrary.UI.MAUI.Blazor.Components;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.JSInterop;
using Microsoft.Maui.Devices;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using GalriVio.Client.AudioProcessorLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.Audio;

namespace GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.Pages;

/// <summary>
/// MAUI Blazor EventGalleryPage — masonry photo gallery.
/// </summary>
public class EventGalleryPage : ComponentBase, IDisposable
{
    /// <summary>
    /// Read only to fetch the "PinCode" setting, which decides whether entering a bulk-action
    /// selection needs a PIN first.
    /// </summary>
    [Inject] private ISettingsService SettingsService { get; set; } = default!;
    /// <summary>
    /// Supplies the items, theme colours, modes and selection state that every render reads;
    /// Dispose also disposes it.
    /// </summary>
    [Inject] private EventGalleryPageViewModel ViewModel { get; set; } = default!;
    /// <summary>
    /// Used for the MasonryGallery init/rebuild/destroy calls and for injecting and calling the
    /// overlay script.
    /// </summary>
    [Inject] private IJSRuntime JS { get; set; } = default!;
    /// <summary>
    /// Localized strings come from its indexer, and parameterized ones from F, as in the bulk
    /// delete confirmation.
    /// </summary>
    [Inject] private SettingsL10n L10n { get; set; } = default!;

    /// <summary>
    /// Holds the same collection instance as ViewModel.Galleries, not a copy, so CollectionChanged
    /// on it reflects the view model's changes. OnStateChanged swaps it when the view model exposes
    /// a different instance.
    /// </summary>
    private ObservableCollection<SessionResultViewModel> _items = new();
    /// <summary>
    /// Set after the first masonry init, which only happens once there is at least one item. It
    /// decides between init and rebuild, and whether Dispose calls destroy.
    /// </summary>
    private bool _masonryInitialized;
    /// <summary>
    /// Timer callbacks run on thread-pool threads and may still fire after Dispose begins, so they
    /// and the event handlers test this flag first.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// Also the source of the grid element's id (the '#' is trimmed off), so the element and every
    /// JS call stay in sync from this one value.
    /// </summary>
    private const string MasonrySelector = "#boothGalleryMasonry";
    /// <summary>
    /// Evaluated once per process; phone idiom selects the lighter masonry options passed to init.
    /// </summary>
    private static readonly bool _isMobile = DeviceInfo.Idiom == DeviceIdiom.Phone;
    // Paylaşım istasyonu: yeni oturumun tam ekran gösterilme süresi (ms). Her yeni giriş bunu kullanır.
    private const int GalleryPopHoldMs = 5000;
    // Yeni oturum tam ekran pop'u: ilk galeri yüklemesinde seed; sonrasında gelenler gösterilir.
    // Statik çünkü sayfa instance'ı yeniden oluşturulabiliyor — her kez aynı galeriyi seed'leyip boş bırakmasın diye.
    // Bir de EventLocalId sınırında sıfırlanıyor (aşağı, SeedGalleryPops'ta) — aktif etkinlik değişimi sonrası seed bozulmasın.
    private static readonly HashSet<int> s_popSeenIds = new();
    /// <summary>
    /// Local ids waiting for an overlay. FlushGalleryPopsAsync may put an id back at the tail when
    /// it cannot be shown yet.
    /// </summary>
    private static readonly Queue<int> s_popQueue = new();
    /// <summary>
    /// False until the first seeding has marked the current items as seen; it is reset when the
    /// active event changes.
    /// </summary>
    private static bool s_popSeeded;
    /// <summary>
    /// Zero means no event has been recorded yet, and SeedGalleryPops never compares against zero.
    /// </summary>
    private static int s_popEventLocalId;
    // GalleryPop overlay JS'i: body'ye geçici overlay + fade-in + (görünür kartın rect'ine) shrink + fade-out.
    // Bir kez eval ile injekte edilir (sayfa stili belgeye uygulandığı için masonry kart rect'i hesaplanabilir).
    // queue kullanır: aynı anda birden fazla yeni oturum gelirse overlay'ler üst üste binmez, sırayla gösterilir.
    private bool _popJsInjected;
    /// <summary>
    /// Defines window.AkGalleryPop once; show queues a job, with a 5000 ms hold when none is given,
    /// and next shows one overlay at a time. Images become visible on load and finish after the
    /// hold. Videos try to play with sound, retry muted if play is refused, and finish on ended or
    /// after 90 s. A click also finishes. If the tile is on screen, the image is moved and scaled
    /// onto its rect: tile 200x150 at (40,300) against image 800x600 at (0,0) gives
    /// translate(40px,300px) scale(0.25,0.25). Otherwise it slides up and fades. The overlay is
    /// dropped on error or if nothing shows within 15 s.
    /// </summary>
    private const string GalleryPopJs = @"(function(){
  if (window.AkGalleryPop) return;
  var queue = [], busy = false;
  function next(){
    var job = queue.shift();
    if (!job) { busy = false; return; }
    busy = true;
    var overlay = document.createElement('div'); overlay.className = 'ak-gallery-pop';
    var img = job.video ? document.createElement('video') : document.createElement('img');
    if (job.video) { img.playsInline = true; img.preload = 'auto'; img.controls = false; if (job.poster) img.poster = job.poster; }
    else { img.decoding = 'async'; }
    overlay.appendChild(img);
    document.body.appendChild(overlay);
    var done = false, timer = null;
    function finish(){
      if (done) return; done = true; clearTimeout(timer);
      if (job.video) { try { img.pause(); } catch (e) {} }
      var tile = document.querySelector('.masonry-item[data-local-id=""' + job.id + '""]');
      var r = tile ? tile.getBoundingClientRect() : null;
      var visible = !!(r && r.width > 0 && r.height > 0 && r.bottom > 0 && r.top < window.innerHeight && r.right > 0 && r.left < window.innerWidth);
      var cur = img.getBoundingClientRect();
      overlay.classList.add('is-leaving');
      if (visible && cur.width > 0 && cur.height > 0) {
        img.style.transformOrigin = '0 0';
        img.style.transition = 'transform 650ms cubic-bezier(.2,.8,.2,1), border-radius 650ms ease, box-shadow 650ms ease';
        img.style.transform = 'translate(' + (r.left - cur.left) + 'px,' + (r.top - cur.top) + 'px) scale(' + (r.width / cur.width) + ',' + (r.height / cur.height) + ')';
        img.style.borderRadius = '14px';
        img.style.boxShadow = 'none';
      } else {
        img.style.transition = 'transform 520ms ease-in, opacity 520ms ease-in';
        img.style.transform = 'translateY(-120vh) scale(.6)';
        img.style.opacity = '0';
      }
      setTimeout(function(){ overlay.remove(); next(); }, visible ? 700 : 560);
    }
    img.onerror = function(){ if (done) return; done = true; overlay.remove(); next(); };
    if (job.video) {
      // Video: sonuna kadar oynat (sesli; tarayici izin vermezse sessiz), bitince karta kucul. Emniyet tavani 90 sn.
      img.addEventListener('loadeddata', function(){
        if (overlay.classList.contains('is-visible')) return;
        overlay.classList.add('is-visible');
        timer = setTimeout(finish, 90000);
        img.muted = false;
        var p = img.play();
        if (p && p.catch) p.catch(function(){ img.muted = true; var q = img.play(); if (q && q.catch) q.catch(function(){}); });
      });
      img.addEventListener('ended', finish);
    } else {
      img.onload = function(){ overlay.classList.add('is-visible'); timer = setTimeout(finish, job.hold); };
    }
    overlay.addEventListener('click', finish);
    setTimeout(function(){ if (!done && !overlay.classList.contains('is-visible')) { done = true; overlay.remove(); next(); } }, 15000);
    img.src = job.src;
  }
  window.AkGalleryPop = {
    show: function(src, localId, holdMs, isVideo, poster){ if (!src) return; queue.push({ src: src, id: localId, hold: holdMs || 5000, video: !!isVideo, poster: poster || '' }); if (!busy) next(); },
    clear: function(){ queue.length = 0; }
  };
})();";
    /// <summary>
    /// Ticks every minute only to force a render, so the relative "time ago" labels move forward
    /// without any data change.
    /// </summary>
    private System.Threading.Timer? _timeAgoTimer;
    /// <summary>
    /// Reset in OnInitialized; the promote timer measures PromoteWaitSeconds from this moment.
    /// </summary>
    private DateTime _galleryOpenedUtc = DateTime.UtcNow;
    /// <summary>
    /// First fires 10 s after creation and then every 5 s, promoting only while imports are
    /// pending.
    /// </summary>
    private System.Threading.Timer? _promotePendingTimer;
    /// <summary>
    /// The first due time of the promote timer is also 10 s, so this elapsed check only adds a
    /// delay if one of the two values changes.
    /// </summary>
    private const int PromoteWaitSeconds = 10;
    private readonly Stopwatch _loadSw = Stopwatch.StartNew();
    /// <summary>
    /// One-shot timer that RequestRenderCoalesced re-arms. Every request pushes the flush 200 ms
    /// further out, so requests at 0, 50 and 120 ms give one render at about 320 ms.
    /// </summary>
    private System.Threading.Timer? _renderCoalesceTimer;
    /// <summary>
    /// Also used as the desktop masonry debounce, so layout and render batching share one interval.
    /// </summary>
    private const int RenderCoalesceMs = 200;
    /// <summary>
    /// Incremented with Interlocked from any thread and zeroed atomically when a flush runs.
    /// </summary>
    private int _coalescedRenderRequests; // debug telemetry için

    // Sayfa stilinin sabit kısımları (tema değişkenleri arada ViewModel'den doldurulur).
    private const string PageStyleHead = @"
    /* Scrollbar: ince thumb; track şeffaf + html'de booth arka planı (yoksa sağda beyaz şerit görünür) */
    html {
        background: var(--booth-bg);
    }
    body {
        display: block !important;
        overflow-y: auto !important;
        overflow-x: hidden !important;
        /* BoothBase body'ye touch-action:none veriyor (kiosk). Burada parmakla
           dikey kaydırmayı geri aç — yoksa scroll yalnız 5px scrollbar'dan (kenar)
           çalışır, sayfanın ortasından parmak kaydırması çalışmaz. */
        touch-action: pan-y !important;
        overscroll-behavior-y: contain;
        scrollbar-width: thin;
        scrollbar-color: rgba(182, 146, 246, 0.55) transparent;
    }
    body::-webkit-scrollbar {
        width: 5px;
    }
    body::-webkit-scrollbar-track {
        background: transparent;
    }
    body::-webkit-scrollbar-thumb {
        background: rgba(182, 146, 246, 0.5);
        border-radius: 999px;
    }
    body::-webkit-scrollbar-thumb:hover {
        background: rgba(182, 146, 246, 0.75);
    }
    :root {
        --booth-bg: ";

    /// <summary>
    /// The head ends right after "--booth-bg: " inside :root. BuildRenderTree writes the variable
    /// values between head and tail, and the tail opens with ";" to end the last value and "}" to
    /// close :root. The three parts are only valid CSS together.
    /// </summary>
    private const string PageStyleTail = @";
    }

    /* Masonry layout */
    .gallery-masonry { position: relative; min-height: 200px; margin-top: 8px; padding-bottom: 72px; }
    .gallery-masonry.masonry-loading .masonry-item { opacity: 0; }
    .gallery-masonry.masonry-ready .masonry-item { opacity: 1; transition: opacity 0.3s ease; }
    /* Pre-position default: masonry absolute konumlandırana kadar (ilk render + import'ta yeni item'lar)
       tek-kolon full-width flash yerine 4-kolon (mobilde 2) ak. Masonry inline position:absolute + width:Xpx
       bunu override eder (float absolute'te yok sayılır). */
    .gallery-masonry .masonry-item { box-sizing: border-box; overflow: hidden; cursor: pointer; position: relative; float: left; width: 25%; }
    @media (max-width: 600px) { .gallery-masonry .masonry-item { width: 50%; } }
    .gallery-masonry .masonry-item img { width: 100%; height: auto; object-fit: cover; display: block; border-radius: 14px; }
    /* Paylaşım istasyonu: yeni oturum tam ekran açılır, sonra galerideki kartına küçülür (kart görünmüyorsa yukarı kayıp gider).
       Kaplama body'ye JS ile eklenir (AkGalleryPop); sayfa stili belgeye uygulandığı için burada tanımlı. */
    .ak-gallery-pop { position: fixed; inset: 0; z-index: 10000; background: rgba(0, 0, 0, 0.86); display: flex; align-items: center; justify-content: center;
                      opacity: 0; transition: opacity 320ms ease; cursor: pointer; }
    .ak-gallery-pop.is-visible { opacity: 1; }
    .ak-gallery-pop.is-leaving { background: rgba(0, 0, 0, 0); transition: background 600ms ease; pointer-events: none; }
    .ak-gallery-pop img, .ak-gallery-pop video { max-width: 92vw; max-height: 92vh; object-fit: contain; border-radius: 8px; box-shadow: 0 24px 64px rgba(0, 0, 0, 0.6); will-change: transform; }
    .gallery-hide-on-device {
        position: absolute; top: 8px; right: 8px; z-index: 4;
        width: 40px; height: 40px; border-radius: 50%; border: none; cursor: pointer;
        display: flex; align-items: center; justify-content: center;
        background: rgba(0,0,0,0.55); color: #fff;
        transition: background 0.15s ease, transform 0.15s ease;
        touch-action: manipulation;
    }
    .gallery-hide-on-device:hover { background: rgba(180,40,40,0.9); transform: scale(1.05); }
    .gallery-hide-on-device svg { width: 20px; height: 20px; pointer-events: none; }

    /* Seçim kutusu (silme modu) — kartın SOL üstü. Tıklamayı kartın kendisi yakalar. */
    .gallery-select-check {
        position: absolute; top: 8px; left: 8px; z-index: 4;
        width: 28px; height: 28px; border-radius: 50%;
        border: 2px solid rgba(255,255,255,0.85);
        background: rgba(0,0,0,0.45);
        display: flex; align-items: center; justify-content: center;
        pointer-events: none;
        transition: background 0.15s ease, border-color 0.15s ease;
    }
    .gallery-select-check.is-checked {
        background: var(--ak-primary); border-color: var(--ak-primary); color: #fff;
    }
    .gallery-select-check svg { width: 16px; height: 16px; }
    .gallery-masonry .masonry-item.is-selected img { opacity: 0.72; }
    .gallery-masonry .masonry-item.is-selected {
        outline: 3px solid var(--ak-primary);
        outline-offset: -3px;
        border-radius: 14px;
    }

    /* Toplu silme butonu — header'da, çarpı butonunun solunda */
    .gallery-bulk-delete {
        display: inline-flex; align-items: center; gap: 8px;
        padding: 10px 16px; border-radius: 12px; border: none;
        background: #C0392B; color: #fff;
        font-size: 14px; font-weight: 700; cursor: pointer;
        touch-action: manipulation; flex-shrink: 0;
        transition: background 0.15s ease, transform 0.15s ease;
    }
    .gallery-bulk-delete:hover { background: #D14436; }
    .gallery-bulk-delete:active { transform: scale(0.97); }
    .gallery-bulk-delete svg { width: 18px; height: 18px; pointer-events: none; }

    /* Ürünün toplu eylemi (GalleryActionInfo, örn. MosaicWall): giriş düğmesi (çerçeveli, ""Duvara ekle"") ve
       seçim modunda eylem düğmesi (""Duvara ekle (N)"", dolu) + çıkış çarpısı. Silme kırmızısından ayrışsın diye
       booth'un ana rengi. Kaydeden ürün yoksa hiçbiri çizilmez. */
    .gallery-bulk-select {
        display: inline-flex; align-items: center; gap: 8px;
        padding: 10px 18px; border-radius: 12px; cursor: pointer;
        border: 2px solid var(--ak-primary); background: rgba(0, 0, 0, 0.25); color: #fff;
        font-size: 14px; font-weight: 700;
        touch-action: manipulation; flex-shrink: 0;
        transition: background 0.15s ease, transform 0.15s ease;
    }
    .gallery-bulk-select:hover { background: rgba(0, 0, 0, 0.4); }
    .gallery-bulk-select:active { transform: scale(0.97); }
    .gallery-bulk-select svg, .gallery-bulk-action svg { width: 18px; height: 18px; flex-shrink: 0; pointer-events: none; }
    .gallery-bulk-exit {
        width: 48px; height: 48px; border-radius: 50%; border: none; cursor: pointer;
        display: inline-flex; align-items: center; justify-content: center; flex-shrink: 0;
        background: rgba(0, 0, 0, 0.55); color: #fff;
        touch-action: manipulation;
        transition: background 0.15s ease, transform 0.15s ease;
    }
    .gallery-bulk-exit:hover { background: rgba(0, 0, 0, 0.7); transform: scale(1.05); }
    .gallery-bulk-exit svg { width: 22px; height: 22px; pointer-events: none; }
    .gallery-bulk-action {
        display: inline-flex; align-items: center; gap: 8px;
        padding: 10px 16px; border-radius: 12px; border: none;
        background: var(--ak-primary); color: var(--ak-btn-text, #fff);
        font-size: 14px; font-weight: 700; cursor: pointer;
        touch-action: manipulation; flex-shrink: 0;
        transition: filter 0.15s ease, transform 0.15s ease;
    }
    .gallery-bulk-action:hover { filter: brightness(1.08); }
    .gallery-bulk-action:active { transform: scale(0.97); }
    .gallery-bulk-action:disabled { opacity: 0.6; cursor: default; }

    /* Toplu eylemin sonucu (""8 fotoğraf duvara eklendi"") — birkaç saniye görünür, tıklamayı engellemez. */
    .gallery-bulk-notice {
        position: fixed; left: 50%; bottom: 28px; transform: translateX(-50%); z-index: 50;
        max-width: min(92vw, 640px); padding: 12px 18px; border-radius: 12px;
        background: rgba(12, 10, 29, 0.88); color: #fff;
        font-size: 15px; font-weight: 600; text-align: center;
        box-shadow: 0 8px 24px rgba(0, 0, 0, 0.35); pointer-events: none;
    }
    .gallery-header-with-actions {
        display: flex; align-items: center; justify-content: flex-end;
        gap: 14px; flex-wrap: wrap; text-align: right;
    }
    .gallery-header-titles {
        display: flex; flex-direction: column; align-items: flex-end; gap: 4px; min-width: 0;
    }

    /* Mobile: blur band yüksekliğini düşür, sağ padding azalt (title/trash sağa yaklaşsın), title fontu küçült (Go Back ile aynı yatay hizada dursun) */
    @media (max-width: 768px) {
        .gallery-screen { padding: 16px 12px 0 !important; }
        .gallery-header { margin: -16px -12px 0 !important; padding: 12px 12px 10px !important; }
        .gallery-header-with-actions { gap: 8px; }
        .gallery-title { font-size: 18px !important; }
        .gallery-count-label { font-size: 11px !important; }
        .gallery-header-titles { gap: 2px; }
        .gallery-hide-on-device { width: 32px !important; height: 32px !important; }
        .gallery-hide-on-device svg { width: 16px !important; height: 16px !important; }
        /* Inline header trash button (HiddenModeButtonComponent inline variant) — anchor + içerideki .booth-lock orantılı tam daire (flex-shrink orantısız bozulmasını engeller) */
        .gallery-header .hidden-mode-anchor--inline { width: 36px !important; height: 36px !important; }
        .gallery-header .hidden-mode-anchor--inline .booth-lock { width: 36px !important; height: 36px !important; border-radius: 50% !important; flex-shrink: 0; }
        .gallery-header .hidden-mode-anchor--inline .booth-lock svg { width: 16px !important; height: 16px !important; }
        .gallery-bulk-delete { padding: 8px 12px; font-size: 12px; gap: 6px; }
        .gallery-bulk-delete svg { width: 15px; height: 15px; }
        .gallery-bulk-action, .gallery-bulk-select { padding: 8px 12px; font-size: 12px; gap: 6px; }
        .gallery-bulk-exit { width: 36px; height: 36px; }
        .gallery-bulk-exit svg { width: 16px; height: 16px; }
        .gallery-select-check { width: 24px !important; height: 24px !important; top: 6px !important; left: 6px !important; }
        .gallery-select-check svg { width: 14px !important; height: 14px !important; }
    }
";

    /// <summary>
    /// Inserted as raw markup in both the bulk delete button and each tile's delete button.
    /// </summary>
    private const string TrashIconSvg =
        "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\">" +
        "<path d=\"M3 6h18\"></path> <path d=\"M19 6v14c0 1-1 2-2 2H7c-1 0-2-1-2-2V6\"></path> <path d=\"M8 6V4c0-1 1-2 2-2h4c1 0 2 1 2 2v2\"></path></svg>";

    /// <summary>
    /// Inserted as raw markup in the button that leaves action-selection mode.
    /// </summary>
    private const string CloseIconSvg =
        "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\">" +
        "<line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line> <line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>";

    /// <summary>
    /// Builds the tree in code, with a fixed sequence number for each source position; the loops
    /// reuse the same numbers every iteration so Blazor's diff can match elements. Order: style
    /// components, remote binding, the themed style element, optional background media, timeout
    /// bar, optional back button, logo, header and masonry grid, both modals, an optional notice,
    /// then the dashboard button.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The shared booth style and layout components come first, each without parameters, so the
        // page rules written after them follow them in the document.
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
        builder.OpenComponent<EventGalleryStyles>(8);
        builder.CloseComponent();
        builder.AddMarkupContent(9, "\r\n\r\n");

        // Uzaktan kumanda bağlantısı: ekran durumu ve eylem yürütücüsü.
        builder.OpenComponent<RemoteScreenBinding>(10);
        // Parameters are matched by name string, so these names must equal the RemoteScreenBinding
        // parameter names. Build and Execute hand over the page's own state builder and command
        // handler.
        builder.AddComponentParameter(11, "BackgroundKey", "GalleryScreenBackground");
        builder.AddComponentParameter(12, "ScreenKey", "gallery");
        builder.AddComponentParameter(13, "Build", new Func<GalriVio.RemoteControlLibrary.Core.Models.KioskState>(BuildRemoteState));
        builder.AddComponentParameter(14, "Execute", new Func<string, IReadOnlyDictionary<string, string>, Task<bool>>(ExecuteRemoteAsync));
        builder.CloseComponent();
        builder.AddMarkupContent(15, "\r\n\r\n");

        // Sayfa stili + tema değişkenleri
        builder.OpenElement(16, "style");
        // The style text alternates fixed markup, which ends one value and starts the next custom
        // property, with view-model values added as escaped text. Each value must stay right after
        // the property name it belongs to. --booth-bg receives BackgroundColorStyle, and the
        // primary colour feeds both --ak-primary and --booth-accent.
        builder.AddMarkupContent(17, PageStyleHead);
        builder.AddContent(18, ViewModel.BackgroundColorStyle);
        builder.AddMarkupContent(19, ";\r\n        --ak-bg: ");
        builder.AddContent(20, ViewModel.BackgroundColor);
        builder.AddMarkupContent(21, ";\r\n        --ak-primary: ");
        builder.AddContent(22, ViewModel.PrimaryColor);
        builder.AddMarkupContent(23, ";\r\n        --ak-secondary: ");
        builder.AddContent(24, ViewModel.SecondaryColor);
        builder.AddMarkupContent(25, ";\r\n        --ak-btn-text: ");
        builder.AddContent(26, ViewModel.ButtonTextColor);
        builder.AddMarkupContent(27, ";\r\n        --booth-accent: ");
        builder.AddContent(28, ViewModel.PrimaryColor);
        builder.AddMarkupContent(29, ";\r\n        /* Başlık (.gallery-title) → Primary renk (solid veya gradient — ayara göre) */\r\n        --booth-cta-gradient: ");
        builder.AddContent(30, ViewModel.PrimaryColorCss);
        builder.AddMarkupContent(31, ";\r\n        /* Go Back butonu (.cancel-btn) → Button BG rengi */\r\n        --booth-btn-primary: ");
        builder.AddContent(32, ViewModel.ButtonBgCss);
        builder.AddMarkupContent(33, ";\r\n        --booth-btn-text: ");
        builder.AddContent(34, ViewModel.ButtonTextColor);
        builder.AddMarkupContent(35, ";\r\n        --booth-text-secondary: ");
        builder.AddContent(36, ViewModel.ButtonTextColor);
        builder.AddMarkupContent(37, PageStyleTail);
        builder.CloseElement();

        // Arka plan medyası (video ya da resim)
        if (ViewModel.HasBackgroundMedia)
        {
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "booth-bg");
            // Invariant culture keeps a dot as the decimal separator in CSS in every locale; 0.456
            // formats as "0.46" and 1 as "1".
            builder.AddAttribute(40, "style", "opacity: " + ViewModel.BgOpacity.ToString("0.##", CultureInfo.InvariantCulture) + ";");
            // Video backgrounds use the BoothBackgroundVideo component, and anything else is a
            // plain img inside the same faded wrapper.
            if (ViewModel.IsBackgroundVideo)
            {
                builder.OpenComponent<BoothBackgroundVideo>(41);
                builder.AddComponentParameter(42, "Src", ViewModel.BackgroundMediaSrc);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(43, "img");
                builder.AddAttribute(44, "src", ViewModel.BackgroundMediaSrc);
                builder.AddAttribute(45, "alt");
                builder.AddAttribute(46, "style", "opacity:1;");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // Runs only while timeouts are enabled; when it expires, OnTimeoutExpiredAsync tells the
        // view model and re-renders.
        builder.OpenComponent<TimeoutBar>(47);
        builder.AddComponentParameter(48, "IsRunning", ViewModel.TimeoutEnabled);
        builder.AddComponentParameter(49, "OnTimedOut", EventCallback.Factory.Create(this, OnTimeoutExpiredAsync));
        builder.CloseComponent();

        // The back button appears only when the view model marks it visible; its text also labels
        // the remote "back" action.
        if (ViewModel.DoneVisible)
        {
            builder.OpenElement(50, "button");
            builder.AddAttribute(51, "class", "cancel-btn");
            builder.AddAttribute(52, "data-position", "top-left");
            builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackClicked));
            builder.AddContent(54, ViewModel.GoBackButtonText);
            builder.CloseElement();
        }

        builder.OpenComponent<BoothLogoComponent>(55);
        builder.CloseComponent();
        builder.AddMarkupContent(56, "\r\n\r\n");

        // Wraps the header and the masonry grid; it is closed only after the grid.
        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "gallery-screen");

        // Başlık + sayaç + eylem düğmeleri
        builder.OpenElement(59, "div");
        builder.AddAttribute(60, "class", "gallery-header");
        builder.OpenElement(61, "div");
        builder.AddAttribute(62, "class", "gallery-header-info gallery-header-with-actions");
        builder.OpenElement(63, "div");
        builder.AddAttribute(64, "class", "gallery-header-titles");
        builder.OpenElement(65, "h1");
        builder.AddAttribute(66, "class", "gallery-title");
        builder.AddContent(67, ViewModel.GalleryTitleText);
        builder.CloseElement();
        builder.AddMarkupContent(68, "\r\n");
        builder.OpenElement(69, "span");
        builder.AddAttribute(70, "class", "gallery-count-label");
        // While importing, the label shows loaded/total, so 12 rendered of 40 reads "12/40
        // Importing...". Otherwise it shows the rendered count followed by ItemsText.
        if (ViewModel.IsImporting)
        {
            builder.AddContent(71, $"{_items.Count}/{ViewModel.TotalCount} {L10n["Importing"]}...");
        }
        else
        {
            builder.AddContent(72, $"{_items.Count} {ViewModel.ItemsText}");
        }
        builder.CloseElement();
        builder.CloseElement();

        // With an action active, the header shows only its run and exit buttons, so the
        // hidden-mode toggle and bulk delete are absent. Otherwise the header shows bulk delete
        // (hidden mode with a selection), the entry buttons for each action (outside hidden mode)
        // and the hidden-mode toggle.
        var activeAction = ViewModel.ActiveGalleryAction;
        if (activeAction is not null)
        {
            // Seçim modunda: eylem düğmesi (seçili sayısıyla) + çıkış
            builder.OpenElement(73, "button");
            builder.AddAttribute(74, "type", "button");
            builder.AddAttribute(75, "class", "gallery-bulk-action");
            // Disabled with an empty selection and while the action runs, so a second click cannot
            // start it again mid-run.
            builder.AddAttribute(76, "disabled", !ViewModel.HasSelection || ViewModel.IsGalleryActionRunning);
            builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBulkActionRun));
            if (!string.IsNullOrEmpty(activeAction.IconSvg))
            {
                // The cast to MarkupString inserts the action's IconSvg unescaped, as HTML.
                builder.AddContent(78, (MarkupString)activeAction.IconSvg);
            }
            builder.OpenElement(79, "span");
            // The action label is followed by the selected count in parentheses; with 3 selected
            // this reads "<label> (3)".
            builder.AddContent(80, ActionText(activeAction.LabelKey, activeAction.Resource));
            builder.AddContent(81, " (");
            builder.AddContent(82, ViewModel.SelectedCount);
            builder.AddContent(83, ")");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(84, "\r\n");
            builder.OpenElement(85, "button");
            builder.AddAttribute(86, "type", "button");
            builder.AddAttribute(87, "class", "gallery-bulk-exit");
            builder.AddAttribute(88, "title", L10n["Close"]);
            builder.AddAttribute(89, "aria-label", L10n["Close"]);
            builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBulkSelectionExit));
            builder.AddMarkupContent(91, CloseIconSvg);
            builder.CloseElement();
        }
        else
        {
            // Bulk delete appears only in hidden mode and only when at least one item is selected;
            // RequestBulkDelete checks the selection again.
            if (ViewModel.IsHiddenModeActive && ViewModel.HasSelection)
            {
                builder.OpenElement(92, "button");
                builder.AddAttribute(93, "type", "button");
                builder.AddAttribute(94, "class", "gallery-bulk-delete");
                builder.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestBulkDelete));
                builder.AddMarkupContent(96, TrashIconSvg);
                builder.OpenElement(97, "span");
                builder.AddContent(98, L10n["Delete"]);
                builder.AddContent(99, " (");
                builder.AddContent(100, ViewModel.SelectedCount);
                builder.AddContent(101, ")");
                builder.CloseElement();
                builder.CloseElement();
            }
            if (!ViewModel.IsHiddenModeActive)
            {
                // The foreach variable is new on each iteration, so every button's lambda passes
                // its own action. SetKey on action.Id lets the diff match buttons by action when
                // the list changes.
                foreach (var action in ViewModel.AvailableGalleryActions)
                {
                    builder.OpenElement(102, "button");
                    builder.AddAttribute(103, "type", "button");
                    builder.AddAttribute(104, "class", "gallery-bulk-select");
                    builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnBulkSelectClicked(action)));
                    builder.SetKey(action.Id);
                    if (!string.IsNullOrEmpty(action.IconSvg))
                    {
                        builder.AddContent(106, (MarkupString)action.IconSvg);
                    }
                    builder.OpenElement(107, "span");
                    builder.AddContent(108, ActionText(action.LabelKey, action.Resource));
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            // Inline variant in the header. Activation and deactivation go straight to the view
            // model, and IsActive mirrors its hidden-mode flag.
            builder.OpenComponent<HiddenModeButtonComponent>(109);
            builder.AddComponentParameter(110, "InlineLayout", true);
            builder.AddComponentParameter(111, "IsActive", ViewModel.IsHiddenModeActive);
            builder.AddComponentParameter(112, "OnHiddenModeActivated", EventCallback.Factory.Create(this, OnHiddenModeActivated));
            builder.AddComponentParameter(113, "OnHiddenModeDeactivated", EventCallback.Factory.Create(this, OnHiddenModeDeactivated));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(114, "\r\n\r\n");

        // Masonry ızgarası
        builder.OpenElement(115, "div");
        // Under the page style, items stay transparent while masonry-loading is on the grid and
        // fade in under masonry-ready.
        builder.AddAttribute(116, "class", "gallery-masonry masonry-loading");
        builder.AddAttribute(117, "id", MasonrySelector.TrimStart('#'));
        // n is shared by all iterations of a for loop, so it is copied into index before any
        // lambda captures it; otherwise every tile would report the final count.
        for (int n = 0; n < _items.Count; n++)
        {
            var item = _items[n];
            int index = n;
            // The first eight tiles load the full image at once. Later tiles start with the small
            // thumbnail and lazy loading, with data-full holding the full source and data-upgraded
            // telling whether src is already the full one.
            bool eager = index < 8;
            string fullSrc = ViewModel.GetThumbnailFullSrc(item);
            string src = eager ? fullSrc : ViewModel.GetThumbnailSmallSrc(item);
            bool isVideo = ViewModel.IsVideo(item);
            int resultCount = ViewModel.GetResultCount(item);
            string timeAgo = ViewModel.GetTimeAgo(item);
            int localId = item.LocalId;
            // A missing or non-positive ratio falls back to 1.33. It is written with invariant
            // culture so the data attribute always uses a dot.
            double aspectRatio = item.AspectRatio > 0d ? item.AspectRatio : 1.33;
            // Only counts as selected while selection is active, so leftover selection state draws
            // no check or outline in normal browsing.
            bool selected = ViewModel.IsSelectionActive && ViewModel.IsSelected(localId);

            builder.OpenElement(118, "div");
            builder.AddAttribute(119, "class", "masonry-item gallery-item " + (isVideo ? "is-video" : "") + " " + (selected ? "is-selected" : ""));
            builder.AddAttribute(120, "data-order-id", (object)item.OrderId);
            // The overlay script looks up the tile by this attribute to find the rect it shrinks
            // into.
            builder.AddAttribute(121, "data-local-id", (object)localId);
            builder.AddAttribute(122, "data-aspect-ratio", aspectRatio.ToString(CultureInfo.InvariantCulture));
            // The delay grows by about 0.03 s per position and stops growing at index 10, so every
            // later tile starts about 0.3 s late.
            builder.AddAttribute(123, "style", "animation-delay: " + (Math.Min(index, 10) * 0.03).ToString(CultureInfo.InvariantCulture) + "s");
            // The lambda captures this tile's copies of localId, index and isVideo, which
            // OnItemClicked uses to toggle selection or open the session.
            builder.AddAttribute(124, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnItemClicked(localId, index, isVideo)));
            // Without a source the tile still renders with its badges and buttons, just without an
            // image.
            if (!string.IsNullOrEmpty(src))
            {
                builder.OpenElement(125, "img");
                builder.AddAttribute(126, "src", src);
                builder.AddAttribute(127, "data-full", fullSrc);
                builder.AddAttribute(128, "data-upgraded", eager ? "1" : "0");
                builder.AddAttribute(129, "loading", eager ? "eager" : "lazy");
                builder.AddAttribute(130, "decoding", "async");
                builder.AddAttribute(131, "alt", "Item " + (index + 1).ToString());
                builder.CloseElement();
            }
            if (isVideo)
            {
                builder.AddMarkupContent(132, "<div class=\"gallery-item-play\"><svg viewBox=\"0 0 24 24\" fill=\"currentColor\"><path d=\"M8 5v14l11-7z\"></path></svg></div>");
            }
            // Shows a spinner in the same play-badge container while the view model reports the
            // item as loading.
            if (ViewModel.IsLoading(item))
            {
                builder.AddMarkupContent(133, "<div class=\"gallery-item-play\"><div class=\"processing-spinner\" style=\"width:32px;height:32px;border-width:2px;\"></div></div>");
            }
            if (!string.IsNullOrEmpty(timeAgo))
            {
                builder.OpenElement(134, "div");
                builder.AddAttribute(135, "class", "gallery-item-time");
                builder.AddContent(136, timeAgo);
                builder.CloseElement();
            }
            // The count badge appears only when a session has more than one result.
            if (resultCount > 1)
            {
                builder.OpenElement(137, "div");
                builder.AddAttribute(138, "class", "gallery-item-count");
                builder.AddContent(139, resultCount);
                builder.CloseElement();
            }
            // The check circle ignores pointer events (page style), so a tap falls through to the
            // tile, whose handler toggles the selection.
            if (ViewModel.IsSelectionActive)
            {
                builder.OpenElement(140, "div");
                builder.AddAttribute(141, "class", "gallery-select-check " + (selected ? "is-checked" : ""));
                builder.AddAttribute(142, "aria-hidden", "true");
                if (selected)
                {
                    builder.AddMarkupContent(143, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"3\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><polyline points=\"20 6 9 17 4 12\"></polyline></svg>");
                }
                builder.CloseElement();
            }
            // Stopping propagation keeps the tile's own click, which would open or select it, from
            // firing along with the delete request.
            if (ViewModel.IsHiddenModeActive)
            {
                builder.OpenElement(144, "button");
                builder.AddAttribute(145, "type", "button");
                builder.AddAttribute(146, "class", "gallery-hide-on-device");
                builder.AddAttribute(147, "title", L10n["Delete"]);
                builder.AddAttribute(148, "aria-label", L10n["Delete"]);
                builder.AddEventStopPropagationAttribute(149, "onclick", true);
                builder.AddAttribute(150, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RequestSingleDelete(localId)));
                builder.AddMarkupContent(151, TrashIconSvg);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(152, "\r\n\r\n");

        // The message and open flag come from fields set by the delete requests. IsOpenChanged
        // writes the modal's open state back into _confirmOpen, and OnConfirm runs the pending
        // delete.
        builder.OpenComponent<GalleryConfirmModal>(153);
        builder.AddComponentParameter(154, "Title", L10n["AreYouSure"]);
        builder.AddComponentParameter(155, "Message", _confirmMessage);
        builder.AddComponentParameter(156, "ConfirmText", L10n["Delete"]);
        builder.AddComponentParameter(157, "OnConfirm", EventCallback.Factory.Create(this, OnDeleteConfirmed));
        builder.AddComponentParameter(158, "IsOpen", _confirmOpen);
        builder.AddComponentParameter(159, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, value => _confirmOpen = value));
        builder.CloseComponent();
        builder.AddMarkupContent(160, "\r\n\r\n");

        // Opened by OnBulkSelectClicked when a PIN is configured; success continues into selection
        // through OnBulkPinValidated.
        builder.OpenComponent<PinCodeModal>(161);
        builder.AddComponentParameter(162, "Title", L10n["OperatorAccess"]);
        builder.AddComponentParameter(163, "Description", L10n["EnterPinCode"]);
        builder.AddComponentParameter(164, "OnSuccess", EventCallback.Factory.Create(this, OnBulkPinValidated));
        builder.AddComponentParameter(165, "IsOpen", _bulkPinOpen);
        builder.AddComponentParameter(166, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, value => _bulkPinOpen = value));
        builder.CloseComponent();

        // Toplu eylem sonucu ya da seçim ipucu
        if (!string.IsNullOrWhiteSpace(ViewModel.GalleryActionMessage))
        {
            // A result message takes precedence; the selection hint shows only when there is no
            // message, an action is active with a hint key, and nothing is selected yet.
            builder.OpenElement(167, "div");
            builder.AddAttribute(168, "class", "gallery-bulk-notice");
            builder.AddAttribute(169, "role", "status");
            builder.AddContent(170, ViewModel.GalleryActionMessage);
            builder.CloseElement();
        }
        else
        {
            var hintAction = ViewModel.ActiveGalleryAction;
            if (hintAction is not null && !string.IsNullOrEmpty(hintAction.HintKey) && !ViewModel.HasSelection)
            {
                builder.OpenElement(171, "div");
                builder.AddAttribute(172, "class", "gallery-bulk-notice");
                builder.AddAttribute(173, "role", "status");
                builder.AddContent(174, ActionText(hintAction.HintKey, hintAction.Resource));
                builder.CloseElement();
            }
        }

        // Rendered last, after the modals and notices.
        builder.OpenComponent<DashboardButtonComponent>(175);
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs on the timer thread, so StateHasChanged is marshalled through InvokeAsync. After
    /// yielding, it also rebuilds the masonry layout when it has been initialized; before that,
    /// OnAfterRenderAsync does the first init. Exceptions are caught so a timer callback never
    /// throws.
    /// </summary>
    private async Task FlushCoalescedRenderAsync()
    {
        if (_disposed) return;
        // Reads and zeroes the counter in one step, so requests that arrive during this flush
        // count toward the next batch.
        var batched = Interlocked.Exchange(ref _coalescedRenderRequests, 0);
        try
        {
            // StateHasChanged UI thread'de çağrılmalı (timer thread'i değil)
            await InvokeAsync(StateHasChanged);
            // StateHasChanged re-render scheduled, DOM update'i bekleyelim
            await Task.Yield();
            if (!_disposed && _masonryInitialized)
            {
                await JS.InvokeVoidAsync("MasonryGallery.rebuild", MasonrySelector);
            }
            _ = batched;
        }
        catch { }
    }

    /// <summary>
    /// The view model records the timeout, and the render is marshalled in case the callback
    /// arrives off the UI thread.
    /// </summary>
    private async Task OnTimeoutExpiredAsync()
    {
        ViewModel.TimedOut();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>Paylaşım istasyonu: galeri ilk kez açıldığında mevcut oturumları "görülmüş" sayar (yalnız yeniler pop'lanır).</summary>
    private void SeedGalleryPops()
    {
        // Aktif etkinlik değiştiyse eski etkinliğin görülmüş/sıra kayıtları temizlenip yeniden seed edilir.
        int eventId = _items.FirstOrDefault()?.Session?.EventLocalId ?? 0;
        // Resets only when both ids are known and differ. With 7 stored and the first item's event
        // at 9, seen ids and queue are cleared and unseeded, 9 is stored, and all current items
        // are marked seen. An empty list gives 0 and changes nothing; only the first item's event
        // is checked.
        if (eventId != 0 && s_popEventLocalId != 0 && eventId != s_popEventLocalId)
        {
            s_popSeenIds.Clear();
            s_popQueue.Clear();
            s_popSeeded = false;
        }
        if (eventId != 0) s_popEventLocalId = eventId;

        // The first seeding marks every current item as seen without queueing any. Later page
        // instances skip this and run the items through QueueGalleryPops, so sessions that came in
        // while the page was closed can still pop.
        if (!s_popSeeded)
        {
            foreach (var it in _items) s_popSeenIds.Add(it.LocalId);
            s_popSeeded = true;
        }
        else
        {
            QueueGalleryPops(_items);
        }
    }

    /// <summary>Galeriye sonradan gelen öğeler (polling) — seed sonrası yenilerini görülmüş sayıp kuyruğa alır.</summary>
    private void QueueGalleryPops(IEnumerable<SessionResultViewModel> added)
    {
        foreach (var it in added)
        {
            // Add runs first and returns false for an id already seen, so each id is judged once.
            // An id is marked seen even when a later condition fails, so an item rejected here
            // (station mode off, selection active, not fresh) never pops later.
            if (s_popSeenIds.Add(it.LocalId)
                && ViewModel.IsStationMode
                && ViewModel.IsNewSessionFullScreenEnabled
                && !ViewModel.IsSelectionActive
                && ViewModel.IsFreshArrival(it))
            {
                s_popQueue.Enqueue(it.LocalId);
            }
        }
    }

    /// <summary>Yeni-oturum overlay'lerini yalnız oynatılabilirler için sırayla gösterir; henüz hazır olmayan taze öğeleri kuyrukta tutar.</summary>
    private async Task FlushGalleryPopsAsync()
    {
        // Nothing to show, or the page is gone; in both cases nothing is sent to JS and the script
        // is not injected.
        if (s_popQueue.Count == 0 || _disposed) return;
        // Injected once per page instance; the script also returns early if window.AkGalleryPop
        // already exists, so a second eval on a new instance is harmless.
        if (!_popJsInjected)
        {
            await JS.InvokeVoidAsync("eval", GalleryPopJs);
            _popJsInjected = true;
        }
        // Only the ids queued at the start are processed, so ids put back during this pass wait
        // for the next render. With a queue of [5,6,7] where only 6 is fresh but not ready, the
        // queue ends as [6].
        int n = s_popQueue.Count;
        for (int i = 0; i < n; i++)
        {
            if (!s_popQueue.TryDequeue(out int localId)) break;
            var it = _items.FirstOrDefault(x => x.LocalId == localId);
            // An id whose item has left the list is dropped for good.
            if (it is null) continue;
            // Seçim açıkken overlay gösterme — kuyrukta tut.
            if (ViewModel.IsSelectionActive)
            {
                // With selection active every id goes back to the tail, so the whole queue waits
                // unchanged for a render after selection ends.
                s_popQueue.Enqueue(localId);
                continue;
            }
            // Medyası henüz çözülmemiş öğeyi oynatma — taze gelmişse sonraki turda yeniden dene, değilse kuyruktan çıkar.
            if (!ViewModel.HasResolvedResultMedia(it))
            {
                // Items still fresh are retried on a later render; ones that are no longer fresh
                // are dropped without an overlay.
                if (ViewModel.IsFreshArrival(it)) s_popQueue.Enqueue(localId);
                continue;
            }
            bool isVideo = ViewModel.IsVideo(it);
            // Oynatılabilir URL yoksa atla — boş src ile ilerleme olmaz.
            var src = isVideo ? ViewModel.GetVideoStreamSrc(it) : ViewModel.GetThumbnailFullSrc(it);
            if (string.IsNullOrEmpty(src))
            {
                if (ViewModel.IsFreshArrival(it)) s_popQueue.Enqueue(localId);
                continue;
            }
            // Videos get the full thumbnail as poster, shown until the first frame loads; images
            // need none.
            var poster = isVideo ? ViewModel.GetThumbnailFullSrc(it) : "";
            Trace.WriteLine($"[GALLERYPOP] yeni oturum tam ekran: localId={localId} ({(isVideo ? "video, sonuna kadar" : GalleryPopHoldMs + " ms")})");
            // Sırayla overlay göster: resim hold kadar, video bitene (üst tavana) kadar.
            await JS.InvokeVoidAsync("AkGalleryPop.show", src, localId, GalleryPopHoldMs, isVideo, poster);
        }
    }

    /// <summary>
    /// Each render ends here. The first render waits briefly and enters full screen. An empty grid
    /// stops here, so masonry initializes only once items exist. Later renders rebuild the layout.
    /// Overlays are flushed last, after layout, so a tile rect exists for the shrink.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // WebView'ün DOM'u hazır olsun diye kısa bekleme.
            await Task.Delay(100);
            // Tam ekrana gir.
            await FullScreenHelper.EnterFullScreenAsync();
        }
        if (_items.Count == 0) return;

        if (!_masonryInitialized)
        {
            // The options are serialized to JS; a phone uses a 120 ms debounce, batch 10, eager 3
            // and no fade, while desktop uses 200, 20, 4 and 300 ms.
            await JS.InvokeVoidAsync("MasonryGallery.init",
                MasonrySelector,
                new
                {
                    itemSelector = ".masonry-item",
                    // Telefonda daha kısa debounce, küçük batch ve fade'siz init.
                    debounceMs = _isMobile ? 120 : RenderCoalesceMs,
                    batchSize = _isMobile ? 10 : 20,
                    eagerCount = _isMobile ? 3 : 4,
                    fadeInMs = _isMobile ? 0 : 300,
                    useMobileColumns = false,
                    autoFitWidth = false,
                    preferWideTiles = true,
                });
            _masonryInitialized = true;
        }
        else
        {
            await JS.InvokeVoidAsync("MasonryGallery.rebuild", MasonrySelector);
        }

        // Paylaşım istasyonu: yeni oturum önce tam ekran açılır, sonra galerideki kartına küçülür
        // (kart görünmüyorsa yukarı kayıp gider).
        await FlushGalleryPopsAsync();
    }

    /// <summary>
    /// Order matters: handlers are attached and seeding runs on the items present before Initialize
    /// is called. Items the collection raises as Add events after that reach QueueGalleryPops
    /// through OnItemsChanged.
    /// </summary>
    protected override void OnInitialized()
    {
        // Voice Guidance: sayfa açılışında auto-play
        VoiceGuidanceHelper.PlayVoiceIfEnabled(
            ServiceHelper.GetService<ISettingsService>(),
            ServiceHelper.GetService<AudioProcessorLocalService>(),
            "VoiceSelectEffect");

        // View model state changes only request a coalesced render, after checking whether the
        // collection instance changed.
        ViewModel.StateChanged += OnStateChanged;
        // With no collection yet, a local empty one stands in until OnStateChanged sees the view
        // model's real instance.
        _items = ViewModel.Galleries ?? new ObservableCollection<SessionResultViewModel>();
        _items.CollectionChanged += OnItemsChanged;
        SubscribeItemProperties(_items);
        // Paylaşım istasyonu: galeri ilk kez açıldığında mevcut oturumları "görülmüş" say (yalnız yeniler pop'lanır).
        SeedGalleryPops();
        ViewModel.Initialize();

        // Coalesce sonucu re-render için timer (RequestRenderCoalesced tarafından kurulur).
        _renderCoalesceTimer = new System.Threading.Timer(_ => _ = FlushCoalescedRenderAsync(), null,
            System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

        // Time-ago label'ları 1 dakikada bir tazelesin.
        // UI thread'inde StateHasChanged çağırır.
        _timeAgoTimer = new System.Threading.Timer(_ =>
        {
            // Runs on a thread-pool thread; InvokeAsync moves the render onto the renderer's
            // context.
            if (_disposed) return;
            _ = InvokeAsync(StateHasChanged);
        }, null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));

        // Bekleyen import'ları galeri açıldıktan PromoteWaitSeconds sonra, 5 sn'de bir kontrol edip terfi ettir.
        _galleryOpenedUtc = DateTime.UtcNow;
        // Promotes pending imports once the gallery has been open for PromoteWaitSeconds; until
        // then imports stay counted in the "Importing" label.
        _promotePendingTimer = new System.Threading.Timer(_ =>
        {
            if (_disposed) return;
            // Both conditions must hold; with nothing importing the tick does nothing, however
            // long the page has been open.
            if (ViewModel.ImportingCount > 0 && (DateTime.UtcNow - _galleryOpenedUtc).TotalSeconds >= PromoteWaitSeconds)
            {
                ViewModel.PromotePendingImports();
            }
        }, null, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(5));
    }

    /// <summary>Her item'ın PropertyChanged'ini bizden geçir — per-item değişimler tek coalesced rebuild'e toplanır.</summary>
    private void SubscribeItemProperties(IEnumerable<SessionResultViewModel> items)
    {
        // Detaching before attaching means calling this again for the same item, as the Reset path
        // does for the whole list, never leaves two handlers. Each item is cast to
        // ObservableObject, and the cast throws if an item is not one.
        foreach (var item in items)
        {
            var observable = (ObservableObject)item;
            observable.PropertyChanged -= OnItemPropertyChanged;
            observable.PropertyChanged += OnItemPropertyChanged;
        }
    }

    private void UnsubscribeItemProperties(IEnumerable<SessionResultViewModel> items)
    {
        foreach (var item in items)
        {
            ((ObservableObject)item).PropertyChanged -= OnItemPropertyChanged;
        }
    }

    /// <summary>
    /// Only changes to media or session data lead to a render; other property changes on items are
    /// ignored here.
    /// </summary>
    private void OnItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (_disposed) return;
        if (e.PropertyName == nameof(SessionResultViewModel.MediaLocalId) ||
            e.PropertyName == nameof(SessionResultViewModel.Session))
        {
            RequestRenderCoalesced();
        }
    }

    // Render isteklerini coalesce buffer'ına al; burst'lerde UI thread ~200ms'te bir render.
    private void RequestRenderCoalesced()
    {
        if (_disposed) return;
        // The count is used only for telemetry; the render itself depends solely on the timer
        // below.
        Interlocked.Increment(ref _coalescedRenderRequests);
        // Changing the due time restarts the countdown, so the flush runs 200 ms after the last
        // request of a burst.
        _renderCoalesceTimer?.Change(RenderCoalesceMs, System.Threading.Timeout.Infinite);
    }

    /// <summary>
    /// Old items lose the handler and new ones gain it. Only Add events queue overlays, so Replace
    /// and Move never pop.
    /// </summary>
    private void OnItemsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.OldItems != null) UnsubscribeItemProperties(e.OldItems.OfType<SessionResultViewModel>());
        if (e.NewItems != null)
        {
            SubscribeItemProperties(e.NewItems.OfType<SessionResultViewModel>());
            if (e.Action == NotifyCollectionChangedAction.Add)
                QueueGalleryPops(e.NewItems.OfType<SessionResultViewModel>());
        }
        // A Reset reports no new items, so the whole list is subscribed again and every current id
        // is marked seen directly, without queueing.
        if (e.Action == NotifyCollectionChangedAction.Reset)
        {
            SubscribeItemProperties(_items);
            // Reset (etkinlik değişimi) sonrası mevcut oturumları tekrar "görülmüş" say.
            foreach (var it in _items) s_popSeenIds.Add(it.LocalId);
        }
        // Every collection change, whatever its kind, ends in one coalesced render request.
        RequestRenderCoalesced();
    }

    /// <summary>
    /// When the view model exposes a different collection, handlers move from the old instance to
    /// the new one before the render. A null collection keeps the current one.
    /// </summary>
    private void OnStateChanged()
    {
        // Galleries referansı değiştiyse yeniyle re-subscribe.
        var galleries = ViewModel.Galleries;
        if (galleries != null && !ReferenceEquals(galleries, _items))
        {
            UnsubscribeItemProperties(_items);
            _items.CollectionChanged -= OnItemsChanged;
            _items = galleries;
            _items.CollectionChanged += OnItemsChanged;
            SubscribeItemProperties(_items);
        }
        RequestRenderCoalesced();
    }

    private void OnBackClicked()
    {
        ViewModel.GoBack();
    }

    /// <summary>
    /// In selection mode a tap only toggles the item and re-renders at once. Otherwise the view
    /// model opens the session; index stays -1 and isVideo false when the caller omits them.
    /// </summary>
    private async Task OnItemClicked(int localId, int index = -1, bool isVideo = false)
    {
        if (ViewModel.IsSelectionActive)
        {
            ViewModel.ToggleSelection(localId);
            StateHasChanged();
            return;
        }
        await ViewModel.SessionSelected(localId, index, isVideo);
    }


    /// <summary>
    /// Both hidden-mode callbacks forward to the view model; the header and tile delete buttons
    /// follow its flag on the next render.
    /// </summary>
    private void OnHiddenModeActivated()
    {
        ViewModel.ActivateHiddenMode();
    }

    private void OnHiddenModeDeactivated()
    {
        ViewModel.DeactivateHiddenMode();
    }

    // Silme (gizleme) onayı — tek öğe (_pendingDeleteLocalId dolu) ya da seçili öğeler (null) için GalleryConfirmModal açılır.
    private bool _confirmOpen;
    /// <summary>
    /// A value means a single-item delete is pending; null means the confirm applies to the current
    /// selection.
    /// </summary>
    private int? _pendingDeleteLocalId;
    private string _confirmMessage = "";

    /// <summary>
    /// Only opens the modal; nothing is hidden until OnDeleteConfirmed runs.
    /// </summary>
    private void RequestSingleDelete(int localId)
    {
        _pendingDeleteLocalId = localId;
        _confirmMessage = L10n["DeleteItemFromDeviceMessage"];
        _confirmOpen = true;
    }

    /// <summary>
    /// Does nothing without a selection; otherwise the message is formatted with the selected
    /// count.
    /// </summary>
    private void RequestBulkDelete()
    {
        if (!ViewModel.HasSelection) return;
        _pendingDeleteLocalId = null;
        _confirmMessage = L10n.F("DeleteSelectedFromDeviceMessage", ViewModel.SelectedCount);
        _confirmOpen = true;
    }

    /// <summary>
    /// Hides the pending item or the whole selection, then clears the pending id so the next
    /// confirm has to set it again.
    /// </summary>
    private void OnDeleteConfirmed()
    {
        if (_pendingDeleteLocalId is int localId)
        {
            ViewModel.HideSession(localId);
        }
        else
        {
            ViewModel.HideSelectedSessions();
        }
        _pendingDeleteLocalId = null;
        StateHasChanged();
    }

    // Toplu eylem metinleri — anahtar, eylemin kaynağına göre yerelleştirilir.
    private static string ActionText(string key, string? resource)
        => GalriVio.Client.LocalizationLibrary.UI.MAUI.Services.LocalizationService.GetValue(key, resource);

    // Toplu eylem girişi — PIN ayarlıysa önce PIN sorulur, yoksa doğrudan seçim moduna girilir.
    private bool _bulkPinOpen;
    /// <summary>
    /// Remembers which action the PIN modal is guarding, since the success callback carries no
    /// action.
    /// </summary>
    private GalriVio.Client.InAppLibrary.Models.GalleryActionInfo? _bulkPinAction;

    /// <summary>
    /// An empty or missing PIN setting goes straight into selection; otherwise the modal opens and
    /// selection waits for a valid PIN.
    /// </summary>
    private void OnBulkSelectClicked(GalriVio.Client.InAppLibrary.Models.GalleryActionInfo action)
    {
        // PIN ayarı yoksa PIN'siz geç.
        if (string.IsNullOrEmpty(SettingsService.GetValue<string>("PinCode")))
        {
            ViewModel.StartGalleryActionSelection(action);
            return;
        }
        _bulkPinAction = action;
        _bulkPinOpen = true;
    }

    /// <summary>
    /// Starts selection with the remembered action and then forgets it, so a later success without
    /// a new click starts nothing.
    /// </summary>
    private void OnBulkPinValidated()
    {
        var action = _bulkPinAction;
        if (action is not null) ViewModel.StartGalleryActionSelection(action);
        _bulkPinAction = null;
    }

    /// <summary>
    /// The view model leaves selection mode; the header returns to its normal buttons on the
    /// re-render after this handler.
    /// </summary>
    private void OnBulkSelectionExit()
    {
        ViewModel.CancelGalleryActionSelection();
    }

    private System.Threading.Timer? _bulkNoticeTimer;
    /// <summary>
    /// A one-shot delay of 4000 ms before the result notice is cleared.
    /// </summary>
    private const int BulkNoticeMs = 4000;

    /// <summary>
    /// Awaits the action and renders its result. If a message was produced, any earlier notice
    /// timer is replaced, so with two runs 3 s apart the message clears 4 s after the second run.
    /// </summary>
    private async Task OnBulkActionRun()
    {
        await ViewModel.RunGalleryActionAsync();
        StateHasChanged();
        if (string.IsNullOrWhiteSpace(ViewModel.GalleryActionMessage)) return;
        _bulkNoticeTimer?.Dispose();
        _bulkNoticeTimer = new System.Threading.Timer(_ =>
        {
            if (_disposed) return;
            ViewModel.ClearGalleryActionMessage();
            _ = InvokeAsync(StateHasChanged);
        }, null, BulkNoticeMs, System.Threading.Timeout.Infinite);
    }

    /// <summary>
    /// The flag is set first so timer callbacks already in flight bail out. Then timers are
    /// disposed, handlers unhooked, and the masonry destroy call is started without awaiting,
    /// because Dispose is synchronous. The view model is disposed last.
    /// </summary>
    public void Dispose()
    {
        _disposed = true;
        _bulkNoticeTimer?.Dispose(); _bulkNoticeTimer = null;
        _renderCoalesceTimer?.Dispose();
        // Time-ago label timer temizliği — yoksa arka planda tick etmeye devam eder.
        _timeAgoTimer?.Dispose(); _timeAgoTimer = null;
        _promotePendingTimer?.Dispose(); _promotePendingTimer = null;
        ViewModel.StateChanged -= OnStateChanged;
        _items.CollectionChanged -= OnItemsChanged;
        UnsubscribeItemProperties(_items);
        if (_masonryInitialized)
        {
            // A synchronous failure here is ignored so the remaining teardown, including the view
            // model's Dispose, still runs.
            try { JS.InvokeVoidAsync("MasonryGallery.destroy", MasonrySelector); } catch { }
        }
        ViewModel.Dispose();
    }

    // Uzaktan kumanda: geri eylemi + her galeri öğesi bir seçim olarak.
    private GalriVio.RemoteControlLibrary.Core.Models.KioskState BuildRemoteState()
    {
        // Exposes one "back" action plus a choice per item, keyed by its invariant LocalId text.
        // The image comes from the session's last result media; that media's type picks Video, and
        // anything else, including no media, reports Image.
        return new GalriVio.RemoteControlLibrary.Core.Models.KioskState
        {
            Title = ViewModel.GalleryTitleText,
            Actions =
            {
                new GalriVio.RemoteControlLibrary.Core.Models.RemoteAction
                {
                    Id = "back",
                    Label = ViewModel.GoBackButtonText,
                    Style = GalriVio.RemoteControlLibrary.Core.Enums.RemoteActionStyle.Ghost,
                },
            },
            Choices = _items.Select(it => new GalriVio.RemoteControlLibrary.Core.Models.RemoteChoice
            {
                Id = it.LocalId.ToString(CultureInfo.InvariantCulture),
                Label = string.Empty,
                ImageCloudId = it.Session?.ResultMedias?.LastOrDefault()?.CloudId,
                ImageMediaType = it.Session?.ResultMedias?.LastOrDefault()?.MediaType
                                    == GalriVio.UserDataLibrary.Core.Models.Dto.MediaType.Video
                        ? GalriVio.RemoteControlLibrary.Core.Enums.RemoteMediaType.Video
                        : GalriVio.RemoteControlLibrary.Core.Enums.RemoteMediaType.Image,
            }).ToList(),
        };
    }

    /// <summary>
    /// "back" always succeeds. A "choice" needs an "id" argument that parses as an invariant
    /// integer, no active selection, and an item with that id; with {id:"42"} and item 42 at
    /// position 3, OnItemClicked(42, 3, isVideo) runs, the same path as a tap. Anything else
    /// returns false.
    /// </summary>
    private async Task<bool> ExecuteRemoteAsync(string actionId, IReadOnlyDictionary<string, string>? args)
    {
        if (actionId == "back") { OnBackClicked(); return true; }
        // Seçim modunda uzaktan seçim yok sayılır.
        if (actionId != "choice" || ViewModel.IsSelectionActive || args is null || !args.TryGetValue("id", out var idStr)
            || !int.TryParse(idStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out var localId))
            return false;
        // A snapshot list gives FindIndex a stable position that matches the tile order of the
        // render.
        var items = _items.ToList();
        var idx = items.FindIndex(x => x.LocalId == localId);
        if (idx < 0) return false;
        await OnItemClicked(localId, idx, ViewModel.IsVideo(items[idx]));
        return true;
    }
}
