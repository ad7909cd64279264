/*
 * A Blazor page for a kiosk payment screen. It builds its markup by hand and shows a payment QR
 * code, an optional pay-by-card button, a waiting indicator and a go-back button, using colours
 * and texts taken from the view model. On init it subscribes to the view model's StateChanged
 * event. Each change re-reads the QR image stream into a base64 data URI and re-renders, and a
 * version counter lets only the newest read publish its result. A remote-control binding gets a
 * snapshot of the screen from BuildRemoteState and sends commands to ExecuteRemoteAsync, which
 * acts only on "back". Dispose unsubscribes from the event and then disposes the view model.
 */
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AudioProcessorLibrary.Services;
using GalriVio.Client.InAppLibrary.Interfaces;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Styles;
using GalriVio.Client.PaymentLibrary.UI.MAUI.Blazor.Styles;
using GalriVio.Client.PaymentLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.RemoteControlLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.RemoteControlLibrary.UI.MAUI.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.Audio;
using GalriVio.RemoteControlLibrary.Core.Enums;
using GalriVio.RemoteControlLibrary.Core.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace GalriVio.Client.PaymentLibrary.UI.MAUI.Blazor.Pages;

public class PaymentQRPage : ComponentBase, IDisposable
{
    /// <summary>
    /// Used only by OpenQrModal and CloseQrModal, which record an event and a log entry for each
    /// open and close of the enlarged QR.
    /// </summary>
    [Inject] private IAppTelemetry Telemetry { get; set; } = null!;

    /// <summary>
    /// Source of every text, colour, the QR image and URL, and the commands this page uses. Its
    /// StateChanged event drives QR reloads and re-renders, and Dispose on this page calls its
    /// Dispose.
    /// </summary>
    [Inject] PaymentBlazorViewModel ViewModel { get; set; } = null!;
    [Inject] IGuestTexts Texts { get; set; } = null!;

    /// <summary>
    /// Holds either the bundled fallback "img/qr.png" or a "data:image/png;base64,..." URI built by
    /// UpdateQrImageAsync. It is read only when _hasQrImage is true.
    /// </summary>
    private string _qrImageSrc = "img/qr.png";
    /// <summary>
    /// Becomes true only after a stream read that is still the newest has finished copying. Both QR
    /// render paths branch on it and fall back to static markup when it is false.
    /// </summary>
    private bool _hasQrImage;
    /// <summary>
    /// Used as the key of the timeout bar element. PayByCardAsync increments it, so Blazor throws
    /// away the old div and inserts a new one, which restarts the CSS shrink animation from full
    /// width.
    /// </summary>
    private int _timeoutBarKey;
    /// <summary>
    /// Controls whether RenderQrModal runs. The click callbacks set and clear it, and because they
    /// are created with this page as receiver, Blazor re-renders after each one.
    /// </summary>
    private bool _showQrModal;
    /// <summary>
    /// Counts calls to UpdateQrImageAsync. Each call keeps its own number and may publish only if
    /// that number still equals the field when its read finishes.
    /// </summary>
    private int _qrImageVersion;

    private const string CardIconSvg =
        "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" width=\"48\" height=\"48\" style=\"pointer-events:none;\"><rect x=\"2\" y=\"5\" width=\"20\" height=\"14\" rx=\"2\"></rect>\n\t\t\t\t\t\t\t<line x1=\"2\" y1=\"10\" x2=\"22\" y2=\"10\"></line>\n\t\t\t\t\t\t\t<line x1=\"6\" y1=\"15\" x2=\"10\" y2=\"15\"></line></svg>\n\t\t\t\t\t\t";

    private const string ZoomIconSvg =
        "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" width=\"16\" height=\"16\" style=\"pointer-events:none;\"><circle cx=\"11\" cy=\"11\" r=\"8\"></circle>\n\t\t\t\t\t\t<line x1=\"21\" y1=\"21\" x2=\"16.65\" y2=\"16.65\"></line>\n\t\t\t\t\t\t<line x1=\"11\" y1=\"8\" x2=\"11\" y2=\"14\"></line>\n\t\t\t\t\t\t<line x1=\"8\" y1=\"11\" x2=\"14\" y2=\"11\"></line></svg>\n\t\t\t\t\t";

    private const string PaymentIconMarkup =
        "<div class=\"payment-icon\"><svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" width=\"36\" height=\"36\"><rect x=\"1\" y=\"4\" width=\"22\" height=\"16\" rx=\"2\"></rect>\n\t\t\t\t<line x1=\"1\" y1=\"10\" x2=\"23\" y2=\"10\"></line></svg></div>\n\n\t\t";

