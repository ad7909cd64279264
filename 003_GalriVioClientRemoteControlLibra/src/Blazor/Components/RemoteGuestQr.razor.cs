/*
 * Shows a QR code in a cornered frame with a caption below it. The QR encodes either a single-use
 * guest ticket URL or the shared upload URL, both from RemoteControlService, and is drawn as a PNG
 * data URI. RefreshTicketAsync picks the path by SharedUpload and runs on init and on each
 * connection or shared-link-rotated event. The guest path renews the ticket shortly before it
 * expires, while the shared path asks for the link again at the time the service suggests. Both
 * schedulers share one one-shot timer field. After each render the page's text color is read
 * through JS, and the PNG is rebuilt if that color changed.
 */
using GalriVio.Client.BarcodeLibrary.Services;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using GalriVio.Client.RemoteControlLibrary.Interfaces;
using GalriVio.Client.RemoteControlLibrary.Services;
using GalriVio.Client.RemoteControlLibrary.UI.MAUI.Localization;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using static System.Convert;

namespace GalriVio.Client.RemoteControlLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// Remote guest QR panel — renders the ticket QR from <see cref="RemoteControlService"/> with a corner frame and caption.
/// </summary>
public partial class RemoteGuestQr : ComponentBase, IDisposable
{
    // Ticket, suresi dolmadan 30 sn once yenilenir (bkz. ScheduleRenew);
    // paylasimli link alinamazsa 30 sn sonra tekrar denenir.
    private static readonly TimeSpan RenewBeforeExpiry = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Used when the shared link comes back without a URL or without a RefreshAfterUtc time.
    /// </summary>
    private static readonly TimeSpan SharedRetryDelay = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Four empty spans, placed and bordered by the .rgq-corner rules in StyleMarkup, that draw the
    /// rounded corner frame around the image.
    /// </summary>
    private const string CornersMarkup =
        "<span class=\"rgq-corner tl\"></span><span class=\"rgq-corner tr\"></span>" +
        "<span class=\"rgq-corner bl\"></span><span class=\"rgq-corner br\"></span>";

    /// <summary>
    /// Every color here comes from the --rgq-color custom property set on the wrapper, with white
    /// as the fallback. The frame hides overflow, so scaling the image up crops away the PNG's
    /// transparent quiet zone.
    /// </summary>
    private const string StyleMarkup =
        "<style>\n" +
        "    /* Tasarim (Ayla, 2026-11-10): moduller seffaf zeminde, dort kosede yuvarlak cerceve, altinda metin; hepsi sayfa yazisi renginde. */\n" +
        "    .remote-guest-qr { display: flex; flex-direction: column; align-items: center; gap: 14px; pointer-events: none; }\n" +
        "    .remote-guest-qr-frame { position: relative; width: 200px; height: 200px; padding: 14px; box-sizing: border-box; overflow: hidden; }\n" +
        "    /* Uretilen PNG'nin kendi bos kenari (quiet zone) var: gorsel buyutulup moduller cerceveyi doldurur; kenar seffaf oldugu icin tasan kisim gorunmez. */\n" +
        "    .remote-guest-qr-frame img { width: 100%; height: 100%; object-fit: contain; display: block; transform: scale(1.22); }\n" +
        "    .rgq-corner { position: absolute; width: 30px; height: 30px; border-color: var(--rgq-color, #FFFFFF); border-style: solid; border-width: 0; }\n" +
        "    .rgq-corner.tl { top: 0; left: 0; border-top-width: 2px; border-left-width: 2px; border-top-left-radius: 14px; }\n" +
        "    .rgq-corner.tr { top: 0; right: 0; border-top-width: 2px; border-right-width: 2px; border-top-right-radius: 14px; }\n" +
        "    .rgq-corner.bl { bottom: 0; left: 0; border-bottom-width: 2px; border-left-width: 2px; border-bottom-left-radius: 14px; }\n" +
        "    .rgq-corner.br { bottom: 0; right: 0; border-bottom-width: 2px; border-right-width: 2px; border-bottom-right-radius: 14px; }\n" +
        "    .remote-guest-qr-text { font-size: 17px; line-height: 1.45; color: var(--rgq-color, #FFFFFF); opacity: .9; text-align: center; max-width: 230px; }\n" +
        "</style>";

    /// <summary>
    /// Cancelled only in Dispose. The refresh and after-render paths check it, and it is passed to
    /// every service call.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// Data URI of the current PNG. While it is null the whole QR block is skipped and only the
    /// style element is rendered.
    /// </summary>
    private string? _qrSrc;
    private string? _ticketId;

    // Renk QR olusturulduktan sonra degisirse PNG yeniden uretilir.
    private string _color = "#FFFFFF";

    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private SettingsL10n L10n { get; set; } = default!;
    [Inject] private ISettingsService Settings { get; set; } = default!;
    [Inject] private RemoteControlService Remote { get; set; } = default!;

