/*
 * Renders the library browser for AI video effects by hand with a RenderTreeBuilder, reading all
 * lists, the selected tab and the selection from VideoToAiVideoViewModel and sending every click
 * back to it. The modal part appears only while the view model's ShowBrowseModal is true; a
 * separate prompt overlay, driven by the local _promptText field, can show on top. After each
 * render the component calls JavaScript to bind hover playback on the cards while the modal is
 * open, and to tear it down once when it closes. Deleting own entries goes through a confirmation
 * dialog before the view model removes them.
 */
using System.Threading.Tasks;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.VideoToAiVideoLibrary.Models.ViewModels;
using GalriVio.Client.VideoToAiVideoLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.UserDataLibrary.Core.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MediaType = GalriVio.UserDataLibrary.Core.Models.Dto.MediaType;

namespace GalriVio.Client.VideoToAiVideoLibrary.UI.MAUI.Blazor.Components
{
    /// <summary>
    /// Library browser of the AI video tab: four lists (editor, own, favourites, defaults), a
    /// multi-selection that is added to the current event, and deletion of own entries.
    /// </summary>
    public class VideoToAiVideoBrowseModal : ComponentBase
    {
        /// <summary>When null, the prompt overlay is hidden.</summary>
        private string? _promptText;

        /// <summary>
        /// Whether the modal was open on the previous render; lets OnAfterRenderAsync detect the
        /// change from open to closed.
        /// </summary>
        private bool _wasShowing;

        /// <summary>
        /// Required; BuildRenderTree reads it on every render without a null check.
        /// </summary>
        [Parameter] public VideoToAiVideoViewModel ViewModel { get; set; } = default!;
        [Inject] private BlazorUserDialogService UserDialogs { get; set; } = default!;
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private BlazorMediaHelperService MediaHelper { get; set; } = default!;
        [Inject] private SettingsL10n L10n { get; set; } = default!;

        /// <summary>
        /// Raw SVG markup shared by the modal's close button and the prompt overlay's close button.
        /// </summary>
        private const string CloseIcon = "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>";

