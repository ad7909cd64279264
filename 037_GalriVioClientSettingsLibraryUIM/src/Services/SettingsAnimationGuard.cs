/*
 * Decides whether infinite-loop animations on the settings screen count as off. The decision comes
 * from the "SettingsScreenAnimations" setting, where "on" and "off" are explicit and anything else
 * means auto, and in auto mode from a weak-hardware verdict. The constructor checks core count and
 * memory. AttachAsync then injects a JavaScript helper that, in auto mode, pauses running infinite
 * animations after a stretch without input, and can measure frame timing once when no verdict
 * exists yet. Setting changes and a weak probe verdict raise Changed so the UI can re-read
 * AnimationsOff.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using Microsoft.JSInterop;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Services;

/// <summary>
/// Ayarlar ekranindaki arka plan animasyonlarinin yonetimi.
///
/// - Kapali: sonsuz dongulu animasyonlar kapali kabul edilir.
/// - Otomatik: JS idle zamanlayicisi kullanici bostayken sonsuz animasyonlari durdurur,
///   etkinlikte devam ettirir; zayif donanimda animasyonlar kapali kabul edilir.
/// </summary>
public sealed class SettingsAnimationGuard : IDisposable
{
    public const string ModeAuto = "auto";
    public const string ModeOn = "on";
    public const string ModeOff = "off";

    /// <summary>
    /// After 20 seconds without pointer, key, wheel or touch input, the script pauses infinite
    /// animations. The delay is sent only in auto mode, and 0 disables the timer.
    /// </summary>
    private const int IdleMs = 20000;
    /// <summary>
    /// The probe counts a frame as long when it took over 50 ms. For example, 30 long frames out of
    /// 120 gives 0.25, which exceeds the limit and counts as slow.
    /// </summary>
    private const double LongFrameRatioLimit = 0.20;
    /// <summary>
    /// A probe with fewer frames than this gives no verdict unless the GPU is software-rendered.
    /// </summary>
    private const int MinProbeFrames = 60;

    private readonly ISettingsService _settings;
    private DotNetObjectReference<SettingsAnimationGuard>? _ref;
    private IJSRuntime? _js;
    /// <summary>
    /// Static, so all instances share one verdict for the process. Null means undecided, and once
    /// set it is never recomputed. In auto mode an undecided verdict leaves animations on.
    /// </summary>
    private static bool? _autoWeak;

    /// <summary>Ayarlar ekraninda sonsuz animasyonlarin kapali olup olmadigi.</summary>
    public bool AnimationsOff => Mode switch
    {
        ModeOff => true,
        ModeOn => false,
        _ => _autoWeak == true
    };

    public event Action? Changed;

    public string Mode
    {
        get
        {
            var v = _settings.GetValue<string>("SettingsScreenAnimations");
            // Any value other than exactly "on" or "off", including null, reads as auto.
            return v is ModeOn or ModeOff ? v : ModeAuto;
        }
    }

    public SettingsAnimationGuard(ISettingsService settings)
    {
        _settings = settings;
        _settings.AddDeviceSettingKeys(new[] { "SettingsScreenAnimations" });
        _settings.AnyValueChanged += OnSettingChanged;

        // Only a weak result is stored here. A strong machine leaves the verdict null so the frame
        // probe can still decide.
        if (_autoWeak == null && IsWeakHardware(out var reason))
        {
            _autoWeak = true;
            Trace.WriteLine($"[ANIMGUARD] zayif donanim ({reason}) -> otomatik kipte animasyonlar kapali");
        }
    }

    /// <summary>Blazor arayuzu acilinca cagir: JS kancasini yukler.</summary>
    public async Task AttachAsync(IJSRuntime js)
    {
        _js = js;
        try
        {
            // The script returns early when window.akAnimGuard already exists, so repeated
            // attaches reuse the first helper object and only call start again.
            await js.InvokeVoidAsync("eval", Script);
            // The previous reference is disposed before a new one is created, so each attach
            // leaves one live handle on this side.
            _ref?.Dispose();
            _ref = DotNetObjectReference.Create(this);
            await StartAsync();
        }
        catch (Exception ex)
        {
            // Failures are only traced, so a missing JS runtime or page leaves the guard inactive
            // without throwing to the caller.
            Trace.WriteLine($"[ANIMGUARD] baglanamadi: {ex.GetType().Name}: {ex.Message}");
        }
    }

    private async Task StartAsync()
    {
        // Before a successful AttachAsync there is nothing to start, so setting changes only raise
        // Changed.
        if (_js is null || _ref is null) return;

        var auto = Mode == ModeAuto;
        // The frame probe runs only in auto mode while no verdict exists. The script binds its
        // input listeners only once, however often start is called.
        var probe = auto && _autoWeak == null;
        await _js.InvokeVoidAsync("akAnimGuard.start", _ref, auto ? IdleMs : 0, probe);
    }

    private void OnSettingChanged(object? sender, SettingValueChangedEventArgs e)
    {
        if (e.Key != "SettingsScreenAnimations") return;
        Trace.WriteLine($"[ANIMGUARD] kip={Mode} kapali={AnimationsOff}");
        Changed?.Invoke();
        // Fire and forget. StartSafeAsync swallows any failure of the JS call.
        _ = StartSafeAsync();
    }

    private async Task StartSafeAsync()
    {
        try { await StartAsync(); }
        catch { }
    }

    [JSInvokable]
    public void OnAnimProbeResult(int frames, int longFrames, string gpu, int cores, double memoryGb)
    {
        // The first verdict wins, and later probe results are ignored.
        if (_autoWeak != null) return;

        var software = IsSoftwareGpu(gpu);
        // Zero frames gives a ratio of 0 instead of dividing by zero.
        var ratio = frames > 0 ? (double)longFrames / frames : 0;
        var slow = frames >= MinProbeFrames && ratio > LongFrameRatioLimit;

        Trace.WriteLine($"[ANIMGUARD] olcum: kare={frames} uzun={longFrames} oran={ratio:0.00} gpu='{gpu}' cekirdek={cores} bellek={memoryGb}GB");

        // Yetersiz olcumde yalniz yazilim ekran karti karar verdirir.
        if (frames < MinProbeFrames && !software) return;

        // A fast result on a hardware GPU stores false. That ends probing on later starts without
        // changing AnimationsOff, so Changed fires only for true.
        _autoWeak = software || slow;
        if (_autoWeak == true)
        {
            Trace.WriteLine($"[ANIMGUARD] {(software ? "yazilim ekran karti" : "uzun kare orani yuksek")} -> otomatik kipte animasyonlar kapali");
            Changed?.Invoke();
        }
    }

    /// <summary>
    /// Matches well-known software renderer names in the WebGL renderer string. An empty string,
    /// returned when the extension is unavailable, counts as hardware.
    /// </summary>
    private static bool IsSoftwareGpu(string? gpu)
        => !string.IsNullOrEmpty(gpu) && (gpu!.Contains("SwiftShader", StringComparison.OrdinalIgnoreCase)
            || gpu.Contains("Basic Render", StringComparison.OrdinalIgnoreCase)
            || gpu.Contains("llvmpipe", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Four or fewer cores, or at most 4 GiB available to the GC, counts as weak. For example, 8
    /// cores with 3 GiB gives the reason "3072 MB bellek". A memory value of 0 skips the memory
    /// test.
    /// </summary>
    private static bool IsWeakHardware(out string reason)
    {
        reason = "";
        var cores = Environment.ProcessorCount;
        var memory = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;

        if (cores <= 4) { reason = $"{cores} cekirdek"; return true; }
        if (memory > 0 && memory <= 4L * 1024 * 1024 * 1024) { reason = $"{memory / 1048576} MB bellek"; return true; }
        return false;
    }

    public void Dispose()
    {
        // Unsubscribes so that later setting changes no longer reach this guard.
        _settings.AnyValueChanged -= OnSettingChanged;
        _ref?.Dispose();
    }

    // Idle zamanlayici + olcum kancasi. Sonsuz animasyonlar bostayken durdurulup etkinlikte devam ettirilir.
    private const string Script = """
        (function(){
          if (window.akAnimGuard) return;
          window.akAnimGuard = {
            _ref: null, _t: null, _idle: false, _idleMs: 0, _bound: false, _paused: [], _scan: null,
            start: function (ref, idleMs, probe) {
              var s = this; s._ref = ref; s._idleMs = idleMs;
              if (!s._bound) {
                s._bound = true;
                ['pointerdown', 'pointermove', 'keydown', 'wheel', 'touchstart'].forEach(function (e) {
                  document.addEventListener(e, function () { s._activity(); }, { passive: true, capture: true });
                });
              }
              s._activity();
              if (probe) s._probe();
            },
            // Bosta yalniz SONSUZ dongulu animasyonlar durur. Bir kez oynayan giris animasyonlari (kartlarin solukca belirmesi)
            // durdurulmaz: baslangic karesinde dondurulurlarsa icerik gorunmez kalir (2026-11-19, Dashboard bos gorundu).
            // Yukleme gostergeleri de calismaya devam eder.
            _isSpinner: function (el) {
              return !!(el && el.closest && el.closest('.spinner,.android-spinner,.spinner-icon,[class*="orbital-"],[class*="skel"],[class*="Skel"]'));
            },
            _pauseInfinite: function () {
              var s = this;
              document.getAnimations().forEach(function (a) {
                try {
                  var t = a.effect && a.effect.getTiming ? a.effect.getTiming() : null;
                  if (!t || t.iterations !== Infinity || a.playState !== 'running') return;
                  if (s._isSpinner(a.effect.target)) return;
                  a.pause(); s._paused.push(a);
                } catch (e) {}
              });
            },
            _resume: function () {
              this._paused.forEach(function (a) { try { a.play(); } catch (e) {} });
              this._paused = [];
            },
            _activity: function () {
              var s = this;
              if (s._idle) { s._idle = false; clearInterval(s._scan); s._scan = null; s._resume(); }
              clearTimeout(s._t);
              if (s._idleMs > 0) s._t = setTimeout(function () {
                s._idle = true; s._pauseInfinite();
                // Bosta iken yeni cizilen sonsuz animasyonlar da yakalansin.
                s._scan = setInterval(function () { if (s._idle) s._pauseInfinite(); }, 5000);
              }, s._idleMs);
            },
            _send: function (m, a) { try { if (this._ref) this._ref.invokeMethodAsync(m, a).catch(function () {}); } catch (e) {} },
            _gpu: function () {
              try {
                var c = document.createElement('canvas').getContext('webgl');
                var d = c && c.getExtension('WEBGL_debug_renderer_info');
                return d ? String(c.getParameter(d.UNMASKED_RENDERER_WEBGL)) : '';
              } catch (e) { return ''; }
            },
            _probe: function () {
              var s = this, last = 0, n = 0, longF = 0, t0 = performance.now();
              function f(ts) {
                if (last) { n++; if (ts - last > 50) longF++; }
                last = ts;
                if (ts - t0 < 10000) { requestAnimationFrame(f); return; }
                try { s._ref.invokeMethodAsync('OnAnimProbeResult', n, longF, s._gpu(), navigator.hardwareConcurrency || 0, navigator.deviceMemory || 0).catch(function () {}); } catch (e) {}
              }
              requestAnimationFrame(f);
            }
          };
        })();
        """;
}