    /// <summary>
    /// Sizes the enlarged QR as a square whose side is the smaller of 70% of the viewport height
    /// and width. For example, on a 1920×1080 screen that is 756 px, and object-fit keeps the image
    /// unstretched.
    /// </summary>
    private const string EnlargedQrStyle = "width:min(70vh,70vw);height:min(70vh,70vw);object-fit:contain;";

    /// <summary>
    /// Sequence numbers are hard-coded constants, one per source position, so that Blazor's diff
    /// can match frames between renders. The helper fragments below use their own ranges, so the
    /// numbers are never reused for a different element.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BoothVariables>(0);
        builder.CloseComponent();
        builder.AddMarkupContent(1, "\n");
        builder.OpenComponent<BoothBase>(2);
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n");
        builder.OpenComponent<BoothComponents>(4);
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\n");
        builder.OpenComponent<BoothLayout>(6);
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\n");
        builder.OpenComponent<PaymentStyles>(8);
        builder.CloseComponent();
        builder.AddMarkupContent(9, "\n\n");

        // Passes two delegates instead of data, so the binding can ask for a fresh snapshot and
        // send actions back whenever it needs to.
        builder.OpenComponent<RemoteScreenBinding>(10);
        builder.AddComponentParameter(11, "BackgroundKey", "PaymentScreenBackground");
        builder.AddComponentParameter(12, "ScreenKey", "paymentqr");
        builder.AddComponentParameter(13, "Build", new Func<KioskState>(BuildRemoteState));
        builder.AddComponentParameter(14, "Execute", new Func<string, IReadOnlyDictionary<string, string>, Task<bool>>(ExecuteRemoteAsync));
        builder.CloseComponent();
        builder.AddMarkupContent(15, "\n\n");

