/*
 * Renders the template selection screen: shared booth style components, a remote-screen binding, a
 * CSS block filled from view-model colors, optional background media, an idle timeout bar, a
 * header with back button and logo, and a masonry grid of template cards. Card clicks, the back
 * button and remote "back"/"choice" actions all end in view-model calls. The view model's
 * StateChanged event and Templates.CollectionChanged trigger re-renders. After every render the JS
 * masonry layout is initialized once and then rebuilt, and a viewport video observer is attached.
 * Dispose removes both handlers, tears down the JS side and disposes the view model.
 */
using System.Collections.Specialized;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Styles;
using GalriVio.Client.RemoteControlLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.TemplateManagementLibrary.Interfaces;
using GalriVio.Client.TemplateManagementLibrary.Models.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.RemoteControlLibrary.Core.Enums;
using GalriVio.RemoteControlLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.Pages;

public class TemplatePage : ComponentBase, IDisposable
{
    [Inject] private ITemplateFlowHost FlowHost { get; set; } = default!;

    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private SettingsL10n L10n { get; set; } = default!;
    [Inject] private TemplatePageBlazorViewModel ViewModel { get; set; } = default!;
    /// <summary>
    /// Static, so it is evaluated once per process; a phone idiom selects the smaller masonry
    /// options in OnAfterRenderAsync.
    /// </summary>
    private static readonly bool _isMobile = Microsoft.Maui.Devices.DeviceInfo.Idiom == Microsoft.Maui.Devices.DeviceIdiom.Phone;

    /// <summary>
    /// Must match the id written on the grid container ("templateMasonry"); every MasonryGallery
    /// and video-observer call passes this selector.
    /// </summary>
    private const string MasonrySelector = "#templateMasonry";
    /// <summary>
    /// Set only after MasonryGallery.init returns, so it decides init versus rebuild on later
    /// renders and whether Dispose calls destroy.
    /// </summary>
    private bool _masonryInitialized;
    /// <summary>
    /// Held in a field so Dispose can remove the same delegate instance it added; a new lambda
    /// would not match and would stay subscribed.
    /// </summary>
    private NotifyCollectionChangedEventHandler? _collectionHandler;

    /// <summary>
    /// Sequence numbers are fixed per source position, and the loop reuses 63–89 for every card,
    /// which Blazor's diff relies on to match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<BoothVariables>(0);
        __builder.CloseComponent();
        __builder.AddMarkupContent(1, "\r\n");
        __builder.OpenComponent<BoothBase>(2);
        __builder.CloseComponent();
        __builder.AddMarkupContent(3, "\r\n");
        __builder.OpenComponent<BoothComponents>(4);
        __builder.CloseComponent();
        __builder.AddMarkupContent(5, "\r\n");
        __builder.OpenComponent<BoothLayout>(6);
        __builder.CloseComponent();
        __builder.AddMarkupContent(7, "\r\n");
        __builder.OpenComponent<BoothTemplatesStyles>(8);
        __builder.CloseComponent();
        __builder.AddMarkupContent(9, "\r\n\r\n");

        __builder.OpenComponent<RemoteScreenBinding>(10);
        __builder.AddComponentParameter(11, "BackgroundKey", "TemplateScreenBackground");
        __builder.AddComponentParameter(12, "ScreenKey", "template");
        // The binding receives delegates rather than values, so the remote side gets fresh state
        // from BuildRemoteState whenever it calls Build.
        __builder.AddComponentParameter(13, "Build", new Func<KioskState>(BuildRemoteState));
        __builder.AddComponentParameter(14, "Execute", new Func<string, IReadOnlyDictionary<string, string>?, Task<bool>>(ExecuteRemoteAsync));
        __builder.CloseComponent();
        __builder.AddMarkupContent(15, "\r\n\r\n");

