/*
 * Renders the video-to-AI-video tab from a hand-built render tree, reading and writing all of its
 * state through an injected view model. The tree has, in order: a job queue list, a
 * surprise-effect toggle, fade-in/fade-out and fade-duration sliders, a draggable gallery of the
 * view model's active videos with skeleton cards for pending imports, browse and create modals,
 * and an optional prompt overlay. OnInitialized subscribes to view-model, collection, culture and
 * queue-completion events, and each of these ends in a re-render. Dispose removes the same
 * handlers and tears down the JavaScript helpers. After each render, drag-reordering is set up in
 * JavaScript once and video hover playback is set up again, and reorders come back through
 * OnDragReordered.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.VideoToAiVideoLibrary.Models.ViewModels;
using GalriVio.UserDataLibrary.Core.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MediaType = GalriVio.UserDataLibrary.Core.Models.Dto.MediaType;

namespace GalriVio.Client.VideoToAiVideoLibrary.UI.MAUI.Blazor.Components
{
    // AI Video (VideoToAiVideo) sekmesi — üst seçenek "Geçiş" → AI Video Fade'dir.
    public class VideoToAiVideoTab : ComponentBase, IDisposable
    {
        /// <summary>
        /// The stylesheet is injected inline at the top of every render. The mobile and tablet grid
        /// rules use the data-drag-grid="vtavideos" attribute selector, so they only affect this
        /// tab's gallery. The .vfade-* rules stack two range inputs on one transparent track and
        /// enable pointer events only on the thumbs, so either handle can still be grabbed where
        /// the inputs overlap.
        /// </summary>
        private const string Styles = """
            <style>
                /* AiVideoTab ile aynı mobil fix'ler — sadece bu grid (data-drag-grid="vtavideos") + ≤768px. */
                @media (max-width: 768px) {
                    [data-drag-grid="vtavideos"] .gallery-card-image { aspect-ratio: 2 / 3; overflow: hidden; }
                    [data-drag-grid="vtavideos"] .gallery-card { min-width: 0; }
                    [data-drag-grid="vtavideos"] .gallery-card-input input { min-width: 0; }
                }

                @media (min-width: 769px) and (max-width: 1023px) {
                    [data-drag-grid="vtavideos"].gallery-grid {
                        grid-template-columns: repeat(auto-fill, minmax(200px, 1fr)) !important;
                        gap: 16px;
                    }
                }

                /* "Remove All" — AiEffectsTab'daki .ae-btn-danger'ın birebir kopyası (o stil o dosyaya lokal). */
                .vta-btn-danger { background: var(--btn-gradient) !important; border-color: transparent !important; color: var(--brand-on-accent, #fff) !important; }
                .vta-btn-danger:hover { filter: brightness(0.94); }

                /* ── AI Video Fade geçişi çift-handle slider'ı ── */
                .vfade-group { display: flex; flex-direction: column; gap: 14px; max-width: 560px; }
                .vfade-chips { display: flex; flex-wrap: wrap; gap: 8px; align-items: center; }
                .vfade-chip { display: inline-flex; align-items: center; gap: 6px; padding: 5px 11px; border-radius: 999px; font-size: 12px; font-weight: 500; }
                .vfade-chip-in { background: rgba(124,58,237,0.09); color: #6d28d9; }
                .vfade-chip-out { background: rgba(16,185,129,0.11); color: #047857; }
                .vfade-chip-dot { width: 8px; height: 8px; border-radius: 50%; background: currentColor; }
                .vfade-chip-val { font-weight: 700; }
                .vfade-off-badge { font-size: 12px; color: var(--neutral-400,#9ca3af); font-weight: 500; }

                .vfade-slider { position: relative; height: 40px; }
                .vfade-track { position: absolute; top: 50%; left: 0; width: 100%; height: 6px; transform: translateY(-50%); background: #e6e7eb; border-radius: 3px; }
                .vfade-zone { position: absolute; top: 50%; height: 6px; transform: translateY(-50%); border-radius: 3px; pointer-events: none; }
                .vfade-zone-in { left: 0; background: linear-gradient(to right, rgba(124,58,237,0), rgba(124,58,237,0.55)); }
                .vfade-zone-out { right: 0; background: linear-gradient(to left, rgba(16,185,129,0), rgba(16,185,129,0.55)); }
                /* İki range input üst üste — track görünmez, yalnız thumb'lar interaktif. */
                .vfade-input { position: absolute; top: 0; left: 0; width: 100%; height: 40px; margin: 0; background: transparent; -webkit-appearance: none; appearance: none; pointer-events: none; }
                .vfade-input::-webkit-slider-runnable-track { -webkit-appearance: none; height: 40px; background: transparent; }
                .vfade-input::-webkit-slider-thumb { -webkit-appearance: none; pointer-events: auto; width: 20px; height: 20px; border-radius: 50%; background: #fff; box-shadow: 0 2px 6px rgba(0,0,0,0.25); cursor: pointer; touch-action: manipulation; }
                .vfade-input-in::-webkit-slider-thumb { border: 3px solid #7c3aed; }
                .vfade-input-out::-webkit-slider-thumb { border: 3px solid #10b981; }
                .vfade-ruler { display: flex; justify-content: space-between; font-size: 11px; color: var(--neutral-400,#9ca3af); font-weight: 500; }

                /* ── Geçiş süresi (tek handle) ── */
                .vfade-duration { display: flex; align-items: center; gap: 12px; margin-top: 4px; }
                .vfade-duration-label { font-size: 13px; color: var(--neutral-600,#4b5563); font-weight: 500; white-space: nowrap; }
                .vfade-duration-input { flex: 1; height: 24px; accent-color: #7c3aed; cursor: pointer; touch-action: manipulation; }
                .vfade-duration-val { font-size: 13px; font-weight: 700; color: #6d28d9; min-width: 36px; text-align: right; }
            </style>
            """;

        /// <summary>
        /// Holds the prompt shown in the overlay. Null keeps the overlay out of the render tree,
        /// and any non-null value shows it.
        /// </summary>
        private string? _promptText;
        /// <summary>
        /// Set once GridDragManager.init has returned without throwing. It gates the one-time init
        /// in OnAfterRenderAsync and decides whether Dispose calls the JavaScript destroy
        /// functions.
        /// </summary>
        private bool _jsReady;
        /// <summary>
        /// Set first in Dispose. ShouldRender, the event handlers and the code after each await all
        /// check it, so late events and JavaScript callbacks return without touching the view
        /// model.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Reference handed to JavaScript so it can call OnDragReordered. It is created just before
        /// drag init and released at the end of Dispose.
        /// </summary>
        private DotNetObjectReference<VideoToAiVideoTab>? _dotNetRef;

        /// <summary>
        /// The view model below holds the tab's state. OnInitialized also gives it the media helper
        /// before the first render.
        /// </summary>
        [Inject] private AiAssetTestQueue TestQueue { get; set; } = default!;
        [Inject] private BlazorUserDialogService UserDialogs { get; set; } = default!;
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private SettingsL10n L10n { get; set; } = default!;
        [Inject] private BlazorMediaHelperService MediaHelper { get; set; } = default!;
        [Inject] private GalriVio.Client.VideoToAiVideoLibrary.UI.MAUI.Blazor.ViewModels.VideoToAiVideoViewModel ViewModel { get; set; } = default!;

        /// <summary>
        /// Builds the whole tab by hand. Sequence numbers are fixed per source position so Blazor's
        /// diff can match nodes across renders. Each conditional branch has its own numbers, and
        /// the gallery and skeleton loops reuse theirs for every item, relying on SetKey to tell
        /// items apart. New elements need numbers that don't collide with existing ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Emitted first so the scoped styles are present before the grid and slider markup
            // they target.
            builder.AddMarkupContent(0, Styles);

            // ─── Video oluşturma kuyruğu ───
            builder.OpenComponent<AiAssetTestQueueList>(1);
            // This tab id must match the string OnTestJobCompleted filters on. Otherwise
            // completions for jobs opened from this list would be dropped here.
            builder.AddComponentParameter(2, "TabId", "videotoai");
            builder.AddComponentParameter(3, "OnOpen", EventCallback.Factory.Create<AiAssetTestJob>(this, OnOpenTestJob));
            builder.CloseComponent();

            // ─── Surprise Effect toggle ───
            builder.OpenElement(4, "div");
            // The surprise-effect section follows the shared settings-section, settings-label and
            // settings-cards layout used by the fade section below.
            builder.AddAttribute(5, "class", "settings-section");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "settings-label");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "settings-label-title");
            builder.AddContent(10, L10n["SurpriseEffect"]);
            builder.CloseElement();
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "settings-label-desc");
            builder.AddContent(13, L10n["SurpriseEffectDesc"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "settings-cards");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "form-group");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "toggle-row");
            builder.OpenElement(20, "label");
            builder.AddAttribute(21, "class", "toggle-switch");
            builder.OpenElement(22, "input");
            builder.AddAttribute(23, "type", "checkbox");
            builder.AddAttribute(24, "checked", ViewModel.SurpriseEffect);
            // A checkbox change event carries a boolean, so the cast writes it straight into the
            // view model. The On/Off text below switches on the next render.
            builder.AddAttribute(25, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => ViewModel.SurpriseEffect = (bool)e.Value!));
            builder.CloseElement();
            builder.AddMarkupContent(26, " <span class=\"toggle-slider\"></span>");
            builder.CloseElement();
            builder.AddMarkupContent(27, " ");
            builder.OpenElement(28, "span");
            builder.AddAttribute(29, "class", "toggle-text");
            builder.AddContent(30, ViewModel.SurpriseEffect ? L10n["On"] : L10n["Off"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // ─── AI Video Fade toggle + çift-handle zaman çizelgesi slider'ı ───
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "settings-section");
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "settings-label");
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "settings-label-title");
            // The fade title, description and off badge use L10n.Text with "VideoToAiVideo" as a
            // second argument. The chip labels and most other strings use the plain indexer.
            builder.AddContent(37, L10n.Text("VideoToAiVideoFadeTitle", "VideoToAiVideo"));
            builder.CloseElement();
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "settings-label-desc");
            builder.AddContent(40, L10n.Text("VideoToAiVideoFadeDesc", "VideoToAiVideo"));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "settings-cards");
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "form-group vfade-group");

            // The chip row shows the current fade-in and fade-out values above the slider, and the
            // off badge when fading is disabled.
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "vfade-chips");
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "vfade-chip vfade-chip-in");
            builder.AddMarkupContent(49, "<span class=\"vfade-chip-dot\"></span> ");
            builder.OpenElement(50, "span");
            builder.AddAttribute(51, "class", "vfade-chip-label");
            builder.AddContent(52, L10n["VideoToAiVideoFadeIn"]);
            builder.CloseElement();
            builder.AddMarkupContent(53, " ");
            builder.OpenElement(54, "strong");
            builder.AddAttribute(55, "class", "vfade-chip-val");
            // Inv prints at most one decimal, so a fade-in of 2.4 shows as "2.4s" and 3.0 as "3s".
            builder.AddContent(56, Inv(ViewModel.FadeInSeconds));
            builder.AddContent(57, "s");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "vfade-chip vfade-chip-out");
            builder.AddMarkupContent(60, "<span class=\"vfade-chip-dot\"></span> ");
            builder.OpenElement(61, "span");
            builder.AddAttribute(62, "class", "vfade-chip-label");
            builder.AddContent(63, L10n["VideoToAiVideoFadeOut"]);
            builder.CloseElement();
            builder.AddMarkupContent(64, " ");
            builder.OpenElement(65, "strong");
            builder.AddAttribute(66, "class", "vfade-chip-val");
            // The out chip shows the localized duration label, then " −", then FadeOutSeconds with
            // an "s".
            builder.AddContent(67, L10n["VideoDuration"]);
            builder.AddContent(68, " −");
            builder.AddContent(69, Inv(ViewModel.FadeOutSeconds));
            builder.AddContent(70, "s");
            builder.CloseElement();
            builder.CloseElement();
            // The off badge only appears while FadeEnabled is false. The sliders stay rendered and
            // editable either way.
            if (!ViewModel.FadeEnabled)
            {
                builder.OpenElement(71, "span");
                builder.AddAttribute(72, "class", "vfade-off-badge");
                builder.AddContent(73, L10n.Text("VideoToAiVideoFadeOff", "VideoToAiVideo"));
                builder.CloseElement();
            }
            builder.CloseElement();

            // Both handles share an 8-second scale, and the coloured zones are sized as a
            // percentage of it. For example, a FadeInSeconds of 3 gives 3 / 8 × 100 = 37.5,
            // rendered as "width:37.5%", and a FadeOutSeconds of 2 gives 25%. Inv keeps the
            // decimal separator a dot whatever the UI culture, which the style string needs.
            const double maxS = 8.0;
            var inPct = Inv(ViewModel.FadeInSeconds / maxS * 100.0);
            var outPct = Inv(ViewModel.FadeOutSeconds / maxS * 100.0);

            // The track, two zones and two range inputs all sit absolutely inside this container,
            // so the handles overlap on a single line.
            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "vfade-slider");
            builder.AddMarkupContent(76, "<div class=\"vfade-track\"></div>");
            builder.OpenElement(77, "div");
            builder.AddAttribute(78, "class", "vfade-zone vfade-zone-in");
            builder.AddAttribute(79, "style", "width:" + inPct + "%");
            builder.CloseElement();
            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "vfade-zone vfade-zone-out");
            // The out zone is anchored with right:0 in the stylesheet, so its width grows
            // leftwards from the end of the track.
            builder.AddAttribute(82, "style", "width:" + outPct + "%");
            builder.CloseElement();
            builder.OpenElement(83, "input");
            builder.AddAttribute(84, "type", "range");
            builder.AddAttribute(85, "class", "vfade-input vfade-input-in");
            builder.AddAttribute(86, "min", "0");
            builder.AddAttribute(87, "max", Inv(maxS));
            builder.AddAttribute(88, "step", "0.2");
            builder.AddAttribute(89, "value", Inv(ViewModel.FadeInSeconds));
            // oninput fires during the drag, so the view model is updated at each 0.2 s step
            // rather than on release. ParseD turns the browser's string value into a double.
            builder.AddAttribute(90, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => ViewModel.FadeInSeconds = ParseD(e.Value)));
            builder.CloseElement();
            builder.OpenElement(91, "input");
            builder.AddAttribute(92, "type", "range");
            builder.AddAttribute(93, "class", "vfade-input vfade-input-out");
            builder.AddAttribute(94, "min", "0");
            builder.AddAttribute(95, "max", Inv(maxS));
            builder.AddAttribute(96, "step", "0.2");
            // This handle reads and writes FadeOutStartSeconds, while the green zone and the chip
            // above read FadeOutSeconds.
            builder.AddAttribute(97, "value", Inv(ViewModel.FadeOutStartSeconds));
            builder.AddAttribute(98, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => ViewModel.FadeOutStartSeconds = ParseD(e.Value)));
            builder.CloseElement();
            builder.CloseElement();

            // The ruler labels the ends of the shared scale: 0 on the left and the localized
            // video-duration label on the right.
            builder.OpenElement(99, "div");
            builder.AddAttribute(100, "class", "vfade-ruler");
            builder.AddMarkupContent(101, "<span>0</span>");
            builder.OpenElement(102, "span");
            builder.AddContent(103, L10n["VideoDuration"]);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(104, "div");
            builder.AddAttribute(105, "class", "vfade-duration");
            builder.OpenElement(106, "span");
            builder.AddAttribute(107, "class", "vfade-duration-label");
            builder.AddContent(108, L10n["VideoToAiVideoFadeDuration"]);
            builder.CloseElement();
            builder.OpenElement(109, "input");
            builder.AddAttribute(110, "type", "range");
            builder.AddAttribute(111, "class", "vfade-duration-input");
            // The single-handle duration slider runs from 0.1 to 2 s in 0.1 s steps. The label
            // beside it uses the same Inv formatting, so 0.5 shows as "0.5s".
            builder.AddAttribute(112, "min", Inv(0.1));
            builder.AddAttribute(113, "max", Inv(2.0));
            builder.AddAttribute(114, "step", "0.1");
            builder.AddAttribute(115, "value", Inv(ViewModel.FadeDurationSeconds));
            builder.AddAttribute(116, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => ViewModel.FadeDurationSeconds = ParseD(e.Value)));
            builder.CloseElement();
            builder.OpenElement(117, "span");
            builder.AddAttribute(118, "class", "vfade-duration-val");
            builder.AddContent(119, Inv(ViewModel.FadeDurationSeconds));
            builder.AddContent(120, "s");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // ─── VideoToAiVideo Library ───
            builder.OpenElement(121, "div");
            // The library header holds the title with its count badge and importing indicator, a
            // description, and the action buttons.
            builder.AddAttribute(122, "class", "ai-section");
            builder.OpenElement(123, "div");
            builder.AddAttribute(124, "class", "ai-section-header");
            builder.OpenElement(125, "div");
            builder.AddAttribute(126, "class", "ai-section-header-text");
            builder.OpenElement(127, "h2");
            builder.AddContent(128, L10n["VideoToAiVideoLibrary"]);
            builder.AddMarkupContent(129, " ");
            builder.OpenElement(130, "span");
            builder.AddAttribute(131, "class", "count-badge");
            // While imports are pending, the badge shows active over total: 3 active out of 5
            // total reads "3/5". Otherwise it shows just the active count.
            builder.AddContent(132, ViewModel.PendingCount > 0 ? $"{ViewModel.ActiveVideos.Count}/{ViewModel.TotalCount}" : ViewModel.ActiveVideos.Count.ToString());
            builder.CloseElement();
            if (ViewModel.PendingCount > 0)
            {
                builder.OpenElement(133, "span");
                builder.AddAttribute(134, "class", "pending-importing");
                builder.AddContent(135, L10n["Importing"]);
                builder.AddMarkupContent(136, "<span class=\"pending-dots\"><span>.</span><span>.</span><span>.</span></span>");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(137, "p");
            builder.AddContent(138, L10n.Text("VideoToAiVideoLibraryDesc", "VideoToAiVideo"));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(139, "div");
            builder.AddAttribute(140, "class", "ai-section-header-actions");
            // Remove All is only rendered when at least one active video exists.
            if (ViewModel.ActiveVideos.Count > 0)
            {
                builder.OpenElement(141, "button");
                builder.AddAttribute(142, "class", "btn-outline vta-btn-danger");
                // The click goes to OnRemoveAllVideosAsync, which asks for confirmation before the
                // view model removes anything.
                builder.AddAttribute(143, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRemoveAllVideosAsync));
                builder.AddContent(144, L10n["RemoveAll"]);
                builder.CloseElement();
            }
            builder.OpenElement(145, "button");
            builder.AddAttribute(146, "class", "btn-outline");
            // These buttons pass the view model's own methods to the event factory. The modals
            // rendered after the grid get the same view model instance.
            builder.AddAttribute(147, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.OpenBrowseModal));
            builder.AddContent(148, L10n["BrowseLibrary"]);
            builder.CloseElement();
            builder.AddMarkupContent(149, " ");
            builder.OpenElement(150, "button");
            builder.AddAttribute(151, "class", "btn-outline");
            builder.AddAttribute(152, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.OpenCreateModal));
            builder.AddContent(153, L10n["CreateNew"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(154, "div");
            builder.AddAttribute(155, "class", "gallery-grid");
            // This attribute value is the group name JavaScript reports back; OnDragReordered acts
            // only when it equals "vtavideos". The same value scopes the grid rules in Styles.
            builder.AddAttribute(156, "data-drag-grid", "vtavideos");
            // Entries with a repeated LocalId are dropped, keeping the first, because each card is
            // keyed by LocalId and Blazor rejects duplicate keys among siblings.
            var videos = ViewModel.ActiveVideos.DistinctBy(v => v.LocalId).ToList();
            for (int idx = 0; idx < videos.Count; idx++)
            {
                var video = videos[idx];
                // A card has media only when MediaLocalId is positive. A video gets a cover image
                // plus a stream URL in data-video for hover playback. An image gets a plain image
                // source. A card without media gets empty sources and the placeholder branch.
                var hasMedia = video.MediaLocalId > 0;
                var isVideo = hasMedia && video.MediaType == MediaType.Video;
                var imgSrc = !hasMedia ? ""
                    : isVideo ? MediaHelper.GetVideoCoverSrc(video.MediaLocalId) : MediaHelper.GetMediaSrc(video.MediaLocalId, FileType.Image);
                var videoSrc = isVideo ? MediaHelper.GetVideoStreamUrl(video.MediaLocalId) : "";

                // Every card reuses the same sequence numbers. SetKey on LocalId is what lets
                // Blazor keep each card's DOM when the list is reordered or shrinks.
                builder.OpenElement(157, "div");
                builder.AddAttribute(158, "class", "gallery-card card-reveal");
                // data-drag-index is the card's position in the deduplicated list, and JavaScript
                // sends these positions back as fromIndex and toIndex.
                builder.AddAttribute(159, "data-drag-index", idx);
                // The reveal animation is staggered by 15 ms per card, so the card at index 9
                // starts after 135 ms.
                builder.AddAttribute(160, "style", "animation-delay:" + (idx * 15) + "ms");
                builder.SetKey(video.LocalId);

                builder.OpenElement(161, "div");
                // The gallery-card-video class is added only for video media. Together with
                // data-video, it marks the cards the hover helper can play.
                builder.AddAttribute(162, "class", "gallery-card-image " + (isVideo ? "gallery-card-video" : ""));
                builder.AddAttribute(163, "data-video", videoSrc);
                // Clicking the card body opens the edit modal for entries that are editable in
                // place, and the clone modal otherwise, the same choice the action buttons make.
                // The lambda captures the loop-local video, so each card acts on its own entry.
                builder.AddAttribute(164, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { if (video.IsInPlaceEditable) ViewModel.OpenEditModal(video); else ViewModel.OpenCloneModal(video); }));
                if (hasMedia)
                {
                    builder.OpenElement(165, "img");
                    builder.AddAttribute(166, "src", imgSrc);
                    builder.AddAttribute(167, "alt", video.Title);
                    builder.CloseElement();
                    if (isVideo)
                    {
                        // Play Button — AiImageTab/AiVideoTab'daki video play butonunun birebir kopyası.
                        builder.OpenElement(168, "button");
                        builder.AddAttribute(169, "type", "button");
                        builder.AddAttribute(170, "class", "video-play-btn");
                        builder.AddAttribute(171, "title", L10n["Preview"]);
                        // The play button has no click handler of its own. Stopping propagation
                        // keeps a tap on it from opening the edit or clone modal on the card
                        // below.
                        builder.AddEventStopPropagationAttribute(172, "onclick", true);
                        builder.AddAttribute(173, "style", "position:absolute;top:50%;left:50%;transform:translate(-50%,-50%);z-index:3;width:48px;height:48px;padding:0;border:none;border-radius:50%;background:rgba(20,18,40,0.78);backdrop-filter:blur(8px);-webkit-backdrop-filter:blur(8px);box-shadow:0 2px 10px rgba(0,0,0,0.28);color:#fff;display:flex;align-items:center;justify-content:center;cursor:pointer;touch-action:manipulation;transition:opacity 150ms ease;");
                        builder.AddMarkupContent(174, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"#fff\" stroke=\"none\" style=\"margin-left:2px;pointer-events:none;\"><polygon points=\"6 4 20 12 6 20 6 4\"></polygon></svg>");
                        builder.CloseElement();
                    }
                }
                else
                {
                    // Cover yok — kapak yüklenmemiş kart için (iskelet DEĞİL; iskelet ViewModel.PendingCount ile, grid'in sonunda).
                    builder.OpenElement(175, "div");
                    builder.AddAttribute(176, "style", "width:100%;aspect-ratio:2/3;border-radius:var(--radius-md);background:var(--neutral-50);display:flex;flex-direction:column;align-items:center;justify-content:center;gap:8px;color:var(--neutral-400);");
                    builder.AddMarkupContent(177, "<svg width=\"36\" height=\"36\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><rect x=\"2\" y=\"2\" width=\"20\" height=\"20\" rx=\"2.18\" ry=\"2.18\"></rect><line x1=\"7\" y1=\"2\" x2=\"7\" y2=\"22\"></line><line x1=\"17\" y1=\"2\" x2=\"17\" y2=\"22\"></line><line x1=\"2\" y1=\"12\" x2=\"22\" y2=\"12\"></line><line x1=\"2\" y1=\"7\" x2=\"7\" y2=\"7\"></line><line x1=\"2\" y1=\"17\" x2=\"7\" y2=\"17\"></line><line x1=\"17\" y1=\"17\" x2=\"22\" y2=\"17\"></line><line x1=\"17\" y1=\"7\" x2=\"22\" y2=\"7\"></line></svg>");
                    builder.OpenElement(178, "span");
                    builder.AddAttribute(179, "style", "font-size:12px;font-weight:500;");
                    builder.AddContent(180, L10n["NoCoverSet"]);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // Each action button stops click propagation so that using it does not also
                // trigger the card body's edit or clone click.
                builder.OpenElement(181, "div");
                builder.AddAttribute(182, "class", "gallery-card-actions");
                builder.OpenElement(183, "button");
                builder.AddAttribute(184, "class", "gallery-action-btn move");
                builder.AddAttribute(185, "data-tooltip", L10n["DragToReorder"]);
                // The move button only stops propagation, so clicking it does nothing. The
                // dragging itself is handled by GridDragManager on the card.
                builder.AddEventStopPropagationAttribute(186, "onclick", true);
                builder.AddMarkupContent(187, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><polyline points=\"5 9 2 12 5 15\"></polyline><polyline points=\"9 5 12 2 15 5\"></polyline><polyline points=\"15 19 12 22 9 19\"></polyline><polyline points=\"19 9 22 12 19 15\"></polyline><line x1=\"2\" y1=\"12\" x2=\"22\" y2=\"12\"></line><line x1=\"12\" y1=\"2\" x2=\"12\" y2=\"22\"></line></svg>");
                builder.CloseElement();
                // Exactly one of the edit and duplicate buttons is rendered per card, chosen by
                // IsInPlaceEditable.
                if (video.IsInPlaceEditable)
                {
                    // Yerinde düzenlenebilir kart: düzenleme penceresi açılır.
                    builder.OpenElement(188, "button");
                    builder.AddAttribute(189, "class", "gallery-action-btn edit");
                    builder.AddAttribute(190, "data-tooltip", L10n["Edit"]);
                    builder.AddAttribute(191, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.OpenEditModal(video)));
                    builder.AddEventStopPropagationAttribute(192, "onclick", true);
                    builder.AddMarkupContent(193, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><path d=\"M12 20h9\"></path><path d=\"M16.5 3.5a2.121 2.121 0 0 1 3 3L7 19l-4 1 1-4 12.5-12.5z\"></path></svg>");
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(194, "button");
                    builder.AddAttribute(195, "class", "gallery-action-btn clone");
                    builder.AddAttribute(196, "data-tooltip", L10n["Duplicate"]);
                    builder.AddAttribute(197, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.OpenCloneModal(video)));
                    builder.AddEventStopPropagationAttribute(198, "onclick", true);
                    builder.AddMarkupContent(199, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><rect x=\"9\" y=\"9\" width=\"13\" height=\"13\" rx=\"2\"></rect><path d=\"M5 15H4a2 2 0 01-2-2V4a2 2 0 012-2h9a2 2 0 012 2v1\"></path></svg>");
                    builder.CloseElement();
                }
                builder.OpenElement(200, "button");
                builder.AddAttribute(201, "class", "gallery-action-btn remove");
                builder.AddAttribute(202, "data-tooltip", L10n["Remove"]);
                // Removal goes through the confirmation dialog in OnRemoveVideoAsync, which uses
                // the template's name when it is not empty and the card title otherwise.
                builder.AddAttribute(203, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRemoveVideoAsync(video)));
                builder.AddEventStopPropagationAttribute(204, "onclick", true);
                builder.AddMarkupContent(205, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(206, "button");
                builder.AddAttribute(207, "class", "gallery-card-fav " + (video.Favorite ? "active" : ""));
                builder.AddAttribute(208, "title", L10n["Favorite"]);
                // ToggleFavorite changes the entry in the view model. The heart's class and its
                // fill (currentColor or none) follow video.Favorite on the next render.
                builder.AddAttribute(209, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.ToggleFavorite(video)));
                builder.AddEventStopPropagationAttribute(210, "onclick", true);
                builder.OpenElement(211, "svg");
                builder.AddAttribute(212, "viewBox", "0 0 24 24");
                builder.AddAttribute(213, "fill", video.Favorite ? "currentColor" : "none");
                builder.AddAttribute(214, "stroke", "currentColor");
                builder.AddAttribute(215, "stroke-width", "2");
                builder.AddAttribute(216, "stroke-linecap", "round");
                builder.AddAttribute(217, "stroke-linejoin", "round");
                builder.AddMarkupContent(218, "<path d=\"M20.84 4.61a5.5 5.5 0 00-7.78 0L12 5.67l-1.06-1.06a5.5 5.5 0 00-7.78 7.78l1.06 1.06L12 21.23l7.78-7.78 1.06-1.06a5.5 5.5 0 000-7.78z\"></path>");
                builder.CloseElement();
                builder.CloseElement();

                // The prompt button is only added for prompts that are not blank, so this path
                // never opens the overlay with empty text.
                if (!string.IsNullOrWhiteSpace(video.Prompt))
                {
                    // Prompt — Explore|OpenCommercialMedia grid'indeki bilgi butonunun birebir kopyası.
                    builder.OpenElement(219, "button");
                    builder.AddAttribute(220, "title", L10n["ViewPrompt"]);
                    builder.AddAttribute(221, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowPrompt(video.Prompt)));
                    builder.AddEventStopPropagationAttribute(222, "onclick", true);
                    builder.AddAttribute(223, "style", "position:absolute;left:8px;bottom:8px;z-index:3;width:30px;height:30px;border-radius:8px;border:none;background:rgba(20,18,40,0.78);color:#fff;display:flex;align-items:center;justify-content:center;cursor:pointer;");
                    builder.AddMarkupContent(224, "<svg viewBox=\"0 0 24 24\" style=\"width:15px;height:15px;\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><line x1=\"4\" y1=\"6\" x2=\"20\" y2=\"6\"></line><line x1=\"4\" y1=\"12\" x2=\"20\" y2=\"12\"></line><line x1=\"4\" y1=\"18\" x2=\"14\" y2=\"18\"></line></svg>");
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(225, "div");
                builder.AddAttribute(226, "class", "gallery-card-input");
                builder.OpenElement(227, "input");
                builder.AddAttribute(228, "type", "text");
                builder.AddAttribute(229, "value", video.Title);
                // The title is written directly onto the entry on change, not on each keystroke. A
                // null value becomes an empty string.
                builder.AddAttribute(230, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => video.Title = e.Value?.ToString() ?? string.Empty));
                builder.AddAttribute(231, "placeholder", L10n["EnterDisplayName"]);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }

            // Üretilen video için açılan motion iskeleti kartları: aspect 2/3, etkisiz.
            for (int i = 0; i < ViewModel.PendingCount; i++)
            {
                builder.OpenElement(232, "div");
                // The ai-motion-skel-card class matches the placeholderSelector given to
                // GridDragManager.init. pointer-events:none keeps these placeholder cards from
                // being clicked.
                builder.AddAttribute(233, "class", "gallery-card ai-motion-skel-card");
                builder.AddAttribute(234, "style", "pointer-events:none;");
                // The keys are indexed strings, so the number of skeletons can grow or shrink as
                // PendingCount changes without clashing with the LocalId keys of real cards.
                builder.SetKey($"vtaskel-{i}");
                builder.AddMarkupContent(235, "<div class=\"gallery-card-image fs-skel\" style=\"position:relative;overflow:hidden;aspect-ratio:2/3;background:#e6e7eb;border-radius:var(--radius-md);display:flex;align-items:center;justify-content:center;\"><div style=\"position:relative;z-index:1;width:52px;height:52px;border-radius:50%;background:rgba(255,255,255,0.55);display:flex;align-items:center;justify-content:center;\"><svg width=\"22\" height=\"22\" viewBox=\"0 0 24 24\" fill=\"#b4b7c0\" stroke=\"none\"><polygon points=\"7 4 20 12 7 20 7 4\"></polygon></svg></div></div>");
                builder.AddMarkupContent(236, "<div class=\"gallery-card-input\"><div class=\"fs-skel\" style=\"height:16px;border-radius:6px;margin:4px 2px;\"></div></div>");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Both modals are always in the tree and receive the tab's view model instance, so
            // they share its state.
            builder.OpenComponent<VideoToAiVideoBrowseModal>(237);
            builder.AddComponentParameter(238, "ViewModel", ViewModel);
            builder.CloseComponent();
            builder.OpenComponent<VideoToAiVideoCreateModal>(239);
            builder.AddComponentParameter(240, "ViewModel", ViewModel);
            builder.CloseComponent();

            // ─── Prompt Overlay ───
            if (_promptText != null)
            {
                builder.OpenElement(241, "div");
                // Clicking the dimmed backdrop closes the overlay, and the inner panel stops
                // propagation so clicks on the prompt text do not. The close button is a second
                // way out.
                builder.AddAttribute(242, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePrompt));
                builder.AddAttribute(243, "style", "position:fixed;inset:0;background:rgba(0,0,0,0.5);z-index:1000;display:flex;align-items:center;justify-content:center;padding:24px;");
                builder.OpenElement(244, "div");
                builder.AddEventStopPropagationAttribute(245, "onclick", true);
                builder.AddAttribute(246, "style", "background:#fff;border-radius:14px;max-width:560px;width:100%;max-height:70vh;overflow:auto;padding:24px;position:relative;box-shadow:0 12px 40px rgba(0,0,0,0.25);");
                builder.OpenElement(247, "button");
                builder.AddAttribute(248, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePrompt));
                builder.AddAttribute(249, "title", L10n["Close"]);
                builder.AddAttribute(250, "style", "position:absolute;top:12px;right:12px;width:30px;height:30px;border:none;border-radius:8px;background:#f0f0f4;cursor:pointer;display:flex;align-items:center;justify-content:center;");
                builder.AddMarkupContent(251, "<svg viewBox=\"0 0 24 24\" width=\"16\" height=\"16\" fill=\"none\" stroke=\"#333\" stroke-width=\"2\" stroke-linecap=\"round\"><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>");
                builder.CloseElement();
                builder.OpenElement(252, "h3");
                builder.AddAttribute(253, "style", "margin:0 0 12px;font-size:16px;font-weight:700;padding-right:36px;");
                builder.AddContent(254, L10n["Prompt"]);
                builder.CloseElement();
                builder.OpenElement(255, "p");
                builder.AddAttribute(256, "style", "margin:0;white-space:pre-wrap;line-height:1.55;color:#333;font-size:14px;");
                builder.AddContent(257, _promptText);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Stores the prompt and requests a render, which adds the overlay. ClosePrompt undoes this
        /// by setting the text back to null.
        /// </summary>
        private void ShowPrompt(string prompt)
        {
            _promptText = prompt;
            StateHasChanged();
        }

        private void ClosePrompt()
        {
            _promptText = null;
            StateHasChanged();
        }

        /// <summary>
        /// Formats with the invariant culture, at most one decimal and no trailing zero: 37.5 gives
        /// "37.5", 100/3 gives "33.3" and 2.0 gives "2". The dot separator matters because these
        /// strings end up in CSS widths and range input attributes.
        /// </summary>
        private static string Inv(double v) => v.ToString("0.#", CultureInfo.InvariantCulture);
        /// <summary>
        /// Parses browser values with the invariant culture, so "0.4" reads the same under any UI
        /// culture. Null, empty or unparsable input gives 0.
        /// </summary>
        private static double ParseD(object? val) => double.TryParse(val?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0;

        // VideoToAiVideo şablonu silinecekse, silmeden ÖNCE sorulur.
        private async Task OnRemoveVideoAsync(VideoToAiVideoCurrentEventViewModel video) =>
            await UserDialogs.ShowDialogMessageAsync(
                UserDialogNotifierType.Warning,
                L10n["YouCanReadFromLibraryLater"],
                L10n.F("DeleteTemplateTitleFormat", !string.IsNullOrEmpty(video.VideoToAiVideo?.Name) ? video.VideoToAiVideo.Name : video.Title ?? string.Empty),
                L10n["Delete"],
                () => { ViewModel.RemoveVideo(video); return Task.CompletedTask; },
                L10n["Cancel"]);

        // "Remove All" butonundan: onay her zaman sorulur.
        private async Task OnRemoveAllVideosAsync() =>
            await UserDialogs.ShowDialogMessageAsync(
                UserDialogNotifierType.Warning,
                L10n["RemoveAllEffectsMessage"],
                L10n["RemoveAllEffectsTitle"],
                L10n["Delete"],
                () => { ViewModel.RemoveAllVideos(); return Task.CompletedTask; },
                L10n["Cancel"]);

        /// <summary>
        /// Runs before the first render. It gives the view model the media helper, then subscribes
        /// to property changes, collection changes, culture changes and queue completions, which
        /// Dispose removes in the same order.
        /// </summary>
        protected override void OnInitialized()
        {
            ViewModel.MediaHelper = MediaHelper;
            ViewModel.PropertyChanged += OnViewModelChanged;
            ViewModel.ActiveVideos.CollectionChanged += OnCollectionChanged;
            L10n.CultureChanged += OnCultureChanged;
            // Video oluşturma kuyruğu: tamamlanan işler bu sekmeye iletilir.
            TestQueue.Completed += OnTestJobCompleted;
        }

        // Kuyruktaki "Aç": işi bu sekmede açar.
        private void OnOpenTestJob(AiAssetTestJob job) =>
            ViewModel.OpenTestJob(job);

        /// <summary>
        /// The queue's Completed event reaches every subscriber. Jobs from other tabs are filtered
        /// out by the "videotoai" id, and nothing is forwarded after disposal.
        /// </summary>
        private void OnTestJobCompleted(AiAssetTestJob job)
        {
            if (_disposed || job.TabId != "videotoai") return;
            ViewModel.OnTestJobCompleted(job);
        }

        // Dispose edildikten sonra render yapılmaz.
        protected override bool ShouldRender() => !_disposed;

        /// <summary>
        /// Checks _jsReady rather than firstRender, so drag init is tried again on a later render
        /// if an earlier attempt threw before the flag was set. Hover init runs after every render
        /// so newly rendered video cards get hover playback. Disposal and disconnect exceptions are
        /// swallowed because the component or the JavaScript connection can go away in the middle
        /// of a call.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (_disposed) return;
            try
            {
                if (!_jsReady)
                {
                    // The reference and the method name let GridDragManager call OnDragReordered.
                    // The options point it at the gallery grid, its cards and the skeleton
                    // placeholders, and set a 450 ms hold duration.
                    _dotNetRef = DotNetObjectReference.Create(this);
                    await JS.InvokeVoidAsync("GridDragManager.init", _dotNetRef, "OnDragReordered",
                        new { selector = ".gallery-grid", cardSelector = ".gallery-card", placeholderSelector = ".ai-motion-skel-card", holdDuration = 450 });
                    _jsReady = true;
                }

                // init sırasında dispose olunmuş olabilir — hover başlatılmasın.
                if (_disposed) return;

                // Hover video oynatma.
                await JS.InvokeVoidAsync("AiAssetsUtils.initVideoHover");
            }
            catch (ObjectDisposedException) { }
            catch (JSDisconnectedException) { }
        }

        /// <summary>
        /// Called from JavaScript after a drop. It ignores other groups, applies the move in the
        /// view model, and schedules a render through InvokeAsync because the call may not arrive
        /// on the renderer's context. The render is started but not awaited.
        /// </summary>
        [JSInvokable]
        public void OnDragReordered(string group, int fromIndex, int toIndex)
        {
            if (_disposed) return;
            if (group == "vtavideos")
            {
                ViewModel.ReorderVideo(fromIndex, toIndex);
                _ = InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// These handlers are async void because the event signatures return void. InvokeAsync
        /// moves StateHasChanged onto the renderer's synchronization context, since these events
        /// may be raised from other threads.
        /// </summary>
        private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) { if (!_disposed) await InvokeAsync(StateHasChanged); }
        private async void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) { if (!_disposed) await InvokeAsync(StateHasChanged); }
        private async void OnCultureChanged() { if (!_disposed) await InvokeAsync(StateHasChanged); }

        /// <summary>
        /// Sets _disposed before anything else so that handlers and renders already in progress
        /// stop. It then removes the four handlers OnInitialized added and tells the view model the
        /// tab closed.
        /// </summary>
        public void Dispose()
        {
            _disposed = true;
            ViewModel.PropertyChanged -= OnViewModelChanged;
            ViewModel.ActiveVideos.CollectionChanged -= OnCollectionChanged;
            L10n.CultureChanged -= OnCultureChanged;
            TestQueue.Completed -= OnTestJobCompleted;
            // OnTabClosed runs on every disposal, whether or not the JavaScript side was ever set
            // up.
            ViewModel.OnTabClosed();
            if (_jsReady)
            {
                // The destroy calls run only if init succeeded. They are not awaited because
                // Dispose is synchronous, and any exception thrown straight away is discarded.
                try { _ = JS.InvokeVoidAsync("GridDragManager.destroy"); } catch { }
                try { _ = JS.InvokeVoidAsync("AiAssetsUtils.destroyVideoHover"); } catch { }
            }
            // Released last, so JavaScript can no longer call OnDragReordered. A callback that was
            // already queued still hits the _disposed check.
            _dotNetRef?.Dispose();
        }
    }
}
