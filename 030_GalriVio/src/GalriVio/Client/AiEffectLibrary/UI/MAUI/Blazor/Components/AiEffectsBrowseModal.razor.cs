/*
 * Renders the modal for browsing AI effects by building its Blazor render tree by hand. Each
 * render helper uses its own block of sequence numbers (100s header, 200s tabs, 300s body, 400s
 * card, 500s footer, 600s prompt). Card lists, the active tab, selection, favorites and picker
 * mode all live on the shared AiEffectsViewModel. The component keeps only the prompt overlay text
 * and the state of the JavaScript masonry grid. After each render, OnAfterRenderAsync calls
 * MasonryGallery init, rebuild or destroy, choosing by whether the modal is open and whether the
 * visible card set changed. Tab switches and deletions clear the init flag to force a fresh init.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.AiEffectLibrary.Models.ViewModels;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Styles.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using GalriVio.Client.AiEffectLibrary.UI.MAUI.Helpers;
using FoundationMediaHelperService = GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Services.BlazorMediaHelperService;

namespace GalriVio.Client.AiEffectLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// Implements IDisposable so that a masonry grid still attached when the component is torn down
/// gets a destroy call.
/// </summary>
public class AiEffectsBrowseModal : ComponentBase, IDisposable
{
    /// <summary>
    /// Every registered lookup is injected; they are read only when building the delete
    /// confirmation, to warn about templates that use the selected effects.
    /// </summary>
    [Inject] IEnumerable<ITemplateLayerLookup> TemplateLayers { get; set; }
    /// <summary>
    /// The component reads and mutates this view model directly, and it is assumed non-null from
    /// the first render.
    /// </summary>
    [Parameter] public ViewModels.AiEffectsViewModel ViewModel { get; set; } = null!;
    [Inject] private BlazorUserDialogService UserDialogs { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private SettingsL10n L10n { get; set; } = null!;
    /// <summary>
    /// RenderBrowseCard casts this to the foundation BlazorMediaHelperService, so the registered
    /// instance must be of that type or the cast throws.
    /// </summary>
    [Inject] private BlazorMediaHelperService MediaHelper { get; set; } = null!;

    /// <summary>
    /// True once MasonryGallery.init has run on the current grid element; false makes the next
    /// after-render call init instead of rebuild.
    /// </summary>
    bool _masonryInitialized;
    /// <summary>
    /// Non-null means the prompt overlay is shown, and it holds the text displayed there; null
    /// hides it.
    /// </summary>
    string? _promptText;

    /// <summary>
    /// Written as raw markup at the top of the open modal, so these rules are on the page only
    /// while the modal renders.
    /// </summary>
    const string BrowseModalStyles = """
        <style>
                /* Android WebView fix: .modal-body flex-column child'ı; min-height:0 + definite
                   overflow olmadan Chromium dokunmatik dikey scroll'u başlatmıyordu (iOS WKWebView
                   çalışıyordu). Tek scroller = .modal-body (içindeki .browse-masonry kendi scroller'ı
                   değil, içeriği kadar büyür → AiEffectsMasonryStyles). Sadece bu modala scope'lu. */
                .browse-modal-body {
                    min-height: 0;
                    overflow-y: auto;
                    -webkit-overflow-scrolling: touch;
                    overscroll-behavior: contain;
                }
                /* Tab strip'i .settings-tabs gibi yatay-tek-eksen scroller yap: overflow-y:hidden olmadan
                   Chromium iki eksenli scroller'a çevirip çapraz sürüklemeye izin veriyordu (tab'lar
                   "yok olana kadar" kayıyordu). flex-shrink:0 → tab'lar daralmak yerine taşıp scroll olur. */
                .browse-tabs .browse-tab { flex-shrink: 0; }
                /* Modal flex-column; kısa pencerede (küçük Windows penceresi) dikey baskı altında
                   flexbox bu strip'i de küçültüyordu. overflow-y:hidden olduğu için içerik (tab'lar)
                   kırpılıp tamamen kayboluyor, sadece border-bottom çizgisi kalıyordu. flex-shrink:0
                   → strip kendi yüksekliğini korur, tek scroller .browse-modal-body olarak kalır. */
                .browse-tabs { flex-shrink: 0; }
            </style>
        """;

    const string CloseIconMarkup = "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>";
    /// <summary>
    /// Added after the "done/total" count of a tab while some of its effects are still pending
    /// import.
    /// </summary>
    const string PendingDotsMarkup = "<span class=\"pending-dots\"><span>.</span><span>.</span><span>.</span></span>";
    /// <summary>
    /// Styles the plain total badge used when a tab has nothing pending.
    /// </summary>
    const string CountBadgeStyle = "font-size:11px;margin-left:6px;font-weight:600;opacity:0.55;";

    /// <summary>
    /// The browse modal and the prompt overlay are rendered independently, so the overlay can still
    /// show after the browse modal is closed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (ViewModel.ShowBrowseModal)
        {
            builder.OpenComponent<AiEffectsMasonryStyles>(0);
            builder.CloseComponent();
            builder.AddMarkupContent(1, BrowseModalStyles);
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "modal-overlay open");
            // A click on the dimmed overlay closes the modal.
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModal));
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "modal");
            builder.AddAttribute(7, "style", "max-width:720px");
            // Stops inner clicks from bubbling to the overlay, which would otherwise close the
            // modal on every click inside it.
            builder.AddEventStopPropagationAttribute(8, "onclick", true);
            // Called in this order so they stack as header, tab strip, scrolling body and footer
            // inside the modal column.
            RenderHeader(builder);
            RenderTabs(builder);
            RenderBody(builder);
            RenderFooter(builder);
            builder.CloseElement();
            builder.CloseElement();
        }
        // Rendered as a sibling of the modal rather than inside it; its fixed position and z-index
        // 1100 place it over the modal.
        if (_promptText != null)
        {
            RenderPromptDialog(builder);
        }
    }

    void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "modal-header");
        builder.OpenElement(102, "div");
        builder.AddAttribute(103, "class", "modal-header-left");
        builder.OpenElement(104, "div");
        builder.AddAttribute(105, "class", "modal-title");
        builder.AddContent(106, L10n["BrowseLibrary"]);
        builder.CloseElement();
        builder.OpenElement(107, "div");
        builder.AddAttribute(108, "class", "modal-subtitle");
        builder.AddContent(109, L10n["BrowseLibraryDesc"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(110, "button");
        builder.AddAttribute(111, "class", "modal-close");
        builder.AddAttribute(112, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModal));
        builder.AddMarkupContent(113, CloseIconMarkup);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Always renders four tabs. Favorites passes a pending count of 0, so it only ever shows a
    /// plain total.
    /// </summary>
    void RenderTabs(RenderTreeBuilder builder)
    {
        builder.OpenElement(200, "div");
        builder.AddAttribute(201, "class", "browse-tabs");
        // Inline styles make the strip scroll sideways only, with no visible scrollbar.
        builder.AddAttribute(202, "style", "overflow-x:auto;overflow-y:hidden;flex-wrap:nowrap;-webkit-overflow-scrolling:touch;scrollbar-width:none;");
        RenderTab(builder, "editor", "EditorEffects", ViewModel.PendingEditorCount, ViewModel.EditorTotalCount);
        RenderTab(builder, "my", "MyEffects", ViewModel.PendingMyCount, ViewModel.MyTotalCount);
        RenderTab(builder, "favorites", "MyFavorites", 0, ViewModel.FavoriteEffects.Count);
        RenderTab(builder, "defaults", "DefaultEffects", ViewModel.PendingDefaultCount, ViewModel.DefaultTotalCount);
        builder.CloseElement();
    }

    /// <summary>
    /// Marks the button active when the tab key equals ViewModel.BrowseTab. The badge has three
    /// cases: pending above 0 shows completed/total plus dots (total 10, pending 3 gives
    /// "7/10..."), otherwise a positive total shows the bare number, and a zero total shows no
    /// badge.
    /// </summary>
    void RenderTab(RenderTreeBuilder builder, string tab, string labelKey, int pendingCount, int totalCount)
    {
        builder.OpenElement(210, "button");
        builder.AddAttribute(211, "class", "browse-tab " + (ViewModel.BrowseTab == tab ? "active" : ""));
        // The lambda captures this call's tab key, so each button switches to its own tab.
        builder.AddAttribute(212, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SwitchTab(tab)));
        builder.AddContent(213, L10n[labelKey]);
        if (pendingCount > 0)
        {
            builder.OpenElement(214, "span");
            builder.AddAttribute(215, "class", "pending-importing");
            builder.AddAttribute(216, "style", "font-size:11px;margin-left:6px;");
            builder.AddAttribute(217, "title", L10n["Importing"]);
            builder.AddContent(218, totalCount - pendingCount);
            builder.AddContent(219, "/");
            builder.AddContent(220, totalCount);
            builder.AddMarkupContent(221, PendingDotsMarkup);
            builder.CloseElement();
        }
        else if (totalCount > 0)
        {
            builder.OpenElement(222, "span");
            builder.AddAttribute(223, "style", CountBadgeStyle);
            builder.AddContent(224, totalCount);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Selects the list for the active tab and falls back to editor effects for an unknown key.
    /// DistinctBy keeps the first item per LocalId, which keeps the card keys set in
    /// RenderBrowseCard unique, since Blazor rejects duplicate sibling keys.
    /// </summary>
    List<AiEffectPopupViewModel> BrowseItems()
    {
        var items = ViewModel.BrowseTab switch
        {
            "editor" => ViewModel.EditorEffects,
            "my" => ViewModel.MyEffects,
            "favorites" => ViewModel.FavoriteEffects,
            "defaults" => ViewModel.DefaultEffects,
            _ => ViewModel.EditorEffects
        };
        return items.DistinctBy(x => x.LocalId).ToList();
    }

    /// <summary>
    /// Shows one of three states: an empty-library message, a loading spinner, or the masonry
    /// cards.
    /// </summary>
    void RenderBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(300, "div");
        builder.AddAttribute(301, "class", "modal-body browse-modal-body");
        var list = BrowseItems();
        builder.OpenElement(302, "div");
        builder.AddAttribute(303, "class", "browse-masonry masonry-loading");
        // This id is what MasonrySelector targets in the JavaScript calls.
        builder.AddAttribute(304, "id", "browseMasonry");
        // Keying the grid by tab makes Blazor replace the element on a tab switch instead of
        // reusing it; SwitchTab clears _masonryInitialized so init runs on the new element.
        builder.SetKey(ViewModel.BrowseTab);
        // The "no effects" message needs all three: no items, the tab reported as loaded, and a
        // total count of zero.
        if (list.Count == 0 && ViewModel.CurrentBrowseTabLoaded && ViewModel.CurrentBrowseTabTotalCount == 0)
        {
            builder.OpenElement(305, "div");
            builder.AddAttribute(306, "style", "display:flex;flex-direction:column;align-items:center;justify-content:center;gap:12px;padding:56px 24px;color:var(--neutral-400);width:100%;text-align:center;");
            builder.AddMarkupContent(307, "<svg width=\"40\" height=\"40\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" style=\"opacity:0.5;\"><rect x=\"3\" y=\"3\" width=\"18\" height=\"18\" rx=\"2\" ry=\"2\"></rect><circle cx=\"8.5\" cy=\"8.5\" r=\"1.5\"></circle><polyline points=\"21 15 16 10 5 21\"></polyline></svg>");
            builder.OpenElement(308, "span");
            builder.AddAttribute(309, "style", "font-size:13px;font-weight:500;");
            builder.AddContent(310, L10n["BrowseNoEffects"]);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (list.Count == 0)
        {
            builder.OpenElement(311, "div");
            builder.AddAttribute(312, "style", "display:flex;flex-direction:column;align-items:center;justify-content:center;gap:14px;padding:56px 0;color:var(--neutral-400);width:100%;");
            builder.AddMarkupContent(313, "<div style=\"width:34px;height:34px;border:3px solid var(--neutral-200);border-top-color:var(--coral-500);border-radius:50%;animation:spin 0.7s linear infinite;will-change:transform;\"></div>");
            builder.OpenElement(314, "span");
            builder.AddAttribute(315, "style", "font-size:13px;font-weight:500;");
            builder.AddContent(316, L10n["Loading"]);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            foreach (var item in list)
            {
                RenderBrowseCard(builder, item);
            }
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds one card: cover image or placeholder, favorite toggle, optional prompt and edit
    /// buttons, then the title.
    /// </summary>
    void RenderBrowseCard(RenderTreeBuilder builder, AiEffectPopupViewModel item)
    {
        // Already-added marking is skipped in picker mode, where a click picks the effect instead
        // of adding it.
        var isAdded = !ViewModel.IsPickerMode && ViewModel.IsEffectAlreadyAdded(item);
        var src = ((FoundationMediaHelperService)MediaHelper).GetMediaSrc(item.MediaLocalId, MediaType.Image);
        builder.OpenElement(400, "div");
        // Class flags come from the view model, so selection and added state update on the next
        // render.
        builder.AddAttribute(401, "class", "masonry-item selectable-grid-card " + (ViewModel.IsBrowseSelected(item) ? "selected" : "") + " " + (isAdded ? "is-added" : ""));
        // Invariant culture writes a ratio like 1.5 with a dot whatever the UI culture is.
        builder.AddAttribute(402, "data-aspect-ratio", item.AspectRatio.ToString(CultureInfo.InvariantCulture));
        builder.AddAttribute(403, "data-height-offset", "48");
        builder.AddAttribute(404, "data-padding-inline", "20");
        builder.AddAttribute(405, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnBrowseItemClick(item)));
        // Keyed by LocalId so Blazor matches each card to the same effect across re-renders.
        builder.SetKey(item.LocalId);
        // Added cards get a badge; every other card gets the check overlay.
        if (isAdded)
        {
            builder.AddMarkupContent(406, "<span class=\"added-badge\">Added</span>");
        }
        else
        {
            builder.AddMarkupContent(407, "<div class=\"existing-check\"><svg width=\"12\" height=\"12\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"#fff\" stroke-width=\"3\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><polyline points=\"20 6 9 17 4 12\"></polyline></svg></div>");
        }

        builder.OpenElement(408, "div");
        builder.AddAttribute(409, "class", "selectable-grid-cover");
        builder.AddAttribute(410, "style", "position:relative;");
        // A null or empty source falls back to the placeholder icon.
        if (!string.IsNullOrEmpty(src))
        {
            builder.OpenElement(411, "img");
            builder.AddAttribute(412, "src", src);
            builder.AddAttribute(413, "alt", item.Title);
            builder.AddAttribute(414, "loading", "lazy");
            builder.AddAttribute(415, "decoding", "async");
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(416, "<div class=\"effect-placeholder\"><svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\" stroke-linecap=\"round\"><rect x=\"3\" y=\"3\" width=\"18\" height=\"18\" rx=\"2\" ry=\"2\"></rect><circle cx=\"8.5\" cy=\"8.5\" r=\"1.5\"></circle><polyline points=\"21 15 16 10 5 21\"></polyline></svg></div>");
        }

        // The favorite toggle calls the view model directly; its stop-propagation keeps the click
        // from also selecting the card.
        builder.OpenElement(417, "button");
        builder.AddAttribute(418, "class", "gallery-card-fav " + (item.Favorite ? "active" : ""));
        builder.AddAttribute(419, "title", L10n["Favorite"]);
        builder.AddAttribute(420, "style", "pointer-events:auto;");
        builder.AddAttribute(421, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.ToggleFavorite(item)));
        builder.AddEventStopPropagationAttribute(422, "onclick", true);
        builder.OpenElement(423, "svg");
        builder.AddAttribute(424, "viewBox", "0 0 24 24");
        builder.AddAttribute(425, "fill", item.Favorite ? "currentColor" : "none");
        builder.AddAttribute(426, "stroke", "currentColor");
        builder.AddAttribute(427, "stroke-width", "2");
        builder.AddAttribute(428, "stroke-linecap", "round");
        builder.AddAttribute(429, "stroke-linejoin", "round");
        builder.AddAttribute(430, "style", "width:14px;height:14px;");
        builder.AddMarkupContent(431, "<path d=\"M20.84 4.61a5.5 5.5 0 00-7.78 0L12 5.67l-1.06-1.06a5.5 5.5 0 00-7.78 7.78l1.06 1.06L12 21.23l7.78-7.78 1.06-1.06a5.5 5.5 0 000-7.78z\"></path>");
        builder.CloseElement();
        builder.CloseElement();

        // Appears only when the prompt has non-whitespace text, and opens the overlay through
        // ShowPrompt.
        if (!string.IsNullOrWhiteSpace(item.Prompt))
        {
            builder.OpenElement(432, "button");
            builder.AddAttribute(433, "title", L10n["ViewPrompt"]);
            builder.AddAttribute(434, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowPrompt(item.Prompt)));
            builder.AddEventStopPropagationAttribute(435, "onclick", true);
            builder.AddAttribute(436, "style", "position:absolute;left:8px;bottom:8px;z-index:3;width:28px;height:28px;border-radius:8px;border:none;background:rgba(20,18,40,0.78);color:#fff;display:flex;align-items:center;justify-content:center;cursor:pointer;pointer-events:auto;");
            builder.AddMarkupContent(437, "<svg viewBox=\"0 0 24 24\" style=\"width:14px;height:14px;\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><line x1=\"4\" y1=\"6\" x2=\"20\" y2=\"6\"></line><line x1=\"4\" y1=\"12\" x2=\"20\" y2=\"12\"></line><line x1=\"4\" y1=\"18\" x2=\"14\" y2=\"18\"></line></svg>");
            builder.CloseElement();
        }

        // Editing is offered only on the "my" tab.
        if (ViewModel.BrowseTab == "my")
        {
            builder.OpenElement(438, "button");
            builder.AddAttribute(439, "class", "gallery-action-btn edit");
            builder.AddAttribute(440, "data-tooltip", L10n["Edit"]);
            builder.AddAttribute(441, "title", L10n["Edit"]);
            builder.AddAttribute(442, "style", "position:absolute;top:8px;left:8px;z-index:3;pointer-events:auto;display:flex;align-items:center;justify-content:center;");
            builder.AddAttribute(443, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditEffect(item)));
            builder.AddEventStopPropagationAttribute(444, "onclick", true);
            builder.AddMarkupContent(445, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" style=\"width:14px;height:14px;\"><path d=\"M12 20h9\"></path><path d=\"M16.5 3.5a2.121 2.121 0 0 1 3 3L7 19l-4 1 1-4 12.5-12.5z\"></path></svg>");
            builder.CloseElement();
        }
        // Closes the cover element that hosts the absolutely positioned buttons.
        builder.CloseElement();

        builder.OpenElement(446, "div");
        builder.AddAttribute(447, "class", "selectable-grid-info");
        builder.OpenElement(448, "div");
        builder.AddAttribute(449, "class", "selectable-grid-name");
        builder.AddAttribute(450, "title", item.Title);
        builder.AddContent(451, item.Title);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// When nothing is selected, the action buttons are dimmed and ignore pointer events. In picker
    /// mode only Cancel is shown, since clicking a card picks it directly.
    /// </summary>
    void RenderFooter(RenderTreeBuilder builder)
    {
        var disabledStyle = ViewModel.SelectedBrowseCount == 0 ? "opacity:0.5;pointer-events:none" : "";
        builder.OpenElement(500, "div");
        builder.AddAttribute(501, "class", "modal-footer");
        // Delete appears only outside picker mode on the "my" tab, pushed to the left by its auto
        // margin.
        if (!ViewModel.IsPickerMode && ViewModel.BrowseTab == "my")
        {
            builder.OpenElement(502, "button");
            builder.AddAttribute(503, "class", "btn-update-now");
            builder.AddAttribute(504, "style", "margin-right:auto; background:#dc3545; " + disabledStyle);
            builder.AddAttribute(505, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDeleteSelected));
            builder.AddContent(506, L10n["Delete"]);
            builder.AddContent(507, " (");
            builder.AddContent(508, ViewModel.SelectedBrowseCount);
            builder.AddContent(509, ")");
            builder.CloseElement();
        }
        builder.OpenElement(510, "button");
        builder.AddAttribute(511, "class", "btn-update-later");
        builder.AddAttribute(512, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModal));
        builder.AddContent(513, L10n["Cancel"]);
        builder.CloseElement();
        if (!ViewModel.IsPickerMode)
        {
            builder.OpenElement(514, "button");
            builder.AddAttribute(515, "class", "btn-update-now");
            builder.AddAttribute(516, "style", disabledStyle);
            // Bound straight to the view model; this component adds no guard of its own for this
            // action.
            builder.AddAttribute(517, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.AddSelectedEffects));
            builder.AddContent(518, L10n["AddSelected"]);
            builder.AddContent(519, " (");
            builder.AddContent(520, ViewModel.SelectedBrowseCount);
            builder.AddContent(521, ")");
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Clicking the backdrop or the close button clears _promptText. The inner panel stops
    /// propagation so clicks on the text keep it open.
    /// </summary>
    void RenderPromptDialog(RenderTreeBuilder builder)
    {
        builder.OpenElement(600, "div");
        builder.AddAttribute(601, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePrompt));
        builder.AddAttribute(602, "style", "position:fixed;inset:0;background:rgba(0,0,0,0.5);z-index:1100;display:flex;align-items:center;justify-content:center;padding:24px;");
        builder.OpenElement(603, "div");
        builder.AddEventStopPropagationAttribute(604, "onclick", true);
        builder.AddAttribute(605, "style", "background:#fff;border-radius:14px;max-width:560px;width:100%;max-height:70vh;overflow:auto;padding:24px;position:relative;box-shadow:0 12px 40px rgba(0,0,0,0.25);");
        builder.OpenElement(606, "button");
        builder.AddAttribute(607, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePrompt));
        builder.AddAttribute(608, "title", L10n["Close"]);
        builder.AddAttribute(609, "style", "position:absolute;top:12px;right:12px;width:30px;height:30px;border:none;border-radius:8px;background:#f0f0f4;cursor:pointer;display:flex;align-items:center;justify-content:center;");
        builder.AddMarkupContent(610, "<svg viewBox=\"0 0 24 24\" width=\"16\" height=\"16\" fill=\"none\" stroke=\"#333\" stroke-width=\"2\" stroke-linecap=\"round\"><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>");
        builder.CloseElement();
        builder.OpenElement(611, "h3");
        builder.AddAttribute(612, "style", "margin:0 0 12px;font-size:16px;font-weight:700;padding-right:36px;");
        builder.AddContent(613, L10n["Prompt"]);
        builder.CloseElement();
        builder.OpenElement(614, "p");
        // pre-wrap keeps the prompt's own line breaks and spacing.
        builder.AddAttribute(615, "style", "margin:0;white-space:pre-wrap;line-height:1.55;color:#333;font-size:14px;");
        builder.AddContent(616, _promptText);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Stores the text so the next render adds the overlay.
    /// </summary>
    void ShowPrompt(string prompt)
    {
        _promptText = prompt;
        StateHasChanged();
    }

    /// <summary>
    /// Clearing to null removes the overlay on the next render.
    /// </summary>
    void ClosePrompt()
    {
        _promptText = null;
        StateHasChanged();
    }
    /// <summary>
    /// Matches the id given to the grid element in RenderBody.
    /// </summary>
    const string MasonrySelector = "#browseMasonry";

    /// <summary>
    /// Signature of the cards the grid was last built or rebuilt for; compared after each render to
    /// decide whether to rebuild.
    /// </summary>
    private string _lastMasonrySig = "";
    /// <summary>
    /// Records that the modal was open at the last after-render, so destroy runs once on the
    /// transition to closed.
    /// </summary>
    bool _wasOpen;

    /// <summary>
    /// Uses the same tab selection and de-duplication as BrowseItems, then joins
    /// LocalId_MediaLocalId pairs after the tab key. For tab "my" with items (5, 9) and (7, 2) this
    /// gives "my:5_9,7_2". A change in membership, order or media changes it; title or favorite
    /// changes do not.
    /// </summary>
    string CurrentBrowseSig()
    {
        var items = ViewModel.BrowseTab switch
        {
            "editor" => ViewModel.EditorEffects,
            "my" => ViewModel.MyEffects,
            "favorites" => ViewModel.FavoriteEffects,
            "defaults" => ViewModel.DefaultEffects,
            _ => ViewModel.EditorEffects
        };
        var list = items.DistinctBy(x => x.LocalId).ToList();
        return $"{ViewModel.BrowseTab}:{string.Join(",", list.Select(x => $"{x.LocalId}_{x.MediaLocalId}"))}";
    }

    /// <summary>
    /// Runs after the DOM is updated, so the grid element exists when JavaScript is called.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (ViewModel.ShowBrowseModal)
        {
            var sig = CurrentBrowseSig();
            // The first render of an open modal, or one after a reset, initializes the grid with
            // fixed layout options and records the signature it was built for.
            if (!_masonryInitialized)
            {
                await JS.InvokeVoidAsync("MasonryGallery.init", MasonrySelector, new
                {
                    itemSelector = ".masonry-item",
                    gridPaddingxHorizontal = 160, gridPaddingxVertical = 12,
                    padding = 4, minColumnWidth = 250,
                    paddingAttributes = false, noPadding = false, bottomPaddingAttributes = true
                });
                _masonryInitialized = true;
                _lastMasonrySig = sig;
            }
            else if (sig != _lastMasonrySig)
            {
                await JS.InvokeVoidAsync("MasonryGallery.rebuild", MasonrySelector);
                _lastMasonrySig = sig;
                
            }
            _wasOpen = true;
        }
        else if (_wasOpen)
        {
            if (_masonryInitialized)
            {
                // Errors from the destroy call are ignored so that the flags below are still
                // reset.
                try { await JS.InvokeVoidAsync("MasonryGallery.destroy", MasonrySelector); } catch { }
                _masonryInitialized = false;
            }
            _wasOpen = false;
        }
    }

    /// <summary>
    /// Clearing the flag makes the next after-render call init on the freshly keyed grid element
    /// rather than rebuild.
    /// </summary>
    private void SwitchTab(string tab)
    {
        ViewModel.BrowseTab = tab;
        _masonryInitialized = false;
    }

    /// <summary>
    /// Returns early when nothing is selected. Otherwise it asks for confirmation with a warning
    /// built from the selected cloud ids and the template lookups, then deletes only on confirm.
    /// </summary>
    async Task OnDeleteSelected()
    {
        if (ViewModel.SelectedBrowseCount == 0)
        {
            return;
        }
        // The count is captured before the dialog so the message shows the number selected at the
        // moment of the request.
        var count = ViewModel.SelectedBrowseCount;
        var message = AiEffectTemplateAssignments.AppendWarning(
            L10n.F("DeleteEffectsConfirmation", count), L10n, TemplateLayers,
            ViewModel.SelectedBrowseCloudIdsToDelete(), false);
        await UserDialogs.ShowDialogMessageAsync(
            UserDialogNotifierType.Warning,
            message,
            L10n["DeleteEffectsTitle"],
            L10n["Delete"], async () =>
            {
                // After the delete, the flag reset and StateHasChanged force a fresh grid init for
                // the shorter list.
                await ViewModel.DeleteSelectedFromLibraryAsync();
                _masonryInitialized = false;
                StateHasChanged();
            },
            L10n["Cancel"], null);
    }
    /// <summary>
    /// Picker mode picks the effect at once. Otherwise already-added effects ignore clicks, and any
    /// other card toggles its selection.
    /// </summary>
    void OnBrowseItemClick(AiEffectPopupViewModel item)
    {
        if (ViewModel.IsPickerMode)
        {
            ViewModel.PickEffect(item);
            return;
        }
        if (ViewModel.IsEffectAlreadyAdded(item))
        {
            return;
        }
        ViewModel.ToggleBrowseSelection(item);
    }

    /// <summary>
    /// The browse modal is closed before the clone modal opens, so only the clone modal is shown.
    /// </summary>
    void OnEditEffect(AiEffectPopupViewModel item)
    {
        ViewModel.CloseBrowseModal();
        ViewModel.OpenCloneModal(item);
    }

    /// <summary>
    /// Shared by the overlay click, the header close button and the Cancel button.
    /// </summary>
    void CloseModal()
    {
        ViewModel.CloseBrowseModal();
    }
    

    /// <summary>
    /// Dispose is synchronous, so the destroy call is started without being awaited. The catch
    /// covers only exceptions thrown while starting it.
    /// </summary>
    public void Dispose()
    {
        if (_masonryInitialized)
        {
            try { JS.InvokeVoidAsync("MasonryGallery.destroy", MasonrySelector); } catch { }
        }
    }
}
