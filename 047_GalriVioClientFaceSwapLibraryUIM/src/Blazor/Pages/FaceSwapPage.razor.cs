/*
 * Renders a kiosk screen where the user picks a face-swap target from a masonry grid of image or
 * video-cover cards, built by hand with RenderTreeBuilder. Colors, background, texts and the
 * target list all come from the injected view model, and the page re-renders when that view model
 * raises StateChanged or when its Targets collection changes. After each render the JavaScript
 * MasonryGallery is initialized once and rebuilt on later renders, and a one-shot success overlay
 * plays when the session selection asks for it. The same screen is exposed to a remote controller:
 * BuildRemoteState describes it, and ExecuteRemoteAsync routes remote actions into the same GoBack
 * and SelectTarget paths as taps. Dispose removes both subscriptions, destroys the masonry and
 * disposes the view model.
 */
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
using GalriVio.Client.AudioProcessorLibrary.Services;
using GalriVio.RemoteControlLibrary.Core.Enums;
using GalriVio.RemoteControlLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace GalriVio.Client.FaceSwapLibrary.UI.MAUI.Blazor.Pages;

/// <summary>
/// FaceSwap target seçimi.
/// Agent override:
/// - .tpl-title gradient'i Primary renk (ilk render'da bile temaya bağlı)
/// - Go Back : Button BG rengi
/// </summary>
public class FaceSwapPage : ComponentBase, IDisposable
{
    #region Nav

    /// <summary>
    /// Used only when the timeout bar expires, to return to the home screen.
    /// </summary>
    [Inject] private ICaptureFlowNavigator AppNav { get; set; } = null!;

    [Inject] private IGuestContentTexts Texts { get; set; } = null!;

    #endregion Nav

    #region Constants
    /// <summary>
    /// Evaluated once per process in the static initializer. Only the phone idiom selects the
    /// compact masonry settings in OnAfterRenderAsync; every other idiom gets the wide settings.
    /// </summary>
    private static readonly bool _isMobile = Microsoft.Maui.Devices.DeviceInfo.Idiom == Microsoft.Maui.Devices.DeviceIdiom.Phone;
    /// <summary>
    /// Passed as a CSS selector to every MasonryGallery call. RenderTargets strips the '#' to
    /// produce the container id, so both stay in sync only through this one constant.
    /// </summary>
    private const string MasonrySelector = "#faceSwapTargetMasonry";
    #endregion Constants

    #region State

    /// <summary>
    /// Filled from the "SelectNext" text in OnInitialized and shown inside the success overlay.
    /// </summary>
    private string _cloudImportSuccessText = string.Empty;
    /// <summary>
    /// Chooses between init and rebuild after each render and decides whether Dispose calls
    /// destroy. If init throws, it stays false and the next render retries init.
    /// </summary>
    private bool _masonryInitialized;
    /// <summary>
    /// Kept in a field so that Dispose can remove the exact delegate instance that was added.
    /// </summary>
    private System.Collections.Specialized.NotifyCollectionChangedEventHandler? _targetsCollectionChanged;
    /// <summary>
    /// Holds the collection instance that was subscribed, so unsubscribing targets that instance
    /// whatever ViewModel.Targets returns at disposal.
    /// </summary>
    private System.Collections.Specialized.INotifyCollectionChanged? _subscribedTargets;
    /// <summary>
    /// The overlay uses three flags. This one decides whether the element exists, _successActive
    /// toggles its "active" class, and _successHandled makes the timed sequence run once even
    /// though OnAfterRenderAsync fires after every render.
    /// </summary>
    private bool _showSuccessOverlay = false;
    private bool _successActive = false;
    private bool _successHandled = false;

    #endregion State

    #region Properties

    [Inject] private IDeviceLicenseInfoManager RemoteLicense { get; set; } = null!;
    [Inject] IJSRuntime JS { get; set; } = null!;
    [Inject] BlazorMediaHelperService MediaHelper { get; set; } = null!;
    [Inject] FaceSwapSessionSelection Selection { get; set; } = null!;
    [Inject] FaceSwapBlazorViewModel ViewModel { get; set; } = null!;

    #endregion Properties

    #region Render

    /// <summary>
    /// Sequence numbers are hard-coded and must stay stable for Blazor's diffing. RenderThemeStyle
    /// is called between 15 and 36 and uses 16–35, so the numbers keep increasing through the whole
    /// method.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Shared style components are emitted first and take no parameters.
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

