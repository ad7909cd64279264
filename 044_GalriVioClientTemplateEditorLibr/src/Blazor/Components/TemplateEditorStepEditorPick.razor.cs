/*
 * Renders a picker of editor templates for the template type being created, with a name search
 * box, a layer-type dropdown and a masonry grid of cards, all built by hand in BuildRenderTree.
 * Cards come from the injected TemplateEditorViewModel and are narrowed by the search text and
 * layer filter. Clicking a card hands its id to the view model, and any filter change that hides
 * the current selection clears it. The component re-renders on view model property changes and
 * culture changes, and after each render it starts a JavaScript MasonryGallery layout once cards
 * exist, rebuilds it when the visible card ids change, and destroys it on dispose.
 */
using System.Globalization;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.Models.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Helpers;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// Implements IDisposable so the two event subscriptions made in OnInitialized and the JavaScript
/// layout can be released when the component leaves the tree.
/// </summary>
public class TemplateEditorStepEditorPick : ComponentBase, IDisposable
{
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private BlazorMediaHelperService MediaHelper { get; set; } = null!;
    [Inject] private SettingsL10n L10n { get; set; } = null!;
    [Inject] private TemplateEditorViewModel ViewModel { get; set; } = null!;

    /// <summary>
    /// Must match the literal id given to the masonry container in BuildRenderTree and the selector
    /// in PickStyles; all three have to change together.
    /// </summary>
    private const string MasonrySelector = "#teEditorPickMasonry";
    /// <summary>
    /// Set only after MasonryGallery.init returns true; it decides whether OnAfterRenderAsync
    /// initializes or rebuilds, and whether Dispose calls destroy.
    /// </summary>
    private bool _masonryInitialized;
    /// <summary>
    /// Signature of the filtered card ids at the last init or rebuild. It starts empty, and
    /// ComputeCardSig never returns an empty string, so the first comparison after init always
    /// reflects a real signature.
    /// </summary>
    private string _lastMasonrySig = "";
    /// <summary>
    /// Raw text from the search box; it is trimmed only when matching, so the input keeps whatever
    /// the user typed.
    /// </summary>
    private string _searchText = "";
    /// <summary>
    /// Empty means no layer filter; otherwise a layer type id, compared against lowercased
    /// LayerType enum names.
    /// </summary>
    private string _layerTypeFilter = "";
    private bool _showTypeMenu;

    /// <summary>
    /// Emitted as markup at the start of every render, so the dropdown and card styles travel with
    /// this component.
    /// </summary>
    private const string PickStyles =
        "<style>\r\n" +
        "    #teEditorPickMasonry .template-card { cursor: pointer; }\r\n" +
        "    .template-card-preview-wrap.gallery-card-video { padding: 0; }\r\n" +
        "    .template-card-preview-wrap.gallery-card-video > img { width: 100%; height: 100%; object-fit: cover; border-radius: var(--radius-md, 10px) var(--radius-md, 10px) 0 0; }\r\n" +
        "    .te-ep-filters { display: flex; gap: 10px; align-items: center; padding: 0 4px 12px; flex-shrink: 0; }\r\n" +
        "    .te-ep-search { position: relative; flex: 1 1 auto; }\r\n" +
        "    .te-ep-search svg { position: absolute; left: 10px; top: 50%; transform: translateY(-50%); color: var(--neutral-400, #9ca3af); pointer-events: none; }\r\n" +
        "    .te-ep-search input { width: 100%; box-sizing: border-box; padding: 9px 12px 9px 34px; border: 1px solid var(--neutral-300, #d1d5db); border-radius: 8px; font-size: 14px; outline: none; }\r\n" +
        "    .te-ep-search input:focus { border-color: #7c3aed; }\r\n" +
        "    /* Custom dropdown (native select WebView2'de tutarsız stillenir → app tasarımıyla eşleşen kendi menümüz). */\r\n" +
        "    .te-ep-dd { position: relative; flex: 0 0 auto; }\r\n" +
        "    .te-ep-dd-trigger { display: flex; align-items: center; gap: 8px; min-width: 172px; max-width: 240px; padding: 9px 12px; border: 1px solid var(--neutral-300, #d1d5db); border-radius: 8px; font-size: 14px; font-family: inherit; background: #fff; color: var(--neutral-800, #1f2937); cursor: pointer; outline: none; }\r\n" +
        "    .te-ep-dd-trigger:hover { border-color: var(--neutral-400, #9ca3af); }\r\n" +
        "    .te-ep-dd.open .te-ep-dd-trigger { border-color: #7c3aed; box-shadow: 0 0 0 3px rgba(124,58,237,0.12); }\r\n" +
        "    .te-ep-dd-label { flex: 1 1 auto; text-align: left; white-space: nowrap; overflow: hidden; text-overflow: ellipsis; }\r\n" +
        "    .te-ep-dd-chev { flex: 0 0 auto; color: var(--neutral-400, #9ca3af); transition: transform 150ms ease; }\r\n" +
        "    .te-ep-dd.open .te-ep-dd-chev { transform: rotate(180deg); }\r\n" +
        "    .te-ep-dd-menu { position: absolute; top: calc(100% + 6px); right: 0; min-width: 210px; max-height: 260px; overflow-y: auto; background: #fff; border: 1px solid var(--neutral-200, #e5e7eb); border-radius: 10px; box-shadow: 0 10px 30px rgba(0,0,0,0.14); padding: 6px; z-index: 60; }\r\n" +
        "    .te-ep-dd-item { display: flex; align-items: center; gap: 10px; width: 100%; box-sizing: border-box; padding: 8px 10px; border: none; background: none; border-radius: 8px; font-size: 14px; font-family: inherit; color: var(--neutral-800, #1f2937); text-align: left; cursor: pointer; white-space: nowrap; }\r\n" +
        "    .te-ep-dd-item:hover { background: var(--neutral-100, #f3f4f6); }\r\n" +
        "    .te-ep-dd-item.active { background: rgba(124,58,237,0.10); color: #6d28d9; font-weight: 600; }\r\n" +
        "    .te-ep-dd-dot { flex: 0 0 auto; width: 14px; height: 14px; border-radius: 4px; }\r\n" +
        "    .te-ep-dd-dot-all { background: linear-gradient(135deg,#cbd5e1,#94a3b8); }\r\n" +
        "    .te-ep-dd-backdrop { position: fixed; inset: 0; z-index: 55; background: transparent; }\r\n" +
        "</style>\r\n\r\n";

