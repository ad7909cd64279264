/*
 * Shows a modal where the user picks templates from one of two sources, their own library or the
 * editor set, and then adds them to the current event or deletes them from the library. The card
 * list comes from one of several ViewModel collections, chosen by BrowseTab and BrowseSource. It
 * is de-duplicated, filtered by a name search and a layer type, and cut to the first _visibleCount
 * entries before it is rendered. A JS sentinel raises that limit through OnSentinelInView as the
 * user scrolls. After each render, OnAfterRenderAsync sets up the JS masonry layout, or rebuilds
 * it only when a signature of the shown cards changes, and tears the JS side down once the modal
 * is hidden. Selection is held in _selectedIds and is reset when the modal opens or the source
 * changes; other view-model changes are merged into one re-render per 150 ms window.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.Models.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Helpers;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Text;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Components;
// Template Library — add mode.
// Two source tabs: My Templates (library) and Editor Templates.
// Select items → "Add to Event" button; in the library source selected items can also be deleted.
// Single template swap/edit lives in TemplateEditorStepEditorPick (the gallery on the editor's
// overlay-template picker).

public partial class BrowseLibraryModal : ComponentBase, IDisposable
{
    /// <summary>
    /// Supplies ShowBrowseModal, BrowseTab, BrowseSource and every card collection. It must be set
    /// before OnInitialized, because that method subscribes to its PropertyChanged event.
    /// </summary>
    [Parameter] public TemplateEditorViewModel ViewModel { get; set; } = null!;
    /// <summary>
    /// SetGalleriesActive is called with true in OnInitialized and with false in Dispose, so the
    /// two calls stay paired for the component's lifetime.
    /// </summary>
    [Inject] private GalriVio.Client.TemplateManagementLibrary.Services.TemplateService _gateTemplateService { get; set; } = null!;
    [Inject] private GalriVio.Client.AppInformationLibrary.Interfaces.IAppTelemetry Telemetry { get; set; } = null!;
    /// <summary>
    /// Used only after a successful add, and it receives the LocalIds of the templates that were
    /// actually added.
    /// </summary>
    [Inject] private GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Services.TemplateModeSuggestionService ModeSuggest { get; set; } = null!;
    [Inject] private GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services.BlazorUserDialogService UserDialogs { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.BlazorMediaHelperService MediaHelper { get; set; } = null!;
    [Inject] private GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.SettingsL10n L10n { get; set; } = null!;
    /// <summary>
    /// Holds the LocalIds of the selected cards; the set makes toggling a single Remove/Add and
    /// rules out duplicates. It is cleared when the modal opens, when the source changes, after an
    /// add and after a confirmed delete.
    /// </summary>
    private HashSet<int> _selectedIds = new();

    /// <summary>
    /// Tracks whether the layer-type dropdown is open. A click on the backdrop, picking an entry,
    /// or reopening the modal closes it.
    /// </summary>
    private bool _showTypeMenu;
    private string _searchText = "";
    /// <summary>
    /// An empty string means all layer types. Any other value is compared with the lower-cased name
    /// of LayerType, so an Id must be in that form to match a card.
    /// </summary>
    private string _layerTypeFilter = "";
    /// <summary>
    /// Counts how many filtered cards are rendered. It starts at PageSize (30), returns to PageSize
    /// whenever the search, filter or source changes, and grows by PageSize in OnSentinelInView.
    /// </summary>
    private int _visibleCount = PageSize;

    /// <summary>
    /// Produces output only while ShowBrowseModal is true; otherwise it renders nothing, and
    /// OnAfterRenderAsync then runs the JS teardown.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        if (ViewModel.ShowBrowseModal)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "modal-overlay open");
            // A click on the dimmed overlay closes the modal and logs the closing event with the
            // current selection count.
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(2, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, (System.Action)CloseBrowseModalWithTelemetry));
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "modal");
            __builder.AddAttribute(5, "style", "max-width:720px");
            // Stops clicks inside the dialog from bubbling up to the overlay handler, which would
            // otherwise close the modal on every click in it.
            Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder, 6, "onclick", true);
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "modal-header");
            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "class", "modal-header-left");
            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "modal-title");
            __builder.AddContent(13, L10n.Text("AddTemplates", "Template"));
            __builder.CloseElement();
            __builder.AddMarkupContent(14, "\r\n                    ");
            __builder.OpenElement(15, "div");
            __builder.AddAttribute(16, "class", "modal-subtitle");
            __builder.AddContent(17, L10n.Text("SelectTemplatesToAdd", "Template"));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(18, "\r\n                ");
            __builder.OpenElement(19, "button");
            __builder.AddAttribute(20, "class", "modal-close");
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(21, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, (System.Action)CloseBrowseModalWithTelemetry));
            __builder.AddMarkupContent(22, "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(23, "\r\n\r\n            ");
            __builder.AddMarkupContent(24, "<style>\r\n                .browse-src-tabs { display:flex; gap:4px; padding:0 16px; border-bottom:1px solid var(--neutral-200,#e5e7eb); flex-shrink:0; }\r\n                .browse-src-tab { appearance:none; background:none; border:none; padding:12px 14px; font-size:14px; font-weight:600; color:var(--neutral-500,#6b7280); cursor:pointer; border-bottom:2px solid transparent; margin-bottom:-1px; display:flex; align-items:center; touch-action:manipulation; }\r\n                .browse-src-tab.active { color:#7c3aed; border-bottom-color:#7c3aed; }\r\n                /* Video kapaklı kartta poster, hover'da JS'in eklediği video elementi ile AYNI geometride\r\n                   olsun (full-bleed cover). Poster padding'li/ortalanmış, video ise absolute inset:0 cover\r\n                   olduğundan fare kartın üzerine gelince medya boyutu zıplıyordu (My/Editor Templates). */\r\n                .template-card-preview-wrap.gallery-card-video { padding:0; }\r\n                .template-card-preview-wrap.gallery-card-video > img { width:100%; height:100%; object-fit:cover; border-radius:var(--radius-md,10px) var(--radius-md,10px) 0 0; }\r\n                /* Filtre barı (isim araması + layer-type dropdown) — TemplateEditorStepEditorPick ile aynı görsel dil. */\r\n                .te-ep-filters { display:flex; gap:10px; align-items:center; padding:12px 16px; flex-shrink:0; border-bottom:1px solid var(--neutral-200,#e5e7eb); }\r\n                .te-ep-search { position:relative; flex:1 1 auto; }\r\n                .te-ep-search > svg { position:absolute; left:10px; top:50%; transform:translateY(-50%); color:var(--neutral-400,#9ca3af); pointer-events:none; }\r\n                .te-ep-search input { width:100%; box-sizing:border-box; padding:9px 12px 9px 34px; border:1px solid var(--neutral-300,#d1d5db); border-radius:8px; font-size:14px; outline:none; }\r\n                .te-ep-search input:focus { border-color:#7c3aed; }\r\n                .te-ep-dd { position:relative; flex:0 0 auto; }\r\n                .te-ep-dd-trigger { display:flex; align-items:center; gap:8px; min-width:172px; max-width:240px; padding:9px 12px; border:1px solid var(--neutral-300,#d1d5db); border-radius:8px; font-size:14px; font-family:inherit; background:#fff; color:var(--neutral-800,#1f2937); cursor:pointer; outline:none; }\r\n                .te-ep-dd-trigger:hover { border-color:var(--neutral-400,#9ca3af); }\r\n                .te-ep-dd.open .te-ep-dd-trigger { border-color:#7c3aed; box-shadow:0 0 0 3px rgba(124,58,237,0.12); }\r\n                .te-ep-dd-label { flex:1 1 auto; text-align:left; white-space:nowrap; overflow:hidden; text-overflow:ellipsis; }\r\n                .te-ep-dd-chev { flex:0 0 auto; color:var(--neutral-400,#9ca3af); transition:transform 150ms ease; }\r\n                .te-ep-dd.open .te-ep-dd-chev { transform:rotate(180deg); }\r\n                .te-ep-dd-menu { position:absolute; top:calc(100% + 6px); right:0; min-width:210px; max-height:280px; overflow-y:auto; background:#fff; border:1px solid var(--neutral-200,#e5e7eb); border-radius:10px; box-shadow:0 10px 30px rgba(0,0,0,0.14); padding:6px; z-index:60; }\r\n                .te-ep-dd-item { display:flex; align-items:center; gap:10px; width:100%; box-sizing:border-box; padding:8px 10px; border:none; background:none; border-radius:8px; font-size:14px; font-family:inherit; color:var(--neutral-800,#1f2937); text-align:left; cursor:pointer; white-space:nowrap; }\r\n                .te-ep-dd-item:hover { background:var(--neutral-100,#f3f4f6); }\r\n                .te-ep-dd-item.active { background:rgba(124,58,237,0.10); color:#6d28d9; font-weight:600; }\r\n                .te-ep-dd-dot { flex:0 0 auto; width:14px; height:14px; border-radius:4px; }\r\n                .te-ep-dd-dot-all { background:linear-gradient(135deg,#cbd5e1,#94a3b8); }\r\n                .te-ep-dd-backdrop { position:fixed; inset:0; z-index:55; background:transparent; }\r\n            </style>\r\n            ");
            __builder.OpenElement(25, "div");
            __builder.AddAttribute(26, "class", "browse-src-tabs");
            __builder.OpenElement(27, "button");
            __builder.AddAttribute(28, "class", "browse-src-tab " + ((ViewModel.BrowseSource == "library") ? "active" : ""));
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(29, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, (System.Action)(() => {
            SwitchSource("library");
        }
)));
            __builder.AddContent(30, L10n.Text("MyTemplates", "Template"));
            __builder.CloseElement();
            __builder.AddMarkupContent(31, "\r\n                ");
            __builder.OpenElement(32, "button");
            __builder.AddAttribute(33, "class", "browse-src-tab " + ((ViewModel.BrowseSource == "editor") ? "active" : ""));
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(34, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, (System.Action)(() => {
            SwitchSource("editor");
        }
)));
            // Hides the Editor Templates tab on the videoprint tab, where _cards ignores
            // BrowseSource and always reads AllLocalVideoTemplates.
            __builder.AddAttribute(35, "style", this.isVideoPrint ? "display:none;" : "");
            __builder.AddContent(36, L10n.Text("EditorTemplates", "Template"));
            // While imports are pending it shows done/total, so a total of 12 with 3 pending reads
            // "9/12" with animated dots. With nothing pending it shows only the total, and with a
            // total of 0 it shows nothing, which is always the case on videoprint.
            if (_editorPending > 0)
            {
                __builder.OpenElement(37, "span");
                __builder.AddAttribute(38, "class", "pending-importing");
                __builder.AddAttribute(39, "style", "font-size:11px;margin-left:6px;");
                __builder.AddAttribute(40, "title", L10n["Importing"]);
                __builder.AddContent(41, _editorTotal - _editorPending);
                __builder.AddContent(42, "/");
                __builder.AddContent(43, _editorTotal);
                __builder.AddMarkupContent(44, "<span class=\"pending-dots\"><span>.</span><span>.</span><span>.</span></span>");
                __builder.CloseElement();
            }
            else if (_editorTotal > 0)
            {
                __builder.OpenElement(45, "span");
                __builder.AddAttribute(46, "style", "font-size:11px;margin-left:6px;font-weight:600;opacity:0.55;");
                __builder.AddContent(47, _editorTotal);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(48, "\r\n\r\n            ");
            __builder.OpenElement(49, "div");
            __builder.AddAttribute(50, "class", "te-ep-filters");
            __builder.OpenElement(51, "div");
            __builder.AddAttribute(52, "class", "te-ep-search");
            __builder.AddMarkupContent(53, "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><circle cx=\"11\" cy=\"11\" r=\"8\"></circle><line x1=\"21\" y1=\"21\" x2=\"16.65\" y2=\"16.65\"></line></svg>\r\n                    ");
            __builder.OpenElement(54, "input");
            __builder.AddAttribute(55, "type", "text");
            // Binds the value one way; each keystroke raises oninput, which goes to OnSearchInput
            // and resets the visible slice.
            __builder.AddAttribute(56, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(_searchText));
            __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(57, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>((object)this, (System.Action<Microsoft.AspNetCore.Components.ChangeEventArgs>)(OnSearchInput)));
            __builder.AddAttribute(58, "placeholder", L10n["SearchByName"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(59, "\r\n                ");
            __builder.OpenElement(60, "div");
            __builder.AddAttribute(61, "class", "te-ep-dd " + (_showTypeMenu ? "open" : ""));
            __builder.OpenElement(62, "button");
            __builder.AddAttribute(63, "type", "button");
            __builder.AddAttribute(64, "class", "te-ep-dd-trigger");
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(65, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, (System.Action)(ToggleTypeMenu)));
            // The trigger shows the neutral "all" dot and label when no filter is set, and
            // otherwise the chosen type's icon and name.
            if (string.IsNullOrEmpty(_layerTypeFilter))
            {
                __builder.AddMarkupContent(66, "<span class=\"te-ep-dd-dot te-ep-dd-dot-all\"></span>\r\n                            ");
                __builder.OpenElement(67, "span");
                __builder.AddAttribute(68, "class", "te-ep-dd-label");
                __builder.AddContent(69, L10n["AllLayerTypes"]);
                __builder.CloseElement();
            }
            else
            {
                // MenuSvg returns SVG markup that is inserted raw as MarkupString; an empty result
                // falls back to a dot painted with the type's gradient.
                var filterSvg = LayerCaptureIcons.MenuSvg(_layerTypeFilter, FilterTemplateType, 22);
                if (filterSvg.Length > 0)
                {
                    __builder.AddContent(70, (Microsoft.AspNetCore.Components.MarkupString)(filterSvg));
                }
                else
                {
                    __builder.OpenElement(71, "span");
                    __builder.AddAttribute(72, "class", "te-ep-dd-dot");
                    __builder.AddAttribute(73, "style", "background:" + (global::GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels.LayerTypes.GetGradient(_layerTypeFilter)) + ";");
                    __builder.CloseElement();
                }
                __builder.OpenElement(74, "span");
                __builder.AddAttribute(75, "class", "te-ep-dd-label");
                __builder.AddContent(76, global::GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels.LayerTypes.GetName(_layerTypeFilter));
                __builder.CloseElement();
            }
            __builder.AddMarkupContent(77, "<svg class=\"te-ep-dd-chev\" width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><polyline points=\"6 9 12 15 18 9\"></polyline></svg>");
            __builder.CloseElement();
            // The fixed full-screen backdrop sits under the menu (z-index 55 against 60), so a
            // click anywhere outside the menu closes it without changing the filter.
            if (_showTypeMenu)
            {
                __builder.OpenElement(78, "div");
                __builder.AddAttribute(79, "class", "te-ep-dd-backdrop");
                __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(80, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, (System.Action)(() => _showTypeMenu = false)));
                __builder.CloseElement();
                __builder.AddMarkupContent(81, "\r\n                        ");
                __builder.OpenElement(82, "div");
                __builder.AddAttribute(83, "class", "te-ep-dd-menu");
                __builder.OpenElement(84, "button");
                __builder.AddAttribute(85, "type", "button");
                __builder.AddAttribute(86, "class", "te-ep-dd-item " + ((string.IsNullOrEmpty(_layerTypeFilter)) ? "active" : ""));
                __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(87, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, (System.Action)(() => SelectLayerType(""))));
                __builder.AddMarkupContent(88, "<span class=\"te-ep-dd-dot te-ep-dd-dot-all\"></span>\r\n                                ");
                __builder.OpenElement(89, "span");
                __builder.AddContent(90, L10n["AllLayerTypes"]);
                __builder.CloseElement();
                __builder.CloseElement();
                // Adds one entry for each enabled layer type of the current template type; entries
                // marked as disabled are already removed by AvailableLayerTypes.
                foreach (var lt in AvailableLayerTypes)
                {
                    var itemSvg = LayerCaptureIcons.MenuSvg(lt.Id, FilterTemplateType, 22);
                    __builder.OpenElement(91, "button");
                    __builder.AddAttribute(92, "type", "button");
                    __builder.AddAttribute(93, "class", "te-ep-dd-item " + ((_layerTypeFilter == lt.Id) ? "active" : ""));
                    // Each iteration of a C# foreach gets its own copy of lt, so every button's
                    // lambda keeps its own Id.
                    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(94, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, (System.Action)(() => SelectLayerType(lt.Id))));
                    if (itemSvg.Length > 0)
                    {
                        __builder.AddContent(95, (Microsoft.AspNetCore.Components.MarkupString)(itemSvg));
                    }
                    else
                    {
                        __builder.OpenElement(96, "span");
                        __builder.AddAttribute(97, "class", "te-ep-dd-dot");
                        __builder.AddAttribute(98, "style", "background:" + (global::GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels.LayerTypes.GetGradient(lt.Id)) + ";");
                        __builder.CloseElement();
                    }
                    __builder.OpenElement(99, "span");
                    __builder.AddContent(100, lt.Label);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(101, "\r\n\r\n            ");
            __builder.OpenElement(102, "div");
            __builder.AddAttribute(103, "class", "modal-body");
            __builder.AddAttribute(104, "id", "browseLibraryScroll");
            __builder.AddAttribute(105, "style", "padding:16px; max-height:480px; overflow-y:auto; scrollbar-gutter:stable;");
            // FilteredCards builds a new list on every access, so it is read once here to keep the
            // count and the indexing below consistent.
            var filtered = FilteredCards;
            // For example, with 75 filtered cards and _visibleCount at 30, only 30 cards are
            // emitted.
            var rendered = System.Math.Min(_visibleCount, filtered.Count);
            // The empty-state heading tells two cases apart: "NoResultsFound" when the source has
            // cards but the search or filter removes them all, and "NoTemplatesYet" when the
            // source itself is empty.
            if (filtered.Count == 0)
            {
                __builder.OpenElement(106, "div");
                __builder.AddAttribute(107, "class", "templates-empty");
                __builder.AddMarkupContent(108, "<div class=\"templates-empty-icon\"><svg width=\"48\" height=\"48\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\" stroke-linecap=\"round\"><rect x=\"3\" y=\"3\" width=\"18\" height=\"18\" rx=\"2\"></rect>\r\n                                <line x1=\"12\" y1=\"8\" x2=\"12\" y2=\"16\"></line>\r\n                                <line x1=\"8\" y1=\"12\" x2=\"16\" y2=\"12\"></line></svg></div>\r\n                        ");
                __builder.OpenElement(109, "h3");
                __builder.AddContent(110, HasAnyCards ? L10n["NoResultsFound"] : L10n["NoTemplatesYet"]);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // The masonry container is always emitted and only hidden when there are no results,
            // so the element that MasonryGallery was initialized on stays in the DOM while results
            // are empty.
            __builder.OpenElement(111, "div");
            __builder.AddAttribute(112, "class", "masonry-container gallery-masonry");
            __builder.AddAttribute(113, "id", "browseLibraryMasonry");
            __builder.AddAttribute(114, "style", (filtered.Count == 0) ? "display:none" : "");
            for (int i = 0; i < rendered; i++)
            {
                var _itemIdx = i;
                var card = filtered[_itemIdx];
                var isAdded = card.AddedToCurrentEvent;
                var isSel = _selectedIds.Contains(card.LocalId);
                var isVideoCard = card.MediaType == MediaType.Video;
                // Video cards show their cover image and carry the stream URL in data-video; photo
                // cards use the Thumb variant and leave data-video empty.
                var srcUrl = isVideoCard ? MediaHelper.GetVideoCoverSrc(card.MediaLocalId) : MediaHelper.GetMediaSrc(card.MediaLocalId, card.FileType, ImageVariantType.Thumb);
                var videoUrl = isVideoCard ? MediaHelper.GetVideoStreamUrl(card.MediaLocalId) : "";
                __builder.OpenElement(115, "div");
                __builder.AddAttribute(116, "class", "masonry-item template-card " + ((isSel) ? "browse-selected" : "") + " " + ((isAdded) ? "browse-added" : ""));
                // Any missing, zero or negative ratio falls back to 1.0. The invariant culture
                // keeps a dot as the decimal separator, so 1.5 is written as "1.5" and never as
                // "1,5" under a culture that uses commas.
                __builder.AddAttribute(117, "data-aspect-ratio", (card.AspectRatio > 0 ? card.AspectRatio : 1.0).ToString(global::System.Globalization.CultureInfo.InvariantCulture));
                __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(118, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, (System.Action)(() => OnCardClick(card.LocalId))));
                // The key combines LocalId and MediaLocalId, the same pair that FilteredCards
                // de-duplicates on, so every sibling key is unique; Blazor throws when sibling
                // keys collide.
                __builder.SetKey($"{card.LocalId}_{card.MediaLocalId}");
                __builder.OpenElement(119, "div");
                __builder.AddAttribute(120, "class", "template-card-preview-wrap " + ((isVideoCard) ? "gallery-card-video" : ""));
                __builder.AddAttribute(121, "data-video", videoUrl);
                __builder.AddAttribute(122, "style", (isAdded && isVideoCard) ? "pointer-events:auto;" : "");
                __builder.OpenElement(123, "img");
                __builder.AddAttribute(124, "src", srcUrl);
                __builder.CloseElement();
                if (isVideoCard)
                {
                    __builder.AddMarkupContent(125, "<div class=\"video-play-icon\"><svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"white\" stroke=\"none\"><polygon points=\"6 4 20 12 6 20 6 4\"></polygon></svg></div>");
                }
                if (isAdded)
                {
                    __builder.OpenElement(126, "div");
                    __builder.AddAttribute(127, "class", "browse-badge");
                    __builder.AddContent(128, L10n["Added"]);
                    __builder.CloseElement();
                }
                __builder.AddMarkupContent(129, "<div class=\"browse-check\"><svg width=\"12\" height=\"12\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"#fff\" stroke-width=\"3\" stroke-linecap=\"round\"><polyline points=\"20 6 9 17 4 12\"></polyline></svg></div>");
                __builder.CloseElement();
                __builder.AddMarkupContent(130, "\r\n\r\n                            ");
                __builder.OpenElement(131, "div");
                __builder.AddAttribute(132, "class", "tpl-info-bar");
                __builder.OpenElement(133, "span");
                __builder.AddAttribute(134, "class", "tpl-info-name");
                __builder.AddContent(135, card.Title);
                __builder.CloseElement();
                __builder.AddMarkupContent(136, "\r\n                                ");
                __builder.OpenElement(137, "span");
                __builder.AddAttribute(138, "class", "tpl-info-format");
                // OutputSize can be null; a null content value renders as nothing.
                __builder.AddContent(139, card.Template.OutputSize?.DisplayName);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            // Infinite-scroll sentinel — only while there are undisplayed cards.
            if (_visibleCount < filtered.Count)
            {
                __builder.AddMarkupContent(140, "<div id=\"browseLibrarySentinel\" style=\"height:1px;\"></div>");
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(141, "\r\n\r\n            ");
            __builder.OpenElement(142, "div");
            __builder.AddAttribute(143, "class", "modal-footer");
            // The Delete button appears in the library source and on videoprint, where isEditor is
            // always false; editor templates get an empty spacer instead, which keeps Cancel and
            // Add pushed to the right.
            if (!isEditor)
            {
                __builder.OpenElement(144, "button");
                __builder.AddAttribute(145, "class", "btn-update-now");
                // With nothing selected, the button is dimmed and its pointer events are turned
                // off; OnDeleteSelected also returns early for an empty selection.
                __builder.AddAttribute(146, "style", "margin-right:auto; background:#dc3545; " + ((_selectedIds.Count == 0) ? "opacity:0.5;pointer-events:none" : ""));
                __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(147, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, new System.Func<System.Threading.Tasks.Task>(OnDeleteSelected)));
                __builder.AddContent(148, L10n["Delete"]);
                __builder.AddContent(149, " (");
                __builder.AddContent(150, _selectedIds.Count);
                __builder.AddMarkupContent(151, ")\r\n                    ");
                __builder.CloseElement();
            }
            else
            {
                __builder.AddMarkupContent(152, "<div style=\"margin-right:auto;\"></div>");
            }
            __builder.OpenElement(153, "button");
            __builder.AddAttribute(154, "class", "btn-update-later");
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(155, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, (System.Action)(CloseBrowseModalWithTelemetry)));
            __builder.AddContent(156, L10n["Cancel"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(157, "\r\n                ");
            __builder.OpenElement(158, "button");
            __builder.AddAttribute(159, "class", "btn-update-now");
            // The Add button's state and count come from _addableSelectedCount, not from
            // _selectedIds.Count, so selected cards that are already added are left out of both.
            __builder.AddAttribute(160, "style", (_addableSelectedCount == 0) ? "opacity:0.5;pointer-events:none" : "");
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(161, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, new System.Func<System.Threading.Tasks.Task>(OnAdd)));
            __builder.AddContent(162, L10n["Add"]);
            __builder.AddContent(163, " (");
            __builder.AddContent(164, _addableSelectedCount);
            __builder.AddMarkupContent(165, ")\r\n                ");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }

    /// <summary>
    /// BrowseTab "video" selects the video/GIF lists; any value other than "video" or "videoprint"
    /// is treated as the photo tab.
    /// </summary>
    private bool isVideo => ViewModel.BrowseTab == "video";

    private bool isVideoPrint => ViewModel.BrowseTab == "videoprint";

    // Editor tab yalnız foto/video; video-print tabında tek gerçek liste (AllLocalVideoTemplates) o.
    private bool isEditor => ViewModel.BrowseSource == "editor" && !isVideoPrint;

    /// <summary>
    /// Chooses the card source: videoprint always uses AllLocalVideoTemplates; the editor source
    /// uses EditorVideoGifTemplates or EditorPhotoTemplates; the library source uses
    /// AllLocalVideoGifTemplates or AllLocalPhotoTemplates.
    /// </summary>
    private ObservableCollection<TemplatePopupViewModel> _cards => isVideoPrint
        ? ViewModel.AllLocalVideoTemplates
        : (isEditor
            ? (isVideo ? ViewModel.EditorVideoGifTemplates : ViewModel.EditorPhotoTemplates)
            : (isVideo ? ViewModel.AllLocalVideoGifTemplates : ViewModel.AllLocalPhotoTemplates));

    // Editor tab'ındaki liste boyutu — sadece info yazısı için
    private int _editorTotal => isVideoPrint ? 0 : (isVideo ? ViewModel.EditorVideoGifTemplateTotalCount : ViewModel.EditorPhotoTemplateTotalCount);

    // Şu an arka plan işleme iş'i devam eden kart sayısı (info yazısı için)
    private int _editorPending => isVideoPrint ? 0 : (isVideo ? ViewModel.PendingEditorVideoGifTemplateCount : ViewModel.PendingEditorPhotoTemplateCount);

    /// <summary>
    /// Maps the tab to a TemplateType, which drives both the dropdown's list of layer types and the
    /// icons it shows.
    /// </summary>
    private TemplateType FilterTemplateType => isVideoPrint ? TemplateType.VideoPrint : isVideo ? TemplateType.GifVideo : TemplateType.Photo;

    /// <summary>
    /// Checks the unfiltered source list; this is what separates "no results" from "no templates
    /// yet" in the empty state.
    /// </summary>
    private bool HasAnyCards => _cards.Count > 0;

    // Searched + layer-type-filtered view of the active tab's cards.
    private List<TemplatePopupViewModel> FilteredCards
    {
        get
        {
            // Keeps the first card for each (LocalId, MediaLocalId) pair. Two entries with LocalId
            // 5 and media 9 collapse into one card, but LocalId 5 with media 9 and with media 10
            // both remain, even though selection is tracked by LocalId alone.
            IEnumerable<TemplatePopupViewModel> query = _cards.DistinctBy(c => (c.LocalId, c.MediaLocalId));
            if (!string.IsNullOrWhiteSpace(_searchText))
            {
                // The search is trimmed and matched as a case-insensitive substring of the title.
                // A null title is treated as empty, and a search made only of whitespace skips
                // this filter entirely.
                var s = _searchText.Trim();
                query = query.Where(c => (c.Title ?? "").Contains(s, StringComparison.OrdinalIgnoreCase));
            }
            if (!string.IsNullOrEmpty(_layerTypeFilter))
            {
                // Keeps a card only when its template has at least one layer of the chosen type; a
                // null Template or Layers makes the comparison null, and "== true" then drops the
                // card.
                query = query.Where(c => c.Template?.Layers?.Any(l =>
                    l.LayerType.ToString().ToLowerInvariant() == _layerTypeFilter) == true);
            }
            // Materializes a new list each time, so every caller re-runs the whole query over
            // _cards.
            return query.ToList();
        }
    }

    // Layer-type dropdown items with disabled entries filtered out.
    private List<(string Id, string Label)> AvailableLayerTypes => global::GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels.LayerTypes.GetByTemplateType(FilterTemplateType)
        .Where(t => !t.Disabled)
        .Select(t => (t.Id, t.Name))
        .ToList();

    private void OnSearchInput(ChangeEventArgs e)
    {
        // A null event value becomes an empty search, which shows every card again.
        _searchText = e.Value?.ToString() ?? "";
        _visibleCount = PageSize;   // yeni sonuçtan en üstten başla (render-time slice _visibleCount'a bağlı)
        StateHasChanged();          // signature değişince OnAfterRender'ın rebuild'i tetiklenir
    }

    private void ToggleTypeMenu()
    {
        // Needs no StateHasChanged call, because an EventCallback-driven handler re-renders the
        // component once it returns.
        _showTypeMenu = !_showTypeMenu;
    }

    private void SelectLayerType(string id)
    {
        // Passing "" clears the filter; this is what the "all layer types" entry sends.
        _layerTypeFilter = id;
        _showTypeMenu = false;
        _visibleCount = PageSize;
        StateHasChanged();
    }

    protected override void OnInitialized()
    {
        // Marks the galleries as active and subscribes to view-model changes; Dispose undoes both
        // steps.
        _gateTemplateService.SetGalleriesActive(true);
        ViewModel.PropertyChanged += OnVmChanged;
    }

    private void SwitchSource(string source)
    {
        // Clicking the tab that is already active does nothing: no reset, no telemetry, no
        // re-render.
        if (ViewModel.BrowseSource == source) return;
        ViewModel.BrowseSource = source;
        // Tab değişince seçimi sıfırla (eski seçili kart yeni kaynakta yoksa Add butonu count'u şaşardı).
        _selectedIds.Clear();
        // Starts the new source at the first page, so the slice size and the masonry signature
        // match the new list.
        _visibleCount = PageSize;
        Telemetry.Log("template_library_source_switched", ("source", source), ("browse_tab", ViewModel.BrowseTab ?? ""));
        StateHasChanged();
    }

    /// <summary>
    /// Rebuild key for the masonry gallery. Changes whenever the tab/source, the displayed
    /// card set, visible count, search or layer-type filter changes.
    /// </summary>
    private string ComputeCardSig()
    {
        var rendered = FilteredCards;
        // When nothing matches, the signature carries only the source letter, the search and the
        // filter, for example "l0|gift|" on the library source with the search "gift".
        if (rendered.Count == 0) return (isEditor ? "e0" : "l0") + "|" + _searchText + "|" + _layerTypeFilter;
        var count = System.Math.Min(_visibleCount, rendered.Count);
        // The capacity is only a preallocation estimate of about 8 characters per id plus a
        // header; the builder grows past it when needed.
        var sb = new System.Text.StringBuilder(count * 8 + 24);
        // On the library photo tab with search "gift", no filter, and visible cards 4, 7 and 9,
        // the signature is "lp:gift||3;4;7;9;".
        sb.Append(isEditor ? 'e' : 'l').Append(isVideoPrint ? 'r' : (isVideo ? 'v' : 'p')).Append(':')
            .Append(_searchText).Append('|').Append(_layerTypeFilter).Append('|').Append(count).Append(';');
        // Only the visible slice goes into the signature, so raising _visibleCount from 30 to 60
        // changes it and triggers a rebuild.
        for (int i = 0; i < count; i++) sb.Append(rendered[i].LocalId).Append(';');
        return sb.ToString();
    }

    // Throttled render: art arda gelen PropertyChanged'ler 150 ms throttle ile tek re-render'da birleşiyor.
    private readonly object _renderLock = new();
    private bool _renderPending;
    private void ScheduleThrottledRender()
    {
        lock (_renderLock)
        {
            // A render is already scheduled and will show the latest state, so five
            // PropertyChanged events within 150 ms produce a single render.
            if (_renderPending) return;
            _renderPending = true;
        }
        _ = Task.Run(async () =>
        {
            await Task.Delay(150);
            // The flag is cleared before rendering, so a change that arrives during this render
            // schedules a new one and is not lost.
            lock (_renderLock) { _renderPending = false; }
            // InvokeAsync moves StateHasChanged onto the component's dispatcher, since the delay
            // finished on a thread-pool thread.
            await InvokeAsync(StateHasChanged);
        });
    }

    /// <summary>
    /// After each render it keeps the JS side in step with the markup: masonry init or rebuild,
    /// then sentinel attach or detach, then hover binding. A hidden modal triggers teardown
    /// instead.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The reference is created once and handed to InfiniteScroll.attach, so JS can call
        // OnSentinelInView; Dispose releases it.
        if (firstRender) _dotNetRef = DotNetObjectReference.Create(this);

        // Runs after every render while the modal is hidden; TeardownAsync checks its flags, but
        // its hover-video cleanup call is made every time.
        if (!ViewModel.ShowBrowseModal)
        {
            await TeardownAsync();
            return;
        }

        // İlk açılışta MasonryGallery.init; false dönerse sonraki render'da tekrar denenir.
        if (!_masonryInitialized)
        {
            // If init returns false, the method returns early and also skips the sentinel and
            // hover steps for this render; the next render tries init again.
            if (!await JS.InvokeAsync<bool>("MasonryGallery.init", MasonrySelector, new
            {
                itemSel = ".masonry-item",
                rowHeight = 180,
                gap = 16,
                paddingX = 6,
                pendingMs = 300,
                reveal = false,
                embiggenMs = 600,
                prefetchMs = 130,
                revealMs = 2,
                hoverScale = 10
            })) return; // henüz görünür değil — rebuild gelmesin, sonraki render'da tekrar dene
            _masonryInitialized = true;
            // Records the starting signature, so the first render after init does not also trigger
            // a rebuild.
            _lastMasonrySig = ComputeCardSig();
        }
        else
        {
            // Rebuild yalnız signature değişince.
            var curSig = ComputeCardSig();
            if (curSig != _lastMasonrySig)
            {
                _lastMasonrySig = curSig;
                // With no cards the container is hidden and no rebuild is requested, but the
                // signature is still stored, so the next non-empty result differs and causes a
                // rebuild.
                if (FilteredCards.Count > 0)
                {
                    // JS failures here are swallowed, so a failed rebuild leaves the old layout in
                    // place instead of breaking the render.
                    try { await JS.InvokeVoidAsync("MasonryGallery.rebuild", MasonrySelector); }
                    catch { }
                }
            }
        }

        // Infinite-scroll sentinel (window.InfiniteScroll) — görüş alanına gelince OnSentinelInView
        // görünür limiti artırır.
        if (_visibleCount < FilteredCards.Count)
        {
            // Attaches at most once; a false result leaves the flag unset, so the attach is tried
            // again on the next render.
            if (!_sentinelAttached && _dotNetRef != null)
            {
                // Passes the scroll container and the name of the [JSInvokable] callback along
                // with the object reference.
                var ok = await JS.InvokeAsync<bool>("InfiniteScroll.attach", SentinelSelector, ScrollSelector, _dotNetRef, nameof(OnSentinelInView));
                _sentinelAttached = ok;
            }
        }
        else if (_sentinelAttached)
        {
            // Once every filtered card is shown, the sentinel element is no longer rendered, so
            // the observer is detached and the flag is reset.
            try { await JS.InvokeVoidAsync("InfiniteScroll.detach", SentinelSelector); } catch { }
            _sentinelAttached = false;
        }

        // Hover video: kartların üzerine gelince video önizleme.
        if (_masonryInitialized)
        {
            // Runs again after every render while the masonry is initialized.
            try { await JS.InvokeVoidAsync("AiAssetsUtils.bindBrowseHoverVideos", MasonrySelector); }
            catch { }
        }
    }

    /// <summary>Infinite-scroll sentinel görünür oldu — bir sonraki tranşı aç.</summary>
    [JSInvokable]
    public async Task OnSentinelInView()
    {
        // Triggered from JS. With 75 filtered cards, _visibleCount goes from 30 to 60 and then to
        // 75 on the next call; later calls return at once.
        var filtered = FilteredCards;
        if (_visibleCount >= filtered.Count) return;
        _visibleCount = System.Math.Min(_visibleCount + PageSize, filtered.Count);
        // InvokeAsync puts the re-render on the component's dispatcher, because this call comes in
        // from JS interop.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Resetting both flags here makes the next opening of the modal run MasonryGallery.init and
    /// InfiniteScroll.attach from scratch.
    /// </summary>
    private async Task TeardownAsync()
    {
        // Hover-video teardown.
        try { await JS.InvokeVoidAsync("AiAssetsUtils.destroyBrowseVideos"); }
        catch { }

        // Infinite-scroll sentinel'i ayır.
        if (_sentinelAttached)
        {
            try { await JS.InvokeVoidAsync("InfiniteScroll.detach", SentinelSelector); }
            catch { }
            _sentinelAttached = false;
        }

        // Masonry grubunu JS tarafında kaldır.
        if (_masonryInitialized)
        {
            try { await JS.InvokeVoidAsync("MasonryGallery.destroy", MasonrySelector); }
            catch { }
            _masonryInitialized = false;
        }
    }

    private void OnCardClick(int templateLocalId)
    {
        // Card toggles selection only. Single template swap + editing now lives in
        // TemplateEditorStepEditorPick — pick a layer on the source image first, then choose
        // another template from the gallery to swap.
        var card = _cards.FirstOrDefault(c => c.LocalId == templateLocalId);
        bool alreadyAdded = card?.AddedToCurrentEvent ?? false;
        // A card that is missing or already added only logs telemetry and leaves the selection
        // unchanged.
        if (card == null || alreadyAdded) // Skip cards that are already added to event
        {
            Telemetry.Log("template_library_card_toggled", ("browse_tab", ViewModel.BrowseTab ?? ""), ("selected_count", _selectedIds.Count), ("already_added", alreadyAdded));
            return;
        }

        // Remove returns false when the id was not selected, and the id is then added, so a single
        // click toggles it.
        if (!_selectedIds.Remove(templateLocalId))
            _selectedIds.Add(templateLocalId);

        Telemetry.Log("template_library_card_toggled", ("browse_tab", ViewModel.BrowseTab ?? ""), ("selected_count", _selectedIds.Count), ("already_added", false));
        StateHasChanged();
    }

    private void CloseBrowseModalWithTelemetry()
    {
        // The selection is not cleared here; it is reset when the modal is next opened, through
        // OnVmChanged.
        Telemetry.Log("template_library_closed", ("browse_tab", ViewModel.BrowseTab ?? ""), ("selected_count", _selectedIds.Count));
        ViewModel.CloseBrowseModal();
    }

    // Selected cards that aren't already added — what the Add button will actually do.
    // Already-added cards are skipped in OnAdd.
    private int _addableSelectedCount => _selectedIds.Count(id => _cards.FirstOrDefault(c => c.LocalId == id)?.AddedToCurrentEvent == false);

    private async Task OnAdd()
    {
        var selectedCount = _selectedIds.Count;
        var addedIds = new List<int>();
        // Loops over a copy, so the set can be cleared afterwards without touching the
        // enumeration.
        foreach (int id in _selectedIds.ToList())
        {
            var card = _cards.FirstOrDefault(c => c.LocalId == id);
            // Skips cards that are already added; an id with no card in the current list is still
            // passed to AddTemplateToCurrentEvent.
            if (card?.AddedToCurrentEvent ?? false) continue;
            // Only ids for which AddTemplateToCurrentEvent returns true are collected, so the
            // telemetry count and the mode check reflect real additions.
            if (ViewModel.AddTemplateToCurrentEvent(id))
                addedIds.Add(id);
        }
        Telemetry.Log("templates_added_to_event", ("browse_tab", ViewModel.BrowseTab ?? ""), ("selected_count", selectedCount), ("added_count", addedIds.Count));
        _selectedIds.Clear();
        // The modal closes before the mode-suggestion await, so any prompt appears with the
        // library already hidden.
        ViewModel.CloseBrowseModal();

        // Mod uyusmazligi → prompt.
        if (addedIds.Count > 0) await ModeSuggest.CheckAndOfferAsync(addedIds);
    }

    private async Task OnDeleteSelected()
    {
        // Guards against an empty selection, which the dimmed button might not fully block.
        if (_selectedIds.Count == 0) return;
        // Takes a snapshot of the ids, so the confirmation count and the deleted set stay fixed
        // even if the selection changes while the dialog is open.
        var idsToDelete = _selectedIds.ToList();
        // Deletion and clearing the selection happen only inside the callback passed with the
        // Delete label, so nothing is removed unless the dialog service invokes that callback.
        await UserDialogs.ShowDialogMessageAsync(
            UserDialogNotifierType.Warning,
            L10n.F("DeleteTemplatesConfirmation", idsToDelete.Count),
            L10n.Text("DeleteTemplatesTitle", "Template"),
            L10n["Delete"],
            async () =>
            {
                // Deletes one template at a time, awaiting each deletion before starting the next.
                foreach (int id in idsToDelete)
                    await ViewModel.DeleteTemplateFromLibrary(id);
                Telemetry.Log("templates_deleted_from_library", ("browse_tab", ViewModel.BrowseTab ?? ""), ("selected_count", idsToDelete.Count));
                _selectedIds.Clear();
            },
            L10n["Cancel"]);
        // Re-renders once the dialog call returns, so the list and the button counts show any
        // deletions.
        StateHasChanged();
    }

    private void OnVmChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Modal her açılışta taze başlasın: seçimi sıfırla + arama/filtre/offset resetle.
        if (e.PropertyName == nameof(TemplateEditorViewModel.ShowBrowseModal) && ViewModel.ShowBrowseModal)
        {
            _selectedIds.Clear();
            _visibleCount = PageSize;
            _searchText = "";
            _layerTypeFilter = "";
            _showTypeMenu = false;
            // Discards the task of an InvokeAsync render, since this event handler cannot await
            // it.
            _ = InvokeAsync(StateHasChanged);
            return;
        }

        // Diğer her PropertyChanged — throttled re-render.
        ScheduleThrottledRender();
    }

    public void Dispose()
    {
        // Clears the galleries-active flag set in OnInitialized and unsubscribes, so the view
        // model no longer calls into this component.
        _gateTemplateService.SetGalleriesActive(false);
        ViewModel.PropertyChanged -= OnVmChanged;
        // Best-effort JS temizliği (fire-and-forget).
        try { _ = JS.InvokeVoidAsync("AiAssetsUtils.destroyBrowseVideos"); }
        catch { }
        if (_sentinelAttached)
            try { _ = JS.InvokeVoidAsync("InfiniteScroll.detach", SentinelSelector); }
            catch { }
        if (_masonryInitialized)
            try { _ = JS.InvokeVoidAsync("MasonryGallery.destroy", MasonrySelector); }
            catch { }
        // The reference is released after the detach calls are queued, which ends JS callbacks
        // into OnSentinelInView.
        _dotNetRef?.Dispose();
    }

    /// <summary>
    /// These selectors must match the ids rendered in the markup: browseLibraryMasonry,
    /// browseLibraryScroll and browseLibrarySentinel.
    /// </summary>
    private const string MasonrySelector = "#browseLibraryMasonry";
    private const string ScrollSelector = "#browseLibraryScroll";
    private const string SentinelSelector = "#browseLibrarySentinel";
    // Infinite-scroll: _visibleCount limitli slice render edilir; kullanıcı sentinel'e ulaşınca artar.
    private const int PageSize = 30;
    /// <summary>
    /// Set only after MasonryGallery.init returns true and cleared by TeardownAsync; it decides
    /// between init and rebuild and whether hover binding runs.
    /// </summary>
    private bool _masonryInitialized;
    /// <summary>
    /// Holds the last signature from ComputeCardSig; comparing against it makes sure a rebuild
    /// happens only when the visible card set, the source or the filters change.
    /// </summary>
    private string _lastMasonrySig = "";
    /// <summary>
    /// Becomes true only after a successful InfiniteScroll.attach; it stops a second attach and
    /// decides whether detach is needed.
    /// </summary>
    private bool _sentinelAttached;
    private DotNetObjectReference<BrowseLibraryModal>? _dotNetRef;
}
