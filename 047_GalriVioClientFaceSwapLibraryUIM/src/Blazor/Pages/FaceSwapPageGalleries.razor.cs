/*
 * Renders the face-swap gallery picker as a hand-built Blazor render tree and keeps it in step
 * with an injected view model, a remote-control binding and a script-side masonry layout. The view
 * model supplies theme colors, texts and the Galleries collection. Its StateChanged event and the
 * collection's CollectionChanged event both trigger re-renders, and collection changes also ask
 * the script to rebuild the layout. A card tap and a remote "choice" command both end in
 * SelectGallery, while the on-screen button and the remote "back" action both end in GoBack.
 * Dispose detaches both handlers, tears down the layout if it was built and disposes the view
 * model.
 */
using GalriVio.Client.AudioProcessorLibrary.Services;
using GalriVio.Client.AuthLibrary.Extensions;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FaceSwapLibrary.Models.ViewModels;
using GalriVio.Client.FaceSwapLibrary.Services;
using GalriVio.Client.FaceSwapLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.InAppLibrary.Interfaces;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Styles;
using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using GalriVio.Client.RemoteControlLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.Audio;
using GalriVio.RemoteControlLibrary.Core.Enums;
using GalriVio.RemoteControlLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Maui.Devices;
using System.Collections.Specialized;
using System.Globalization;
using FoundationMediaHelper = GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Services.BlazorMediaHelperService;

namespace GalriVio.Client.FaceSwapLibrary.UI.MAUI.Blazor.Pages
{
    // The "Select your masterpiece" gallery list (FaceSwapGalleriesScreen). Galleries are laid out
    // in the #faceSwapGalleryMasonry div, each card carrying its gallery's AspectRatio; a card shows
    // the gallery cover, a mosaic of its images or a placeholder, plus its title when enabled.
    // Tapping any card selects that gallery.
    public class FaceSwapPageGalleries : ComponentBase, IDisposable
    {
        /// <summary>
        /// The id selector used by every MasonryGallery script call; the render tree strips the
        /// leading '#' to set the container's id attribute, so the element and the script calls
        /// stay matched through this one constant.
        /// </summary>
        private const string MasonrySelector = "#faceSwapGalleryMasonry";

        /// <summary>
        /// Raw SVG markup written with AddMarkupContent, so it must stay well-formed HTML; both
        /// placeholder branches of a card use it.
        /// </summary>
        private const string PlaceholderIcon =
            "<svg width=\"40\" height=\"40\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"rgba(255,255,255,0.55)\" stroke-width=\"1.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><rect x=\"3\" y=\"3\" width=\"18\" height=\"18\" rx=\"2\" ry=\"2\"></rect>\r\n                                <circle cx=\"8.5\" cy=\"8.5\" r=\"1.5\"></circle>\r\n                                <polyline points=\"21 15 16 10 5 21\"></polyline></svg>";

        /// <summary>
        /// Static, so it is read once when the type is first used; it picks the phone or
        /// wider-screen options passed to the script init call.
        /// </summary>
        private static readonly bool _isMobile = DeviceInfo.Idiom == DeviceIdiom.Phone;

        // Masonry is initialized once after the first render and rebuilt after later renders and
        // whenever Galleries is mutated.
        private bool _masonryInitialized;
        /// <summary>
        /// Kept in a field so Dispose can unsubscribe the same delegate instance; a freshly written
        /// lambda would not match, and the handler would stay attached.
        /// </summary>
        private NotifyCollectionChangedEventHandler? _galleriesCollectionChanged;

        // One-time success banner, shown when the session selection asks for it.
        private bool _showSuccessOverlay = false;
        /// <summary>
        /// Adds the "active" class to the banner; it is true only during the visible phase of the
        /// timed sequence in OnAfterRenderAsync.
        /// </summary>
        private bool _successActive = false;
        /// <summary>
        /// Set before the first await of the banner sequence, so later renders that re-enter
        /// OnAfterRenderAsync do not start the sequence again.
        /// </summary>
        private bool _successHandled = false;
        /// <summary>
        /// Filled once in OnInitialized and shown as the banner text.
        /// </summary>
        private string _cloudImportSuccessText = string.Empty;