    private const string SearchIconSvg =
        "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><circle cx=\"11\" cy=\"11\" r=\"8\"></circle><line x1=\"21\" y1=\"21\" x2=\"16.65\" y2=\"16.65\"></line></svg>";

    private const string AllTypesDot = "<span class=\"te-ep-dd-dot te-ep-dd-dot-all\"></span>";

    private const string ChevronSvg =
        "<svg class=\"te-ep-dd-chev\" width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><polyline points=\"6 9 12 15 18 9\"></polyline></svg>";

    private const string EmptyIconMarkup =
        "<div class=\"templates-empty-icon\"><svg width=\"48\" height=\"48\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\" stroke-linecap=\"round\"><rect x=\"3\" y=\"3\" width=\"18\" height=\"18\" rx=\"2\"></rect><line x1=\"12\" y1=\"8\" x2=\"12\" y2=\"16\"></line><line x1=\"8\" y1=\"12\" x2=\"16\" y2=\"12\"></line></svg></div>";

    private const string VideoPlayIconMarkup =
        "<div class=\"video-play-icon\"><svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"white\" stroke=\"none\"><polygon points=\"6 4 20 12 6 20 6 4\"></polygon></svg></div>";

    private const string BrowseCheckMarkup =
        "<div class=\"browse-check\"><svg width=\"12\" height=\"12\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"#fff\" stroke-width=\"3\" stroke-linecap=\"round\"><polyline points=\"20 6 9 17 4 12\"></polyline></svg></div>";

    /// <summary>
    /// Builds a new list on every access. For GifVideo and other photo-like types, DistinctBy keeps
    /// the first card for each LocalId, so keys set with SetKey later are unique.
    /// </summary>
    private List<TemplatePopupViewModel> Cards
    {
        get
        {
            // VideoPrint always yields an empty list, so that type always shows the "no templates
            // yet" state.
            return ViewModel.CreatingTemplateType switch
            {
                // Küçük resimler aynı video/gif şablonunun aynı frame'inden üretilir → her şablonu bir kez göster.
                TemplateType.GifVideo =>
                    ViewModel.EditorVideoGifTemplates.DistinctBy(c => c.LocalId).ToList(),
                TemplateType.VideoPrint =>
                    new List<TemplatePopupViewModel>(),
                _ =>
                    ViewModel.EditorPhotoTemplates.DistinctBy(c => c.LocalId).ToList(),
            };
        }
    }