        // The custom properties are read from the view model on each render, so a color change
        // shows only after StateHasChanged runs.
        __builder.OpenElement(16, "style");
        __builder.AddMarkupContent(17, "\r\n    :root {\r\n        --booth-bg: ");
        __builder.AddContent(18, ViewModel.BackgroundColorStyle);
        __builder.AddMarkupContent(19, ";\r\n        --booth-btn-primary: ");
        __builder.AddContent(20, ViewModel.ButtonBgCss);
        __builder.AddMarkupContent(21, ";\r\n        --booth-btn-text: ");
        __builder.AddContent(22, ViewModel.ButtonTextColor);
        __builder.AddMarkupContent(23, ";\r\n        /* Başlık (.tpl-title) → Primary renk (solid veya gradient — ayara göre) */\r\n        --booth-cta-gradient: ");
        __builder.AddContent(24, ViewModel.PrimaryColorCss);
        __builder.AddMarkupContent(25, ";\r\n    }\r\n\r\n    /* Scrollbar: ince mor thumb; track şeffaf + html'de booth arka planı (yoksa sağda beyaz şerit görünür).\r\n       GalleryPage ile aynı görünüm; scroll eden .tpl-screen (fixed inset:0, overflow-y:auto). */\r\n    html {\r\n        background: var(--booth-bg);\r\n    }\r\n    .tpl-screen {\r\n        scrollbar-width: thin;\r\n        scrollbar-color: rgba(182, 146, 246, 0.55) transparent;\r\n    }\r\n    .tpl-screen::-webkit-scrollbar {\r\n        width: 5px;\r\n    }\r\n    .tpl-screen::-webkit-scrollbar-track {\r\n        background: transparent;\r\n    }\r\n    .tpl-screen::-webkit-scrollbar-thumb {\r\n        background: rgba(182, 146, 246, 0.5);\r\n        border-radius: 999px;\r\n    }\r\n    .tpl-screen::-webkit-scrollbar-thumb:hover {\r\n        background: rgba(182, 146, 246, 0.75);\r\n    }\r\n\r\n    @media (max-width: 768px) {\r\n        .tpl-screen { padding: 16px 20px 20px; }\r\n        .tpl-title { font-size: 36px !important; margin-top: 16px; margin-bottom: 16px; }\r\n    }\r\n    @media (max-height: 500px) and (orientation: landscape) {\r\n        .tpl-screen { padding: 6px 16px 12px; }\r\n        .tpl-title { margin-top: 2px; margin-bottom: 6px; }\r\n    }\r\n");
        __builder.CloseElement();