        // The live KioskCommand consumer. Next goes through SelectGallery (the same path a card
        // tap takes); every unknown id is simply ignored.
        private const string RemoteBack = "back";

        /// <summary>
        /// Its current license data decides whether remote choices are offered and accepted.
        /// </summary>
        [Inject]
        private IDeviceLicenseInfoManager RemoteLicense { get; set; } = default!;

        [Inject]
        private IJSRuntime JS { get; set; } = default!;

        [Inject]
        private IGuestContentTexts Texts { get; set; } = default!;

        /// <summary>
        /// Injected as this type but cast to FoundationMediaHelper while rendering cards; that cast
        /// throws an InvalidCastException if the injected instance is not that type.
        /// </summary>
        [Inject]
        private BlazorMediaHelperService MediaHelper { get; set; } = default!;

        /// <summary>
        /// Read once in OnInitialized to decide whether the success banner is shown at all.
        /// </summary>
        [Inject]
        private FaceSwapSessionSelection Selection { get; set; } = default!;

        /// <summary>
        /// Dispose calls this view model's Dispose, after both event handlers have been removed
        /// from it.
        /// </summary>
        [Inject]
        private FaceSwapGalleriesBlazorViewModel ViewModel { get; set; } = default!;

        // Choices dispatch on the exact gallery local id, never by position or label text. Served only
        // while the visitor has `aifeatures`; without it this screen goes deck-less (just Go Back)
        // and ExecuteRemoteAsync refuses any id that crosses in from a stale command queue.
        private bool RemoteAiAllowed => (RemoteLicense?.Current?.LicenseData).IsFeatureAllowed("aifeatures");

        /// <summary>
        /// Builds the state the remote binding presents: a title and a single Back action, plus one
        /// choice per gallery in collection order, but only when the feature is allowed. Each
        /// choice Id is the local id written with the invariant culture, so ExecuteRemoteAsync can
        /// parse it back exactly; local id 12 becomes "12" whatever the device locale is.
        /// </summary>
        private KioskState BuildRemoteState()
        {
            var state = new KioskState { Title = ViewModel.TitleText };
            state.Actions.Add(new RemoteAction { Id = RemoteBack, Label = ViewModel.GoBackButtonText, Style = RemoteActionStyle.Secondary });

            if (!RemoteAiAllowed)
                return state;

            // A gallery whose title is hidden on its card gets an empty label here too, and a
            // gallery with no entity gets a null cover cloud id.
            state.Choices = ViewModel.Galleries.Select(g => new RemoteChoice
            {
                Id = g.LocalId.ToString(CultureInfo.InvariantCulture),
                Label = g.ShowTitle ? g.Title : string.Empty,
                ImageCloudId = g.GalleryEntity?.CoverImageCloudId
            }).ToList();

            return state;
        }

