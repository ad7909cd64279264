/*
 * Renders the AI motion video tab: a test-queue list, a surprise-effect toggle, a gallery of the
 * view model's active videos followed by skeleton cards for pending imports, the browse and create
 * modals, and an optional prompt overlay. All tab state lives in the injected AiVideoViewModel,
 * which the modals share. OnInitialized subscribes to view-model property and collection changes,
 * culture changes and test-queue completions, and each of these re-renders through
 * InvokeAsync(StateHasChanged); Dispose removes the same subscriptions. After rendering, the
 * component starts the JS grid drag manager once with a DotNetObjectReference so JS can call
 * OnDragReordered back. The _disposed flag makes renders, event handlers and JS callbacks do
 * nothing once the component is torn down.
 */
using GalriVio.Client.AiMotionVideoLibrary.Models.ViewModels;
using GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// IDisposable is needed because the component subscribes to events on injected services that can
/// outlive it, and it holds a DotNetObjectReference that must be released.
/// </summary>
public class AiVideoTab : ComponentBase, IDisposable
{
    /// <summary>
    /// The queue raises Completed for jobs from every tab; this component only reacts to jobs whose
    /// TabId is "video".
    /// </summary>
    [Inject] private AiAssetTestQueue TestQueue { get; set; }
    [Inject] private Client.AuthLibrary.UI.MAUI.Blazor.Services.BlazorUserDialogService UserDialogs { get; set; }
    [Inject] private IJSRuntime JS { get; set; }
    [Inject] private SettingsL10n L10n { get; set; }
    [Inject] private BlazorMediaHelperService MediaHelper { get; set; }
    /// <summary>
    /// This same instance is passed to AiVideoBrowseModal and AiVideoCreateModal, so changes made
    /// in the modals show up here through PropertyChanged and CollectionChanged.
    /// </summary>
    [Inject] private AiVideoViewModel ViewModel { get; set; }

    /// <summary>
    /// Null hides the prompt overlay; any non-null value, even an empty string, shows it.
    /// </summary>
    private string? _promptText;
    /// <summary>
    /// Created the first time the JS drag manager is initialized and disposed in Dispose, after
    /// which JS can no longer call into this instance.
    /// </summary>
    private DotNetObjectReference<AiVideoTab>? _dotNetRef;
    /// <summary>
    /// Becomes true only after GridDragManager.init has completed, so an init that is cut short by
    /// a disconnect is retried on the next render.
    /// </summary>
    private bool _jsReady;
    /// <summary>
    /// Set first thing in Dispose and checked by every callback and render path so that late events
    /// do nothing.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Style rules scoped to the grid marked data-drag-grid="videos": up to 768px wide, card images
    /// get a 2:3 box with overflow hidden, and cards and title inputs get min-width 0 so two
    /// columns can shrink to fit; from 769px to 1023px the grid uses auto-fill columns of at least
    /// 200px; .av-btn-danger styles the Remove All button.
    /// </summary>
    private const string TabStyleMarkup = "<style>\r\n    /* Mobil-only AiVideo cover taşma fix: bazı mobil WebView'larda cover (özellikle oynayan video\r\n       elementi veya yeni eklenen bir cover) .gallery-card-image'dan taşıp aşağı sızıyordu — card-image\r\n       overflow:visible olduğu için kırpılmıyor, dev/full-width görünüyordu. Karta sabit 2:3 kutu +\r\n       overflow:hidden vererek cover'ı hücre içinde tutuyoruz/kırpıyoruz. Sadece bu grid (data-drag-grid\r\n       =\"videos\") + sadece ≤768px; desktop ve diğer galeriler (FaceSwap/AiEffect/Template) etkilenmez. */\r\n    @media (max-width: 768px) {\r\n        [data-drag-grid=\"videos\"] .gallery-card-image { aspect-ratio: 2 / 3; overflow: hidden; }\r\n        /* ASIL SEBEP: title input'unda min-width:0 yok → input'un intrinsic min-width'i (~170px) kartların\r\n           küçülmesini engelliyor, dar telefonda 2 kolon container'a sığmayıp grid sağa taşıyor → sağ kart\r\n           kenara yapışıp kesiliyordu. Grid item'a ve input'a min-width:0 verince kartlar küçülebilir, 2 kolon\r\n           sığar ve sağ kart container kenarına (Create New butonuyla aynı hizaya) düzgün oturur. Ekstra\r\n           padding YOK — Create New butonuyla aynı sağ hizada kalsın diye. */\r\n        [data-drag-grid=\"videos\"] .gallery-card { min-width: 0; }\r\n        [data-drag-grid=\"videos\"] .gallery-card-input input { min-width: 0; }\r\n    }\r\n\r\n    /*  AI Effect/FaceSwap masonry'si container genişliğine\r\n       göre hesapladığı için sidebar açıkken 2 sütun oluyor. AI Video'yu da container-aware yaparak eşitliyoruz\r\n       (sidebar açıkken 2, kapalıyken 3+). Telefon (≤768px) repeat(2) kuralı bozulmasın diye min-width:769px. */\r\n    @media (min-width: 769px) and (max-width: 1023px) {\r\n        [data-drag-grid=\"videos\"].gallery-grid {\r\n            grid-template-columns: repeat(auto-fill, minmax(200px, 1fr)) !important;\r\n            gap: 16px;\r\n        }\r\n    }\r\n\r\n    /* \"Remove All\" — AiEffectsTab'daki .ae-btn-danger'ın birebir kopyası (o stil o dosyaya lokal). */\r\n    .av-btn-danger { background: var(--btn-gradient) !important; border-color: transparent !important; color: var(--brand-on-accent, #fff) !important; }\r\n    .av-btn-danger:hover { filter: brightness(0.94); }\r\n</style>\r\n\r\n\r\n";