    /// <summary>Extra css class for the wrapper</summary>
    [Parameter] public string? Class { get; set; }
    /// <summary>Shows the shared upload link instead of a single-use guest ticket.</summary>
    [Parameter] public bool SharedUpload { get; set; }
    /// <summary>
    /// Single one-shot timer shared by ScheduleRenew and ScheduleSharedRefresh. Each of them
    /// disposes the previous timer first, so at most one refresh is pending.
    /// </summary>
    private System.Threading.Timer? _renewTimer;
    /// <summary>
    /// URL encoded in the QR for either mode. RenderQr reads it, and the shared path compares
    /// against it to skip rebuilding an unchanged link.
    /// </summary>
    private string? _guestUrl;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_qrSrc != null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "remote-guest-qr " + Class);
            // Pushes the current text color into --rgq-color so the corners and caption match the
            // QR modules.
            builder.AddAttribute(2, "style", "--rgq-color: " + _color + ";");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "remote-guest-qr-frame");
            builder.AddMarkupContent(5, CornersMarkup);
            builder.OpenElement(6, "img");
            builder.AddAttribute(7, "src", _qrSrc);
            builder.AddAttribute(8, "alt", "QR");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "remote-guest-qr-text");
            builder.AddContent(12, CaptionText);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Emitted even when there is no QR, so the .remote-guest-qr selector used by the color
        // lookup has its styles once the block appears.
        builder.AddMarkupContent(13, StyleMarkup);
    }

    /// <summary>
    /// Both events go to the same handler, so a rotated shared link is handled exactly like a
    /// connection change.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        Remote.ConnectionChanged += OnConnectionChanged;
        Remote.SharedUploadLinkRotated += OnConnectionChanged;
        await RefreshTicketAsync();
    }

    /// <summary>
    /// Service events can arrive off the renderer thread, so the refresh is marshalled through
    /// InvokeAsync. The explicit StateHasChanged is needed because no UI event triggered this
    /// render.
    /// </summary>
    private void OnConnectionChanged(object? sender, EventArgs e)
        => InvokeAsync(async () =>
        {
            await RefreshTicketAsync();
            StateHasChanged();
        });

    /// <summary>
    /// Runs after every render, including the one its own StateHasChanged causes. That loop ends
    /// because the next pass reads the same color and returns at the equality check.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_guestUrl == null || _cts.IsCancellationRequested) return;

        // PNG'yi yalnizca renk degistiginde yeniden uret.
        string? css = null;
        try
        {
            // Reads --booth-text-primary from the wrapper, or from the document root before the
            // wrapper exists. Any JS failure leaves css null, and the method then returns without
            // change.
            css = await JS.InvokeAsync<string>("eval",
                "(getComputedStyle(document.querySelector('.remote-guest-qr') || " +
                "document.documentElement).getPropertyValue('--booth-text-primary') || '').trim()");
        }
        catch { }

        if (string.IsNullOrWhiteSpace(css) || string.Equals(css, _color, StringComparison.OrdinalIgnoreCase))
            return;

        _color = css;
        RenderQr();
        StateHasChanged();
    }

    /// <summary>Parse CSS color (#rgb, #rrggbb, rgb()) into System.Drawing.Color without WinForms.</summary>
    private static Color ParseCssColor(string css)
    {
        try
        {
            css = css.Trim();
            if (css.StartsWith('#'))
                return ColorTranslator.FromHtml(css.Length == 9 ? css[..7] : css);   // drop alpha

            if (css.StartsWith("rgb", StringComparison.OrdinalIgnoreCase))
            {
                // "rgb(10, 20, 30)" yields the parts "10", "20" and "30". A fourth rgba part is
                // ignored. A malformed value throws and falls through to white.
                var parts = css[(css.IndexOf('(') + 1)..css.IndexOf(')')].Split(',');
                return Color.FromArgb(
                    int.Parse(parts[0].Trim()),
                    int.Parse(parts[1].Trim()),
                    int.Parse(parts[2].Trim()));
            }
        }
        catch { }

        return Color.White;
    }

    // --- Framed QR (shared by the guest and the remote upload paths) -------------

    private void RenderQr()
    {
        if (_guestUrl == null)
        {
            _qrSrc = null;
            return;
        }

        // Modules take the parsed text color on a transparent background, so the page shows
        // through.
        var png = BarcodeGenerator.GenerateQrPng(_guestUrl, ParseCssColor(_color), Color.Transparent);
        _qrSrc = "data:image/png;base64," + ToBase64String(png);
    }

    /// <summary>The caption below the frame — SettingsLibrary key overrides the default.</summary>
    private string CaptionText
    {
        // The per-event setting is read only when an event is selected. A blank value falls back
        // to the localized default for the current mode.
        get
        {
            var key = SharedUpload ? "RemoteSharedUploadQrText" : "RemoteGuestQrText";
            var custom = Settings.IsEventSelected() ? Settings.GetValue<string>(key) : null;
            return !string.IsNullOrWhiteSpace(custom)
                ? custom!
                : L10n.Text(SharedUpload ? "RC_SharedQrText" : "RC_GuestQrText", "RemoteControl");
        }
    }

    // --- Tek kullanimlik guest ticket yenileme ------------------------------------

    private async Task RefreshTicketAsync()
    {
        // After Dispose, late event or timer callbacks do nothing.
        if (_cts.IsCancellationRequested) return;

        if (SharedUpload)
        {
            await RefreshSharedLinkAsync();
            return;
        }

        // Guest control off or no connection hides the QR without asking for a ticket.
        if (!Remote.IsGuestControlEnabled || !Remote.IsConnected)
        {
            _qrSrc = null;
            _ticketId = null;
            return;
        }

        try
        {
            var ticket = await Remote.CreateGuestTicketAsync(null, _cts.Token);
            if (ticket?.GuestUrl is not { } url)
            {
                _qrSrc = null;
                _ticketId = null;
                return;
            }
            _ticketId = ticket.TicketId;
            _guestUrl = url;
            RenderQr();
            // Schedules the next ticket before this one expires; with no expiry time, no renewal
            // is scheduled.
            ScheduleRenew(ticket.ExpiresAtUtc);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            // Only the exception type name is logged, and the QR is hidden.
            System.Diagnostics.Trace.WriteLine("[REMOTE] guest QR failed: " + ex.GetType().Name);
            _qrSrc = null;
        }
    }

    /// <summary>Paylasimli yukleme linki: link degisince QR yeniden uretilir, RefreshAfterUtc'de tekrar sorulur.</summary>
    private async Task RefreshSharedLinkAsync()
    {
        // Disposing the timer stops polling until a connection or rotation event calls back in.
        if (!Remote.IsSharedUploadEnabled || !Remote.IsConnected)
        {
            _qrSrc = null;
            _guestUrl = null;
            _renewTimer?.Dispose();
            return;
        }

        try
        {
            // Passes false, whereas the settings page's new-link button passes true to get a fresh
            // link.
            var link = await Remote.GetSharedUploadLinkAsync(false, _cts.Token);
            if (link?.SharedUploadUrl == null)
            {
                _qrSrc = null;
                _guestUrl = null;
                ScheduleSharedRefresh(DateTime.UtcNow + SharedRetryDelay);
                return;
            }
            if (link.SharedUploadUrl != _guestUrl)
            {
                _guestUrl = link.SharedUploadUrl;
                RenderQr();
            }
            // Asks again at RefreshAfterUtc, or 30 s from now when the service gives no time.
            ScheduleSharedRefresh(link.RefreshAfterUtc ?? (DateTime.UtcNow + SharedRetryDelay));
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("[REMOTE] shared upload QR failed: " + ex.GetType().Name);
            _qrSrc = null;
            _guestUrl = null;
        }
    }

    private void ScheduleRenew(DateTime? expiresAtUtc)
    {
        _renewTimer?.Dispose();
        if (expiresAtUtc is not { } exp) return;

        // If the ticket expires in 5 minutes, the timer fires after 4 min 30 s. If it expires in
        // 25 s, the result is −5 s, which is raised to the 10 s floor.
        var delay = exp - DateTime.UtcNow - RenewBeforeExpiry;
        if (delay < TimeSpan.FromSeconds(10)) delay = TimeSpan.FromSeconds(10);

        // The infinite period makes the timer fire once. Its callback runs on a pool thread and is
        // marshalled back through InvokeAsync.
        _renewTimer = new System.Threading.Timer(_ => InvokeAsync(async () =>
        {
            // Misafir cihazi ticket'i zaten kullandiysa yerine yenisini koymaya gerek yok.
            if (Remote.Registry.GuestClaimed) return;
            await RefreshTicketAsync();
            StateHasChanged();
        }), null, delay, Timeout.InfiniteTimeSpan);
    }

    private void ScheduleSharedRefresh(DateTime atUtc)
    {
        _renewTimer?.Dispose();
        // One second after atUtc, so the service's refresh time has surely passed. A time 60 s
        // ahead gives 61 s, and a past time gives the 5 s floor.
        var delay = atUtc - DateTime.UtcNow + TimeSpan.FromSeconds(1);
        if (delay < TimeSpan.FromSeconds(5)) delay = TimeSpan.FromSeconds(5);

        _renewTimer = new System.Threading.Timer(_ => InvokeAsync(async () =>
        {
            await RefreshSharedLinkAsync();
            StateHasChanged();
        }), null, delay, Timeout.InfiniteTimeSpan);
    }

    public void Dispose()
    {
        // Cancelling first makes in-flight awaits end with OperationCanceledException and makes
        // any pending callback's refresh return early.
        _cts.Cancel();
        _renewTimer?.Dispose();
        Remote.ConnectionChanged -= OnConnectionChanged;
        Remote.SharedUploadLinkRotated -= OnConnectionChanged;
    }
}