        /// <summary>
        /// Returns true only when the command was acted on. Back is always honored. A choice needs
        /// the feature, an "id" argument that parses as an invariant integer, and a gallery with
        /// that local id in the current collection. Args {"id":"7"} with gallery 7 present select
        /// gallery 7. "7a", a missing key, null args, or an id no longer listed all fall through to
        /// false.
        /// </summary>
        private Task<bool> ExecuteRemoteAsync(string actionId, IReadOnlyDictionary<string, string>? args)
        {
            if (actionId == RemoteBack) { GoBack(); return Task.FromResult(true); }

            if (actionId == "choice"
                && RemoteAiAllowed
                && args != null
                && args.TryGetValue("id", out var idText)
                && int.TryParse(idText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var localId)
                && ViewModel.Galleries.Any(x => x.LocalId == localId))
            {
                SelectGallery(localId);
                return Task.FromResult(true);
            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// Passes only the local id; what a selection leads to is decided in the view model's
        /// CardClick.
        /// </summary>
        private void SelectGallery(int localId)
        {
            ViewModel.CardClick(localId);
        }

        private void GoBack()
        {
            ViewModel.GoBack();
        }

        /// <summary>
        /// Handler for the view model's StateChanged event, which may fire off the renderer's
        /// thread; InvokeAsync runs the re-render on the component's dispatcher.
        /// </summary>
        private void OnStateChanged()
        {
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Sequence numbers are fixed literals per source position so the renderer can match frames
        /// across renders; they must stay unique within the method and in source order. The numbers
        /// inside the gallery loop are reused for every card.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The shared style components come first and take no parameters.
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
            builder.OpenComponent<BoothTemplatesStyles>(8);
            builder.CloseComponent();
            builder.AddMarkupContent(9, "\r\n\r\n");

            // Passes BuildRemoteState and ExecuteRemoteAsync as the Build and Execute parameters,
            // together with fixed background and screen keys.
            builder.OpenComponent<RemoteScreenBinding>(10);
            builder.AddComponentParameter(11, "BackgroundKey", "FaceSwapGalleriesScreenBackground");
            builder.AddComponentParameter(12, "ScreenKey", "faceswapgalleries");
            builder.AddComponentParameter(13, "Build", new Func<KioskState>(BuildRemoteState));
            builder.AddComponentParameter(14, "Execute", new Func<string, IReadOnlyDictionary<string, string>?, Task<bool>>(ExecuteRemoteAsync));
            builder.CloseComponent();
            builder.AddMarkupContent(15, "\r\n\r\n");

            // Theme variables and screen styling.
            builder.OpenElement(16, "style");
            // The CSS custom properties are filled from view model values between fixed markup
            // pieces; --booth-btn-text and --booth-text-secondary both take ButtonTextColor.
            builder.AddMarkupContent(17, "\r\n    :root {\r\n        --booth-bg: ");
            builder.AddContent(18, ViewModel.BackgroundColorStyle);
            builder.AddMarkupContent(19, ";\r\n        --ak-bg: ");
            builder.AddContent(20, ViewModel.BackgroundColor);
            builder.AddMarkupContent(21, ";\r\n        --ak-primary: ");
            builder.AddContent(22, ViewModel.PrimaryColor);
            builder.AddMarkupContent(23, ";\r\n        --ak-secondary: ");
            builder.AddContent(24, ViewModel.SecondaryColor);
            builder.AddMarkupContent(25, ";\r\n        --ak-btn-text: ");
            builder.AddContent(26, ViewModel.ButtonTextColor);
            builder.AddMarkupContent(27, ";\r\n        /* Başlık (.tpl-title) → Primary renk (solid veya gradient — ayara göre) */\r\n        --booth-cta-gradient: ");
            builder.AddContent(28, ViewModel.PrimaryColorCss);
            builder.AddMarkupContent(29, ";\r\n        /* Go Back (.cancel-btn) → Button BG rengi (ilk render'da da temaya bağlı) */\r\n        --booth-btn-primary: ");
            builder.AddContent(30, ViewModel.ButtonBgCss);
            builder.AddMarkupContent(31, ";\r\n        --booth-btn-text: ");
            builder.AddContent(32, ViewModel.ButtonTextColor);
            builder.AddMarkupContent(33, ";\r\n        --booth-text-secondary: ");
            builder.AddContent(34, ViewModel.ButtonTextColor);
            builder.AddMarkupContent(35,
                ";\r\n    }\r\n\r\n" +
                "    /* Scrollbar: ince mor thumb; track şeffaf + html'de booth arka planı (yoksa sağda beyaz şerit görünür).\r\n" +
                "       AIEffectPage ile aynı görünüm; .tpl-screen (fixed inset:0, overflow-y:auto) scroll eder. */\r\n" +
                "    html {\r\n        background: var(--booth-bg);\r\n    }\r\n" +
                "    .tpl-screen {\r\n        scrollbar-width: thin;\r\n        scrollbar-color: rgba(182, 146, 246, 0.55) transparent;\r\n    }\r\n" +
                "    .tpl-screen::-webkit-scrollbar {\r\n        width: 5px;\r\n    }\r\n" +
                "    .tpl-screen::-webkit-scrollbar-track {\r\n        background: transparent;\r\n    }\r\n" +
                "    .tpl-screen::-webkit-scrollbar-thumb {\r\n        background: rgba(182, 146, 246, 0.5);\r\n        border-radius: 999px;\r\n    }\r\n" +
                "    .tpl-screen::-webkit-scrollbar-thumb:hover {\r\n        background: rgba(182, 146, 246, 0.75);\r\n    }\r\n\r\n" +
                "    @media (max-width: 768px) {\r\n" +
                "        .tpl-screen { padding: 16px 20px 20px; }\r\n" +
                "        .tpl-title { font-size: 36px !important; margin-top: 16px; margin-bottom: 16px; }\r\n" +
                "    }\r\n");
            builder.CloseElement();

            // Optional background image or video.
            if (ViewModel.HasBackgroundMedia)
            {
                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "booth-bg");
                // Opacity is written with the invariant culture and at most two decimals, so 0.5
                // stays "0.5" on a comma-decimal locale, where "0,5" would not be valid CSS.
                builder.AddAttribute(38, "style", $"opacity: {ViewModel.BgOpacity.ToString("0.##", CultureInfo.InvariantCulture)};");

                // A video goes through the BoothBackgroundVideo component; any other media is a
                // plain img with an empty alt.
                if (ViewModel.IsBackgroundVideo)
                {
                    builder.OpenComponent<BoothBackgroundVideo>(39);
                    builder.AddComponentParameter(40, "Src", ViewModel.BackgroundMediaSrc);
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenElement(41, "img");
                    builder.AddAttribute(42, "src", ViewModel.BackgroundMediaSrc);
                    builder.AddAttribute(43, "alt");
                    builder.AddAttribute(44, "style", "opacity:1;");
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "tpl-screen");

            builder.OpenComponent<BoothLogoComponent>(47);
            builder.CloseComponent();
            builder.AddMarkupContent(48, "\r\n    ");

            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "style", "display:flex; align-items:center; position:relative; height:44px; margin-bottom:4px;");
            builder.OpenElement(51, "button");
            builder.AddAttribute(52, "class", "cancel-btn");
            builder.AddAttribute(53, "style", "position:relative; z-index:10; height:44px; display:flex; align-items:center;");
            // Calls the same GoBack as the remote back action; the EventCallback targets this
            // component, so it re-renders after the click.
            builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
            builder.AddContent(55, ViewModel.GoBackButtonText);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(56, "\r\n\r\n    ");

            builder.OpenElement(57, "h1");
            builder.AddAttribute(58, "class", "tpl-title");
            builder.AddAttribute(59, "style", "margin-top:16px;");
            builder.AddContent(60, ViewModel.TitleText);
            builder.CloseElement();
            builder.AddMarkupContent(61, "\r\n\r\n    ");

            // The masonry container and every card are passed as FeatureGate's child content,
            // under the same "aifeatures" key that RemoteAiAllowed checks on the remote path.
            builder.OpenComponent<FeatureGate>(62);
            builder.AddComponentParameter(63, "Feature", "aifeatures");
            builder.AddComponentParameter(64, "Variant", PlanLockVariant.Booth);
            builder.AddComponentParameter(65, "TelemetrySource", "faceswap_galleries_booth");
            builder.AddAttribute(66, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(67, "div");
                // The container starts with the masonry-loading class; its id attribute is the one
                // every MasonryGallery call targets.
                content.AddAttribute(68, "class", "effects-masonry masonry-loading");
                content.AddAttribute(69, "id", MasonrySelector.TrimStart('#'));

                // The cast is done once per render, not once per card.
                var media = (FoundationMediaHelper)MediaHelper;
                var placeholderStyle = $"background:linear-gradient(135deg, {ViewModel.PrimaryColor}, {ViewModel.BackgroundColor}); align-items:center; padding-bottom:0;";
                // Counter written to data-order-id, so the cards carry their collection positions
                // 0, 1, 2 and so on into the layout script.
                var order = 0;

                foreach (var gallery in ViewModel.Galleries)
                {
                    var orderId = order++;
                    // Video galleries use a cover-frame source and other galleries the full-size
                    // source; an empty string means no usable cover and leads to the fallback
                    // branches below.
                    var coverSrc = gallery.MediaType == MediaType.Video
                        ? media.GetVideoCoverSrc(gallery.MediaLocalId)
                        : media.GetMediaSrcFullSize(gallery.MediaLocalId);
                    // A zero or negative ratio falls back to 1.33, so a gallery with AspectRatio 0
                    // is laid out as if it were 1.33.
                    var aspectRatio = gallery.AspectRatio > 0d ? gallery.AspectRatio : 1.33;

                    content.OpenElement(70, "div");
                    content.AddAttribute(71, "class", "masonry-item tpl-card");
                    content.AddAttribute(72, "data-order-id", (object)orderId);
                    // The invariant culture keeps the decimal point, so 1.33 is written as "1.33"
                    // and not "1,33".
                    content.AddAttribute(73, "data-aspect-ratio", aspectRatio.ToString(CultureInfo.InvariantCulture));
                    // The lambda captures this iteration's gallery, so each card selects its own
                    // local id.
                    content.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectGallery(gallery.LocalId)));

                    if (coverSrc.Length > 0)
                    {
                        content.OpenElement(75, "img");
                        content.AddAttribute(76, "class", "tpl-card-img");
                        content.AddAttribute(77, "src", coverSrc);
                        content.AddAttribute(78, "alt", gallery.Title);
                        content.CloseElement();
                    }
                    else
                    {
                        // No cover: show the gallery's own images, or a placeholder when there are none.
                        var mosaicIds = ViewModel.GetMosaicImageLocalIds(gallery.LocalId, 4);

                        if (mosaicIds.Count == 1)
                        {
                            var singleSrc = media.GetMediaSrcFullSize(mosaicIds[0]);
                            // A single image whose source is empty still gets the placeholder
                            // instead of an img with no src.
                            if (singleSrc.Length > 0)
                            {
                                content.OpenElement(79, "img");
                                content.AddAttribute(80, "class", "tpl-card-img");
                                content.AddAttribute(81, "src", singleSrc);
                                content.AddAttribute(82, "alt", gallery.Title);
                                content.CloseElement();
                            }
                            else
                            {
                                content.OpenElement(83, "div");
                                content.AddAttribute(84, "class", "tpl-card-preview");
                                content.AddAttribute(85, "style", placeholderStyle);
                                content.AddMarkupContent(86, PlaceholderIcon);
                                content.CloseElement();
                            }
                        }
                        else if (mosaicIds.Count >= 2)
                        {
                            // Two or more ids form a mosaic. Ids whose source is empty are
                            // skipped, so the mosaic can end up holding fewer images than ids,
                            // down to none.
                            content.OpenElement(87, "div");
                            content.AddAttribute(88, "class", "tpl-card-mosaic");
                            foreach (var imageLocalId in mosaicIds)
                            {
                                var imageSrc = media.GetMediaSrcFullSize(imageLocalId);
                                if (imageSrc.Length > 0)
                                {
                                    content.OpenElement(89, "img");
                                    content.AddAttribute(90, "src", imageSrc);
                                    content.AddAttribute(91, "alt");
                                    content.CloseElement();
                                }
                            }
                            content.CloseElement();
                        }
                        else
                        {
                            // Zero ids: a placeholder tinted by a gradient from the primary color
                            // to the background color.
                            content.OpenElement(92, "div");
                            content.AddAttribute(93, "class", "tpl-card-preview");
                            content.AddAttribute(94, "style", placeholderStyle);
                            content.AddMarkupContent(95, PlaceholderIcon);
                            content.CloseElement();
                        }
                    }

                    // The same ShowTitle flag decides the remote choice label in BuildRemoteState.
                    if (gallery.ShowTitle)
                    {
                        content.OpenElement(96, "span");
                        content.AddAttribute(97, "class", "tpl-card-name");
                        content.AddContent(98, gallery.Title);
                        content.CloseElement();
                    }

                    content.CloseElement();
                }

                content.CloseElement();
            }));
            builder.CloseComponent();