    /// <summary>
    /// Centers a 48px round play button over the cover; z-index 3 keeps it above the cover image.
    /// </summary>
    private const string PlayButtonStyle = "position:absolute;top:50%;left:50%;transform:translate(-50%,-50%);z-index:3;width:48px;height:48px;padding:0;border:none;border-radius:50%;background:rgba(20,18,40,0.78);backdrop-filter:blur(8px);-webkit-backdrop-filter:blur(8px);box-shadow:0 2px 10px rgba(0,0,0,0.28);color:#fff;display:flex;align-items:center;justify-content:center;cursor:pointer;touch-action:manipulation;transition:opacity 150ms ease;";

    /// <summary>
    /// Placeholder icon shown on cards whose MediaLocalId is not positive.
    /// </summary>
    private const string NoCoverIconMarkup = "<svg width=\"36\" height=\"36\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><rect x=\"2\" y=\"2\" width=\"20\" height=\"20\" rx=\"2.18\" ry=\"2.18\"></rect>\r\n                                <line x1=\"7\" y1=\"2\" x2=\"7\" y2=\"22\"></line>\r\n                                <line x1=\"17\" y1=\"2\" x2=\"17\" y2=\"22\"></line>\r\n                                <line x1=\"2\" y1=\"12\" x2=\"22\" y2=\"12\"></line>\r\n                                <line x1=\"2\" y1=\"7\" x2=\"7\" y2=\"7\"></line>\r\n                                <line x1=\"2\" y1=\"17\" x2=\"7\" y2=\"17\"></line>\r\n                                <line x1=\"17\" y1=\"17\" x2=\"22\" y2=\"17\"></line>\r\n                                <line x1=\"17\" y1=\"7\" x2=\"22\" y2=\"7\"></line></svg>\r\n                            ";

    /// <summary>
    /// A 2:3 grey tile with a play glyph, used for each pending-import skeleton card.
    /// </summary>
    private const string SkeletonImageMarkup = "<div class=\"gallery-card-image fs-skel\" style=\"position:relative;overflow:hidden;aspect-ratio:2/3;background:#e6e7eb;border-radius:var(--radius-md);display:flex;align-items:center;justify-content:center;\"><div style=\"position:relative;z-index:1;width:52px;height:52px;border-radius:50%;background:rgba(255,255,255,0.55);display:flex;align-items:center;justify-content:center;\"><svg width=\"22\" height=\"22\" viewBox=\"0 0 24 24\" fill=\"#b4b7c0\" stroke=\"none\"><polygon points=\"7 4 20 12 7 20 7 4\"></polygon></svg></div></div>\r\n                ";

