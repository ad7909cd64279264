/*
 * Installs, once per window, a capture-phase keydown listener that rebuilds fast keyboard-wedge
 * input into strings. It passes each finished read to OnScanned through a DotNetObjectReference.
 * OnScanned drops reads while Enabled is false, and drops the same value when it repeats within 3
 * seconds; otherwise it raises OnBadgeScanned. The script holds a single reference slot, so the
 * component attached last receives the reads, and DisposeAsync empties that slot and releases the
 * reference.
 */
using System.Diagnostics;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace GalriVio.Client.LeadCaptureBadgeLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// ESKI: gorunmez klavye dinleyicisi.
/// Yerine <see cref="LeadBadgeScanPanel"/> geldi: girdi, odakli gercek bir Blazor alani.
/// </summary>
[Obsolete("LeadBadgeScanPanel kullanin: odakli input + durum paneli (Deniz 2026-11-03). Bu gorunmez dinleyici yalniz eski tuketiciler icin duruyor.")]
public class LeadBadgeListener : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime JS { get; set; } = null!;

    /// <summary>Kapaliyken okutulanlar yok sayilir.</summary>
    [Parameter] public bool Enabled { get; set; } = true;

    [Parameter] public EventCallback<string> OnBadgeScanned { get; set; }

    private DotNetObjectReference<LeadBadgeListener>? _ref;
    private string? _lastValue;
    private DateTime _lastAt = DateTime.MinValue;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs only after the first render, so each instance installs and attaches once.
        if (!firstRender) return;
        try
        {
            // Key codes are mapped to US-layout characters, so the output ignores the OS layout,
            // and unmappable keys are skipped. A key more than 50 ms after the previous one clears
            // the buffer, so only fast input builds up. Enter or Tab within 100 ms of the last
            // character sends a buffer of 4 or more characters and blocks its default action.
            // Otherwise 100 ms of silence sends it. Example: A, B, 1, 2 at 10 ms gaps, then a
            // pause, sends "AB12".
            await JS.InvokeVoidAsync("eval", """
(function () {
  if (window.akLeadBadge) return;
  var US = {
    Space: [' ', ' '], Minus: ['-', '_'], Equal: ['=', '+'], BracketLeft: ['[', '{'], BracketRight: [']', '}'],
    Backslash: ['\\', '|'], Semicolon: [';', ':'], Quote: ["'", '"'], Comma: [',', '<'], Period: ['.', '>'],
    Slash: ['/', '?'], Backquote: ['`', '~'], IntlBackslash: ['\\', '|'],
    NumpadDecimal: ['.', '.'], NumpadAdd: ['+', '+'], NumpadSubtract: ['-', '-'], NumpadMultiply: ['*', '*'],
    NumpadDivide: ['/', '/']
  };
  var SHIFT_DIGITS = ')!@#$%^&*(';
  function map(e) {
    var c = e.code || '';
    if (c.indexOf('Key') === 0 && c.length === 4) { var l = c.charAt(3); return e.shiftKey ? l : l.toLowerCase(); }
    if (c.indexOf('Digit') === 0 && c.length === 6) { var d = c.charAt(5); return e.shiftKey ? SHIFT_DIGITS.charAt(+d) : d; }
    if (c.indexOf('Numpad') === 0 && c.length === 7) { return c.charAt(6); }
    var m = US[c];
    return m ? (e.shiftKey ? m[1] : m[0]) : null;
  }
  var buf = '', last = 0, timer = null, ref = null;
  function reset() { buf = ''; if (timer) { clearTimeout(timer); timer = null; } }
  function flush() {
    var v = buf; reset();
    if (v.length >= 4 && ref) ref.invokeMethodAsync('OnScanned', v);
  }
  window.addEventListener('keydown', function (e) {
    if (!ref || e.ctrlKey || e.altKey || e.metaKey || e.repeat) return;
    var now = performance.now();
    if (e.code === 'Enter' || e.code === 'NumpadEnter' || e.code === 'Tab') {
      if (buf.length >= 4 && now - last < 100) { e.preventDefault(); flush(); } else { reset(); }
      return;
    }
    var ch = map(e);
    if (ch === null) return;
    if (now - last > 50) buf = '';
    buf += ch; last = now;
    if (timer) clearTimeout(timer);
    timer = setTimeout(function () { if (buf.length >= 4) flush(); else reset(); }, 100);
  }, true);
  window.akLeadBadge = {
    attach: function (r) { ref = r; reset(); },
    detach: function () { ref = null; reset(); }
  };
})();
""");
            _ref = DotNetObjectReference.Create(this);
            // attach also empties the script buffer, so keys pressed before attaching are not
            // sent.
            await JS.InvokeVoidAsync("akLeadBadge.attach", _ref);
            Trace.WriteLine("[LEADBADGE] dinleyici kuruldu");
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"[LEADBADGE] dinleyici kurulamadi: {ex.GetType().Name}: {ex.Message}");
        }
    }

    [JSInvokable]
    public async Task OnScanned(string value)
    {
        // A read dropped here is not stored as the last value, so it does not affect the duplicate
        // check.
        if (!Enabled)
        {
            Trace.WriteLine($"[LEADBADGE] okutma yok sayildi (pasif) len={value?.Length}");
            return;
        }

        // Ayni okuma 3 sn icinde ikinci kez gelirse yok sayilir.
        var now = DateTime.UtcNow;
        // Example: "AB12" is accepted at 0 s, dropped at 2.5 s and accepted again at 3.1 s. The
        // initial null value and DateTime.MinValue let the first read through.
        if (value == _lastValue && (now - _lastAt) < TimeSpan.FromSeconds(3))
        {
            Trace.WriteLine("[LEADBADGE] ayni badge 3 sn icinde tekrar okundu -> yok sayildi");
            return;
        }
        _lastValue = value;
        _lastAt = now;

        Trace.WriteLine($"[LEADBADGE] okundu len={value?.Length}");
        await OnBadgeScanned.InvokeAsync(value);
    }

    public async ValueTask DisposeAsync()
    {
        // Failures of the detach call are ignored, so the reference is still released.
        try { await JS.InvokeVoidAsync("akLeadBadge.detach"); } catch { }
        _ref?.Dispose();
    }
}