        // Theme colours and the timeout bar duration
        builder.OpenElement(16, "style");
        builder.AddMarkupContent(17, "\n\t:root {\n\t\t--booth-bg: ");
        builder.AddContent(18, ViewModel.BackgroundColorStyle);
        builder.AddMarkupContent(19, ";\n\t\t--ak-bg: ");
        builder.AddContent(20, ViewModel.BackgroundColor);
        builder.AddMarkupContent(21, ";\n\t\t--ak-primary: ");
        builder.AddContent(22, ViewModel.PrimaryColor);
        builder.AddMarkupContent(23, ";\n\t\t--ak-secondary: ");
        builder.AddContent(24, ViewModel.SecondaryColor);
        builder.AddMarkupContent(25, ";\n\t\t--ak-btn-text: ");
        builder.AddContent(26, ViewModel.ButtonTextColor);
        builder.AddMarkupContent(27, ";\n\t}\n\n\t.timeout-bar.running {\n\t\tanimation: timeoutShrink linear forwards;\n\t\tanimation-duration: ");
        // Clamps the timeout to at least 1. A setting of 0 or -5 still yields "1s" instead of a
        // zero or negative CSS animation duration.
        builder.AddContent(28, Math.Max(1, ViewModel.QrTimeoutSeconds));
        builder.AddMarkupContent(29, "s;\n\t}\n");
        builder.CloseElement();
        builder.AddMarkupContent(30, "\n\n");

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "timeout-bar running");
        builder.AddAttribute(33, "id", "timeoutBar");
        // The key changes only when _timeoutBarKey changes, so ordinary re-renders keep the same
        // element and its running animation.
        builder.SetKey(_timeoutBarKey);
        builder.CloseElement();

        if (ViewModel.HasBackgroundMedia)
        {
            // The "0.##" format with the invariant culture gives, for example, 0.5 as "0.5", 0.333
            // as "0.33" and 1 as "1". A culture that uses a comma as the decimal separator would
            // produce invalid CSS.
            string opacity = ViewModel.BgOpacity.ToString("0.##", CultureInfo.InvariantCulture);
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "booth-bg");
            builder.AddAttribute(36, "style", $"opacity: {opacity};");
            if (ViewModel.IsBackgroundVideo)
            {
                builder.OpenComponent<BoothBackgroundVideo>(37);
                builder.AddComponentParameter(38, "Src", ViewModel.BackgroundMediaSrc);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(39, "img");
                builder.AddAttribute(40, "src", ViewModel.BackgroundMediaSrc);
                builder.AddAttribute(41, "alt");
                builder.AddAttribute(42, "style", "opacity:1;");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenComponent<BoothLogoComponent>(43);
        builder.CloseComponent();
        builder.AddMarkupContent(44, "\n\n");

        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "payment-screen");
        builder.AddAttribute(47, "style", "flex-direction:column;");

        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "payment-card");
        builder.AddMarkupContent(50, PaymentIconMarkup);

        builder.OpenElement(51, "h2");
        builder.AddAttribute(52, "class", "payment-title");
        builder.AddContent(53, ViewModel.PaymentQRTitleText);
        builder.CloseElement();
        builder.AddMarkupContent(54, "\n\t\t");
        builder.OpenElement(55, "p");
        builder.AddAttribute(56, "class", "payment-subtitle");
        builder.AddContent(57, ViewModel.PaymentQRSubtitleText);
        builder.CloseElement();

        // Card reader and QR code, in the configured order
        if (ViewModel.IsCardReaderEnabled)
        {
            // Card first gives card, divider, QR; otherwise the order is QR, divider, card. Each
            // branch uses its own sequence numbers, so switching the order is diffed as different
            // frames.
            if (ViewModel.IsCardReaderFirst)
            {
                builder.AddContent(116, (RenderFragment)RenderCardOption);
                builder.AddContent(117, (RenderFragment)RenderDivider);
                builder.AddContent(118, (RenderFragment)RenderQrSection);
            }
            else
            {
                builder.AddContent(119, (RenderFragment)RenderQrSection);
                builder.AddContent(120, (RenderFragment)RenderDivider);
                builder.AddContent(121, (RenderFragment)RenderCardOption);
            }
        }
        else
        {
            // Without a card reader only the QR section is shown, and no divider appears.
            builder.AddContent(122, (RenderFragment)RenderQrSection);
        }

        builder.OpenElement(123, "div");
        builder.AddAttribute(124, "class", "payment-waiting");
        builder.AddAttribute(125, "id", "paymentWaiting");
        builder.AddAttribute(126, "style", "margin-top:20px;justify-content:center;text-align:center;");
        builder.OpenElement(127, "span");
        builder.AddContent(128, Texts.Get("WaitingForPayment"));
        builder.CloseElement();
        builder.AddMarkupContent(129, "\n\t\t\t");
        builder.AddMarkupContent(130, "<span class=\"dots\"><span></span><span></span><span></span></span>");
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(131, "\n\n\t");

        builder.OpenElement(132, "button");
        builder.AddAttribute(133, "class", "cancel-btn");
        // The button background and text colour are interpolated straight from the view model, so
        // the button follows the theme instead of CSS variables.
        builder.AddAttribute(134, "style", $"position:static;margin:16px auto 0 auto;display:block;background:{ViewModel.ButtonBgCss}; color:{ViewModel.ButtonTextColor};");
        // Shares GoBackAsync with the remote "back" action, so both paths run the same command.
        builder.AddAttribute(135, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBackAsync));
        builder.AddContent(136, ViewModel.PaymentQRGoBackText);
        builder.CloseElement();

        builder.CloseElement();

        // Rendered last and position-fixed with a high z-index, so the modal covers the whole
        // screen while _showQrModal is true.
        if (_showQrModal)
        {
            RenderQrModal(builder);
        }

        builder.OpenComponent<DashboardButtonComponent>(153);
        builder.CloseComponent();
    }

    /// <summary>
    /// Styling switches on IsCardReaderProcessing. While processing, the button is green and
    /// disabled and shows a spinner with "WaitingForCard". Otherwise it is purple and clickable and
    /// shows the card icon with "PayByCard".
    /// </summary>
    private void RenderCardOption(RenderTreeBuilder builder)
    {
        bool processing = ViewModel.IsCardReaderProcessing;
        string background = processing ? "rgba(34,197,94,0.12)" : "rgba(99,91,255,0.08)";
        string border = processing ? "rgba(34,197,94,0.5)" : "rgba(99,91,255,0.35)";
        string cursor = processing ? "default" : "pointer";

        builder.AddMarkupContent(58, "\n\t\t\t\t");
        builder.OpenElement(59, "button");
        builder.AddAttribute(60, "class", "pay-by-card-btn");
        builder.AddAttribute(61, "style",
            "width:100%;display:flex;flex-direction:column;align-items:center;justify-content:center;gap:12px;padding:24px;" +
            $"background:{background};border:2px solid {border};border-radius:16px;cursor:{cursor};" +
            "color:var(--ak-primary,#fff);transition:background 150ms ease,border-color 150ms ease;touch-action:manipulation;opacity:1;");
        // Setting disabled while processing blocks further taps from running PayByCardAsync again.
        // When the value is false, Blazor leaves the attribute out.
        builder.AddAttribute(62, "disabled", processing);
        builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PayByCardAsync));

        // The localized "TapCardOnReader" template is a composite format string, and
        // CardReaderLabel fills its {0} slot. Both states show this hint below the main label.
        string readerHint = string.Format(Texts.Get("TapCardOnReader"), ViewModel.CardReaderLabel);
        if (processing)
        {
            builder.AddMarkupContent(64, "<div class=\"qr-spinner\" style=\"width:48px;height:48px;border:4px solid rgba(255,255,255,0.2);border-top-color:#22c55e;border-radius:50%;animation:spin 1s linear infinite;pointer-events:none;\"></div>\n\t\t\t\t\t\t");
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "style", "display:flex;flex-direction:column;gap:4px;align-items:center;pointer-events:none;");
            builder.OpenElement(67, "span");
            builder.AddAttribute(68, "style", "font-size:18px;font-weight:600;");
            builder.AddContent(69, Texts.Get("WaitingForCard"));
            builder.CloseElement();
            builder.AddMarkupContent(70, "\n\t\t\t\t\t\t\t");
            builder.OpenElement(71, "span");
            builder.AddAttribute(72, "style", "font-size:13px;opacity:0.85;");
            builder.AddContent(73, readerHint);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(74, CardIconSvg);
            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "style", "display:flex;flex-direction:column;gap:4px;align-items:center;pointer-events:none;");
            builder.OpenElement(77, "span");
            builder.AddAttribute(78, "style", "font-size:18px;font-weight:600;");
            builder.AddContent(79, Texts.Get("PayByCard"));
            builder.CloseElement();
            builder.AddMarkupContent(80, "\n\t\t\t\t\t\t\t");
            builder.OpenElement(81, "span");
            builder.AddAttribute(82, "style", "font-size:13px;opacity:0.75;");
            builder.AddContent(83, readerHint);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(84, "\n\n\t\t\t\t");
        // Defines the spin keyframes used by the processing spinner's inline animation. They are
        // emitted each time the card option renders.
        builder.AddMarkupContent(85, "<style>@keyframes spin { to { transform: rotate(360deg); } }\n\t\t\t\t</style>\n\t\t\t");
    }

    /// <summary>
    /// Draws two flexible 1px lines with the localized "Or" between them, placed between the card
    /// option and the QR section.
    /// </summary>
    private void RenderDivider(RenderTreeBuilder builder)
    {
        const string line = "<div style=\"flex:1;height:1px;background:rgba(255,255,255,0.2);\"></div>";

        builder.OpenElement(86, "div");
        builder.AddAttribute(87, "class", "pay-divider");
        builder.AddAttribute(88, "style", "display:flex;align-items:center;gap:12px;margin:20px 0;color:var(--ak-secondary,#cbd5e1);font-size:13px;text-transform:uppercase;letter-spacing:2px;");
        builder.AddMarkupContent(89, line + "\n\t\t\t\t");
        builder.OpenElement(90, "span");
        builder.AddContent(91, Texts.Get("Or"));
        builder.CloseElement();
        builder.AddMarkupContent(92, "\n\t\t\t\t" + line);
        builder.CloseElement();
    }

    /// <summary>
    /// Shows the loaded data URI, or static markup for the bundled image, followed by a spinner
    /// div, a button that opens the enlarged modal, and the instruction text.
    /// </summary>
    private void RenderQrSection(RenderTreeBuilder builder)
    {
        builder.OpenElement(93, "div");
        builder.AddAttribute(94, "class", "payment-qr-section");
        builder.AddAttribute(95, "id", "paymentQR");

        builder.OpenElement(96, "div");
        builder.AddAttribute(97, "class", "payment-qr-box");
        if (_hasQrImage)
        {
            builder.OpenElement(98, "img");
            builder.AddAttribute(99, "src", _qrImageSrc);
            builder.AddAttribute(100, "alt", "Payment QR");
            builder.CloseElement();
        }
        else
        {
            // Same alt text as the dynamic branch, so the fallback looks the same apart from the
            // source.
            builder.AddMarkupContent(101, "<img src=\"img/qr.png\" alt=\"Payment QR\">");
        }
        builder.AddMarkupContent(102, "<div class=\"qr-spinner\"></div>");
        builder.CloseElement();
        builder.AddMarkupContent(103, "\n\t\t\t\t");

        builder.OpenElement(104, "button");
        builder.AddAttribute(105, "type", "button");
        builder.AddAttribute(106, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenQrModal));
        builder.AddAttribute(107, "style", "display:flex;align-items:center;justify-content:center;gap:8px;margin:10px auto 0 auto;padding:8px 16px;background:rgba(255,255,255,0.06);border:1px solid rgba(255,255,255,0.18);border-radius:10px;color:var(--booth-text-secondary,#cbd5e1);cursor:pointer;font-size:13px;touch-action:manipulation;");
        builder.AddMarkupContent(108, ZoomIconSvg);
        builder.OpenElement(109, "span");
        builder.AddAttribute(110, "style", "pointer-events:none;");
        builder.AddContent(111, Texts.Get("TapToEnlarge"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(112, "\n\t\t\t\t");

        builder.OpenElement(113, "p");
        builder.AddAttribute(114, "class", "payment-qr-label");
        builder.AddContent(115, ViewModel.PaymentQRInstructionText);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Clicking the backdrop closes the modal with source "backdrop". The inner panel stops click
    /// propagation, so taps on the QR or panel padding do not reach the backdrop. The Close button
    /// handles its own click first and passes "x_button".
    /// </summary>
    private void RenderQrModal(RenderTreeBuilder builder)
    {
        builder.OpenElement(137, "div");
        builder.AddAttribute(138, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CloseQrModal("backdrop")));
        builder.AddAttribute(139, "style", "position:fixed;inset:0;z-index:9995;display:flex;align-items:center;justify-content:center;background:rgba(0,0,0,0.85);backdrop-filter:blur(8px);touch-action:manipulation;");

        builder.OpenElement(140, "div");
        // Without this, every click inside the white panel would bubble up to the backdrop handler
        // and close the modal.
        builder.AddEventStopPropagationAttribute(141, "onclick", true);
        builder.AddAttribute(142, "style", "position:relative;background:#fff;padding:32px;border-radius:24px;display:flex;flex-direction:column;align-items:center;gap:16px;max-width:90vw;max-height:90vh;");
        if (_hasQrImage)
        {
            builder.OpenElement(143, "img");
            builder.AddAttribute(144, "src", _qrImageSrc);
            builder.AddAttribute(145, "alt", "Payment QR");
            builder.AddAttribute(146, "style", EnlargedQrStyle);
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(147, $"<img src=\"img/qr.png\" alt=\"Payment QR\" style=\"{EnlargedQrStyle}\">");
        }

        builder.OpenElement(148, "button");
        builder.AddAttribute(149, "type", "button");
        builder.AddAttribute(150, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CloseQrModal("x_button")));
        builder.AddAttribute(151, "style", "padding:12px 28px;background:#111827;color:#fff;border:none;border-radius:12px;font-size:14px;font-weight:600;cursor:pointer;touch-action:manipulation;");
        builder.AddContent(152, Texts.Get("Close"));
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Subscribing before QrPageLoaded means that any StateChanged raised during that call reaches
    /// OnStateChanged. The first QR load then runs without being awaited, and its result is
    /// rendered by its own final InvokeAsync.
    /// </summary>
    protected override void OnInitialized()
    {
        // Play voice guidance on page entry
        VoiceGuidanceHelper.PlayVoiceIfEnabled(ServiceHelper.GetService<ISettingsService>(), ServiceHelper.GetService<AudioProcessorLocalService>(), "VoiceMakePayment");
        ViewModel.StateChanged += OnStateChanged;
        ViewModel.QrPageLoaded();
        _ = UpdateQrImageAsync();
    }

    /// <summary>
    /// The event may be raised off the renderer's context, so the render is marshalled through
    /// InvokeAsync. Each change starts a new QR read, whether or not the image changed.
    /// </summary>
    private void OnStateChanged()
    {
        _ = UpdateQrImageAsync();
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Example: call A takes version 1, and then call B takes version 2 before A's copy finishes.
    /// When A completes, 1 ≠ 2, so A's bytes are dropped and only B's data URI is shown.
    /// </summary>
    private async Task UpdateQrImageAsync()
    {
        // The fallback is set before reading. Until the stream has been copied, a render in
        // between shows img/qr.png. Only the most recent read may write its result.
        int version = Interlocked.Increment(ref _qrImageVersion);
        _hasQrImage = false;
        _qrImageSrc = "img/qr.png";

        try
        {
            // Only StreamImageSource is handled. Any other ImageSource type, or a null QRImage,
            // leaves the fallback in place.
            if (ViewModel.QRImage is StreamImageSource streamSource)
            {
                // Uses CancellationToken.None, so the read cannot be cancelled, and a read still
                // in progress after Dispose runs to completion.
                await using Stream? stream = await streamSource.Stream(CancellationToken.None);
                if (stream != null)
                {
                    using MemoryStream ms = new();
                    await stream.CopyToAsync(ms);
                    // Base64 turns each 3 bytes into 4 characters. For example, a 3,000-byte PNG
                    // becomes a 4,000-character payload in the src attribute.
                    string base64 = Convert.ToBase64String(ms.ToArray());
                    if (version == Volatile.Read(ref _qrImageVersion))
                    {
                        _qrImageSrc = $"data:image/png;base64,{base64}";
                        _hasQrImage = true;
                    }
                }
            }
        }
        catch
        {
            // ignore and keep fallback
            if (version == Volatile.Read(ref _qrImageVersion))
            {
                // Guarded by the version check, so a failure in an older read cannot erase an
                // image that a newer read has already published.
                _hasQrImage = false;
                _qrImageSrc = "img/qr.png";
            }
        }

        // Re-renders even when this call's result was dropped or failed, so the page always
        // reflects the current fallback or image fields.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Runs the back command only if it exists and can execute, then asks for a render.
    /// </summary>
    private async Task GoBackAsync()
    {
        ExecuteCommand(ViewModel.GoToBackQRCommand);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The key is bumped before the command runs, so the next render starts a fresh timeout bar for
    /// the card payment attempt.
    /// </summary>
    private async Task PayByCardAsync()
    {
        _timeoutBarKey++;
        ExecuteCommand(ViewModel.PayByCardCommand);
        await InvokeAsync(StateHasChanged);
    }

    private void OpenQrModal()
    {
        // The log entry records the current total price and print quantity together with the open
        // event.
        Telemetry.Event("payment_qr_modal_opened");
        Telemetry.Log("payment_qr_modal_opened", ("total_price", ViewModel.TotalPrice), ("print_quantity", ViewModel.PrintQuantity));
        _showQrModal = true;
    }

    /// <summary>
    /// The source defaults to "backdrop". The modal's Close button passes "x_button", so the log
    /// shows how the modal was dismissed.
    /// </summary>
    private void CloseQrModal(string source = "backdrop")
    {
        Telemetry.Event("payment_qr_modal_closed");
        Telemetry.Log("payment_qr_modal_closed", ("source", source));
        _showQrModal = false;
    }

    private static void ExecuteCommand(ICommand? command)
    {
        // A null command, or one whose CanExecute(null) returns false, is silently skipped.
        // Execute always gets a null parameter.
        if (command != null && command.CanExecute(null))
        {
            command.Execute(null);
        }
    }

    public void Dispose()
    {
        // Unsubscribing first stops a late StateChanged from starting reloads or renders on this
        // page while the view model is being disposed.
        ViewModel.StateChanged -= OnStateChanged;
        ViewModel.Dispose();
    }

    /// <summary>Remote-control snapshot: pay-on-phone link and go-back.</summary>
    private KioskState BuildRemoteState()
    {
        // The title and subtitle mirror the on-screen texts. The pay-on-phone tile is added only
        // when QrUrl is non-empty, and "back" is always added last. Example: with an empty QrUrl,
        // the snapshot carries just one action, "back".
        var state = new KioskState
        {
            Title = ViewModel.PaymentQRTitleText,
            Subtitle = ViewModel.PaymentQRSubtitleText,
        };
        if (!string.IsNullOrEmpty(ViewModel.QrUrl))
        {
            state.Actions.Add(new RemoteAction
            {
                Id = "payonphone",
                Url = ViewModel.QrUrl,
                Style = RemoteActionStyle.Tile,
                Label = RemoteControlGuestTexts.PayOnPhone(ServiceHelper.GetService<ISettingsService>()),
            });
        }
        state.Actions.Add(new RemoteAction { Id = "back", Label = ViewModel.PaymentQRGoBackText, Style = RemoteActionStyle.Secondary });
        return state;
    }

    private async Task<bool> ExecuteRemoteAsync(string actionId, IReadOnlyDictionary<string, string> args)
    {
        // Every action id other than "back", including "payonphone", returns false and does
        // nothing here.
        if (actionId != "back") return false;
        await GoBackAsync();
        return true;
    }
}