    /// <summary>
    /// Each builder call has its own fixed sequence number, and the diff uses these numbers to
    /// match frames between renders. The numbers inside the loop (74–150) repeat for every card,
    /// and SetKey tells the cards apart. When editing, keep the numbers constant and unique per
    /// call site.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, TabStyleMarkup);

        // The list is shown for the "video" tab only; opening a job is forwarded to the view model
        // through OnOpenTestJob.
        builder.OpenComponent<AiAssetTestQueueList>(1);
        builder.AddComponentParameter(2, "TabId", "video");
        builder.AddComponentParameter(3, "OnOpen", EventCallback.Factory.Create<AiAssetTestJob>(this, OnOpenTestJob));
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n\r\n\r\n");

        // Surprise effect toggle
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "settings-section");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "settings-label");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "settings-label-title");
        builder.AddContent(11, L10n["SurpriseEffect"]);
        builder.CloseElement();
        builder.AddMarkupContent(12, "\r\n        ");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "settings-label-desc");
        builder.AddContent(15, L10n["SurpriseEffectDesc"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(16, "\r\n    ");
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "settings-cards");
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "form-group");
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "toggle-row");
        builder.OpenElement(23, "label");
        builder.AddAttribute(24, "class", "toggle-switch");
        builder.OpenElement(25, "input");
        builder.AddAttribute(26, "type", "checkbox");
        builder.AddAttribute(27, "checked", ViewModel.SurpriseEffect);
        // For a checkbox, Blazor supplies a bool in ChangeEventArgs.Value, which is what the cast
        // expects. Because the EventCallback targets this component, the component re-renders
        // afterwards, so the On/Off text below updates.
        builder.AddAttribute(28, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
        {
            ViewModel.SurpriseEffect = (bool)e.Value!;
        }));
        builder.CloseElement();
        builder.AddMarkupContent(29, "\r\n                    <span class=\"toggle-slider\"></span>");
        builder.CloseElement();
        builder.AddMarkupContent(30, "\r\n                ");
        builder.OpenElement(31, "span");
        builder.AddAttribute(32, "class", "toggle-text");
        builder.AddContent(33, ViewModel.SurpriseEffect ? L10n["On"] : L10n["Off"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(34, "\r\n\r\n\r\n");

        // Video library section
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "ai-section");
        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "ai-section-header");
        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "ai-section-header-text");
        builder.OpenElement(41, "h2");
        builder.AddContent(42, L10n.Text("AIVideoLibrary", "AiMotionVideo"));
        builder.AddMarkupContent(43, "\r\n                ");
        builder.OpenElement(44, "span");
        builder.AddAttribute(45, "class", "count-badge");
        // While imports are pending the badge shows active/total, for example 4 active and
        // TotalCount 7 gives "4/7"; with no pending imports it shows only the active count.
        builder.AddContent(46, ViewModel.PendingCount > 0
            ? $"{ViewModel.ActiveVideos.Count}/{ViewModel.TotalCount}"
            : ViewModel.ActiveVideos.Count.ToString());
        builder.CloseElement();
        if (ViewModel.PendingCount > 0)
        {
            builder.OpenElement(47, "span");
            builder.AddAttribute(48, "class", "pending-importing");
            builder.AddContent(49, L10n["Importing"]);
            builder.AddMarkupContent(50, "<span class=\"pending-dots\"><span>.</span><span>.</span><span>.</span></span>");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(51, "\r\n            ");
        builder.OpenElement(52, "p");
        builder.AddContent(53, L10n.Text("AIVideoLibraryDesc", "AiMotionVideo"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(54, "\r\n        ");
        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "ai-section-header-actions");
        // Remove All appears only when there is at least one active video; it asks for
        // confirmation before anything is removed.
        if (ViewModel.ActiveVideos.Count > 0)
        {
            builder.OpenElement(57, "button");
            builder.AddAttribute(58, "class", "btn-outline av-btn-danger");
            builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRemoveAllVideosAsync));
            builder.AddContent(60, L10n["RemoveAll"]);
            builder.CloseElement();
        }
        builder.OpenElement(61, "button");
        builder.AddAttribute(62, "class", "btn-outline");
        // Browse and Create only switch view-model state; the modals rendered further down read
        // that state to open themselves.
        builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.OpenBrowseModal));
        builder.AddContent(64, L10n["BrowseLibrary"]);
        builder.CloseElement();
        builder.AddMarkupContent(65, "\r\n            ");
        builder.OpenElement(66, "button");
        builder.AddAttribute(67, "class", "btn-outline");
        builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.OpenCreateModal));
        builder.AddContent(69, L10n["CreateNew"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(70, "\r\n\r\n    ");

        builder.OpenElement(71, "div");
        builder.AddAttribute(72, "class", "gallery-grid");
        // The mobile and tablet style rules above target this attribute value.
        builder.AddAttribute(73, "data-drag-grid", "videos");

        // DistinctBy keeps the first item for each LocalId, so every card's SetKey is unique
        // (Blazor rejects duplicate keys in one parent). Index and data-drag-index refer to
        // positions in this deduplicated list.
        var videos = ViewModel.ActiveVideos.DistinctBy(v => v.LocalId).ToList();
        for (int index = 0; index < videos.Count; index++)
        {
            AiMotionVideoCurrentEventViewModel video = videos[index];
            // Staggers the reveal animation by 15ms per card, for example the eleventh card (index
            // 10) starts after 150ms.
            int delayMs = index * 15;
            // A MediaLocalId of zero or below means no cover. Only a cover with MediaType.Video
            // counts as a video: it gets a generated cover frame and a stream URL in data-video.
            // An image cover is loaded as FileType.Image, and its data-video stays empty.
            bool hasCover = video.MediaLocalId > 0;
            bool isVideo = hasCover && video.MediaType == MediaType.Video;
            string coverSrc = !hasCover
                ? ""
                : isVideo
                    ? MediaHelper.GetVideoCoverSrc(video.MediaLocalId)
                    : MediaHelper.GetMediaSrc(video.MediaLocalId, FileType.Image);
            string videoUrl = isVideo ? MediaHelper.GetVideoStreamUrl(video.MediaLocalId) : "";

            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "gallery-card card-reveal");
            builder.AddAttribute(76, "data-drag-index", index);
            builder.AddAttribute(77, "style", "animation-delay:" + delayMs.ToString() + "ms");
            // Keying by LocalId keeps each card bound to its own DOM element when the list is
            // reordered or an item is removed.
            builder.SetKey(video.LocalId);

            builder.OpenElement(78, "div");
            builder.AddAttribute(79, "class", "gallery-card-image " + (isVideo ? "gallery-card-video" : ""));
            builder.AddAttribute(80, "data-video", videoUrl);
            // A tap on the cover opens the edit modal for in-place-editable items and the clone
            // modal otherwise, the same split the action button below uses.
            builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                if (video.IsInPlaceEditable)
                {
                    ViewModel.OpenEditModal(video);
                    return;
                }
                ViewModel.OpenCloneModal(video);
            }));

            if (hasCover)
            {
                builder.OpenElement(82, "img");
                builder.AddAttribute(83, "src", coverSrc);
                builder.AddAttribute(84, "alt", video.Title);
                builder.CloseElement();
                if (isVideo)
                {
                    builder.OpenElement(85, "button");
                    builder.AddAttribute(86, "type", "button");
                    builder.AddAttribute(87, "class", "video-play-btn");
                    builder.AddAttribute(88, "title", L10n["Preview"]);
                    // The play button has no .NET handler; stopping propagation keeps a tap on it
                    // from reaching the cover's onclick and opening a modal.
                    builder.AddEventStopPropagationAttribute(89, "onclick", true);
                    builder.AddAttribute(90, "style", PlayButtonStyle);
                    builder.AddMarkupContent(91, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"#fff\" stroke=\"none\" style=\"margin-left:2px;pointer-events:none;\"><polygon points=\"6 4 20 12 6 20 6 4\"></polygon></svg>");
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenElement(92, "div");
                builder.AddAttribute(93, "style", "width:100%;aspect-ratio:2/3;border-radius:var(--radius-md);background:var(--neutral-50);display:flex;flex-direction:column;align-items:center;justify-content:center;gap:8px;color:var(--neutral-400);");
                builder.AddMarkupContent(94, NoCoverIconMarkup);
                builder.OpenElement(95, "span");
                builder.AddAttribute(96, "style", "font-size:12px;font-weight:500;");
                builder.AddContent(97, L10n["NoCoverSet"]);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(98, "div");
            builder.AddAttribute(99, "class", "gallery-card-actions");

            builder.OpenElement(100, "button");
            builder.AddAttribute(101, "class", "gallery-action-btn move");
            builder.AddAttribute(102, "data-tooltip", L10n["DragToReorder"]);
            // The drag handle only stops click propagation, so tapping it does not open the edit
            // or clone modal.
            builder.AddEventStopPropagationAttribute(103, "onclick", true);
            builder.AddMarkupContent(104, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><polyline points=\"5 9 2 12 5 15\"></polyline><polyline points=\"9 5 12 2 15 5\"></polyline><polyline points=\"15 19 12 22 9 19\"></polyline><polyline points=\"19 9 22 12 19 15\"></polyline><line x1=\"2\" y1=\"12\" x2=\"22\" y2=\"12\"></line><line x1=\"12\" y1=\"2\" x2=\"12\" y2=\"22\"></line></svg>");
            builder.CloseElement();

            // Editable items get an Edit action and the rest get Duplicate, which opens the clone
            // modal.
            if (video.IsInPlaceEditable)
            {
                builder.OpenElement(105, "button");
                builder.AddAttribute(106, "class", "gallery-action-btn edit");
                builder.AddAttribute(107, "data-tooltip", L10n["Edit"]);
                builder.AddAttribute(108, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    ViewModel.OpenEditModal(video);
                }));
                builder.AddEventStopPropagationAttribute(109, "onclick", true);
                builder.AddMarkupContent(110, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><path d=\"M12 20h9\"></path><path d=\"M16.5 3.5a2.121 2.121 0 0 1 3 3L7 19l-4 1 1-4 12.5-12.5z\"></path></svg>");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(111, "button");
                builder.AddAttribute(112, "class", "gallery-action-btn clone");
                builder.AddAttribute(113, "data-tooltip", L10n["Duplicate"]);
                builder.AddAttribute(114, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    ViewModel.OpenCloneModal(video);
                }));
                builder.AddEventStopPropagationAttribute(115, "onclick", true);
                builder.AddMarkupContent(116, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><rect x=\"9\" y=\"9\" width=\"13\" height=\"13\" rx=\"2\"></rect><path d=\"M5 15H4a2 2 0 01-2-2V4a2 2 0 012-2h9a2 2 0 012 2v1\"></path></svg>");
                builder.CloseElement();
            }

            builder.OpenElement(117, "button");
            builder.AddAttribute(118, "class", "gallery-action-btn remove");
            builder.AddAttribute(119, "data-tooltip", L10n["Remove"]);
            // Removal goes through OnRemoveVideoAsync, which asks for confirmation first.
            builder.AddAttribute(120, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRemoveVideoAsync(video)));
            builder.AddEventStopPropagationAttribute(121, "onclick", true);
            builder.AddMarkupContent(122, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(123, "\r\n                    ");

            builder.OpenElement(124, "button");
            // The "active" class and the filled heart both come from video.Favorite, which
            // ToggleFavorite changes on the view model.
            builder.AddAttribute(125, "class", "gallery-card-fav " + (video.Favorite ? "active" : ""));
            builder.AddAttribute(126, "title", L10n["Favorite"]);
            builder.AddAttribute(127, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                ViewModel.ToggleFavorite(video);
            }));
            builder.AddEventStopPropagationAttribute(128, "onclick", true);
            builder.OpenElement(129, "svg");
            builder.AddAttribute(130, "viewBox", "0 0 24 24");
            builder.AddAttribute(131, "fill", video.Favorite ? "currentColor" : "none");
            builder.AddAttribute(132, "stroke", "currentColor");
            builder.AddAttribute(133, "stroke-width", "2");
            builder.AddAttribute(134, "stroke-linecap", "round");
            builder.AddAttribute(135, "stroke-linejoin", "round");
            builder.AddMarkupContent(136, "<path d=\"M20.84 4.61a5.5 5.5 0 00-7.78 0L12 5.67l-1.06-1.06a5.5 5.5 0 00-7.78 7.78l1.06 1.06L12 21.23l7.78-7.78 1.06-1.06a5.5 5.5 0 000-7.78z\"></path>");
            builder.CloseElement();
            builder.CloseElement();

            // The prompt button appears only when the prompt has visible characters; a
            // whitespace-only prompt gets no button.
            if (!string.IsNullOrWhiteSpace(video.Prompt))
            {
                builder.OpenElement(137, "button");
                builder.AddAttribute(138, "title", L10n["ViewPrompt"]);
                builder.AddAttribute(139, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    ShowPrompt(video.Prompt);
                }));
                builder.AddEventStopPropagationAttribute(140, "onclick", true);
                builder.AddAttribute(141, "style", "position:absolute;left:8px;bottom:8px;z-index:3;width:30px;height:30px;border-radius:8px;border:none;background:rgba(20,18,40,0.78);color:#fff;display:flex;align-items:center;justify-content:center;cursor:pointer;");
                builder.AddMarkupContent(142, "<svg viewBox=\"0 0 24 24\" style=\"width:15px;height:15px;\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><line x1=\"4\" y1=\"6\" x2=\"20\" y2=\"6\"></line><line x1=\"4\" y1=\"12\" x2=\"20\" y2=\"12\"></line><line x1=\"4\" y1=\"18\" x2=\"14\" y2=\"18\"></line></svg>");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(143, "\r\n                ");

            builder.OpenElement(144, "div");
            builder.AddAttribute(145, "class", "gallery-card-input");
            builder.OpenElement(146, "input");
            builder.AddAttribute(147, "type", "text");
            builder.AddAttribute(148, "value", video.Title);
            builder.AddAttribute(149, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                // Writes the title directly onto the item object, without going through a
                // view-model method. onchange fires on commit, not on each keystroke, and a null
                // value is stored as an empty string.
                video.Title = e.Value?.ToString() ?? string.Empty;
            }));
            builder.AddAttribute(150, "placeholder", L10n["EnterDisplayName"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // One skeleton per pending import. The string keys "vskel-N" stay stable while the count
        // changes. pointer-events:none together with the ignoreSelector passed to
        // GridDragManager.init keeps these cards from being clicked or dragged.
        for (int skeleton = 0; skeleton < ViewModel.PendingCount; skeleton++)
        {
            builder.OpenElement(151, "div");
            builder.AddAttribute(152, "class", "gallery-card ai-motion-skel-card");
            builder.AddAttribute(153, "style", "pointer-events:none;");
            builder.SetKey($"vskel-{skeleton}");
            builder.AddMarkupContent(154, SkeletonImageMarkup);
            builder.AddMarkupContent(155, "<div class=\"gallery-card-input\"><div class=\"fs-skel\" style=\"height:16px;border-radius:6px;margin:4px 2px;\"></div></div>");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(156, "\r\n\r\n\r\n");

        // Both modals are always rendered and receive the shared view model; whether they are open
        // is decided from its state.
        builder.OpenComponent<AiVideoBrowseModal>(157);
        builder.AddComponentParameter(158, "ViewModel", ViewModel);
        builder.CloseComponent();
        builder.AddMarkupContent(159, "\r\n");
        builder.OpenComponent<AiVideoCreateModal>(160);
        builder.AddComponentParameter(161, "ViewModel", ViewModel);
        builder.CloseComponent();

        // A click on the backdrop closes the overlay, and the inner panel stops propagation so
        // clicks inside it do not. The prompt is added as text, not markup, and pre-wrap keeps its
        // line breaks.
        if (_promptText != null)
        {
            builder.OpenElement(162, "div");
            builder.AddAttribute(163, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePrompt));
            builder.AddAttribute(164, "style", "position:fixed;inset:0;background:rgba(0,0,0,0.5);z-index:1000;display:flex;align-items:center;justify-content:center;padding:24px;");
            builder.OpenElement(165, "div");
            builder.AddEventStopPropagationAttribute(166, "onclick", true);
            builder.AddAttribute(167, "style", "background:#fff;border-radius:14px;max-width:560px;width:100%;max-height:70vh;overflow:auto;padding:24px;position:relative;box-shadow:0 12px 40px rgba(0,0,0,0.25);");
            builder.OpenElement(168, "button");
            builder.AddAttribute(169, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePrompt));
            builder.AddAttribute(170, "title", L10n["Close"]);
            builder.AddAttribute(171, "style", "position:absolute;top:12px;right:12px;width:30px;height:30px;border:none;border-radius:8px;background:#f0f0f4;cursor:pointer;display:flex;align-items:center;justify-content:center;");
            builder.AddMarkupContent(172, "<svg viewBox=\"0 0 24 24\" width=\"16\" height=\"16\" fill=\"none\" stroke=\"#333\" stroke-width=\"2\" stroke-linecap=\"round\"><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>");
            builder.CloseElement();
            builder.AddMarkupContent(173, "\r\n            ");
            builder.OpenElement(174, "h3");
            builder.AddAttribute(175, "style", "margin:0 0 12px;font-size:16px;font-weight:700;padding-right:36px;");
            builder.AddContent(176, L10n["Prompt"]);
            builder.CloseElement();
            builder.AddMarkupContent(177, "\r\n            ");
            builder.OpenElement(178, "p");
            builder.AddAttribute(179, "style", "margin:0;white-space:pre-wrap;line-height:1.55;color:#333;font-size:14px;");
            builder.AddContent(180, _promptText);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Shows a warning dialog with Delete and Cancel. Only the Delete callback calls
    /// RemoveAllVideos; Cancel leaves the list unchanged.
    /// </summary>
    private async Task OnRemoveAllVideosAsync()
    {
        await UserDialogs.ShowDialogMessageAsync(
            UserDialogNotifierType.Warning,
            L10n["RemoveAllEffectsMessage"],
            L10n["RemoveAllEffectsTitle"],
            L10n["Delete"],
            () => { ViewModel.RemoveAllVideos(); return Task.CompletedTask; },
            L10n["Cancel"]);
    }

    /// <summary>
    /// Called from an event callback, so it already runs on the renderer's context; StateHasChanged
    /// makes the overlay appear at once.
    /// </summary>
    private void ShowPrompt(string prompt)
    {
        _promptText = prompt;
        StateHasChanged();
    }

    /// <summary>
    /// Setting the text back to null is what removes the overlay on the next render.
    /// </summary>
    private void ClosePrompt()
    {
        _promptText = null;
        StateHasChanged();
    }

    /// <summary>
    /// The dialog title uses AiMotionVideo.Name when it is non-empty, otherwise Title, otherwise an
    /// empty string; for example, a null Name and Title "Beach" give "Beach". RemoveVideo runs only
    /// if the user picks Delete.
    /// </summary>
    private async Task OnRemoveVideoAsync(Client.AiMotionVideoLibrary.Models.ViewModels.AiMotionVideoCurrentEventViewModel video)
    {
        await UserDialogs.ShowDialogMessageAsync(
            UserDialogNotifierType.Warning,
            L10n["YouCanReadFromLibraryLater"],
            L10n.F("DeleteTemplateTitleFormat",
                !string.IsNullOrEmpty(video.AiMotionVideo?.Name) ? video.AiMotionVideo.Name : video.Title ?? string.Empty),
            L10n["Delete"],
            () =>
            {
                ViewModel.RemoveVideo(video);
                return Task.CompletedTask;
            },
            L10n["Cancel"]);
    }

    /// <summary>
    /// Passes the component's media helper to the view model, then subscribes to four events. Each
    /// subscription is removed in Dispose; a new subscription needs a matching removal there, or a
    /// disposed tab would keep receiving events.
    /// </summary>
    protected override void OnInitialized()
    {
        ViewModel.MediaHelper = MediaHelper;
        ViewModel.PropertyChanged += OnViewModelChanged;
        ViewModel.ActiveVideos.CollectionChanged += OnCollectionChanged;
        L10n.CultureChanged += OnCultureChanged;
        TestQueue.Completed += OnTestJobCompleted;
    }

    /// <summary>
    /// Forwards a job chosen in AiAssetTestQueueList to the view model.
    /// </summary>
    private void OnOpenTestJob(AiAssetTestJob job) => ViewModel.OpenTestJob(job);

    /// <summary>
    /// The shared queue reports completions from all tabs, so jobs whose TabId is not "video" are
    /// ignored, as is any completion that arrives after disposal.
    /// </summary>
    private void OnTestJobCompleted(AiAssetTestJob job)
    {
        if (_disposed || job.TabId != "video") return;
        ViewModel.OnTestJobCompleted(job);
    }

    /// <summary>
    /// Blocks rendering after disposal, even when a queued StateHasChanged still runs.
    /// </summary>
    protected override bool ShouldRender()
    {
        if (_disposed) return false;
        return true;
    }

    /// <summary>
    /// Runs after every render. _jsReady limits drag-manager init to one run per component
    /// instance, while initVideoHover runs after each render. Disposal can happen during the init
    /// await, hence the second _disposed check. Disconnect and disposal exceptions are swallowed
    /// because the JS side may already be gone; any other exception propagates.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_disposed) return;

        try
        {
            if (!_jsReady)
            {
                _dotNetRef = DotNetObjectReference.Create(this);
                await JS.InvokeVoidAsync("GridDragManager.init", _dotNetRef, "OnDragReordered",
                    new { gridSelector = ".gallery-grid", itemSelector = ".gallery-card", ignoreSelector = ".ai-motion-skel-card", holdDelay = 450 });
                _jsReady = true;
            }
            if (_disposed) return;
            await JS.InvokeVoidAsync("AiAssetsUtils.initVideoHover");
        }
        catch (ObjectDisposedException) { }
        catch (JSDisconnectedException) { }
    }

    /// <summary>
    /// Called from JS through _dotNetRef under the method name given to GridDragManager.init.
    /// Groups other than "videos" are ignored. The indices are passed to ReorderVideo unchanged,
    /// and the re-render goes through InvokeAsync because the call may not arrive on the renderer's
    /// context.
    /// </summary>
    [JSInvokable]
    public void OnDragReordered(string group, int fromIndex, int toIndex)
    {
        if (_disposed) return;
        if (group == "videos")
        {
            ViewModel.ReorderVideo(fromIndex, toIndex);
            InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// These events can be raised from any thread, so each handler returns early after disposal and
    /// otherwise marshals StateHasChanged onto the renderer's context through InvokeAsync.
    /// </summary>
    private async void OnViewModelChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) { if (_disposed) return; await InvokeAsync(StateHasChanged); }
    private async void OnCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) { if (_disposed) return; await InvokeAsync(StateHasChanged); }
    private async void OnCultureChanged() { if (_disposed) return; await InvokeAsync(StateHasChanged); }

    /// <summary>
    /// _disposed is set before unsubscribing, so a handler already running bails out. OnTabClosed
    /// tells the view model the tab is gone. The JS cleanup calls run only if init succeeded; they
    /// are not awaited because Dispose is synchronous, and the try blocks drop only exceptions
    /// thrown synchronously. Disposing _dotNetRef last stops any further JS calls into this
    /// instance.
    /// </summary>
    public void Dispose()
    {
        _disposed = true;
        ViewModel.PropertyChanged -= OnViewModelChanged;
        ViewModel.ActiveVideos.CollectionChanged -= OnCollectionChanged;
        L10n.CultureChanged -= OnCultureChanged;
        TestQueue.Completed -= OnTestJobCompleted;
        ViewModel.OnTabClosed();
        if (_jsReady)
        {
            try { JS.InvokeVoidAsync("GridDragManager.destroy"); } catch { }
            try { JS.InvokeVoidAsync("AiAssetsUtils.destroyVideoHover"); } catch { }
        }
        _dotNetRef?.Dispose();
    }
}
