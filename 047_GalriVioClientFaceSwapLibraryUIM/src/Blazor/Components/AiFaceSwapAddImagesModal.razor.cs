/*
 * A Blazor modal for adding images to a gallery, in two steps: a choose step that hands off to the
 * parent's file-upload callback, and a library step with a galleries tab and an unused-images tab.
 * Step, tab, open gallery and selection all live in the shared AiFaceSwapViewModel; the component
 * renders them and forwards clicks to it. After each render, OnAfterRenderAsync compares a
 * signature of the current view with the last one and initializes, rebuilds or destroys a
 * JavaScript masonry layout on the #fsAddMasonry element. A CollectionChanged subscription on the
 * open gallery's image collection re-renders the modal as images arrive. The unused list is loaded
 * on a worker thread on the first visit to that tab after the modal opens, and loaded again after
 * selected images are added.
 */
using GalriVio.Client.FaceSwapLibrary.Models.ViewModels;
using GalriVio.Client.FaceSwapLibrary.Services;
using GalriVio.Client.FaceSwapLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.UserDataLibrary.Core.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace GalriVio.Client.FaceSwapLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// Galeriye görsel ekleme modal'ı: cihazdan dosya yükleme ya da kütüphaneden ("Galeriler" veya
/// "Hiçbir yerde kullanılmayanlar") seçme. Kütüphane görünümü masonry düzeniyle gösterilir.
/// </summary>
public class AiFaceSwapAddImagesModal : ComponentBase, IDisposable
{
    /// <summary>
    /// Masonry düzeninin kurulduğu kök.
    /// </summary>
    private const string MasonrySelector = "#fsAddMasonry";

    /// <summary>
    /// <c>MasonryGallery.init</c> zaten çağrıldı mı?
    /// </summary>
    private bool _masonryInitialized;

    /// <summary>
    /// Son kurulan düzenin imzası; imza değişince <c>OnAfterRenderAsync</c> düzeni yeniden kurar.
    /// </summary>
    private string _lastMasonrySig = "";

    /// <summary>
    /// "Hiçbir yerde kullanılmayanlar" sekmesinde gösterilen görseller.
    /// </summary>
    private List<FaceSwapTargetService.UnusedTargetItem> _unusedItems = new();

    /// <summary>
    /// Henüz içe aktarılmakta olan görsel sayısı.
    /// </summary>
    private int _unusedPending;

    /// <summary>
    /// "Hiçbir yerde kullanılmayanlar" listesi yükleniyor mu?
    /// </summary>
    private bool _unusedLoading;

    /// <summary>
    /// "Hiçbir yerde kullanılmayanlar" sekmesi için arka plan yüklemesi başlatıldı mı?
    /// </summary>
    private bool _unusedRequested;

    /// <summary>
    /// Üst bileşen tarafından verilen ViewModel.
    /// </summary>
    [Parameter]
    public AiFaceSwapViewModel ViewModel { get; set; } = null!;

    /// <summary>
    /// "Dosya Yükle" seçilince çağrılır.
    /// </summary>
    [Parameter] public EventCallback OnUploadFiles { get; set; }

    /// <summary>
    /// <see langword="true"/> ise modal yeni galeri akışı için açılır ve diğer modal'ların üstünde gösterilir.
    /// </summary>
    [Parameter] public bool ForNewGallery { get; set; }

    /// <summary>
    /// JS çağrıları için.
    /// </summary>
    [Inject] private IJSRuntime JS { get; set; } = null!;

    /// <summary>
    /// Medya yolu çözücü (<see cref="BlazorMediaHelperService"/>).
    /// </summary>
    [Inject] private BlazorMediaHelperService MediaHelper { get; set; } = null!;

    /// <summary>
    /// Aktif dil kaynağı (text keys).
    /// </summary>
    [Inject] private SettingsL10n L10n { get; set; } = null!;