        if (ViewModel.HasBackgroundMedia)
        {
            __builder.OpenElement(26, "div");
            __builder.AddAttribute(27, "class", "booth-bg");
            // Invariant culture keeps a dot separator on any locale; "0.##" trims trailing zeros,
            // e.g. 0.5 → "0.5", 0.333 → "0.33", 1 → "1".
            __builder.AddAttribute(28, "style", "opacity: " + ViewModel.BgOpacity.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + ";");
            if (ViewModel.IsBackgroundVideo)
            {
                __builder.OpenComponent<BoothBackgroundVideo>(29);
                __builder.AddComponentParameter(30, "Src", ViewModel.BackgroundMediaSrc);
                __builder.CloseComponent();
            }
            else
            {
                __builder.OpenElement(31, "img");
                __builder.AddAttribute(32, "src", ViewModel.BackgroundMediaSrc);
                __builder.AddAttribute(33, "alt");
                __builder.AddAttribute(34, "style", "opacity:1;");
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        __builder.OpenComponent<TimeoutBar>(35);
        // Always true, so the countdown runs whenever this page is shown and its expiry calls
        // OnTimeoutExpiredAsync.
        __builder.AddComponentParameter(36, "IsRunning", true);
        __builder.AddComponentParameter(37, "OnTimedOut", EventCallback.Factory.Create(this, OnTimeoutExpiredAsync));
        __builder.CloseComponent();
        __builder.AddMarkupContent(38, "\r\n\r\n");

        __builder.OpenElement(39, "div");
        __builder.AddAttribute(40, "class", "tpl-screen");

        __builder.OpenElement(41, "div");
        __builder.AddAttribute(42, "style", "display:flex; align-items:center; position:relative; height:44px; margin-bottom:4px;");
        __builder.OpenElement(43, "button");
        __builder.AddAttribute(44, "class", "cancel-btn");
        __builder.AddAttribute(45, "style", "position:relative; z-index:10; height:44px; display:flex; align-items:center;");
        // The Action is bound to the view model instance present at render time.
        __builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(ViewModel.GoBack)));
        __builder.AddContent(47, ViewModel.GoBackButtonText);
        __builder.CloseElement();
        if (ViewModel.LogoEnabled)
        {
            __builder.OpenElement(48, "div");
            __builder.AddAttribute(49, "style", "position:absolute; left:50%; transform:translateX(-50%); height:44px; display:flex; align-items:center;");
            __builder.OpenElement(50, "img");
            // With the logo enabled but no logo media set, the bundled default image is shown.
            __builder.AddAttribute(51, "src", ViewModel.HasLogo ? ViewModel.LogoMediaSrc : "img/defaultlogo.png");
            __builder.AddAttribute(52, "alt", "Logo");
            __builder.AddAttribute(53, "style", "height:44px; width:auto; max-width:40vw; object-fit:contain;");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(54, "\r\n\r\n    ");

        __builder.OpenElement(55, "h1");
        __builder.AddAttribute(56, "class", "tpl-title");
        __builder.AddAttribute(57, "style", "margin-top:16px;");
        __builder.AddContent(58, ViewModel.TemplateTitleText);
        __builder.CloseElement();
        __builder.AddMarkupContent(59, "\r\n\r\n    ");

        __builder.OpenElement(60, "div");
        __builder.AddAttribute(61, "class", "masonry-container effects-masonry masonry-loading");
        __builder.AddAttribute(62, "id", "templateMasonry");
        // Counts position in Templates and is written as data-order-id; it is independent of
        // LocalId.
        int orderIndex = 0;
        foreach (TemplateCurrentEventViewModel template in ViewModel.Templates)
        {
            // Copied into a per-iteration local so each card's click lambda captures its own id.
            int localId = template.LocalId;
            string title = template.Title;
            string thumbnailSrc = ViewModel.GetTemplateThumbnailSrc(template);
            string videoSrc = ViewModel.GetTemplateVideoSrc(template);
            // Zero or negative ratios fall back to 1.33, e.g. 0 → 1.33 while 1.5 stays 1.5.
            double aspectRatio = template.AspectRatio > 0d ? template.AspectRatio : 1.33;
            bool isDisabled = template.Disabled;

            __builder.OpenElement(63, "div");
            __builder.AddAttribute(64, "class", "masonry-item tpl-card");
            __builder.AddAttribute(65, "data-order-id", (object)orderIndex);
            __builder.AddAttribute(66, "data-aspect-ratio", aspectRatio.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // A null value leaves the style attribute out. Disabled cards still get the click
            // handler below; only the remote path filters them out.
            __builder.AddAttribute(67, "style", isDisabled ? "position:relative;opacity:0.45;filter:grayscale(0.6);" : null);
            __builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnTemplateClicked(localId)));

            if (isDisabled)
            {
                // The lock badge uses pointer-events:none so taps on it still reach the card's
                // onclick.
                __builder.AddMarkupContent(69, "<div style=\"position:absolute;top:10px;right:10px;z-index:2;width:34px;height:34px;border-radius:50%;background:rgba(17,24,39,0.7);display:flex;align-items:center;justify-content:center;pointer-events:none;\"><svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"#FDB022\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><rect x=\"3\" y=\"11\" width=\"18\" height=\"11\" rx=\"2\" ry=\"2\"></rect><path d=\"M7 11V7a5 5 0 0 1 10 0v4\"></path></svg></div>");
            }

            // Media precedence is video (with the thumbnail as poster), then image, then a
            // gradient placeholder; both helpers must return non-null, since an empty string means
            // "none".
            if (videoSrc.Length > 0)
            {
                __builder.OpenElement(70, "video");
                __builder.AddAttribute(71, "class", "tpl-card-img");
                __builder.AddAttribute(72, "src", videoSrc);
                __builder.AddAttribute(73, "poster", thumbnailSrc);
                __builder.AddAttribute(74, "loop");
                __builder.AddAttribute(75, "muted");
                __builder.AddAttribute(76, "playsinline");
                __builder.AddAttribute(77, "style", "object-fit:cover;");
                __builder.CloseElement();
            }
            else if (thumbnailSrc.Length > 0)
            {
                __builder.OpenElement(78, "img");
                __builder.AddAttribute(79, "class", "tpl-card-img");
                __builder.AddAttribute(80, "src", thumbnailSrc);
                __builder.AddAttribute(81, "alt", title);
                __builder.AddAttribute(82, "style", "object-fit:cover;");
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(83, "div");
                __builder.AddAttribute(84, "class", "tpl-card-preview");
                // The placeholder gradient runs from the primary color to the background color at
                // 135 degrees.
                __builder.AddAttribute(85, "style", "background: linear-gradient(135deg, " + ViewModel.PrimaryColor + ", " + ViewModel.BackgroundColor + "); align-items:center; padding-bottom:0;");
                __builder.AddMarkupContent(86, "<svg width=\"40\" height=\"40\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"rgba(255,255,255,0.55)\" stroke-width=\"1.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><rect x=\"3\" y=\"3\" width=\"18\" height=\"18\" rx=\"2\" ry=\"2\"></rect>\r\n                            <circle cx=\"8.5\" cy=\"8.5\" r=\"1.5\"></circle>\r\n                            <polyline points=\"21 15 16 10 5 21\"></polyline></svg>");
                __builder.CloseElement();
            }

            // When ShowTitle is false the name is hidden here, and BuildRemoteState sends an empty
            // label to match.
            if (template.ShowTitle)
            {
                __builder.OpenElement(87, "span");
                __builder.AddAttribute(88, "class", "tpl-card-name");
                __builder.AddContent(89, title);
                __builder.CloseElement();
            }

            __builder.CloseElement();
            orderIndex++;
        }
        // The first close ends the masonry container, the second ends the .tpl-screen wrapper.
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(90, "\r\n\r\n");

        __builder.OpenComponent<DashboardButtonComponent>(91);
        __builder.CloseComponent();
    }