        /// <summary>
        /// Sequence numbers 0 to 67 belong to this method and 100 to 140 to BuildCard, so the two
        /// ranges never collide; loop bodies reuse the same numbers on each pass, one number per
        /// source location.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ViewModel.ShowBrowseModal)
            {
                // Keeps the tab row and its buttons at full size, so a long row scrolls instead of
                // squeezing the tabs.
                builder.AddMarkupContent(0, "<style>.browse-tabs .browse-tab { flex-shrink: 0; } .browse-tabs { flex-shrink: 0; }</style>");
                builder.OpenElement(1, "div");
                builder.AddAttribute(2, "class", "modal-overlay open");
                builder.AddAttribute(3, "style", "backdrop-filter:none;-webkit-backdrop-filter:none;");
                // A click on the backdrop closes the modal; the dialog below stops propagation, so
                // clicks inside it never reach this handler.
                builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.CloseBrowseModal));
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "id", "videoToAiVideoBrowseModal");
                builder.AddAttribute(7, "class", "modal");
                builder.AddAttribute(8, "style", "max-width:720px");
                builder.AddEventStopPropagationAttribute(9, "onclick", true);

                // Header
                builder.OpenElement(10, "div");
                // Header: localized title, subtitle and a close button wired to the same
                // CloseBrowseModal action as the backdrop.
                builder.AddAttribute(11, "class", "modal-header");
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "modal-header-left");
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "modal-title");
                builder.AddContent(16, L10n["BrowseLibrary"]);
                builder.CloseElement();
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "modal-subtitle");
                builder.AddContent(19, L10n.Text("VideoToAiVideoLibraryDesc", "VideoToAiVideo"));
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(20, "button");
                builder.AddAttribute(21, "class", "modal-close");
                builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.CloseBrowseModal));
                builder.AddMarkupContent(23, CloseIcon);
                builder.CloseElement();
                builder.CloseElement();

                // Tabs
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "browse-tabs");
                // Horizontal scrolling with a hidden scrollbar keeps all four tabs on one line on
                // narrow screens.
                builder.AddAttribute(26, "style", "overflow-x:auto;overflow-y:hidden;flex-wrap:nowrap;-webkit-overflow-scrolling:touch;scrollbar-width:none;");
                // Each pair is the tab id stored in BrowseTab and the localization key of its
                // label; the array order is the on-screen order.
                foreach (var (tab, key) in new[] { ("editor", "AllAiVideos"), ("my", "MyVideoEffects"), ("favorites", "MyFavorites"), ("defaults", "DefaultAiVideos") })
                {
                    builder.OpenElement(27, "button");
                    builder.AddAttribute(28, "class", "browse-tab " + (ViewModel.BrowseTab == tab ? "active" : ""));
                    // The lambda captures this pass's tab, so each button sets its own id; the
                    // EventCallback then re-renders the component.
                    builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.BrowseTab = tab));
                    builder.AddContent(30, L10n[key]);
                    builder.CloseElement();
                }
                builder.CloseElement();

                // Grid
                IEnumerable<VideoToAiVideoPopupViewModel> items = ViewModel.BrowseTab switch
                {
                    "editor" => ViewModel.EditorVideos,
                    "favorites" => ViewModel.FavoriteVideos,
                    "defaults" => ViewModel.DefaultVideos,
                    _ => ViewModel.MyVideos,
                };
                // The switch above falls back to MyVideos both for "my" and for any unknown tab
                // value, so the grid always has a list to show.
                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "modal-body");
                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "selectable-grid");
                foreach (var item in items)
                    BuildCard(builder, item);
                builder.CloseElement();
                builder.CloseElement();

                // Footer
                var none = ViewModel.SelectedBrowseCount == 0 ? "opacity:0.5;pointer-events:none" : "";
                // With no selection, the none style greys out the delete and add buttons and
                // blocks their pointer events; OnDeleteSelected also checks the count.
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "modal-footer");
                // Delete appears only on the own-effects tab, pushed to the left by
                // margin-right:auto.
                if (ViewModel.BrowseTab == "my")
                {
                    builder.OpenElement(37, "button");
                    builder.AddAttribute(38, "class", "btn-update-now");
                    builder.AddAttribute(39, "style", "margin-right:auto; background:#dc3545; " + none);
                    builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDeleteSelected));
                    builder.AddContent(41, $"{L10n["Delete"]} ({ViewModel.SelectedBrowseCount})");
                    builder.CloseElement();
                }
                builder.OpenElement(42, "button");
                builder.AddAttribute(43, "class", "btn-update-later");
                builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.CloseBrowseModal));
                builder.AddContent(45, L10n["Cancel"]);
                builder.CloseElement();
                builder.OpenElement(46, "button");
                builder.AddAttribute(47, "class", "btn-update-now");
                builder.AddAttribute(48, "style", none);
                // Adding is left to the view model's AddSelectedVideos; the count in the label is
                // read from SelectedBrowseCount at render time.
                builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.AddSelectedVideos));
                builder.AddContent(50, $"{L10n["AddSelected"]} ({ViewModel.SelectedBrowseCount})");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            // Rendered outside the ShowBrowseModal block, so it shows whenever _promptText is set;
            // like the modal, a backdrop click closes it and the inner panel stops propagation.
            if (_promptText != null)
            {
                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePrompt));
                builder.AddAttribute(53, "style", "position:fixed;inset:0;background:rgba(0,0,0,0.5);z-index:1100;display:flex;align-items:center;justify-content:center;padding:24px;");
                builder.OpenElement(54, "div");
                builder.AddEventStopPropagationAttribute(55, "onclick", true);
                builder.AddAttribute(56, "style", "background:#fff;border-radius:14px;max-width:560px;width:100%;max-height:70vh;overflow:auto;padding:24px;position:relative;box-shadow:0 12px 40px rgba(0,0,0,0.25);");
                builder.OpenElement(57, "button");
                builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePrompt));
                builder.AddAttribute(59, "title", L10n["Close"]);
                builder.AddAttribute(60, "style", "position:absolute;top:12px;right:12px;width:30px;height:30px;border:none;border-radius:8px;background:#f0f0f4;cursor:pointer;display:flex;align-items:center;justify-content:center;");
                builder.AddMarkupContent(61, CloseIcon);
                builder.CloseElement();
                builder.OpenElement(62, "h3");
                builder.AddAttribute(63, "style", "margin:0 0 12px;font-size:16px;font-weight:700;padding-right:36px;");
                builder.AddContent(64, L10n["Prompt"]);
                builder.CloseElement();
                builder.OpenElement(65, "p");
                builder.AddAttribute(66, "style", "margin:0;white-space:pre-wrap;line-height:1.55;color:#333;font-size:14px;");
                // AddContent renders the prompt as text, and white-space:pre-wrap keeps its line
                // breaks.
                builder.AddContent(67, _promptText);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Builds one grid card; its look depends on whether the item is already in the event and
        /// whether it has a local media file.
        /// </summary>
        private void BuildCard(RenderTreeBuilder builder, VideoToAiVideoPopupViewModel item)
        {
            var added = ViewModel.IsVideoAlreadyAdded(item);
            // A MediaLocalId of 0 or below counts as no local file and shows the placeholder
            // instead of an image.
            var hasFile = item.MediaLocalId > 0;
            var isVideo = hasFile && item.MediaType == MediaType.Video;
            // Example: MediaLocalId 7 with MediaType.Video gives the video cover as thumbnail and
            // a stream URL for hover playback; MediaLocalId 7 with an image type gives the image
            // source and an empty videoSrc; MediaLocalId 0 gives empty strings for both.
            var thumbSrc = !hasFile ? "" : isVideo ? MediaHelper.GetVideoCoverSrc(item.MediaLocalId) : MediaHelper.GetMediaSrc(item.MediaLocalId, FileType.Image);
            var videoSrc = isVideo ? MediaHelper.GetVideoStreamUrl(item.MediaLocalId) : "";
            // Items already added dim their contents to 0.55 opacity, not the card as a whole.
            var dim = added ? "opacity:0.55;" : "";
            var prompt = item.VideoToAiVideo?.Prompt;

            builder.OpenElement(100, "div");
            // The selected and is-added classes are set independently; OnBrowseItemClick keeps
            // added items from being selected.
            builder.AddAttribute(101, "class", "selectable-grid-card " + (ViewModel.IsBrowseSelected(item) ? "selected " : "") + (added ? "is-added" : ""));
            // An added card keeps full opacity itself while its badge, cover and info row are
            // dimmed one by one.
            builder.AddAttribute(102, "style", added ? "opacity:1;" : "");
            builder.AddAttribute(103, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnBrowseItemClick(item)));
            // Keying by LocalId lets Blazor match cards across re-renders and tab switches instead
            // of reusing elements by position.
            builder.SetKey(item.LocalId);
            // The label is HTML-encoded because AddMarkupContent inserts raw markup; items not yet
            // added get a check-mark element instead.
            if (added)
                builder.AddMarkupContent(104, $"<span class=\"added-badge\" style=\"opacity:0.55;\">{System.Net.WebUtility.HtmlEncode(L10n["Added"])}</span>");
            else
                builder.AddMarkupContent(105, "<div class=\"existing-check\"><svg width=\"12\" height=\"12\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"#fff\" stroke-width=\"3\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><polyline points=\"20 6 9 17 4 12\"></polyline></svg></div>");

            builder.OpenElement(106, "div");
            builder.AddAttribute(107, "class", "selectable-grid-cover " + (isVideo ? "gallery-card-video" : ""));
            // Holds the stream URL, empty for images and for items without a file.
            builder.AddAttribute(108, "data-video", videoSrc);
            builder.AddAttribute(109, "style", "position:relative;" + (added ? "pointer-events:auto;" : ""));
            if (!hasFile)
            {
                builder.OpenElement(110, "div");
                builder.AddAttribute(111, "style", "width:100%;height:100%;display:flex;flex-direction:column;align-items:center;justify-content:center;gap:8px;color:var(--neutral-400);background:var(--neutral-50);border-radius:inherit;" + dim);
                builder.AddMarkupContent(112, "<svg width=\"32\" height=\"32\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><rect x=\"2\" y=\"2\" width=\"20\" height=\"20\" rx=\"2.18\" ry=\"2.18\"></rect><line x1=\"7\" y1=\"2\" x2=\"7\" y2=\"22\"></line><line x1=\"17\" y1=\"2\" x2=\"17\" y2=\"22\"></line><line x1=\"2\" y1=\"12\" x2=\"22\" y2=\"12\"></line><line x1=\"2\" y1=\"7\" x2=\"7\" y2=\"7\"></line><line x1=\"2\" y1=\"17\" x2=\"7\" y2=\"17\"></line><line x1=\"17\" y1=\"17\" x2=\"22\" y2=\"17\"></line><line x1=\"17\" y1=\"7\" x2=\"22\" y2=\"7\"></line></svg>");
                builder.OpenElement(113, "span");
                builder.AddAttribute(114, "style", "font-size:11px;font-weight:500;");
                builder.AddContent(115, L10n["NoCoverSet"]);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(116, "img");
                builder.AddAttribute(117, "src", thumbSrc);
                builder.AddAttribute(118, "alt", item.Title);
                builder.AddAttribute(119, "style", "width:100%;height:100%;object-fit:cover;border-radius:inherit;display:block;" + dim);
                builder.CloseElement();
                // Only video items get the play icon over their cover.
                if (isVideo)
                    builder.AddMarkupContent(120, "<div class=\"video-play-icon\"><svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"white\" stroke=\"none\"><polygon points=\"6 4 20 12 6 20 6 4\"></polygon></svg></div>");
            }

            builder.OpenElement(121, "button");
            builder.AddAttribute(122, "class", "gallery-card-fav " + (item.Favorite ? "active" : ""));
            builder.AddAttribute(123, "title", L10n["Favorite"]);
            builder.AddAttribute(124, "style", "pointer-events:auto;");
            // Stopping propagation keeps a favourite toggle from also selecting or deselecting the
            // card.
            builder.AddAttribute(125, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.ToggleFavorite(item)));
            builder.AddEventStopPropagationAttribute(126, "onclick", true);
            builder.AddMarkupContent(127, $"<svg viewBox=\"0 0 24 24\" fill=\"{(item.Favorite ? "currentColor" : "none")}\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" style=\"width:14px;height:14px;\"><path d=\"M20.84 4.61a5.5 5.5 0 00-7.78 0L12 5.67l-1.06-1.06a5.5 5.5 0 00-7.78 7.78l1.06 1.06L12 21.23l7.78-7.78 1.06-1.06a5.5 5.5 0 000-7.78z\"></path></svg>");
            builder.CloseElement();

            // The prompt button appears only when the prompt is not blank; the local copy captured
            // by the lambda is what ShowPrompt receives.
            if (!string.IsNullOrWhiteSpace(prompt))
            {
                builder.OpenElement(128, "button");
                builder.AddAttribute(129, "title", L10n["ViewPrompt"]);
                builder.AddAttribute(130, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowPrompt(prompt)));
                builder.AddEventStopPropagationAttribute(131, "onclick", true);
                builder.AddAttribute(132, "style", "position:absolute;left:8px;bottom:8px;z-index:3;width:28px;height:28px;border-radius:8px;border:none;background:rgba(20,18,40,0.78);color:#fff;display:flex;align-items:center;justify-content:center;cursor:pointer;pointer-events:auto;");
                builder.AddMarkupContent(133, "<svg viewBox=\"0 0 24 24\" style=\"width:14px;height:14px;\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><line x1=\"4\" y1=\"6\" x2=\"20\" y2=\"6\"></line><line x1=\"4\" y1=\"12\" x2=\"20\" y2=\"12\"></line><line x1=\"4\" y1=\"18\" x2=\"14\" y2=\"18\"></line></svg>");
                builder.CloseElement();
            }
            builder.CloseElement();

            // The title attribute repeats the name so the full name is available as a tooltip.
            builder.OpenElement(134, "div");
            builder.AddAttribute(135, "class", "selectable-grid-info");
            builder.AddAttribute(136, "style", dim);
            builder.OpenElement(137, "div");
            builder.AddAttribute(138, "class", "selectable-grid-name");
            builder.AddAttribute(139, "title", item.Title);
            builder.AddContent(140, item.Title);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Setting _promptText opens the overlay on the re-render and clearing it to null closes
        /// it; neither touches the modal's own state.
        /// </summary>
        private void ShowPrompt(string prompt) { _promptText = prompt; StateHasChanged(); }
        private void ClosePrompt() { _promptText = null; StateHasChanged(); }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Example: a render with the modal open binds hover videos; the render that closes it
            // finds showing false and _wasShowing true and destroys them once; later closed
            // renders do nothing.
            var showing = ViewModel.ShowBrowseModal;
            if (showing)
            {
                // Runs after every render while open, because a tab switch replaces the cards; JS
                // errors are ignored so a failed hover binding can't break the dialog.
                try { await JS.InvokeVoidAsync("AiAssetsUtils.bindBrowseHoverVideos", "#videoToAiVideoBrowseModal"); }
                catch { }
            }
            else if (_wasShowing)
            {
                try { await JS.InvokeVoidAsync("AiAssetsUtils.destroyBrowseVideos"); }
                catch { }
            }
            // Updated after every render, even when a JavaScript call failed, since those failures
            // are caught.
            _wasShowing = showing;
        }

        private void OnBrowseItemClick(VideoToAiVideoPopupViewModel item)
        {
            // A video already in the event cannot be selected again.
            if (ViewModel.IsVideoAlreadyAdded(item)) return;
            ViewModel.ToggleBrowseSelection(item);
        }

        private async Task OnDeleteSelected()
        {
            // Guards against an empty selection even though the delete button is disabled by style
            // when nothing is selected.
            if (ViewModel.SelectedBrowseCount == 0) return;
            // Captured before the dialog so the confirmation message shows the number that was
            // selected.
            var count = ViewModel.SelectedBrowseCount;
            // The deletion runs only from the dialog's confirm button; Cancel is given no
            // callback.
            await UserDialogs.ShowDialogMessageAsync(
                UserDialogNotifierType.Warning,
                L10n.F("DeleteEffectsConfirmation", count),
                L10n["DeleteEffectsTitle"],
                L10n["Delete"], async () => { await ViewModel.DeleteSelectedFromLibraryAsync(); },
                L10n["Cancel"], null);
            // Re-render after the dialog so the list and counts reflect any deletion.
            StateHasChanged();
        }
    }
}