    /// <summary>
    /// The integer passed to each builder call is the sequence number Blazor uses to diff render
    /// frames, so each call site keeps its own fixed number whichever branch runs.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Renders nothing unless the modal is shown and the view model's new-gallery flag equals
        // this instance's ForNewGallery parameter, so among instances with different ForNewGallery
        // values only the one matching the current flow draws anything.
        if (ViewModel.ShowAddImagesModal && ViewModel.AddImagesForNewGallery == ForNewGallery)
        {
            // The masonry styles component is emitted together with the modal, so those styles are
            // present whenever this modal is on screen.
            __builder.OpenComponent<global::GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Styles.Pages.AiEffectsMasonryStyles>(0);
            __builder.CloseComponent();
            __builder.AddMarkupContent(1, "\r\n    ");
            // The inline style block gives the scrolling body, the tab strip and the empty-state
            // placeholder their layout; because it is part of this branch, the rules exist in the
            // DOM only while this modal is rendered.
            __builder.AddMarkupContent(2, "<style>\r\n        /* Android WebView fix: .modal-body flex-column child\'ı; min-height:0 + definite overflow olmadan\r\n           Chromium dokunmatik dikey scroll\'u başlatmıyor (iOS WKWebView çalışıyor). Tek scroller = body.\r\n           AiEffectsBrowseModal\'daki kuralların birebir aynısı — o modal render EDİLMEDİĞİNDE style bloğu da\r\n           DOM\'da olmadığı için buraya kopyalanmak ZORUNDA (aksi halde Windows\'ta çalışır, Android\'de kaymaz). */\r\n        .fsadd-modal-body {\r\n            min-height: 0;\r\n            overflow-y: auto;\r\n            -webkit-overflow-scrolling: touch;\r\n            overscroll-behavior: contain;\r\n        }\r\n        /* Tab strip yatay-tek-eksen scroller; flex-shrink:0 olmadan kısa pencerede tab\'lar kırpılıp\r\n           tamamen kayboluyor (yalnız border çizgisi kalıyor). */\r\n        .fsadd-tabs { flex-shrink: 0; }\r\n        .fsadd-tabs .browse-tab { flex-shrink: 0; }\r\n        .fsadd-empty {\r\n            display: flex;\r\n            flex-direction: column;\r\n            align-items: center;\r\n            justify-content: center;\r\n            gap: 12px;\r\n            padding: 56px 24px;\r\n            color: var(--neutral-400);\r\n            width: 100%;\r\n            text-align: center;\r\n        }\r\n    </style>");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "modal-overlay open");
            __builder.AddAttribute(5, "style", ForNewGallery ? "z-index:1100;" : "");
            // Clicking the dimmed overlay closes the modal; the inner dialog below stops click
            // propagation, so only clicks outside the dialog reach this handler.
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(6, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseModal));
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "modal");
            __builder.AddAttribute(9, "style", "max-width:720px");
            // Without stopping propagation, every click inside the dialog, including tab and card
            // clicks, would also bubble to the overlay and close the modal.
            global::Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder, 10, "onclick", true);
            // Any step value other than "choose" draws the library view here, while
            // OnAfterRenderAsync builds the masonry layout only when the step is exactly
            // "library".
            if (ViewModel.AddImagesStep == "choose")
            {
                __builder.OpenElement(11, "div");
                __builder.AddAttribute(12, "class", "modal-header");
                __builder.OpenElement(13, "div");
                __builder.AddAttribute(14, "class", "modal-header-left");
                __builder.OpenElement(15, "div");
                __builder.AddAttribute(16, "class", "modal-title");
                __builder.AddContent(17, L10n["AddImages"]);
                __builder.CloseElement();
                __builder.AddMarkupContent(18, "\r\n                        ");
                __builder.OpenElement(19, "div");
                __builder.AddAttribute(20, "class", "modal-subtitle");
                __builder.AddContent(21, L10n["AddImagesHowTo"]);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(22, "\r\n                    ");
                __builder.OpenElement(23, "button");
                __builder.AddAttribute(24, "class", "modal-close");
                __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(25, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseModal));
                __builder.AddAttribute(26, "title", L10n["Close"]);
                __builder.AddMarkupContent(27, "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(28, "\r\n                ");
                __builder.OpenElement(29, "div");
                __builder.AddAttribute(30, "class", "modal-body");
                __builder.OpenElement(31, "div");
                __builder.AddAttribute(32, "class", "newgallery-options");
                __builder.OpenElement(33, "div");
                __builder.AddAttribute(34, "class", "newgallery-option");
                // The upload option goes through OnUploadFilesClick, which closes this modal
                // before raising the parent's callback.
                __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(35, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnUploadFilesClick));
                __builder.AddMarkupContent(36, "<div class=\"newgallery-option-icon\"><svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><path d=\"M21 15v4a2 2 0 01-2 2H5a2 2 0 01-2-2v-4\"></path><polyline points=\"17 8 12 3 7 8\"></polyline><line x1=\"12\" y1=\"3\" x2=\"12\" y2=\"15\"></line></svg></div>\r\n                            ");
                __builder.OpenElement(37, "div");
                __builder.AddAttribute(38, "class", "newgallery-option-title");
                __builder.AddContent(39, L10n["UploadFiles"]);
                __builder.CloseElement();
                __builder.AddMarkupContent(40, "\r\n                            ");
                __builder.OpenElement(41, "div");
                __builder.AddAttribute(42, "class", "newgallery-option-desc");
                __builder.AddContent(43, L10n["UploadFilesDesc"]);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(44, "\r\n                        ");
                __builder.OpenElement(45, "div");
                __builder.AddAttribute(46, "class", "newgallery-option");
                // OpenLibraryStep switches the step and clears the layout flag, so the masonry is
                // initialized afresh on the library view's root.
                __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(47, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OpenLibraryStep));
                __builder.AddMarkupContent(48, "<div class=\"newgallery-option-icon\"><svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><rect x=\"3\" y=\"3\" width=\"7\" height=\"7\" rx=\"1\"></rect><rect x=\"14\" y=\"3\" width=\"7\" height=\"7\" rx=\"1\"></rect><rect x=\"3\" y=\"14\" width=\"7\" height=\"7\" rx=\"1\"></rect><rect x=\"14\" y=\"14\" width=\"7\" height=\"7\" rx=\"1\"></rect></svg></div>\r\n                            ");
                __builder.OpenElement(49, "div");
                __builder.AddAttribute(50, "class", "newgallery-option-title");
                __builder.AddContent(51, L10n["UseExisting"]);
                __builder.CloseElement();
                __builder.AddMarkupContent(52, "\r\n                            ");
                __builder.OpenElement(53, "div");
                __builder.AddAttribute(54, "class", "newgallery-option-desc");
                __builder.AddContent(55, L10n["UseExistingImagesDesc"]);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(56, "div");
                __builder.AddAttribute(57, "class", "modal-header");
                __builder.OpenElement(58, "div");
                __builder.AddAttribute(59, "class", "modal-header-left");
                __builder.OpenElement(60, "div");
                __builder.AddAttribute(61, "class", "modal-title");
                // While a gallery is open inside the library the header shows that gallery's
                // title; otherwise it shows the generic library title.
                __builder.AddContent(62, ViewModel.BrowseGallery != null ? ViewModel.BrowseGalleryTitle : L10n["YourLibrary"]);
                __builder.CloseElement();
                __builder.AddMarkupContent(63, "\r\n                        ");
                __builder.OpenElement(64, "div");
                __builder.AddAttribute(65, "class", "modal-subtitle");
                __builder.AddContent(66, L10n["UseExistingImagesDesc"]);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(67, "\r\n                    ");
                __builder.OpenElement(68, "button");
                __builder.AddAttribute(69, "class", "modal-close");
                __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(70, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseModal));
                __builder.AddAttribute(71, "title", L10n["Close"]);
                __builder.AddMarkupContent(72, "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.OpenElement(73, "div");
                __builder.AddAttribute(74, "class", "browse-tabs fsadd-tabs");
                // Inline style keeps the tabs on one horizontally scrolling row with the scrollbar
                // hidden and no vertical overflow.
                __builder.AddAttribute(75, "style", "overflow-x:auto;overflow-y:hidden;flex-wrap:nowrap;-webkit-overflow-scrolling:touch;scrollbar-width:none;");
                __builder.OpenElement(76, "button");
                __builder.AddAttribute(77, "class", "browse-tab " + (ViewModel.AddImagesTab == "galleries" ? "active" : ""));
                // Tab clicks go through SwitchTab, which also marks the layout for
                // re-initialization because the keyed masonry root changes with the tab.
                __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(78, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SwitchTab("galleries")));
                __builder.AddContent(79, L10n["MyGalleries"]);
                // The count badge appears only for one or more galleries; with zero galleries no
                // "0" is shown.
                if (ViewModel.AllGalleries.Count > 0)
                {
                    __builder.OpenElement(80, "span");
                    __builder.AddAttribute(81, "style", "font-size:11px;margin-left:6px;font-weight:600;opacity:0.55;");
                    __builder.AddContent(82, ViewModel.AllGalleries.Count);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.AddMarkupContent(83, "\r\n                    ");
                __builder.OpenElement(84, "button");
                __builder.AddAttribute(85, "class", "browse-tab " + (ViewModel.AddImagesTab == "unused" ? "active" : ""));
                __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(86, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SwitchTab("unused")));
                __builder.AddContent(87, L10n["UnusedImages"]);
                // The unused count comes from the locally loaded list, so the badge stays hidden
                // until that list has been loaded with at least one item, and disappears again
                // when OnAddSelected clears the list.
                if (_unusedItems.Count > 0)
                {
                    __builder.OpenElement(88, "span");
                    __builder.AddAttribute(89, "style", "font-size:11px;margin-left:6px;font-weight:600;opacity:0.55;");
                    __builder.AddContent(90, _unusedItems.Count);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.OpenElement(91, "div");
                __builder.AddAttribute(92, "class", "modal-body fsadd-modal-body");
                // The body shows one of three views: gallery cards when the galleries tab has no
                // gallery open, the open gallery's images as masonry, or the unused images as
                // masonry.
                if (ViewModel.AddImagesTab == "galleries" && ViewModel.BrowseGallery == null)
                {
                    __builder.OpenElement(93, "div");
                    __builder.AddAttribute(94, "class", "selectable-grid");
                    foreach (FaceSwapGalleryPopupViewModel gallery in ViewModel.AllGalleries)
                    {
                        // The card cover uses the gallery's own media; when that resolves to an
                        // empty source, a mosaic of the gallery's images is drawn instead, and a
                        // placeholder icon when there are none.
                        string src = MediaHelper.GetMediaSrc(gallery.MediaLocalId, gallery.FileType);
                        __builder.OpenElement(95, "div");
                        __builder.AddAttribute(96, "class", "selectable-grid-card");
                        __builder.AddAttribute(97, "style", "cursor:pointer;");
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(98, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OpenGallery(gallery)));
                        // Keying by gallery LocalId lets Blazor keep each card's DOM across
                        // re-renders when the list changes order; keys must be unique among
                        // siblings.
                        __builder.SetKey(gallery.LocalId);
                        if (gallery.IsDefault)
                        {
                            __builder.OpenElement(99, "span");
                            __builder.AddAttribute(100, "class", "added-badge");
                            __builder.AddAttribute(101, "style", "background:#1f2937;");
                            __builder.AddContent(102, L10n["Default"]);
                            __builder.CloseElement();
                        }
                        if (gallery.IsPurchasedPackage)
                        {
                            __builder.OpenElement(103, "span");
                            __builder.AddAttribute(104, "class", "added-badge");
                            // The purchased badge is moved to the right corner so it does not
                            // cover the default badge when a gallery is both.
                            __builder.AddAttribute(105, "style", "left:auto;right:12px;background:#16a34a;");
                            __builder.AddContent(106, L10n["Purchased"]);
                            __builder.CloseElement();
                        }
                        __builder.OpenElement(107, "div");
                        __builder.AddAttribute(108, "class", "selectable-grid-cover");
                        if (!string.IsNullOrEmpty(src))
                        {
                            __builder.OpenElement(109, "img");
                            __builder.AddAttribute(110, "src", src);
                            __builder.AddAttribute(111, "alt", gallery.Title);
                            __builder.AddAttribute(112, "loading", "lazy");
                            __builder.AddAttribute(113, "decoding", "async");
                            __builder.CloseElement();
                        }
                        else
                        {
                            List<int> mosaic = ViewModel.GetMosaicImageLocalIds(gallery.LocalId);
                            if (mosaic.Count > 0)
                            {
                                __builder.OpenElement(114, "div");
                                // One image gets a single full-width column; two or more use two
                                // columns, so four ids make a 2x2 grid and three leave one empty
                                // cell.
                                __builder.AddAttribute(115, "style", "display:grid;grid-template-columns:" + (mosaic.Count == 1 ? "1fr" : "1fr 1fr") + ";gap:2px;width:100%;height:100%;overflow:hidden;");
                                foreach (int imgId in mosaic)
                                {
                                    string imgSrc = MediaHelper.GetMediaSrc(imgId, FileType.Image);
                                    // Ids whose source resolves empty are skipped, so the mosaic
                                    // can hold fewer tiles than GetMosaicImageLocalIds returned.
                                    if (!string.IsNullOrEmpty(imgSrc))
                                    {
                                        __builder.OpenElement(116, "img");
                                        __builder.AddAttribute(117, "src", imgSrc);
                                        __builder.AddAttribute(118, "alt");
                                        __builder.AddAttribute(119, "loading", "lazy");
                                        __builder.AddAttribute(120, "decoding", "async");
                                        __builder.AddAttribute(121, "style", "width:100%;height:100%;object-fit:cover;");
                                        __builder.CloseElement();
                                    }
                                }
                                __builder.CloseElement();
                            }
                            else
                            {
                                __builder.AddMarkupContent(122, "<div style=\"position:absolute;inset:0;display:flex;align-items:center;justify-content:center;\"><img src=\"img/face-swap-gallery-empty.svg\" width=\"52\" height=\"52\" alt style=\"pointer-events:none;\"></div>");
                            }
                        }
                        __builder.CloseElement();
                        __builder.AddMarkupContent(123, "\r\n                                    ");
                        __builder.OpenElement(124, "div");
                        __builder.AddAttribute(125, "class", "selectable-grid-info");
                        __builder.OpenElement(126, "div");
                        __builder.AddAttribute(127, "class", "selectable-grid-name");
                        __builder.AddAttribute(128, "title", gallery.Title);
                        __builder.AddContent(129, gallery.Title);
                        __builder.CloseElement();
                        __builder.AddMarkupContent(130, "\r\n                                        ");
                        __builder.OpenElement(131, "div");
                        __builder.AddAttribute(132, "style", "font-size:11px;font-weight:600;opacity:0.55;");
                        // Under the name each card shows the target count the view model reports
                        // for that gallery.
                        __builder.AddContent(133, ViewModel.GetTargetCountByGallery(gallery.LocalId));
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                else if (ViewModel.AddImagesTab == "galleries")
                {
                    // The collection is read once per render here; CurrentSig reads the same
                    // collection to build the layout signature.
                    ObservableCollection<FaceSwapTargetViewModel> images = ViewModel.GetBrowseGalleryImages();
                    __builder.OpenElement(134, "div");
                    __builder.AddAttribute(135, "class", "browse-masonry masonry-loading");
                    __builder.AddAttribute(136, "id", "fsAddMasonry");
                    // Keying the masonry root by _viewKey makes Blazor replace the element when
                    // the tab or open gallery changes, so the JS layout is never reused on a stale
                    // root; the id must stay equal to MasonrySelector.
                    __builder.SetKey(_viewKey);
                    // BrowseGallery is non-null here because the previous branch handled the null
                    // case; an empty collection with a target count of zero means the gallery has
                    // no images at all.
                    if (images.Count == 0 && ViewModel.GetTargetCountByGallery(ViewModel.BrowseGallery.LocalId) == 0)
                    {
                        __builder.OpenElement(137, "div");
                        __builder.AddAttribute(138, "class", "fsadd-empty");
                        __builder.AddMarkupContent(139, "<svg width=\"40\" height=\"40\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" style=\"opacity:0.5;\"><rect x=\"3\" y=\"3\" width=\"18\" height=\"18\" rx=\"2\" ry=\"2\"></rect><circle cx=\"8.5\" cy=\"8.5\" r=\"1.5\"></circle><polyline points=\"21 15 16 10 5 21\"></polyline></svg>\r\n                                    ");
                        __builder.OpenElement(140, "span");
                        __builder.AddAttribute(141, "style", "font-size:13px;font-weight:500;");
                        __builder.AddContent(142, L10n["NoImagesInGallery"]);
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    else if (images.Count == 0)
                    {
                        __builder.OpenElement(143, "div");
                        __builder.AddAttribute(144, "class", "fsadd-empty");
                        __builder.AddMarkupContent(145, "<div style=\"width:34px;height:34px;border:3px solid var(--neutral-200);border-top-color:var(--coral-500);border-radius:50%;animation:spin 0.7s linear infinite;will-change:transform;\"></div>\r\n                                    ");
                        __builder.OpenElement(146, "span");
                        __builder.AddAttribute(147, "style", "font-size:13px;font-weight:500;");
                        __builder.AddContent(148, L10n["Loading"]);
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    else
                    {
                        // DistinctBy on Target.LocalId keeps only the first card per target;
                        // without it two siblings could receive the same SetKey value below, which
                        // Blazor rejects with an exception.
                        foreach (FaceSwapTargetViewModel card in images.DistinctBy(x => x.Target.LocalId).ToList())
                        {
                            int id = card.Target.LocalId;
                            // Already added images get an "Added" badge and the is-added class
                            // instead of the check mark, and OnGalleryImageClick ignores clicks on
                            // them.
                            bool added = ViewModel.IsTargetAlreadyAdded(id);
                            string src = MediaHelper.GetMediaSrc(card.MediaLocalId, FileType.Image);
                            __builder.OpenElement(149, "div");
                            __builder.AddAttribute(150, "class", "masonry-item selectable-grid-card " + (ViewModel.IsImageSelected(id) ? "selected" : "") + " " + (added ? "is-added" : ""));
                            // The aspect ratio is written with the invariant culture so the JS
                            // side always sees a dot as decimal separator, e.g. 1.5 rather than
                            // "1,5" under a culture that uses a comma.
                            __builder.AddAttribute(151, "data-aspect-ratio", card.AspectRatio.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            __builder.AddAttribute(152, "data-height-offset", "48");
                            __builder.AddAttribute(153, "data-padding-inline", "20");
                            // Clicks go through OnGalleryImageClick, which filters null and
                            // already added targets before toggling the selection.
                            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(154, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnGalleryImageClick(card)));
                            __builder.SetKey(id);
                            if (added)
                            {
                                __builder.OpenElement(155, "span");
                                __builder.AddAttribute(156, "class", "added-badge");
                                __builder.AddContent(157, L10n["Added"]);
                                __builder.CloseElement();
                            }
                            else
                            {
                                __builder.AddMarkupContent(158, "<div class=\"existing-check\"><svg width=\"12\" height=\"12\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"#fff\" stroke-width=\"3\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><polyline points=\"20 6 9 17 4 12\"></polyline></svg></div>");
                            }
                            __builder.OpenElement(159, "div");
                            __builder.AddAttribute(160, "class", "selectable-grid-cover");
                            if (!string.IsNullOrEmpty(src))
                            {
                                __builder.OpenElement(161, "img");
                                __builder.AddAttribute(162, "src", src);
                                __builder.AddAttribute(163, "alt", card.Title);
                                __builder.AddAttribute(164, "loading", "lazy");
                                __builder.AddAttribute(165, "decoding", "async");
                                __builder.CloseElement();
                            }
                            __builder.CloseElement();
                            __builder.AddMarkupContent(166, "\r\n                                        ");
                            __builder.OpenElement(167, "div");
                            __builder.AddAttribute(168, "class", "selectable-grid-info");
                            __builder.OpenElement(169, "div");
                            __builder.AddAttribute(170, "class", "selectable-grid-name");
                            __builder.AddAttribute(171, "title", card.Title);
                            __builder.AddContent(172, card.Title);
                            __builder.CloseElement();
                            __builder.CloseElement();
                            __builder.CloseElement();
                        }
                    }
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(173, "div");
                    __builder.AddAttribute(174, "class", "browse-masonry masonry-loading");
                    __builder.AddAttribute(175, "id", "fsAddMasonry");
                    __builder.SetKey(_viewKey);
                    // While LoadUnusedAsync runs, the keyed root holds only a spinner and no
                    // masonry items.
                    if (_unusedLoading)
                    {
                        __builder.OpenElement(176, "div");
                        __builder.AddAttribute(177, "class", "fsadd-empty");
                        __builder.AddMarkupContent(178, "<div style=\"width:34px;height:34px;border:3px solid var(--neutral-200);border-top-color:var(--coral-500);border-radius:50%;animation:spin 0.7s linear infinite;will-change:transform;\"></div>\r\n                                    ");
                        __builder.OpenElement(179, "span");
                        __builder.AddAttribute(180, "style", "font-size:13px;font-weight:500;");
                        __builder.AddContent(181, L10n["Loading"]);
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    else if (_unusedItems.Count == 0)
                    {
                        __builder.OpenElement(182, "div");
                        __builder.AddAttribute(183, "class", "fsadd-empty");
                        __builder.AddMarkupContent(184, "<svg width=\"40\" height=\"40\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" style=\"opacity:0.5;\"><rect x=\"3\" y=\"3\" width=\"18\" height=\"18\" rx=\"2\" ry=\"2\"></rect><circle cx=\"8.5\" cy=\"8.5\" r=\"1.5\"></circle><polyline points=\"21 15 16 10 5 21\"></polyline></svg>\r\n                                    ");
                        __builder.OpenElement(185, "span");
                        __builder.AddAttribute(186, "style", "font-size:13px;font-weight:500;");
                        __builder.AddContent(187, L10n["NoUnusedImages"]);
                        __builder.CloseElement();
                        // With an empty list but some images still being imported, the pending
                        // count is shown, e.g. "(3)"; that count is refreshed only when the list
                        // is loaded again.
                        if (_unusedPending > 0)
                        {
                            __builder.OpenElement(188, "span");
                            __builder.AddAttribute(189, "class", "pending-importing");
                            __builder.AddAttribute(190, "style", "font-size:12px;");
                            __builder.AddContent(191, L10n["Importing"]);
                            __builder.AddContent(192, " (");
                            __builder.AddContent(193, _unusedPending);
                            __builder.AddContent(194, ")");
                            __builder.AddMarkupContent(195, "<span class=\"pending-dots\"><span>.</span><span>.</span><span>.</span></span>");
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                    }
                    else
                    {
                        // Unused cards are keyed by TargetLocalId and toggle selection straight
                        // through the view model; unlike gallery cards, no already added check is
                        // made for them.
                        foreach (FaceSwapTargetService.UnusedTargetItem item in _unusedItems)
                        {
                            string src = MediaHelper.GetMediaSrc(item.ImageLocalId, FileType.Image);
                            __builder.OpenElement(196, "div");
                            __builder.AddAttribute(197, "class", "masonry-item selectable-grid-card " + (ViewModel.IsImageSelected(item.TargetLocalId) ? "selected" : ""));
                            __builder.AddAttribute(198, "data-aspect-ratio", item.AspectRatio.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            __builder.AddAttribute(199, "data-height-offset", "48");
                            __builder.AddAttribute(200, "data-padding-inline", "20");
                            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(201, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ViewModel.ToggleImageSelection(item.TargetLocalId, item.Name, item.ImageLocalId)));
                            __builder.SetKey(item.TargetLocalId);
                            __builder.AddMarkupContent(202, "<div class=\"existing-check\"><svg width=\"12\" height=\"12\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"#fff\" stroke-width=\"3\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><polyline points=\"20 6 9 17 4 12\"></polyline></svg></div>\r\n                                        ");
                            __builder.OpenElement(203, "div");
                            __builder.AddAttribute(204, "class", "selectable-grid-cover");
                            if (!string.IsNullOrEmpty(src))
                            {
                                __builder.OpenElement(205, "img");
                                __builder.AddAttribute(206, "src", src);
                                __builder.AddAttribute(207, "alt", item.Name);
                                __builder.AddAttribute(208, "loading", "lazy");
                                __builder.AddAttribute(209, "decoding", "async");
                                __builder.CloseElement();
                            }
                            __builder.CloseElement();
                            __builder.AddMarkupContent(210, "\r\n                                        ");
                            __builder.OpenElement(211, "div");
                            __builder.AddAttribute(212, "class", "selectable-grid-info");
                            __builder.OpenElement(213, "div");
                            __builder.AddAttribute(214, "class", "selectable-grid-name");
                            __builder.AddAttribute(215, "title", item.Name);
                            __builder.AddContent(216, item.Name);
                            __builder.CloseElement();
                            __builder.CloseElement();
                            __builder.CloseElement();
                        }
                    }
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.OpenElement(217, "div");
                __builder.AddAttribute(218, "class", "modal-footer");
                __builder.AddAttribute(219, "style", "justify-content:space-between;");
                __builder.OpenElement(220, "button");
                __builder.AddAttribute(221, "class", "btn-update-later");
                // Previous runs GoBack, which first leaves an open gallery for the gallery list
                // and only then leaves the library step.
                __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(222, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, GoBack));
                __builder.AddContent(223, L10n["Previous"]);
                __builder.CloseElement();
                __builder.AddMarkupContent(224, "\r\n                    ");
                __builder.OpenElement(225, "div");
                __builder.AddAttribute(226, "style", "display:flex;align-items:center;gap:10px;");
                __builder.OpenElement(227, "button");
                __builder.AddAttribute(228, "class", "btn-update-later");
                __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(229, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseModal));
                __builder.AddContent(230, L10n["Cancel"]);
                __builder.CloseElement();
                __builder.AddMarkupContent(231, "\r\n                        ");
                __builder.OpenElement(232, "button");
                __builder.AddAttribute(233, "class", "btn-update-now");
                // With nothing selected the button is dimmed and pointer-events:none keeps clicks
                // from reaching OnAddSelected.
                __builder.AddAttribute(234, "style", ViewModel.SelectedImageCount == 0 ? "opacity:0.5;pointer-events:none" : "");
                __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(235, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnAddSelected));
                __builder.AddContent(236, L10n["AddSelected"]);
                __builder.AddContent(237, " (");
                __builder.AddContent(238, ViewModel.SelectedImageCount);
                __builder.AddMarkupContent(239, ")\r\n                        ");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }

    /// <summary>
    /// ViewModel ya da galeri değişince masonry düzenini yeniden kurar.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // This instance does not match the active flow and renders nothing, so only its local
        // flags are reset; MasonryGallery.destroy is not called because the selector is shared by
        // every instance and would act on whatever #fsAddMasonry element is present.
        if (ViewModel.AddImagesForNewGallery != ForNewGallery)
        {
            UnwatchBrowseImages();
            _masonryInitialized = false;
            _lastMasonrySig = "";
            _unusedRequested = false;
            return;
        }

        // The modal is hidden: drop the subscription and the layout, and clear _unusedRequested so
        // the unused list is fetched again when the modal next opens.
        if (!ViewModel.ShowAddImagesModal)
        {
            UnwatchBrowseImages();
            await DestroyMasonryAsync();
            _unusedRequested = false;
            return;
        }

        // The choose step has no masonry root; _unusedRequested is kept here, so returning to the
        // library does not reload the unused list.
        if (ViewModel.AddImagesStep != "library")
        {
            UnwatchBrowseImages();
            await DestroyMasonryAsync();
            return;
        }

        // Runs on every library render; WatchBrowseImages returns early when the same collection
        // is already watched.
        WatchBrowseImages();

        // The first library render of the unused tab only starts the load and returns;
        // LoadUnusedAsync re-renders, and the following OnAfterRenderAsync, with _unusedRequested
        // now set, reaches the layout code below.
        if (ViewModel.AddImagesTab == "unused" && !_unusedRequested)
        {
            _unusedRequested = true;
            await LoadUnusedAsync();
            return;
        }

        if (ViewModel.AddImagesTab == "galleries" && ViewModel.BrowseGallery == null)
        {
            // Galeri listesi masonry kullanmaz; kurulu düzen yıkılır.
            await DestroyMasonryAsync();
            return;
        }

        // The signature is taken after the early returns, so it always describes a masonry view,
        // either unused images or an open gallery.
        string sig = CurrentSig();
        if (!_masonryInitialized)
        {
            // A false result leaves _masonryInitialized unset, so each later render retries init
            // instead of calling rebuild on a layout that was never built.
            bool ready = await JS.InvokeAsync<bool>("MasonryGallery.init", MasonrySelector, new
            {
                itemSelector = ".masonry-item",
                baseWidth = 160,
                baseMargin = 12,
                baseGrid = 4,
                baseFontSize = 250,
                dragEnabled = false,
                douseClick = false,
                touchEnabled = true
            });
            if (!ready)
            {
                return;
            }

            // Recording the signature at init means rebuild runs only when the shown items change
            // afterwards, not on every render.
            _masonryInitialized = true;
            _lastMasonrySig = sig;
        }
        else if (sig != _lastMasonrySig)
        {
            // When already initialized and the items differ, e.g. "gallery-3:12_40" becoming
            // "gallery-3:12_40,13_41" after an image arrives, the layout is rebuilt on the same
            // root rather than initialized again.
            _lastMasonrySig = sig;
            await JS.InvokeVoidAsync("MasonryGallery.rebuild", MasonrySelector);
        }
    }

    /// <summary>
    /// Geçerli görünümün imzası (sekme/galeri ve gösterilen görseller); düzen bununla karşılaştırılır.
    /// </summary>
    private string CurrentSig()
    {
        if (ViewModel.AddImagesTab == "unused")
        {
            // Items with target ids 4 and 9 give "unused:4,9"; selection is not part of the
            // signature, so toggling a card re-renders without a rebuild.
            return "unused:" + string.Join(",", _unusedItems.Select(x => x.TargetLocalId));
        }

        ObservableCollection<FaceSwapTargetViewModel> images = ViewModel.GetBrowseGalleryImages();
        // The gallery signature starts with the view key and lists target and media ids in
        // collection order, so an image added, removed, reordered or given another media id
        // changes it.
        return _viewKey + ":" + string.Join(",", images.Select(x => $"{x.Target.LocalId}_{x.MediaLocalId}"));
    }

    /// <summary>
    /// Görünüm anahtarı; sekme ya da galeri değişince masonry kökü yeniden oluşturulur.
    /// </summary>
    private string _viewKey => ViewModel.AddImagesTab == "unused" ? "unused" : $"gallery-{ViewModel.BrowseGallery?.LocalId ?? -1}";

    /// <summary>
    /// "Hiçbir yerde kullanılmayanlar" listesini arka planda yükler.
    /// </summary>
    private async Task LoadUnusedAsync()
    {
        // The spinner is drawn before the snapshot is taken so the tab shows progress at once.
        _unusedLoading = true;
        // InvokeAsync runs StateHasChanged on the renderer's context, which is needed because the
        // code after the awaited Task.Run can resume elsewhere.
        await InvokeAsync(StateHasChanged);

        // Task.Run takes the snapshot on a worker thread so the render thread stays free to paint
        // the spinner.
        var snapshot = await Task.Run(() => ViewModel.GetUnusedImagesSnapshot());
        _unusedItems = snapshot.Items;
        _unusedPending = snapshot.PendingCount;
        _unusedLoading = false;
        // Clearing the flag makes the next OnAfterRenderAsync call init for the newly rendered
        // items instead of a rebuild.
        _masonryInitialized = false;
        // This render shows the items, the empty state or the pending count, and its
        // OnAfterRenderAsync builds the layout.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Kurulu masonry düzenini yıkar.
    /// </summary>
    private async Task DestroyMasonryAsync()
    {
        // Without a built layout there is nothing to destroy, so the repeated calls from
        // OnAfterRenderAsync on the choose step or gallery list do no JS work.
        if (!_masonryInitialized)
        {
            return;
        }

        // Flags are cleared before the JS call, so the component's state is reset even when the
        // call throws.
        _masonryInitialized = false;
        _lastMasonrySig = "";
        try
        {
            // Exceptions from the JS call are swallowed, so a failed destroy never stops the
            // render cycle.
            await JS.InvokeVoidAsync("MasonryGallery.destroy", MasonrySelector);
        }
        catch
        {
            // JS tarafı artık yoksa yok sayılır.
        }
    }

    /// <summary>
    /// Açık bir galeriden galeri listesine, aksi halde seçim adımına döner.
    /// </summary>
    private void GoBack()
    {
        // Inside an open gallery, Previous returns to the gallery list and the step stays
        // "library".
        if (ViewModel.AddImagesTab == "galleries" && ViewModel.BrowseGallery != null)
        {
            ViewModel.CloseBrowseGallery();
            // The gallery list uses no masonry, and the next opened gallery gets a new keyed root
            // that needs a fresh init.
            _masonryInitialized = false;
            return;
        }

        // Outside an open gallery, Previous returns to the choose step, where OnAfterRenderAsync
        // destroys the layout.
        ViewModel.SetAddImagesStep("choose");
    }

    /// <summary>
    /// "Kütüphaneden seç" adımına geçer; düzen baştan kurulur.
    /// </summary>
    private void OpenLibraryStep()
    {
        // The library's keyed root is new, so the flag is cleared to force init instead of
        // rebuild.
        ViewModel.SetAddImagesStep("library");
        _masonryInitialized = false;
    }

    /// <summary>
    /// Sekmeyi değiştirir; düzen baştan kurulur.
    /// </summary>
    private void SwitchTab(string tab)
    {
        // The view key changes with the tab, Blazor replaces the root element, and the cleared
        // flag makes the next render initialize it.
        ViewModel.SetAddImagesTab(tab);
        _masonryInitialized = false;
    }

    /// <summary>
    /// Galeriyi açar ve görsel listesinin yüklendiğinden emin olur.
    /// </summary>
    private async Task OpenGallery(FaceSwapGalleryPopupViewModel gallery)
    {
        // Opening the gallery swaps the keyed root, so the old layout flag is dropped right after.
        ViewModel.OpenBrowseGallery(gallery);
        _masonryInitialized = false;

        // Awaited after the view has switched, so the modal already shows the gallery, or its
        // spinner, while the retry loop runs.
        await EnsureBrowseListLoadedAsync(gallery.LocalId);
    }

    /// <summary>
    /// Galeri görselleri gelmediyse birkaç kez yenileme ister.
    /// </summary>
    private async Task EnsureBrowseListLoadedAsync(int galleryLocalId)
    {
        // At most three rounds, each after a 1200 ms wait, so refreshes are requested at about
        // 1.2, 2.4 and 3.6 seconds when the images never arrive.
        for (var attempt = 0; attempt < 3; attempt++)
        {
            await Task.Delay(1200);
            // The loop can outlive the component, so it stops once Dispose has run.
            if (_disposed)
            {
                return;
            }

            // Closing the modal ends the wait; nothing shows the images any more.
            if (!ViewModel.ShowAddImagesModal)
            {
                return;
            }

            // Stops when another gallery, or none, is open, so a stale loop never refreshes a
            // gallery that is off screen.
            if (ViewModel.BrowseGallery?.LocalId != galleryLocalId)
            {
                return;
            }

            // The images arrived; the CollectionChanged subscription has already triggered the
            // re-render.
            if (ViewModel.GetBrowseGalleryImages().Count > 0)
            {
                return;
            }

            // A gallery with no targets has nothing to wait for, matching the "no images" view
            // rendered for it.
            if (ViewModel.GetTargetCountByGallery(galleryLocalId) == 0)
            {
                return;
            }

            // Asks the view model to refresh the open gallery's images; arrival is seen through
            // the watched collection and checked on the next round.
            ViewModel.RequestBrowseGalleryRefresh();
        }
    }

    /// <summary>
    /// Galeri görseline tıklanınca seçimi aç/kapatır; zaten eklenmiş görselde bir şey yapmaz.
    /// </summary>
    private void OnGalleryImageClick(FaceSwapTargetViewModel card)
    {
        // A null card or one without a target is ignored instead of throwing when its LocalId is
        // read.
        if (card?.Target == null)
        {
            return;
        }

        // Already added images cannot be selected again; the click does nothing.
        if (ViewModel.IsTargetAlreadyAdded(card.Target.LocalId))
        {
            return;
        }

        // Passes the title and media id with the target id, so the view model's selection toggle
        // for this target receives them.
        ViewModel.ToggleImageSelection(card.Target.LocalId, card.Title, card.MediaLocalId);
    }

    /// <summary>
    /// Closes this modal first, then raises the parent's callback; an unbound EventCallback
    /// completes without doing anything.
    /// </summary>
    private async Task OnUploadFilesClick()
    {
        ViewModel.CloseAddImagesModal();
        await OnUploadFiles.InvokeAsync();
    }

    /// <summary>
    /// Seçilen görselleri ekler ve "Hiçbir yerde kullanılmayanlar" listesini sıfırlar.
    /// </summary>
    private async Task OnAddSelected()
    {
        // Waits for the view model to add the selection before clearing local state.
        await ViewModel.AddSelectedImagesAsync();
        // Clearing the flag and the list makes OnAfterRenderAsync load the unused list again the
        // next time that tab is rendered, and hides its count badge until then.
        _unusedRequested = false;
        _unusedItems = new List<FaceSwapTargetService.UnusedTargetItem>();
        // Re-renders so the footer count and card states reflect the view model after adding.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Modal'ı kapatır.
    /// </summary>
    private void CloseModal() => ViewModel.CloseAddImagesModal();
    /// <summary>
    /// Set by Dispose and read by EnsureBrowseListLoadedAsync, whose delayed loop may still be
    /// running after the component is gone.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Gerektiğinde masonry yıkıyor (bileşen sayfadan çıkıyorsa).
    /// </summary>
    public void Dispose()
    {
        // Set first so a retry loop waking from its delay sees it and stops.
        _disposed = true;
        // Removes this component's handler from the view model's collection, so changes to it no
        // longer call StateHasChanged on a disposed component.
        UnwatchBrowseImages();
        if (_masonryInitialized)
        {
            try
            {
                // Dispose is synchronous, so the destroy call is started and its task discarded;
                // the catch covers exceptions thrown while starting the call.
                _ = JS.InvokeVoidAsync("MasonryGallery.destroy", MasonrySelector);
            }
            catch
            {
                // JS artık bulunabilecek durumda değil (bağlantı koptu) — sorun değil.
            }
        }
    }

    /// <summary>
    /// İzlenen galeri görselleri koleksiyonu.
    /// </summary>
    private ObservableCollection<FaceSwapTargetViewModel>? _watchedImages;

    /// <summary>
    /// Galeri görselleri koleksiyonu henüz izlenmiyorsa CollectionChanged'a abone olur.
    /// </summary>
    private void WatchBrowseImages()
    {
        // With no gallery open there is nothing to watch, so current is null and any old
        // subscription is removed below.
        ObservableCollection<FaceSwapTargetViewModel>? current = ViewModel.BrowseGallery == null ? null : ViewModel.GetBrowseGalleryImages();
        // The same collection instance is already subscribed; returning here keeps the handler
        // from being added again on every render.
        if (ReferenceEquals(current, _watchedImages))
        {
            return;
        }

        // A different instance replaces the watched one, so the old subscription is removed first
        // and at most one collection is watched.
        UnwatchBrowseImages();
        _watchedImages = current;
        if (_watchedImages != null)
        {
            // From here on any add, remove or replace in the gallery's images re-renders the
            // modal.
            _watchedImages.CollectionChanged += OnBrowseImagesChanged;
        }
    }

    /// <summary>
    /// Aboneliği kapatır.
    /// </summary>
    private void UnwatchBrowseImages()
    {
        // Safe to call repeatedly; with nothing watched it returns at once.
        if (_watchedImages == null)
        {
            return;
        }

        // The reference is cleared after unsubscribing, so WatchBrowseImages subscribes again when
        // the same collection is next shown.
        _watchedImages.CollectionChanged -= OnBrowseImagesChanged;
        _watchedImages = null;
    }

    /// <summary>
    /// Görseller değişince bileşeni yeniden çizer.
    /// </summary>
    private void OnBrowseImagesChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => _ = InvokeAsync(StateHasChanged);
}