    // İdle süresi dolunca ana ekrana dön. OnTimedOut parametresi TimeoutBar render içinde bağlanır.
    private async Task OnTimeoutExpiredAsync()
    {
        // Navigation happens first; the re-render is marshalled through InvokeAsync onto the
        // renderer's context.
        FlowHost.NavigateToHome();
        await InvokeAsync(StateHasChanged);
    }

    protected override void OnInitialized()
    {
        // The selection voice plays once per page initialization, before any subscriptions.
        FlowHost.PlaySelectionVoice();
        ViewModel.StateChanged += OnStateChanged;
        // On a collection change: request a render, yield, then rebuild the layout. Failures are
        // swallowed because the handler runs as async void and an escaped exception would go
        // unobserved.
        _collectionHandler = async (_, _) =>
        {
            try
            {
                await InvokeAsync(StateHasChanged);
                // Yields so the rebuild call runs in a later continuation than the render request.
                await Task.Yield();
                await JS.InvokeVoidAsync("MasonryGallery.rebuild", MasonrySelector);
            }
            catch
            {
                // Renderer gone or script call failed; a later render rebuilds the layout.
            }
        };
        ViewModel.Templates.CollectionChanged += _collectionHandler;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // If init throws, the flag stays false and the next render tries init again; that
        // exception is not caught here.
        if (!_masonryInitialized)
        {
            // Phones get 170px columns, 14px gap and a 600px fixed height; other devices 250px,
            // 24px and 0. minColumns is 4 on both.
            await JS.InvokeVoidAsync("MasonryGallery.init",
                MasonrySelector, new
                {
                    itemSelector = ".masonry-item",
                    columnWidth = _isMobile ? 170 : 250,
                    gap = _isMobile ? 14 : 24,
                    minColumns = _isMobile ? 4 : 4,   // min cols
                    maxColumns = _isMobile ? 0 : 300,    // max cols → mobil sınırsız, desktop 300
                    isKeyboardNavigation = false,
                    nativeScroll = false,
                    fixedHeight = _isMobile ? 600 : 0,
                    overscan = 130,
                    visiblePoolMultiplier = 2,
                    resizeDebounceMs = 12
                });
            _masonryInitialized = true;
        }
        else
        {
            // Every later render rebuilds, including renders started by the collection handler,
            // which also calls rebuild itself.
            await JS.InvokeVoidAsync("MasonryGallery.rebuild", MasonrySelector);
        }

        // Tile'lardaki <video>'lara viewport observer'ı tak — görünür olanlar
        // oynar, dışarıdakiler durur. Re-render'larda eklenen yeni tile'lara
        // mutation observer ile re-attach olur.
        try
        {
            // Errors here are swallowed, so a missing or torn-down script does not fail the
            // render.
            await JS.InvokeVoidAsync("AiAssetsUtils.observeViewportVideos", MasonrySelector);
        }
        catch { /* ignore initial/teardown edges */ }
    }

