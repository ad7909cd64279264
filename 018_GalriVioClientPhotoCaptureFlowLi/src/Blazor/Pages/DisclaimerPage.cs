/*
 * Renders the kiosk disclaimer screen: the theme colours, optional background media, the title,
 * the HTML body and the deny/accept buttons all come from the injected view model. The same accept
 * and deny handlers are reached three ways: by a tap on a button, by a remote-control command
 * through RemoteScreenBinding, or, for the timeout, by navigating home. OnInitialized subscribes
 * to the view model's StateChanged event and loads its settings. Dispose unsubscribes and disposes
 * the view model, so the view model lives only as long as the page.
 */
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Styles;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Styles;
using GalriVio.Client.RemoteControlLibrary.Services;
using GalriVio.Client.RemoteControlLibrary.UI.MAUI.Blazor.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using GalriVio.RemoteControlLibrary.Core.Enums;
using GalriVio.RemoteControlLibrary.Core.Models;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Pages;

public class DisclaimerPage : ComponentBase, IDisposable
{
    /// <summary>
    /// Set by injection before OnInitialized runs; the null-forgiving initialiser only silences
    /// nullable warnings until then.
    /// </summary>
    [Inject] private ICaptureFlowNavigator Nav { get; set; } = null!;
    [Inject] private SettingsL10n L10n { get; set; } = null!;
    [Inject] private DisclaimerPageBlazorViewModel ViewModel { get; set; } = null!;

