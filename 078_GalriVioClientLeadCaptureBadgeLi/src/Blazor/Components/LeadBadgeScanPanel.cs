/*
 * Shows a status panel covered by an invisible full-size text input and wires that input through a
 * script installed once per window. Each completed read goes to LeadBadgeService.ScanAsync, and
 * OnParticipantResolved is raised on success. The border class, title, spinner and subtitle come
 * from Badge.Status and, for the border, from focus. OnInitialized subscribes to StatusChanged;
 * the first render attaches the script to the captured input and focuses it; DisposeAsync undoes
 * both. Status changes rerender the panel and, for failed or waiting states, schedule a reset to
 * the ready state.
 */
using System.Diagnostics;
using System.Linq;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Services;
using GalriVio.Client.LeadCaptureBadgeLibrary.Models;
using GalriVio.Client.LeadCaptureBadgeLibrary.Services;
using GalriVio.Client.LeadCaptureBadgeLibrary.UI.MAUI.Localization;
using GalriVio.Client.LeadCaptureBadgeLibrary.UI.MAUI.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace GalriVio.Client.LeadCaptureBadgeLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// Badge okuma paneli: odakli gercek bir input ve durum paneli.
/// Okuma yolu: olay <see cref="LeadBadgeService.ScanAsync"/>'e gider.
/// </summary>
public class LeadBadgeScanPanel : ComponentBase, IAsyncDisposable
{
    [Inject] private SettingsL10n L10n { get; set; } = null!;
    [Inject] private LeadBadgeService Badge { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;

    [Parameter] public EventCallback<LeadBadgeScanResult> OnParticipantResolved { get; set; }

    private ElementReference _input;
    private DotNetObjectReference<LeadBadgeScanPanel>? _ref;
    /// <summary>
    /// Set only by OnFocusChanged from the script and used for the border highlight.
    /// </summary>
    private bool _focused;
    private string? _lastValue;
    private DateTime _lastAt = DateTime.MinValue;
    /// <summary>
    /// Cancels the pending automatic reset; it is cancelled and replaced on each status change.
    /// </summary>
    private CancellationTokenSource? _resetCts;

    private const int FailedResetMs = 5000;

    /// <summary>
    /// The input covers the whole panel at zero opacity with a transparent caret, so a tap anywhere
    /// lands on it while only the panel content is visible. The icon and text ignore pointer events
    /// for the same reason.
    /// </summary>
    private const string PanelStyle = """
<style>
    .ak-badge-panel {
        /* Alt orta, dashboard dugmesinin (varsayilan alt orta, bottom 3.5%, --ak-touch-min boyunda) ustunde (Deniz, 2026-11-10). */
        position: absolute; left: 50%; transform: translateX(-50%);
        bottom: calc(3.5% + var(--ak-touch-min, 48px) + 16px); z-index: 30;
        min-width: 240px; max-width: min(420px, 80vw);
        padding: 12px 16px; border-radius: 14px;
        background: rgba(17, 24, 39, 0.82); color: #fff;
        border: 2px solid rgba(255, 255, 255, 0.18);
        box-shadow: 0 8px 24px rgba(0, 0, 0, 0.35);
        display: flex; align-items: center; gap: 12px;
        touch-action: manipulation; font-family: inherit;
        transition: border-color 150ms ease, background-color 150ms ease;
    }
    .ak-badge-panel.focused { border-color: rgba(96, 165, 250, 0.9); }
    .ak-badge-panel.ok { border-color: rgba(52, 211, 153, 0.95); }
    .ak-badge-panel.err { border-color: rgba(248, 113, 113, 0.95); }
    .ak-badge-panel-icon { width: 34px; height: 34px; flex: 0 0 34px; pointer-events: none; }
    .ak-badge-panel-text { display: flex; flex-direction: column; gap: 2px; pointer-events: none; min-width: 0; }
    .ak-badge-panel-title { font-size: 16px; font-weight: 600; line-height: 1.25; overflow-wrap: anywhere; }
    .ak-badge-panel-sub { font-size: 13px; opacity: 0.8; line-height: 1.25; }
    .ak-badge-panel-input {
        position: absolute; inset: 0; width: 100%; height: 100%;
        opacity: 0; border: 0; padding: 0; margin: 0; background: transparent;
        color: transparent; caret-color: transparent; font-size: 16px; cursor: pointer;
    }
    .ak-badge-spinner {
        width: 16px; height: 16px; border-radius: 50%;
        border: 2px solid rgba(255, 255, 255, 0.35); border-top-color: #fff;
        animation: ak-badge-spin 0.8s linear infinite; will-change: transform; display: inline-block;
        vertical-align: -3px; margin-right: 6px;
    }
    @keyframes ak-badge-spin { to { transform: rotate(360deg); } }
</style>


""";

    private const string PanelIcon =
        "<svg class=\"ak-badge-panel-icon\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.8\" stroke-linecap=\"round\" stroke-linejoin=\"round\">" +
        "<path d=\"M3 7V5a2 2 0 0 1 2-2h2M17 3h2a2 2 0 0 1 2 2v2M21 17v2a2 2 0 0 1-2 2h-2M7 21H5a2 2 0 0 1-2-2v-2\"></path>\n        " +
        "<path d=\"M7 8v8M10 8v8M13 8v8M16 8v8\"></path></svg>\n    ";

    private string T(string key) => L10n.Text(key, LeadBadgeResource.SetName);

    /// <summary>
    /// The Registered and Failed colors override the focus highlight; focus shows only in other
    /// states.
    /// </summary>
    private string PanelStateClass => Badge.Status.State switch
    {
        LeadBadgeScanState.Registered => "ok",
        LeadBadgeScanState.Failed => "err",
        _ => _focused ? "focused" : ""
    };

    /// <summary>
    /// The failure title key is "LB_Err_" followed by the text of Status.Error, so each error value
    /// maps to its own resource key.
    /// </summary>
    private string Title => Badge.Status.State switch
    {
        LeadBadgeScanState.Resolving => T("LB_PanelResolving"),
        LeadBadgeScanState.Registered =>
            string.IsNullOrEmpty(Badge.Status.DisplayName) ? T("LB_PanelRegisteredNoName") : string.Format(T("LB_PanelRegistered"), Badge.Status.DisplayName),
        LeadBadgeScanState.Failed => T("LB_Err_" + Badge.Status.Error),
        _ => T("LB_PanelReady")
    };

    /// <summary>
    /// Null outside the registered-and-waiting case, which makes the render skip the subtitle
    /// element.
    /// </summary>
    private string? Subtitle => (Badge.Status.State == LeadBadgeScanState.Registered && Badge.Status.WaitingForSession)
        ? T("LB_PanelWaiting") : null;

    /// <summary>
    /// Sequence numbers stay fixed per source position so the diff can match elements across
    /// renders. The spinner and subtitle branches keep their numbers whether they are shown or not.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, PanelStyle);
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "ak-badge-panel " + PanelStateClass);
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FocusAsync));
        // Keeps the panel click from bubbling to handlers on ancestor elements.
        builder.AddEventStopPropagationAttribute(4, "onclick", true);
        builder.AddMarkupContent(5, PanelIcon);
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "ak-badge-panel-text");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "ak-badge-panel-title");
        if (Badge.Status.State == LeadBadgeScanState.Resolving)
        {
            builder.AddMarkupContent(10, "<span class=\"ak-badge-spinner\"></span>");
        }
        builder.AddContent(11, Title);
        builder.CloseElement();
        if (!string.IsNullOrEmpty(Subtitle))
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "ak-badge-panel-sub");
            builder.AddContent(14, Subtitle);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(15, "\n    ");
        builder.OpenElement(16, "input");
        builder.AddAttribute(17, "class", "ak-badge-panel-input");
        builder.AddAttribute(18, "type", "text");
        // Suppresses the on-screen keyboard while hardware keystrokes still reach the field.
        builder.AddAttribute(19, "inputmode", "none");
        builder.AddAttribute(20, "autocomplete", "off");
        builder.AddAttribute(21, "autocorrect", "off");
        builder.AddAttribute(22, "autocapitalize", "off");
        builder.AddAttribute(23, "spellcheck", "false");
        builder.AddAttribute(24, "data-ak-keybridge", "function-keys");
        builder.AddAttribute(25, "aria-label", T("LB_PanelReady"));
        // The reference is filled during rendering, so it is usable only from OnAfterRenderAsync,
        // where attach receives it.
        builder.AddElementReferenceCapture(26, value => _input = value);
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Sayfa acildiginda eskiden kalan basarili/hatali durumu sifirla. Okuma suruyorsa ya da
        // bekleyen (WaitingForSession) bir kayit varsa dokunma.
        if (Badge.Status.State != LeadBadgeScanState.Resolving && !(Badge.Status.State == LeadBadgeScanState.Registered && Badge.Status.WaitingForSession))
        {
            Badge.ResetStatus();
        }

        // Removed again in DisposeAsync so status changes stop reaching a disposed panel.
        Badge.StatusChanged += OnStatusChanged;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;
        try
        {
            // The browser types characters into the input, and they are not bound to Blazor. Each
            // input event within 50 ms of the previous one raises a fast count, and a slower one
            // resets it to 0. 150 ms after the last event, a count of 3 or more submits. Enter or
            // Tab submits at any speed. Submitting strips CR, LF and Tab, trims, clears the field
            // and sends values of 4 or more characters. Example: 10 characters at 20 ms gaps give
            // a count of 9 and submit 150 ms after the last one. Blur refocuses the input after
            // 300 ms unless another text field took focus.
            await JS.InvokeVoidAsync("eval", """
(function () {
  if (window.akLeadBadgeInput) return;
  function isTyping(el) {
    if (!el) return false;
    var t = (el.tagName || '').toLowerCase();
    return t === 'input' || t === 'textarea' || t === 'select' || el.isContentEditable;
  }
  // settingsMode (ayar sayfasindaki deneme kutusu): odak geri alinmaz. Deger Blazor'a BAGLANMAZ: her tusta yeniden cizim
  // input'u eski degerle ezip okuyucunun hizinda karakter kaybettiriyordu (2026-11-19: 38 karakterden 13'u geldi).
  // Test dugmesi submit() ile ayni yoldan gonderir.
  var input = null, ref = null, last = 0, fastCount = 0, timer = null, refocusTimer = null, settingsMode = false;
  function clearTimer() { if (timer) { clearTimeout(timer); timer = null; } }
  function submit() {
    clearTimer();
    if (!input) return;
    var v = (input.value || '').replace(/[\r\n\t]+/g, '').trim();
    input.value = ''; fastCount = 0;
    // Tani: icerik loglanmaz (kisisel veri), yalniz uzunluk ve ayirici sayisi.
    try { console.log('[LEADBADGE] js submit len=' + v.length + ' pipes=' + (v.split('|').length - 1) + ' settings=' + settingsMode); } catch (e) {}
    if (v.length >= 4 && ref) ref.invokeMethodAsync('OnScanned', v);
  }
  function arm() {
    clearTimer();
    timer = setTimeout(function () { if (fastCount >= 3) submit(); }, 150);
  }
  function onKeyDown(e) {
    if (e.ctrlKey || e.altKey || e.metaKey) return;
    if (e.code === 'Enter' || e.code === 'NumpadEnter' || e.code === 'Tab' || e.key === 'Enter') {
      e.preventDefault(); submit(); return;
    }
    // Karakteri tarayici yazar; hiz olcumu ve bitis zamanlayicisi 'input' olayinda.
  }
  function onInput() { var now = performance.now(); fastCount = (now - last < 50) ? fastCount + 1 : 0; last = now; arm(); }
  function onFocus() { if (ref && !settingsMode) ref.invokeMethodAsync('OnFocusChanged', true); }
  function onBlur() {
    if (settingsMode) return;
    if (ref) ref.invokeMethodAsync('OnFocusChanged', false);
    if (refocusTimer) clearTimeout(refocusTimer);
    refocusTimer = setTimeout(function () {
      if (!input || !input.isConnected) return;
      if (isTyping(document.activeElement) && document.activeElement !== input) return;
      input.focus({ preventScroll: true });
    }, 300);
  }
  window.akLeadBadgeInput = {
    attach: function (el, r, settings) {
      window.akLeadBadgeInput.detach();
      input = el; ref = r; settingsMode = !!settings;
      if (!input) return;
      input.addEventListener('keydown', onKeyDown);
      input.addEventListener('input', onInput);
      input.addEventListener('focus', onFocus);
      input.addEventListener('blur', onBlur);
      input.value = '';
      if (!settingsMode) input.focus({ preventScroll: true });
    },
    focus: function () { if (input) input.focus({ preventScroll: true }); },
    submit: function () { submit(); },
    detach: function () {
      clearTimer();
      if (refocusTimer) { clearTimeout(refocusTimer); refocusTimer = null; }
      if (input) {
        input.removeEventListener('keydown', onKeyDown);
        input.removeEventListener('input', onInput);
        input.removeEventListener('focus', onFocus);
        input.removeEventListener('blur', onBlur);
      }
      input = null; ref = null;
    }
  };
})();
""");
            _ref = DotNetObjectReference.Create(this);
            // No settings argument is passed, so the script runs outside settings mode: it focuses
            // the input, reports focus changes and refocuses after blur. attach first detaches any
            // earlier input.
            await JS.InvokeVoidAsync("akLeadBadgeInput.attach", _input, _ref);

            // Native web gorunumunu odakla, ardindan input'u.
            HostWebViewFocus.TryFocus();
            // TryFocus only posts its work to the main thread, so this pause lets the native view
            // take focus before the DOM input is focused.
            await Task.Delay(150);
            await JS.InvokeVoidAsync("akLeadBadgeInput.focus");

            Trace.WriteLine("[LEADBADGE] okuma paneli kuruldu");
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"[LEADBADGE] okuma paneli kurulamadi: {ex.GetType().Name}: {ex.Message}");
        }
    }

    private async Task FocusAsync()
    {
        // Errors from the focus call are swallowed.
        try { await JS.InvokeVoidAsync("akLeadBadgeInput.focus"); } catch { }
    }

    /// <summary>
    /// Called by the script on focus and blur. The flag is copied to
    /// KioskTextEntry.IsCapturingKeys. The rerender goes through InvokeAsync because the call
    /// arrives from interop, not from a Blazor event.
    /// </summary>
    [JSInvokable]
    public void OnFocusChanged(bool focused)
    {
        _focused = focused;
        KioskTextEntry.IsCapturingKeys = focused;
        InvokeAsync(StateHasChanged);
    }

    [JSInvokable]
    public async Task OnScanned(string value)
    {
        // Ayni okuma 3 sn icinde ikinci kez gelirse yok sayilir.
        var now = DateTime.UtcNow;
        // Same 3-second duplicate rule as LeadBadgeListener: "AB12" at 0 s and at 2.5 s gives one
        // scan. A different value in between lifts the block, because only the last accepted value
        // is kept.
        if (value == _lastValue && (now - _lastAt) < TimeSpan.FromSeconds(3))
        {
            Trace.WriteLine("[LEADBADGE] ayni badge 3 sn icinde tekrar okundu -> yok sayildi");
            return;
        }
        _lastValue = value;
        _lastAt = now;

        // Only the length and the separator count are logged, not the content.
        Trace.WriteLine($"[LEADBADGE] okundu len={value?.Length} pipes={value?.Count(c => c == '|')}");
        var result = await Badge.ScanAsync(value ?? "");
        // Only successful results reach OnParticipantResolved; a null result counts as failure.
        if (result?.Success == true)
        {
            await OnParticipantResolved.InvokeAsync(result);
        }
    }

    private void OnStatusChanged(object? sender, LeadBadgeScanStatus status)
    {
        // Any status change first cancels the pending reset, so an old timer cannot wipe a newer
        // state. Example: a failure at 0 s schedules a reset at 5 s, and a status change at 2 s
        // cancels it.
        _resetCts?.Cancel();
        _resetCts = null;

        if (status.State == LeadBadgeScanState.Failed)
        {
            ScheduleReset(FailedResetMs);
        }
        else if (status.State == LeadBadgeScanState.Registered && status.WaitingForSession)
        {
            // Bekleyen kayit: panel bekleme suresi dolunca basa donsun.
            ScheduleReset((int)LeadBadgeService.PendingLifetime.TotalMilliseconds);
        }

        // Rerenders through InvokeAsync because the event may be raised off the renderer's thread,
        // including from the reset continuation.
        InvokeAsync(StateHasChanged);
    }

    private void ScheduleReset(int delayMs)
    {
        var cts = new CancellationTokenSource();
        _resetCts = cts;
        // The continuation runs on the thread pool. A cancelled delay finishes as cancelled and
        // skips the reset.
        _ = Task.Delay(delayMs, cts.Token).ContinueWith(t =>
        {
            if (!t.IsCanceled) Badge.ResetStatus();  // StatusChanged -> panel basa doner
        }, TaskScheduler.Default);
    }

    /// <summary>
    /// Unsubscribes first so later resets do not rerender this panel. It then clears
    /// IsCapturingKeys in case the panel is disposed while focused. Finally it detaches the script,
    /// which also stops a pending refocus; detach errors are ignored.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        Badge.StatusChanged -= OnStatusChanged;
        _resetCts?.Cancel();
        KioskTextEntry.IsCapturingKeys = false;
        try { await JS.InvokeVoidAsync("akLeadBadgeInput.detach"); } catch { }
        _ref?.Dispose();
    }
}