    /// <summary>
    /// async void because it is attached directly to the view model's StateChanged event.
    /// </summary>
    private async void OnStateChanged()
    {
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Single entry point shared by on-screen card clicks and the remote "choice" action.
    /// </summary>
    private void OnTemplateClicked(int localId)
    {
        ViewModel.TemplateClicked(localId);
    }

    /// <summary>
    /// Action id shared by BuildRemoteState, which advertises it, and ExecuteRemoteAsync, which
    /// matches it.
    /// </summary>
    private const string RemoteBack = "back";

    private KioskState BuildRemoteState()
    {
        // A snapshot of the current title, back action and choices, rebuilt on each call.
        var state = new KioskState { Title = ViewModel.TemplateTitleText };
        state.Actions.Add(new RemoteAction { Id = RemoteBack, Label = ViewModel.GoBackButtonText, Style = RemoteActionStyle.Secondary });
        // Disabled templates are left out. Each choice id is LocalId in invariant culture, e.g. 42
        // → "42", which ExecuteRemoteAsync parses back.
        state.Choices = ViewModel.Templates.Where(t => !t.Disabled).Select(t => new RemoteChoice
        {
            Id = t.LocalId.ToString(System.Globalization.CultureInfo.InvariantCulture),
            Label = t.ShowTitle ? t.Title : string.Empty,
            ImageCloudId = t.Template?.CoverImageCloudId,
            ImageMediaType = t.MediaType == GalriVio.UserDataLibrary.Core.Models.Dto.MediaType.Video
                ? RemoteMediaType.Video : RemoteMediaType.Image,
        }).ToList();
        return state;
    }

    private Task<bool> ExecuteRemoteAsync(string actionId, IReadOnlyDictionary<string, string>? args)
    {
        // "back" always succeeds and returns true.
        if (actionId == RemoteBack) { ViewModel.GoBack(); return Task.FromResult(true); }
        // A choice needs a non-null args map whose "id" parses as an integer matching an enabled
        // template; e.g. "42" with template 42 enabled → true, while "abc", a missing id or a
        // disabled template falls through to false.
        if (actionId == "choice"
            && args is not null && args.TryGetValue("id", out var sid)
            && int.TryParse(sid, System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out var localId)
            && ViewModel.Templates.Any(t => t.LocalId == localId && !t.Disabled))
        {
            OnTemplateClicked(localId);
            return Task.FromResult(true);
        }
        // Any other action id, or a choice that fails a check, reports false to the remote
        // binding.
        return Task.FromResult(false);
    }

    /// <summary>
    /// Unsubscribes before tearing down so no handler runs against a disposed view model.
    /// </summary>
    public void Dispose()
    {
        ViewModel.StateChanged -= OnStateChanged;
        if (_collectionHandler != null)
        {
            ViewModel.Templates.CollectionChanged -= _collectionHandler;
        }
        if (_masonryInitialized)
        {
            // Fire-and-forget: the task is discarded, so the try only catches a synchronous throw
            // from the call itself.
            try { _ = JS.InvokeVoidAsync("MasonryGallery.destroy", MasonrySelector); }
            catch { /* already disposed */ }
        }
        // The observer is released even when masonry never initialized, since it is attached after
        // every render regardless.
        try { _ = JS.InvokeVoidAsync("AiAssetsUtils.unobserveViewportVideos", MasonrySelector); }
        catch { /* already disposed */ }
        // The injected view model is disposed last, after both of its events are detached.
        ViewModel.Dispose();
    }
}