    /// <summary>Remote Control aksiyon anahtarları — mevcut buton davranışıyla aynı yol.</summary>
    private const string RemoteAccept = "accept";
    /// <summary>
    /// These ids are used both as the action Ids sent in BuildRemoteState and as the cases in
    /// ExecuteRemoteAsync, so an id advertised to the remote always matches a handled case.
    /// </summary>
    private const string RemoteDeny = "deny";

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The shared booth style and variable components render first, before the page-specific
        // DisclaimerStyles and the inline style block, so that later rules can override earlier
        // ones.
        __builder.OpenComponent<GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components.BoothVariables>(0);
        __builder.CloseComponent();
        __builder.AddMarkupContent(1, "\r\n");
        __builder.OpenComponent<GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Styles.BoothBase>(2);
        __builder.CloseComponent();
        __builder.AddMarkupContent(3, "\r\n");
        __builder.OpenComponent<GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Styles.BoothComponents>(4);
        __builder.CloseComponent();
        __builder.AddMarkupContent(5, "\r\n");
        __builder.OpenComponent<GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Styles.BoothLayout>(6);
        __builder.CloseComponent();
        __builder.AddMarkupContent(7, "\r\n");
        __builder.OpenComponent<GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Styles.DisclaimerStyles>(8);
        __builder.CloseComponent();
        __builder.AddMarkupContent(9, "\r\n\r\n");
        // Connects this screen to remote control under the key "disclaimer": Build is called to
        // describe the screen and Execute to run an incoming action id.
        __builder.OpenComponent<RemoteScreenBinding>(10);
        __builder.AddComponentParameter(11, "ScreenKey", (object?)"disclaimer");
        __builder.AddComponentParameter(12, "Build", (object?)new Func<KioskState>(this.BuildRemoteState));
        __builder.AddComponentParameter(13, "Execute", (object?)new Func<string, global::System.Collections.Generic.IReadOnlyDictionary<string, string>?, Task<bool>>(this.ExecuteRemoteAsync));
        __builder.CloseComponent();
        __builder.AddMarkupContent(14, "\r\n\r\n");
        // Fills CSS custom properties from the view model's colours; the CTA gradient runs at 135
        // degrees from the primary colour at 0% to the secondary colour at 100%.
        __builder.OpenElement(15, "style");
        __builder.AddMarkupContent(16, "\r\n    :root {\r\n        --booth-bg: ");
        __builder.AddContent(17, ViewModel.BackgroundColorStyle);
        __builder.AddMarkupContent(18, ";\r\n        --ak-bg: ");
        __builder.AddContent(19, ViewModel.BackgroundColor);
        __builder.AddMarkupContent(20, ";\r\n        --ak-primary: ");
        __builder.AddContent(21, ViewModel.PrimaryColor);
        __builder.AddMarkupContent(22, ";\r\n        --ak-secondary: ");
        __builder.AddContent(23, ViewModel.SecondaryColor);
        __builder.AddMarkupContent(24, ";\r\n        --ak-btn-bg: ");
        __builder.AddContent(25, ViewModel.ButtonBgCss);
        __builder.AddMarkupContent(26, ";\r\n        --ak-btn-bg-solid: ");
        __builder.AddContent(27, ViewModel.ButtonBgColor);
        __builder.AddMarkupContent(28, ";\r\n        --ak-btn-text: ");
        __builder.AddContent(29, ViewModel.ButtonTextColor);
        __builder.AddMarkupContent(30, ";\r\n        --booth-accent: ");
        __builder.AddContent(31, ViewModel.PrimaryColor);
        __builder.AddMarkupContent(32, ";\r\n        --booth-btn-primary: ");
        __builder.AddContent(33, ViewModel.ButtonBgCss);
        __builder.AddMarkupContent(34, ";\r\n        --booth-cta-gradient: linear-gradient(135deg, ");
        __builder.AddContent(35, ViewModel.PrimaryColor);
        __builder.AddContent(36, " 0%, ");
        __builder.AddContent(37, ViewModel.SecondaryColor);
        __builder.AddMarkupContent(38, " 100%);\r\n    }\r\n\r\n    /* Gövde metni → Secondary Text rengi (önceden yanlışlıkla Button Text'e bağlıydı). */\r\n    .disclaimer-text { color: var(--ak-secondary); }\r\n\r\n    .disclaimer-card {\r\n        max-width: 560px;\r\n        max-height: 85vh;\r\n        padding: 48px;\r\n        display: flex;\r\n        flex-direction: column;\r\n    }\r\n    .disclaimer-title { font-size: 30px; }\r\n    .disclaimer-text {\r\n        max-height: none;\r\n        flex: 1 1 auto;\r\n        overflow-y: auto;\r\n    }\r\n\r\n    /* Accept (dolu buton) → Button Background rengi. */\r\n    .disclaimer-actions .btn-agree {\r\n        background: var(--ak-btn-bg);\r\n        color: var(--ak-btn-text);\r\n    }\r\n\r\n    /* Deny / Go Back (outline buton) → kenar Button Background, yazı Button Text renginden. */\r\n    .disclaimer-actions .btn-decline {\r\n        color: var(--ak-btn-text);\r\n        border-color: var(--ak-btn-bg-solid);\r\n        opacity: 0.85;\r\n    }\r\n    .disclaimer-actions .btn-decline:hover {\r\n        opacity: 1;\r\n        border-color: var(--ak-btn-bg-solid);\r\n    }\r\n");
        __builder.CloseElement();
        // The background layer is emitted only when media is configured; a video uses the
        // BoothBackgroundVideo component, anything else becomes a plain img.
        if (ViewModel.HasBackgroundMedia)
        {
            __builder.OpenElement(39, "div");
            __builder.AddAttribute(40, "class", "booth-bg");
            // Invariant culture with "0.##" keeps a dot decimal under any UI culture: 0.5 gives
            // "0.5", 0.333 gives "0.33" and 1 gives "1".
            __builder.AddAttribute(41, "style", "opacity: " + ((string?)(ViewModel.BgOpacity.ToString("0.##", global::System.Globalization.CultureInfo.InvariantCulture))) + ";");
            if (ViewModel.IsBackgroundVideo)
            {
                __builder.OpenComponent<global::GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components.BoothBackgroundVideo>(42);
                __builder.AddComponentParameter(43, "Src", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(ViewModel.BackgroundMediaSrc));
                __builder.CloseComponent();
            }
            else
            {
                __builder.OpenElement(44, "img");
                __builder.AddAttribute(45, "src", ViewModel.BackgroundMediaSrc);
                __builder.AddAttribute(46, "alt");
                // The image itself stays fully opaque, so the wrapper div's opacity is the only
                // fade applied.
                __builder.AddAttribute(47, "style", "opacity:1;");
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.OpenComponent<global::GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components.TimeoutBar>(48);
        // IsRunning is always true, so the timeout counts down for as long as this page is shown
        // and fires OnTimeoutExpiredAsync when it ends.
        __builder.AddComponentParameter(49, "IsRunning", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
        __builder.AddComponentParameter(50, "OnTimedOut", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new global::System.Func<global::System.Threading.Tasks.Task>(this.OnTimeoutExpiredAsync))));
        __builder.CloseComponent();
        __builder.AddMarkupContent(51, "\r\n\r\n");
        __builder.OpenComponent<GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components.BoothLogoComponent>(52);
        __builder.CloseComponent();
        __builder.AddMarkupContent(53, "\r\n\r\n");
        __builder.OpenElement(54, "div");
        __builder.AddAttribute(55, "class", "disclaimer-screen");
        __builder.OpenElement(56, "div");
        __builder.AddAttribute(57, "class", "disclaimer-card");
        __builder.AddMarkupContent(58, "<div class=\"disclaimer-icon\"><svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M14 2H6a2 2 0 0 0-2 2v16a2 2 0 0 0 2 2h12a2 2 0 0 0 2-2V8z\"></path>\r\n                <polyline points=\"14 2 14 8 20 8\"></polyline>\r\n                <line x1=\"9\" y1=\"13\" x2=\"15\" y2=\"13\"></line>\r\n                <line x1=\"9\" y1=\"17\" x2=\"15\" y2=\"17\"></line></svg></div>\r\n\r\n        ");
        __builder.OpenElement(59, "h2");
        __builder.AddAttribute(60, "class", "disclaimer-title");
        __builder.AddAttribute(61, "style", ViewModel.PrimaryTitleStyle);
        __builder.AddContent(62, ViewModel.Title);
        __builder.CloseElement();
        // A null, empty or whitespace-only body drops the whole text block, leaving the title and
        // buttons.
        if (!string.IsNullOrWhiteSpace(ViewModel.DisclaimerHtml))
        {
            __builder.OpenElement(63, "div");
            __builder.AddAttribute(64, "class", "disclaimer-text");
            // Cast to MarkupString so the body is inserted as HTML markup rather than shown as
            // escaped text.
            __builder.AddContent(65, (MarkupString)ViewModel.DisclaimerHtml);
            __builder.CloseElement();
        }
        __builder.OpenElement(66, "div");
        __builder.AddAttribute(67, "class", "disclaimer-actions");
        __builder.OpenElement(68, "button");
        __builder.AddAttribute(69, "class", "btn-decline");
        // Wrapped in an EventCallback, so the component re-renders after the handler runs.
        __builder.AddAttribute(70, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new global::System.Action(this.OnDenyClicked)));
        __builder.AddContent(71, ViewModel.DenyButtonText);
        __builder.CloseElement();
        __builder.AddMarkupContent(72, "\r\n            ");
        __builder.OpenElement(73, "button");
        __builder.AddAttribute(74, "class", "btn-agree");
        __builder.AddAttribute(75, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new global::System.Action(this.OnAcceptClicked)));
        __builder.AddContent(76, ViewModel.AcceptButtonText);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(77, "\r\n\r\n");
        __builder.OpenComponent<GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components.DashboardButtonComponent>(78);
        __builder.CloseComponent();
    }

    #region timeout handlers

    /// <summary>
    /// Timeout expired: delegate to the Navigator.
    /// </summary>
    private async Task OnTimeoutExpiredAsync()
    {
        // Leaves the screen through the navigator, the same route used elsewhere, and then
        // requests a re-render on the renderer's dispatcher.
        Nav.NavigateToHome();
        await InvokeAsync(StateHasChanged);
    }

    #endregion

    #region lifecycle / actions

    protected override void OnInitialized()
    {
        // Subscribing before LoadFromSettings means a StateChanged raised while loading still
        // triggers a re-render.
        ViewModel.StateChanged += OnStateChanged;
        ViewModel.LoadFromSettings();
    }

    /// <summary>
    /// InvokeAsync moves the render request onto the renderer's synchronisation context, because
    /// the event may be raised from another thread; the returned task is not awaited.
    /// </summary>
    private void OnStateChanged() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Both handlers only forward to the view model, which decides what accepting or denying does.
    /// </summary>
    private void OnAcceptClicked() => ViewModel.Accept();

    private void OnDenyClicked() => ViewModel.Deny();

    #endregion

    #region GalriVio remote control

    /// <summary>Disclaimer ekran durumu: metin + onayla / geri dön.</summary>
    private KioskState BuildRemoteState() => new KioskState
    {
        Title = ViewModel.Title,
        Body = RemoteText.FromHtml(ViewModel.DisclaimerHtml),
        Actions =
        {
            new RemoteAction { Id = RemoteAccept, Label = ViewModel.AcceptButtonText, Style = RemoteActionStyle.Host },
            new RemoteAction { Id = RemoteDeny, Label = ViewModel.DenyButtonText, Style = RemoteActionStyle.Outline },
        },
    };

    /// <summary><c>accept</c> / <c>deny</c> ile ekrandaki butonların çağırdığı <see cref="OnAcceptClicked"/> / <see cref="OnDenyClicked"/> aynı yol.</summary>
    private Task<bool> ExecuteRemoteAsync(string actionId, global::System.Collections.Generic.IReadOnlyDictionary<string, string>? args)
    {
        // Known ids call the same handlers as the on-screen buttons and report true; any other id
        // returns false without side effects. The args dictionary is not read.
        switch (actionId)
        {
            case RemoteAccept:
                OnAcceptClicked();
                return Task.FromResult(true);
            case RemoteDeny:
                OnDenyClicked();
                return Task.FromResult(true);
            default:
                return Task.FromResult(false);
        }
    }

    #endregion

    void IDisposable.Dispose()
    {
        // Unsubscribing before disposing the view model stops it from asking a disposed component
        // to re-render.
        ViewModel.StateChanged -= OnStateChanged;
        ViewModel.Dispose();
    }
}