            builder.CloseElement();

            // The banner is rendered after the screen container and outside FeatureGate, so it
            // does not depend on the gate's content.
            if (_showSuccessOverlay)
            {
                builder.OpenElement(99, "div");
                // "active" is appended only during the visible phase; otherwise the class string
                // ends with a trailing space.
                builder.AddAttribute(100, "class", "modal-success " + (_successActive ? "active" : ""));
                builder.AddMarkupContent(101, "<div class=\"success-icon\"><svg width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><polyline points=\"20 6 9 17 4 12\"></polyline></svg></div>\r\n        ");
                builder.OpenElement(102, "div");
                builder.AddAttribute(103, "class", "success-text");
                builder.AddContent(104, _cloudImportSuccessText);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenComponent<DashboardButtonComponent>(105);
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            // Plays the voice prompt on entry, using services fetched through ServiceHelper rather
            // than injection.
            VoiceGuidanceHelper.PlayVoiceIfEnabled(
                ServiceHelper.GetService<ISettingsService>(),
                ServiceHelper.GetService<AudioProcessorLocalService>(),
                "VoiceSelectEffect");

            // Show the success banner once when the session selection asks for it.
            if (Selection.IsGallerySuccessNeeded)
            {
                _showSuccessOverlay = true;
                // The banner text comes from the guest texts under the key "SelectNext".
                _cloudImportSuccessText = Texts.Get("SelectNext");
            }

            // Removed again in Dispose; without that, the view model would keep calling into this
            // component after disposal.
            ViewModel.StateChanged += OnStateChanged;

            // On a collection change, it re-renders, yields, and then asks the script to rebuild
            // the layout. The lambda becomes an async void handler, so an exception escaping it
            // would not return to any caller; the catch keeps any such exception inside.
            _galleriesCollectionChanged = async (_, _) =>
            {
                try
                {
                    await InvokeAsync(StateHasChanged);
                    // Yielding gives the queued render a chance to reach the DOM before the
                    // rebuild call measures the cards.
                    await Task.Yield();
                    await JS.InvokeVoidAsync("MasonryGallery.rebuild", MasonrySelector);
                }
                catch
                {
                    // Renderer gone or script call failed; a later render rebuilds the layout.
                }
            };
            ViewModel.Galleries.CollectionChanged += _galleriesCollectionChanged;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // OnLoaded is called only after the first render, so galleries it loads reach the
            // screen through the StateChanged and CollectionChanged paths.
            if (firstRender)
                ViewModel.OnLoaded(this, EventArgs.Empty); // load galleries once

            // Init runs on the first pass, before OnLoaded's galleries can appear. Every later
            // render, including those caused by the banner and by collection changes, calls
            // rebuild instead.
            if (!_masonryInitialized)
            {
                // Mobile packs two narrower cards per row with a tighter gap; desktop keeps wider
                // cards and four columns.
                await JS.InvokeVoidAsync("MasonryGallery.init",
                    MasonrySelector,
                    new
                    {
                        itemSelector = ".masonry-item",
                        minItemWidth = _isMobile ? 130 : 250,
                        gap = _isMobile ? 12 : 24,
                        columns = _isMobile ? 2 : 4,
                        breakpoint = _isMobile ? 0 : 250,
                        animate = false,
                        fitWidth = false
                    });
                _masonryInitialized = true;
            }
            else
                await JS.InvokeVoidAsync("MasonryGallery.rebuild", MasonrySelector);

            if (_showSuccessOverlay && !_successHandled)
            {
                // Both flags are set before the delays. Each StateHasChanged here re-enters
                // OnAfterRenderAsync, which then skips this block and only rebuilds the layout.
                _successHandled = true;
                _successActive = true;
                await InvokeAsync(StateHasChanged);

                // 1500ms on, then remove class, wait 550ms for exit transition.
                await Task.Delay(1500);
                _successActive = false;
                await InvokeAsync(StateHasChanged);

                // After the exit wait, the banner is removed from the tree; it is present for
                // about 2050 ms in total.
                await Task.Delay(550);
                _showSuccessOverlay = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Undoes OnInitialized and the script init in reverse: handlers first, then the layout,
        /// then the view model.
        /// </summary>
        public void Dispose()
        {
            ViewModel.StateChanged -= OnStateChanged;

            if (_galleriesCollectionChanged is not null)
                ViewModel.Galleries.CollectionChanged -= _galleriesCollectionChanged;

            if (_masonryInitialized)
            {
                // The returned task is discarded, so this catch only sees a failure thrown
                // synchronously when the call starts, not a failure of the script itself.
                try { _ = JS.InvokeVoidAsync("MasonryGallery.destroy", MasonrySelector); }
                catch { /* renderer gone */ }
            }

            // The view model is disposed last, after both handlers have been removed from it.
            ViewModel.Dispose();
        }
    }
}