        // The remote binding receives delegates rather than values, so whenever it calls Build it
        // reads the view model's current state.
        builder.OpenComponent<RemoteScreenBinding>(10);
        builder.AddComponentParameter(11, "BackgroundKey", "FaceSwapScreenBackground");
        builder.AddComponentParameter(12, "ScreenKey", "faceswap");
        builder.AddComponentParameter(13, "Build", new Func<KioskState>(BuildRemoteState));
        builder.AddComponentParameter(14, "Execute", new Func<string, IReadOnlyDictionary<string, string>?, Task<bool>>(ExecuteRemoteAsync));
        builder.CloseComponent();
        builder.AddMarkupContent(15, "\r\n\r\n");

        RenderThemeStyle(builder);

        // The opacity is formatted with the invariant culture and at most two decimals: 0.756
        // becomes "0.76", and 0.5 stays "0.5" rather than "0,5" under a comma-decimal culture.
        if (ViewModel.HasBackgroundMedia)
        {
            var opacity = ViewModel.BgOpacity.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "booth-bg");
            builder.AddAttribute(38, "style", "opacity: " + opacity + ";");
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

        // The bar is always running on this screen. When it fires, OnTimeoutExpiredAsync navigates
        // home.
        builder.OpenComponent<TimeoutBar>(45);
        builder.AddComponentParameter(46, "IsRunning", true);
        builder.AddComponentParameter(47, "OnTimedOut", EventCallback.Factory.Create(this, OnTimeoutExpiredAsync));
        builder.CloseComponent();
        builder.AddMarkupContent(48, "\r\n\r\n");

        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "tpl-screen");
        builder.OpenComponent<BoothLogoComponent>(51);
        builder.CloseComponent();
        builder.AddMarkupContent(52, "\r\n    ");

        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "style", "display:flex; align-items:center; position:relative; height:44px; margin-bottom:4px;");
        builder.OpenElement(55, "button");
        builder.AddAttribute(56, "class", "cancel-btn");
        builder.AddAttribute(57, "style", "position:relative; z-index:10; height:44px; display:flex; align-items:center;");
        // The cancel button runs the same GoBack path that the remote "back" action uses.
        builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
        builder.AddContent(59, ViewModel.GoBackButtonText);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(60, "\r\n\r\n    ");

        builder.OpenElement(61, "h1");
        builder.AddAttribute(62, "class", "tpl-title");
        builder.AddAttribute(63, "style", "margin-top:16px;");
        builder.AddContent(64, ViewModel.FaceSwapTitleText);
        builder.CloseElement();
        builder.AddMarkupContent(65, "\r\n\r\n\t");

        // The target grid is handed to FeatureGate as ChildContent under the "aifeatures" key, the
        // same key RemoteAiAllowed checks, so the remote choices follow the same feature as the
        // on-screen gate.
        builder.OpenComponent<FeatureGate>(66);
        builder.AddComponentParameter(67, "Feature", "aifeatures");
        builder.AddComponentParameter(68, "Variant", PlanLockVariant.Card);
        builder.AddComponentParameter(69, "TelemetrySource", "faceswap_booth");
        builder.AddAttribute(70, "ChildContent", new RenderFragment(RenderTargets));
        builder.CloseComponent();
        // Closes the tpl-screen container opened at 49.
        builder.CloseElement();

        // The overlay is in the tree while _showSuccessOverlay is set. It carries the "active"
        // class only during the 1500 ms window in OnAfterRenderAsync.
        if (_showSuccessOverlay)
        {
            builder.OpenElement(90, "div");
            builder.AddAttribute(91, "class", "modal-success " + (_successActive ? "active" : ""));
            builder.AddMarkupContent(92, "<div class=\"success-icon\"><svg width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><polyline points=\"20 6 9 17 4 12\"></polyline></svg></div>\r\n        ");
            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "success-text");
            builder.AddContent(95, _cloudImportSuccessText);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenComponent<DashboardButtonComponent>(96);
        builder.CloseComponent();
    }

    /// <summary>
    /// Writes the theme as CSS custom properties on :root. The title gradient and the Go Back
    /// background take PrimaryColorCss and ButtonBgCss, so they are themed from the very first
    /// render. ButtonTextColor feeds three separate variables.
    /// </summary>
    private void RenderThemeStyle(RenderTreeBuilder builder)
    {
        builder.OpenElement(16, "style");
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
        // Below 768px wide, the screen padding and the title size shrink.
        builder.AddMarkupContent(35, ";\r\n    }\r\n\r\n    @media (max-width: 768px) {\r\n        .tpl-screen { padding: 16px 20px 20px; }\r\n        .tpl-title { font-size: 36px !important; margin-top: 16px; margin-bottom: 16px; }\r\n    }\r\n");
        builder.CloseElement();
    }

    /// <summary>
    /// Emits one card per entry in ViewModel.Targets, in collection order. The container starts
    /// with the masonry-loading class, and each card carries data attributes for the script's
    /// layout.
    /// </summary>
    private void RenderTargets(RenderTreeBuilder builder)
    {
        builder.OpenElement(71, "div");
        builder.AddAttribute(72, "class", "effects-masonry masonry-loading");
        builder.AddAttribute(73, "id", MasonrySelector.TrimStart('#'));

        foreach (FaceSwapTargetViewModel target in ViewModel.Targets)
        {
            // Video targets show their cover image, and all other types show the full-size media.
            string imageSrc = target.MediaType == MediaType.Video
                ? MediaHelper.GetVideoCoverSrc(target.MediaLocalId)
                : MediaHelper.GetMediaSrcFullSize(target.MediaLocalId);
            // A zero or negative aspect ratio falls back to 1.33, so 0 is emitted as "1.33". The
            // invariant culture keeps the dot as decimal separator.
            double aspectRatio = target.AspectRatio > 0d ? target.AspectRatio : 1.33;

            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "masonry-item tpl-card");
            builder.AddAttribute(76, "data-order-id", (object)target.OrderId);
            builder.AddAttribute(77, "data-aspect-ratio", aspectRatio.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // Each iteration captures its own target, so every card calls SelectTarget with its
            // own LocalId.
            builder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectTarget(target.LocalId)));

            // An empty source renders a placeholder: a gradient from the primary to the background
            // color with an image icon.
            if (imageSrc.Length > 0)
            {
                builder.OpenElement(79, "img");
                builder.AddAttribute(80, "class", "tpl-card-img");
                builder.AddAttribute(81, "src", imageSrc);
                builder.AddAttribute(82, "alt", target.Title);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(83, "div");
                builder.AddAttribute(84, "class", "tpl-card-preview");
                builder.AddAttribute(85, "style", "background:linear-gradient(135deg, " + ViewModel.PrimaryColor + ", " + ViewModel.BackgroundColor + "); align-items:center; padding-bottom:0;");
                builder.AddMarkupContent(86, "<svg width=\"40\" height=\"40\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"rgba(255,255,255,0.55)\" stroke-width=\"1.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><rect x=\"3\" y=\"3\" width=\"18\" height=\"18\" rx=\"2\" ry=\"2\"></rect>\r\n                            <circle cx=\"8.5\" cy=\"8.5\" r=\"1.5\"></circle>\r\n                            <polyline points=\"21 15 16 10 5 21\"></polyline></svg>");
                builder.CloseElement();
            }

            // When ShowTitle is false the title is still used as alt text, but no name label is
            // drawn.
            if (target.ShowTitle)
            {
                builder.OpenElement(87, "span");
                builder.AddAttribute(88, "class", "tpl-card-name");
                builder.AddContent(89, target.Title);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    #endregion Render

    /// <summary>
    /// Sends the kiosk home, then queues a re-render on the renderer's dispatcher.
    /// </summary>
    private async Task OnTimeoutExpiredAsync()
    {
        AppNav.NavigateToHome();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Plays the "VoiceSelectEffect" prompt if enabled and syncs the session selection. It then
    /// decides on the overlay before the first render, so the overlay is already in the first
    /// render tree.
    /// </summary>
    protected override void OnInitialized()
    {
        VoiceGuidanceHelper.PlayVoiceIfEnabled(ServiceHelper.GetService<ISettingsService>(), ServiceHelper.GetService<AudioProcessorLocalService>(),"VoiceSelectEffect");
        Selection.SyncCurrentGalleryToJobToSelect();

        if (Selection.IsTargetSuccessNeeded)
        {
            _showSuccessOverlay = true;
            _cloudImportSuccessText = Texts.Get("SelectNext");
        }

        ViewModel.StateChanged += OnStateChanged;
        // Re-renders, then yields so that the queued render can be applied before the script
        // rebuilds the layout around the new cards.
        _targetsCollectionChanged = async (_, __) =>
        {
            try
            {
                await InvokeAsync(StateHasChanged);
                await Task.Yield();
                await JS.InvokeVoidAsync("MasonryGallery.rebuild", MasonrySelector);
            }
            catch
            {
                // Renderer gone or script call failed; a later render rebuilds the layout.
            }
        };
        _subscribedTargets = ViewModel.Targets;
        _subscribedTargets.CollectionChanged += _targetsCollectionChanged;
    }

    /// <summary>
    /// The firstRender argument is ignored and _masonryInitialized decides instead. Phones get
    /// 130px columns, a 12px gap, at least 2 columns and no animation; other devices get 250px,
    /// 24px, 4 columns and 250 ms.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!_masonryInitialized)
        {
            await JS.InvokeVoidAsync(
              "MasonryGallery.init",
              MasonrySelector,
              new
              {
                  itemSelector = ".masonry-item",
                  columnWidth = _isMobile ? 130 : 250,
                  gap = _isMobile ? 12 : 24,
                  minColumns = _isMobile ? 2 : 4,
                  animationDuration = _isMobile ? 0 : 250,
                  horizontalOrder = false,
                  fitWidth = false
              });
            _masonryInitialized = true;
        }
        else
        {
            // Every later render triggers a rebuild, including the three renders the overlay
            // sequence below requests.
            await JS.InvokeVoidAsync("MasonryGallery.rebuild", MasonrySelector);
        }

        // _successHandled is set first, so the renders requested inside this block skip it. The
        // "active" class is shown for 1500 ms, then the overlay stays 550 ms without it, then it
        // leaves the tree, about 2050 ms in total.
        if (_showSuccessOverlay && !_successHandled)
        {
            _successHandled = true;
            _successActive = true;
            await InvokeAsync(StateHasChanged);
            await Task.Delay(1500);
            _successActive = false;
            await InvokeAsync(StateHasChanged);
            await Task.Delay(550);
            _showSuccessOverlay = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// This single entry point serves both card taps and remote "choice" actions.
    /// </summary>
    private void SelectTarget(int localId)
    {
        ViewModel.CardClick(localId);
    }

    private void GoBack()
    {
        ViewModel.GoBack();
    }

    /// <summary>
    /// InvokeAsync runs the re-render on the renderer's dispatcher. The task is discarded, so
    /// whatever raised the event does not wait for it.
    /// </summary>
    private void OnStateChanged()
    {
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Unhooks both subscriptions before disposing the view model, and calls destroy only if init
    /// succeeded.
    /// </summary>
    public void Dispose()
    {
        ViewModel.StateChanged -= OnStateChanged;
        if (_targetsCollectionChanged is not null && _subscribedTargets is not null)
        {
            _subscribedTargets.CollectionChanged -= _targetsCollectionChanged;
        }
        if (_masonryInitialized)
        {
            // The call is not awaited, so the catch sees only exceptions thrown while the call is
            // being started.
            try { _ = JS.InvokeVoidAsync("MasonryGallery.destroy", MasonrySelector); }
            catch { /* circuit already disposed */ }
        }
        ViewModel.Dispose();
    }

    #region Remote

    /// <summary>
    /// The id is shared by the action that BuildRemoteState advertises and the check in
    /// ExecuteRemoteAsync.
    /// </summary>
    private const string RemoteBack = "back";

    /// <summary>
    /// Evaluated on every access, so a license change is picked up by the next Build or Execute.
    /// </summary>
    private bool RemoteAiAllowed => (RemoteLicense?.Current?.LicenseData).IsFeatureAllowed("aifeatures");

    /// <summary>
    /// Always includes a secondary "back" action titled like the screen. Targets are added as
    /// choices only when the AI feature is allowed.
    /// </summary>
    private KioskState BuildRemoteState()
    {
        var state = new KioskState
        {
            Title = ViewModel.FaceSwapTitleText
        };

        state.Actions.Add(new RemoteAction
        {
            Id = RemoteBack,
            Label = ViewModel.GoBackButtonText,
            Style = RemoteActionStyle.Secondary
        });

        // Masonry yalnız AI featureset aktifken anlamlı; aksi hâlde back'ten başka şey yok.
        if (!RemoteAiAllowed)
        {
            return state;
        }

        // Choice ids are LocalId values in invariant culture, which ExecuteRemoteAsync parses
        // back. The label is blank when the card hides its title, matching the on-screen card.
        state.Choices = [.. ViewModel.Targets.Select(t => new RemoteChoice
        {
            Id = t.LocalId.ToString(System.Globalization.CultureInfo.InvariantCulture),
            Label = t.ShowTitle ? t.Title : string.Empty,
            ImageCloudId = t.Target?.ImageCloudId
        })];

        return state;
    }

    /// <summary>
    /// Returns true only for a handled action; "back" is always handled. A "choice" also needs the
    /// AI feature, an "id" argument, an integer parse and an existing target. For example,
    /// {"id":"7"} with a target whose LocalId is 7 selects it, while "abc" or 99 with no matching
    /// target returns false.
    /// </summary>
    private Task<bool> ExecuteRemoteAsync(string actionId, IReadOnlyDictionary<string, string>? args)
    {
        if (actionId == RemoteBack)
        {
            GoBack();
            return Task.FromResult(true);
        }

        if (actionId == "choice" && RemoteAiAllowed && args is not null && args.TryGetValue("id", out var raw))
        {
            if (int.TryParse(raw, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var localId)
                && ViewModel.Targets.Any(x => x.LocalId == localId))
            {
                // Aynı gözde tap davranışı — SelectTarget CardClick'i sarıyor.
                SelectTarget(localId);
                return Task.FromResult(true);
            }
        }

        return Task.FromResult(false);
    }

    #endregion Remote
}