    /// <summary>
    /// Separates "nothing matches the filters" from "there are no templates at all" in the
    /// empty-state message.
    /// </summary>
    private bool HasAnyEditorTemplates => Cards.Count > 0;

    /// <summary>
    /// Recomputed on each access, so BuildRenderTree, ClearSelectionIfHidden and OnAfterRenderAsync
    /// each re-run the filters against the current fields.
    /// </summary>
    private List<TemplatePopupViewModel> FilteredCards
    {
        get
        {
            IEnumerable<TemplatePopupViewModel> q = Cards;
            // A whitespace-only search is ignored. Otherwise the trimmed text is matched as a
            // case-insensitive substring of Title, with a null Title treated as empty; for example
            // " beach " becomes "beach" and matches "Beach Party".
            if (!string.IsNullOrWhiteSpace(_searchText))
                q = q.Where(c => (c.Title ?? "").Contains(_searchText.Trim(), StringComparison.OrdinalIgnoreCase));
            // Keeps a card only if at least one layer's enum name, lowercased, equals the filter
            // id; for example filter "image" matches a layer of type Image. A card with a null
            // Template or Layers yields null, which is not true, so it is dropped.
            if (!string.IsNullOrEmpty(_layerTypeFilter))
                q = q.Where(c => c.Template?.Layers?.Any(l => l.LayerType.ToString().ToLowerInvariant() == _layerTypeFilter) == true);
            return q.ToList();
        }
    }

    /// <summary>
    /// Dropdown options are the layer types LayerTypes reports for the current template type, minus
    /// the one with id "text".
    /// </summary>
    private List<(string Id, string Name)> AvailableLayerTypes =>
        LayerTypes.GetByTemplateType(ViewModel.CreatingTemplateType)
            .Where(t => t.Id != "text")
            .Select(t => (t.Id, t.Name))
            .ToList();

    /// <summary>
    /// Sequence numbers are fixed per source position, because Blazor's diff relies on them staying
    /// constant between renders; new elements need new numbers rather than reused ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, PickStyles);

        // Filtre çubuğu: ad araması + katman tipi menüsü
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "te-ep-filters");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "te-ep-search");
        builder.AddMarkupContent(5, SearchIconSvg);
        builder.OpenElement(6, "input");
        builder.AddAttribute(7, "type", "text");
        builder.AddAttribute(8, "value", _searchText);
        builder.AddAttribute(9, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSearchInput));
        builder.AddAttribute(10, "placeholder", L10n["SearchByName"]);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(11, "div");
        // The "open" class is what the stylesheet uses to highlight the trigger and rotate the
        // chevron.
        builder.AddAttribute(12, "class", "te-ep-dd " + (_showTypeMenu ? "open" : ""));

        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "type", "button");
        builder.AddAttribute(15, "class", "te-ep-dd-trigger");
        builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleTypeMenu));
        if (string.IsNullOrEmpty(_layerTypeFilter))
        {
            builder.AddMarkupContent(17, AllTypesDot);
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "te-ep-dd-label");
            builder.AddContent(20, L10n["AllLayerTypes"]);
            builder.CloseElement();
        }
        else
        {
            // MenuSvg returns an empty string when it has no icon for the id; in that case a dot
            // filled with the layer type's gradient is drawn instead.
            string triggerIcon = LayerCaptureIcons.MenuSvg(_layerTypeFilter, ViewModel.CreatingTemplateType, 22);
            if (triggerIcon.Length > 0)
            {
                builder.AddContent(21, new MarkupString(triggerIcon));
            }
            else
            {
                builder.OpenElement(22, "span");
                builder.AddAttribute(23, "class", "te-ep-dd-dot");
                builder.AddAttribute(24, "style", "background:" + LayerTypes.GetGradient(_layerTypeFilter) + ";");
                builder.CloseElement();
            }
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "te-ep-dd-label");
            builder.AddContent(27, LayerTypes.GetName(_layerTypeFilter));
            builder.CloseElement();
        }
        builder.AddMarkupContent(28, ChevronSvg);
        builder.CloseElement();

        // The backdrop is a fixed, transparent, full-screen layer stacked below the menu (z-index
        // 55 versus 60), so a click anywhere outside the menu closes it without changing the
        // filter.
        if (_showTypeMenu)
        {
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "te-ep-dd-backdrop");
            builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _showTypeMenu = false));
            builder.CloseElement();

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "te-ep-dd-menu");

            builder.OpenElement(34, "button");
            builder.AddAttribute(35, "type", "button");
            builder.AddAttribute(36, "class", "te-ep-dd-item " + (string.IsNullOrEmpty(_layerTypeFilter) ? "active" : ""));
            // The "all" entry passes an empty string, which removes the layer filter.
            builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectLayerType("")));
            builder.AddMarkupContent(38, AllTypesDot);
            builder.OpenElement(39, "span");
            builder.AddContent(40, L10n["AllLayerTypes"]);
            builder.CloseElement();
            builder.CloseElement();

            // Each iteration's id is a fresh variable, so every button's click lambda selects its
            // own layer type.
            foreach (var (id, name) in AvailableLayerTypes)
            {
                string icon = LayerCaptureIcons.MenuSvg(id, ViewModel.CreatingTemplateType, 22);
                builder.OpenElement(41, "button");
                builder.AddAttribute(42, "type", "button");
                builder.AddAttribute(43, "class", "te-ep-dd-item " + (_layerTypeFilter == id ? "active" : ""));
                builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectLayerType(id)));
                if (icon.Length > 0)
                {
                    builder.AddContent(45, new MarkupString(icon));
                }
                else
                {
                    builder.OpenElement(46, "span");
                    builder.AddAttribute(47, "class", "te-ep-dd-dot");
                    builder.AddAttribute(48, "style", "background:" + LayerTypes.GetGradient(id) + ";");
                    builder.CloseElement();
                }
                builder.OpenElement(49, "span");
                builder.AddContent(50, name);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        // Şablon listesi
        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "id", "teEditorPickScroll");
        builder.AddAttribute(53, "style", "max-height:400px; overflow-y:auto; scrollbar-gutter:stable; padding:4px;");

        // Read once so the empty state, the container's visibility and the card loop all agree
        // within a single render.
        var cards = FilteredCards;
        if (cards.Count == 0)
        {
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "templates-empty");
            builder.AddMarkupContent(56, EmptyIconMarkup);
            builder.OpenElement(57, "h3");
            // Shows "no results" when templates exist but none pass the filters, and the "no
            // editor templates yet" text when the type has none at all.
            builder.AddContent(58, HasAnyEditorTemplates ? L10n["NoResultsFound"] : L10n.Text("NoEditorTemplatesYet", "Template"));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(59, "div");
        builder.AddAttribute(60, "class", "masonry-container gallery-masonry");
        builder.AddAttribute(61, "id", "teEditorPickMasonry");
        // When empty, the container is hidden rather than left out, so the element the masonry
        // selector points to stays in the DOM.
        builder.AddAttribute(62, "style", cards.Count == 0 ? "display:none" : "");

        foreach (var card in cards)
        {
            bool selected = ViewModel.SelectedEditorTemplateLocalId == card.LocalId;
            bool isVideo = card.MediaType == MediaType.Video;
            // Video cards show their cover image; every other card uses the thumbnail variant of
            // its media.
            string src = isVideo
                ? MediaHelper.GetVideoCoverSrc(card.MediaLocalId)
                : MediaHelper.GetMediaSrc(card.MediaLocalId, card.FileType, ImageVariantType.Thumb);
            // A zero or negative ratio falls back to 1. Writing it with the invariant culture
            // gives "1.5" rather than "1,5" under cultures that use a decimal comma.
            double aspect = card.AspectRatio > 0d ? card.AspectRatio : 1d;

            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "masonry-item template-card " + (selected ? "browse-selected" : ""));
            builder.AddAttribute(65, "data-aspect-ratio", aspect.ToString(CultureInfo.InvariantCulture));
            // The view model owns the selection; the highlight comes from comparing
            // SelectedEditorTemplateLocalId on the next render.
            builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.SelectEditorTemplate(card.LocalId)));
            // Keying on LocalId lets Blazor keep each card's element when filtering removes or
            // reorders cards, instead of patching cards in place by position.
            builder.SetKey(card.LocalId);

            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "template-card-preview-wrap " + (isVideo ? "gallery-card-video" : ""));
            builder.OpenElement(69, "img");
            builder.AddAttribute(70, "src", src);
            builder.AddAttribute(71, "alt", card.Title);
            builder.CloseElement();
            if (isVideo)
            {
                builder.AddMarkupContent(72, VideoPlayIconMarkup);
            }
            builder.AddMarkupContent(73, BrowseCheckMarkup);
            builder.CloseElement();

            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "tpl-info-bar");
            builder.OpenElement(76, "span");
            builder.AddAttribute(77, "class", "tpl-info-name");
            builder.AddContent(78, card.Title);
            builder.CloseElement();
            builder.OpenElement(79, "span");
            builder.AddAttribute(80, "class", "tpl-info-format");
            builder.AddContent(81, card.Template.OutputSize?.DisplayName);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Runs on every keystroke; a null value becomes an empty string, which switches the search
    /// filter off.
    /// </summary>
    private void OnSearchInput(ChangeEventArgs e)
    {
        _searchText = e.Value?.ToString() ?? "";
        ClearSelectionIfHidden();
    }

    private void ToggleTypeMenu() => _showTypeMenu = !_showTypeMenu;

    /// <summary>
    /// The filter is stored before ClearSelectionIfHidden runs, so the selection is checked against
    /// the new filter.
    /// </summary>
    private void SelectLayerType(string id)
    {
        _layerTypeFilter = id;
        _showTypeMenu = false;
        ClearSelectionIfHidden();
    }

    /// <summary>Arama/tip filtresi sonucunda listede olmayan bir seçimi temizle.</summary>
    private void ClearSelectionIfHidden()
    {
        // Does nothing when nothing is selected; otherwise it clears the selection if no filtered
        // card has that LocalId.
        var sel = ViewModel.SelectedEditorTemplateLocalId;
        if (sel.HasValue && !FilteredCards.Any(c => c.LocalId == sel.Value))
            ViewModel.ClearEditorTemplateSelection();
    }

    /// <summary>
    /// These subscriptions are undone in Dispose; without that, the view model and localization
    /// service would keep calling into a removed component.
    /// </summary>
    protected override void OnInitialized()
    {
        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
    }

    /// <summary>
    /// Responds to any property change. InvokeAsync runs StateHasChanged on the renderer's
    /// synchronization context, because the event may be raised outside it.
    /// </summary>
    private async void OnViewModelChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Re-renders so every L10n label and placeholder picks up the new culture.
    /// </summary>
    private async void OnCultureChanged()
    {
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// İçerik imzası: filtreye gelen kartlar.
    /// </summary>
    private string ComputeCardSig()
    {
        // The signature is the count followed by each id, for example ids 5 and 9 give "2;5;9;".
        // An empty list gives "0", so any change in membership or order changes the signature.
        var list = FilteredCards;
        if (list.Count == 0) return "0";
        var sb = new System.Text.StringBuilder(list.Count * 8 + 2);
        sb.Append(list.Count).Append(';');
        foreach (var c in list) sb.Append(c.LocalId).Append(';');
        return sb.ToString();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // JS veya kartlar hazır değilse her güncellemede yeniden dene.
        if (!_masonryInitialized)
        {
            // No cards means the container is hidden, so initialization waits for a render that
            // has cards.
            if (FilteredCards.Count == 0) return;
            // Layout options are passed as an anonymous object serialized for the JavaScript call.
            // A false result leaves _masonryInitialized unset, so the next render tries again.
            bool inited = await JS.InvokeAsync<bool>("MasonryGallery.init",
                MasonrySelector,
                new
                {
                    itemSelector = ".masonry-item",
                    minColumnWidth = 180,
                    gap = 16,
                    maxColumns = 6,
                    resizeDebounce = 300,
                    animate = false,
                    mobileBreakpoint = 600,
                    mobileColumnWidth = 130,
                    mobileColumns = 2,
                    mobileGap = 10
                });
            if (!inited) return;
            _masonryInitialized = true;
            // Recording the signature at init stops the next render from rebuilding the same
            // cards.
            _lastMasonrySig = ComputeCardSig();
        }
        else
        {
            string sig = ComputeCardSig();
            // Rebuilds only when the visible ids or their order changed. The signature is stored
            // even when the list is empty, so showing cards again yields a different signature and
            // triggers a rebuild.
            if (sig != _lastMasonrySig)
            {
                _lastMasonrySig = sig;
                if (FilteredCards.Count > 0)
                {
                    // Exceptions from the rebuild call are swallowed, and the stored signature is
                    // kept either way.
                    try { await JS.InvokeVoidAsync("MasonryGallery.rebuild", MasonrySelector); } catch { }
                }
            }
        }
    }

    /// <summary>
    /// Unsubscribes both handlers. The destroy call is fired without awaiting and only if
    /// initialization succeeded, since Dispose is synchronous.
    /// </summary>
    public void Dispose()
    {
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
        if (_masonryInitialized)
        {
            try { _ = JS.InvokeVoidAsync("MasonryGallery.destroy", MasonrySelector); } catch { }
        }
    }
}
