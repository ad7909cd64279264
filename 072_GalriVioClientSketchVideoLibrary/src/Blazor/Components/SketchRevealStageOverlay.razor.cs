/*
 * Renders a full-screen reveal overlay for each stage session: a photo fades in, a generated plan
 * of SVG strokes is drawn with a few deliberately misplaced lines erased and redrawn, then a video
 * plays inside the same frame until the overlay closes. State arrives from the injected
 * SketchRevealStage through its Changed event; Apply resets per-session data whenever the session
 * id changes and decides when the stroke plan is built and when the video may appear. Closing
 * happens on a tap, on video end or error, on a Hidden phase, or when a four-minute safety timer
 * fires. CloseAsync runs a fade, clears local state and reports back through Stage.Dismissed.
 * StrokePlan converts the state's strokes into path elements whose inline CSS animation delays
 * sequence the whole drawing.
 */
using GalriVio.Client.SketchVideoLibrary.UI.MAUI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using System.Globalization;
using System.Linq;

namespace GalriVio.Client.SketchVideoLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// Cekim kapandiktan sonra acilan tam ekran sahne (bkz. <see cref="SketchRevealStage"/>):
/// fotograf belirir, cizgiler cizilir+silinir+tekrar cizilir (en az 3 sn), video cerceve icinde baslar,
/// bitince sahne kapanir. Tam ekran, en ust katmanda; dokununca kapanir.
/// </summary>
public class SketchRevealStageOverlay : ComponentBase, IDisposable
{
    /// <summary>
    /// Used only for warnings when the safety timer closes the stage or the video fails to load.
    /// </summary>
    [Inject] private ILogger<SketchRevealStageOverlay> Log { get; set; } = null!;
    [Inject] private SketchRevealStage Stage { get; set; } = null!;

    /// <summary>
    /// Matches the 500ms sk-stage-out animation, so local state is cleared only after the fade has
    /// finished.
    /// </summary>
    private const int FadeMs = 500;
    /// <summary>Cizgiler basladiktan sonra videonun baslamasi icin beklenen en kisa sure (sn).</summary>
    private const double MinStrokesSeconds = 3.0;
    /// <summary>Emniyet: medya gelmezse sahne kendiliginden kapansin.</summary>
    private const int SafetyCloseMs = 240_000;

    /// <summary>
    /// Holds a scanning bar and four corner brackets, added as raw markup inside the frame; the CSS
    /// hides the scan bar once strokes start.
    /// </summary>
    private const string FrameDecorations =
        "<div class=\"sk-stage-scan\"></div>\r\n            <span class=\"sk-stage-corner tl\"></span><span class=\"sk-stage-corner tr\"></span>\r\n            <span class=\"sk-stage-corner bl\"></span><span class=\"sk-stage-corner br\"></span>";

    /// <summary>
    /// Emitted on every render, even while hidden, so the classes and keyframes exist before the
    /// first session appears; photo, scan and stroke visibility are switched by the sk-phase-*
    /// class on the root.
    /// </summary>
    private const string StageStyles = """
        <style>
            .sk-stage {
                position: fixed; inset: 0; z-index: 9000;
                background: radial-gradient(ellipse at center, #1c1a18 0%, #050505 78%);
                display: flex; align-items: center; justify-content: center;
                animation: sk-stage-in 600ms ease-out both;
            }
            .sk-stage.sk-stage-closing { animation: sk-stage-out 500ms ease-in both; pointer-events: none; }
            .sk-stage-frame { position: relative; height: 92vh; max-width: 92vw; }
            .sk-stage-photo {
                position: absolute; inset: 0; width: 100%; height: 100%; object-fit: cover; border-radius: 6px;
                opacity: .5; filter: saturate(.55) contrast(1.05);
                /* Sahne fotografsiz baslar; fotograf gelince yumusakca belirir. ⚠ fill "backwards": "both" bitis degerini (.5)
                   tutup cizgi asamasindaki soluklasmayi (.1) EZERDI. */
                animation: sk-photo-in .9s ease-out backwards, sk-breathe 3.2s ease-in-out .9s infinite alternate;
                transition: opacity 1.2s ease, filter 1.2s ease;
            }
            .sk-phase-strokes .sk-stage-photo, .sk-phase-video .sk-stage-photo { opacity: .1; filter: saturate(0) blur(2px); }
            .sk-stage-scan {
                position: absolute; left: 0; right: 0; height: 18%; top: -18%; pointer-events: none;
                background: linear-gradient(180deg, transparent, rgba(150, 200, 255, .22) 45%, rgba(220, 240, 255, .55) 50%, rgba(150, 200, 255, .22) 55%, transparent);
                mix-blend-mode: screen; animation: sk-scan 2.4s cubic-bezier(.45, 0, .55, 1) infinite;
            }
            .sk-phase-strokes .sk-stage-scan, .sk-phase-video .sk-stage-scan { opacity: 0; transition: opacity .6s; }
            .sk-stage-corner { position: absolute; width: 7%; aspect-ratio: 1; border: 2px solid rgba(220, 235, 255, .55); }
            .sk-stage-corner.tl { left: -2%; top: -1.5%; border-right: 0; border-bottom: 0; }
            .sk-stage-corner.tr { right: -2%; top: -1.5%; border-left: 0; border-bottom: 0; }
            .sk-stage-corner.bl { left: -2%; bottom: -1.5%; border-right: 0; border-top: 0; }
            .sk-stage-corner.br { right: -2%; bottom: -1.5%; border-left: 0; border-top: 0; }
            .sk-phase-preparing .sk-stage-corner { animation: sk-corner 1.6s ease-in-out infinite alternate; }

            .sk-stage-strokes {
                position: absolute; inset: 0; width: 100%; height: 100%; overflow: visible;
                filter: drop-shadow(0 0 1.5px rgba(255, 255, 255, .9)) drop-shadow(0 0 6px rgba(140, 190, 255, .75));
            }
            /* ⚠ Cizilmemis cizgi GORUNMEZ (opacity 0): yuvarlak uc, dashoffset=uzunlukta bile baslangicta nokta birakiyordu
               (olculdu 2026-11-24). Animasyon basladiginda sk-draw opacity'yi 1 yapar (fill: forwards). */
            .sk-stage-strokes path { fill: none; stroke: #fff; stroke-width: .55; stroke-linecap: round; stroke-linejoin: round; opacity: 0; }
            .sk-stage-strokes path.m { stroke: #cfe3ff; }                 /* yanlis cizgi: silinecek */
            .sk-stage-strokes path.r { stroke: #9fd0ff; stroke-width: .8; opacity: 0; }   /* rotus gecisi */
            .sk-phase-video .sk-stage-strokes { opacity: 0; transition: opacity .8s ease; }

            .sk-stage-frame video {
                position: absolute; inset: 0; width: 100%; height: 100%; object-fit: contain;
                border-radius: 6px; box-shadow: 0 18px 60px rgba(0, 0, 0, .6);
                opacity: 0; transition: opacity .8s ease;
            }
            .sk-stage-frame video.ready { opacity: 1; }

            @keyframes sk-stage-in { from { opacity: 0; } to { opacity: 1; } }
            @keyframes sk-stage-out { from { opacity: 1; } to { opacity: 0; } }
            @keyframes sk-photo-in { from { opacity: 0; } to { opacity: .5; } }
            @keyframes sk-breathe { from { transform: scale(1); } to { transform: scale(1.025); } }
            @keyframes sk-scan { 0% { top: -18%; } 100% { top: 100%; } }
            @keyframes sk-corner { from { opacity: .35; } to { opacity: .9; } }
            @keyframes sk-draw { from { opacity: 1; } to { stroke-dashoffset: 0; opacity: 1; } }
            @keyframes sk-erase { to { opacity: 0; filter: blur(1.2px); } }
            @keyframes sk-retrace {
                0% { stroke-dashoffset: var(--len); opacity: 0; }
                15% { opacity: .95; }
                55% { stroke-dashoffset: 0; opacity: .95; }
                100% { stroke-dashoffset: 0; opacity: 0; }
            }
        </style>
        """;

    /// <summary>
    /// Starts as Hidden, and a Hidden phase means nothing but the style block is rendered.
    /// </summary>
    private SketchStageState _state = SketchStageState.Hidden;
    /// <summary>
    /// Built once per session, on the first Strokes phase, and cleared when a new session starts or
    /// the stage closes.
    /// </summary>
    private StrokePlan? _plan;
    /// <summary>
    /// Taken when the plan is built; measures the minimum stroke time before the video is shown.
    /// </summary>
    private DateTime _strokesStartedUtc;
    /// <summary>
    /// Gates the video element so that it appears no earlier than MinStrokesSeconds after strokes
    /// begin.
    /// </summary>
    private bool _showVideo;
    /// <summary>
    /// Set on canplay so the ready class fades the video in instead of showing a blank frame.
    /// </summary>
    private bool _videoReady;
    /// <summary>
    /// True during the fade-out; it adds sk-stage-closing and blocks reentrant CloseAsync calls.
    /// </summary>
    private bool _closing;
    /// <summary>
    /// Owns the safety-close delay for the current session; cancelled on restart, close and
    /// dispose.
    /// </summary>
    private CancellationTokenSource? _timers;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With no session visible, the overlay contributes only the style block.
        if (_state.Phase != SketchStagePhase.Hidden)
        {
            builder.OpenElement(0, "div");
            // Gives, for example, "sk-stage  sk-phase-strokes" when not closing; the lower-cased
            // phase name selects the phase rules in StageStyles.
            builder.AddAttribute(1, "class", "sk-stage " + (_closing ? "sk-stage-closing" : "") + " sk-phase-" + _state.Phase.ToString().ToLowerInvariant());
            // A click anywhere on the stage, including over the video, starts the close.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "sk-stage-frame");
            // F keeps the decimal point invariant, so a 3:4 frame yields "aspect-ratio:3 / 4" in
            // every culture.
            builder.AddAttribute(5, "style", "aspect-ratio:" + F(_state.FrameWidth) + " / " + F(_state.FrameHeight));
            if (_state.PhotoUrl is not null)
            {
                builder.OpenElement(6, "img");
                builder.AddAttribute(7, "class", "sk-stage-photo");
                builder.AddAttribute(8, "src", _state.PhotoUrl);
                builder.AddAttribute(9, "alt");
                builder.CloseElement();
            }
            builder.AddMarkupContent(10, FrameDecorations);
            // The SVG exists only once a plan is built, so no stroke layer appears before the
            // Strokes phase.
            if (_plan is not null)
            {
                builder.OpenElement(11, "svg");
                builder.AddAttribute(12, "class", "sk-stage-strokes");
                builder.AddAttribute(13, "viewBox", _plan.ViewBox);
                builder.AddAttribute(14, "preserveAspectRatio", "xMidYMid meet");
                foreach (var e in _plan.Elements)
                {
                    builder.OpenElement(15, "path");
                    builder.AddAttribute(16, "d", e.D);
                    builder.AddAttribute(17, "class", e.Cls);
                    builder.AddAttribute(18, "style", e.Style);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            // Needs both a URL and the timing gate from Apply or ShowVideoLaterAsync.
            if (_state.VideoUrl is not null && _showVideo)
            {
                builder.OpenElement(19, "video");
                builder.AddAttribute(20, "src", _state.VideoUrl);
                builder.AddAttribute(21, "autoplay");
                // Muted, inline playback lets browsers start autoplay without a user gesture.
                builder.AddAttribute(22, "muted");
                builder.AddAttribute(23, "playsinline");
                builder.AddAttribute(24, "preload", "auto");
                builder.AddAttribute(25, "class", _videoReady ? "ready" : "");
                // canplay only flips the ready class; ended and error both lead to CloseAsync.
                builder.AddAttribute(26, "oncanplay", EventCallback.Factory.Create<EventArgs>(this, OnCanPlay));
                builder.AddAttribute(27, "onended", EventCallback.Factory.Create<EventArgs>(this, CloseAsync));
                builder.AddAttribute(28, "onerror", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.ErrorEventArgs>(this, OnVideoError));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.AddMarkupContent(29, StageStyles);
    }

    protected override void OnInitialized()
    {
        // Removed again in Dispose so the stage stops calling into a disposed component.
        Stage.Changed += OnStageChanged;
    }

    /// <summary>
    /// Changed may fire outside the renderer's dispatcher, so Apply is marshalled through
    /// InvokeAsync before it touches fields or re-renders.
    /// </summary>
    private void OnStageChanged(SketchStageState s) => InvokeAsync(() => Apply(s));

    private void Apply(SketchStageState s)
    {
        var prev = _state;
        // A Hidden update is not applied directly; CloseAsync fades out the session still held in
        // _state.
        if (s.Phase == SketchStagePhase.Hidden) { _ = CloseAsync(); return; }

        // A new session after Hidden, or a different session id, discards the previous plan, video
        // flags and any closing fade, and re-arms the safety timer.
        if (prev.Phase == SketchStagePhase.Hidden || prev.SessionLocalId != s.SessionLocalId)
        {
            _plan = null; _showVideo = false; _videoReady = false; _closing = false;
            RestartTimers(s.SessionLocalId);
        }
        _state = s;

        if (s.Phase == SketchStagePhase.Strokes && _plan is null)
        {
            _plan = StrokePlan.Build(s);
            _strokesStartedUtc = DateTime.UtcNow;
        }
        // Example: strokes began 1.2 s ago, so wait = 3.0 - 1.2 = 1.8 s; if Video arrives without
        // any Strokes phase, there is no plan and the video shows at once.
        if (s.Phase == SketchStagePhase.Video && !_showVideo)
        {
            // Video, cizgiler basladiktan en az 3 sn sonra baslar.
            var wait = _plan is null ? 0 : MinStrokesSeconds - (DateTime.UtcNow - _strokesStartedUtc).TotalSeconds;
            if (wait <= 0) _showVideo = true;
            else _ = ShowVideoLaterAsync(TimeSpan.FromSeconds(wait), s.SessionLocalId);
        }
        StateHasChanged();
    }

    /// <summary>
    /// After the delay the video is shown only if the same session is still in the Video phase, so
    /// a late timer cannot reveal a video in a closed or newer session.
    /// </summary>
    private async Task ShowVideoLaterAsync(TimeSpan wait, int session)
    {
        await Task.Delay(wait);
        if (_state.SessionLocalId != session || _state.Phase != SketchStagePhase.Video) return;
        _showVideo = true;
        StateHasChanged();
    }

    /// <summary>
    /// Each session gets its own delay of 240,000 ms (four minutes); cancelling the earlier source
    /// keeps an old session's timer from closing a new one.
    /// </summary>
    private void RestartTimers(int session)
    {
        _timers?.Cancel();
        var cts = _timers = new CancellationTokenSource();
        _ = Task.Delay(SafetyCloseMs, cts.Token).ContinueWith(t =>
        {
            // The continuation runs on the default scheduler, off the renderer, so it checks
            // cancellation and session and then goes back through InvokeAsync.
            if (t.IsCanceled || _state.SessionLocalId != session) return;
            Log.LogWarning("[SketchStage] Emniyet suresi doldu, sahne kapatildi (session={Sn}, asama={Phase}).", session, _state.Phase);
            _ = InvokeAsync(CloseAsync);
        }, TaskScheduler.Default);
    }

    private void OnCanPlay()
    {
        if (!_videoReady) { _videoReady = true; StateHasChanged(); }
    }

    private Task OnVideoError()
    {
        Log.LogWarning("[SketchStage] Video yuklenemedi, sahne kapatildi: {Url}", _state.VideoUrl);
        return CloseAsync();
    }

    private async Task CloseAsync()
    {
        // Repeated closes from a click, ended and error events, or the timer are ignored while a
        // fade is already running.
        if (_state.Phase == SketchStagePhase.Hidden || _closing) return;
        var closing = _state;
        _timers?.Cancel();
        _closing = true; StateHasChanged();
        await Task.Delay(FadeMs);
        // If Apply started a different session during the fade, its state is kept and nothing is
        // dismissed; otherwise the stage is hidden and the service is told through Dismissed.
        if (ReferenceEquals(_state, closing) || _state.SessionLocalId == closing.SessionLocalId)
        {
            _state = SketchStageState.Hidden;
            _plan = null; _closing = false; _showVideo = false; _videoReady = false;
            Stage.Dismissed();
        }
        StateHasChanged();
    }

    public void Dispose()
    {
        Stage.Changed -= OnStageChanged;
        _timers?.Cancel();
    }

    /// <summary>
    /// Formats with at most three decimals and an invariant point, for example 1.23456 gives
    /// "1.235" and 2.0 gives "2", so CSS and SVG numbers parse in any culture.
    /// </summary>
    private static string F(double v) => v.ToString("0.###", CultureInfo.InvariantCulture);

    // ----------------------------------------------------------------- Cizgi plani

    /// <summary>Yuz cizgilerinden cizim plani: uzun cizgilerden rastgele birkaci kaymis/egik cizilip soluklasarak silinir,
    /// tum cizgiler sirayla cizilir, sonra en uzun cizgiler rotus olarak tekrar tekrar izlenir.</summary>
    private sealed class StrokePlan
    {
        /// <summary>Cizim hareketinin hedeflenen toplam suresi (sn).</summary>
        private const double TargetSeconds = 6.0;

        public required string ViewBox { get; init; }
        /// <summary>
        /// D is path data, Cls is "m" for a stroke to be erased, "s" for a normal stroke or "r" for
        /// a retrace, and Style carries the dash and animation timing.
        /// </summary>
        public required List<(string D, string Cls, string Style)> Elements { get; init; }

        /// <summary>Cizim hizi, cizgilerin toplam uzunlugu <see cref="TargetSeconds"/> icinde (en az 3 sn) cizilecek
        /// sekilde secilir (kisa cizgi = kisa sure).</summary>
        public static StrokePlan Build(SketchStageState s)
        {
            var strokes = s.Strokes;
            // The seed depends only on the stroke count, so the same number of strokes always
            // gives the same erased lines and offsets.
            var rnd = new Random(strokes.Count * 7919 + 17);
            // Silinecek yanlis cizgiler: 12 birimden uzun cizgilerden rastgele en fazla 4 tane.
            var erase = new HashSet<int>(strokes.Select((x, i) => (x, i)).Where(p => p.x.Length > 12).OrderBy(_ => rnd.Next()).Take(4).Select(p => p.i));
            // This is also the gap between strokes. Example: 40 strokes give min(0.05, 1.2/40) =
            // 0.03 s.
            var drawDur = strokes.Count > 0 ? Math.Min(0.05, 1.2 / strokes.Count) : 0.05;
            var realTotal = strokes.Count * drawDur + erase.Count * 0.5; // her silinen cizgi +0.5 sn (0.2 bekleme + 0.3 silinme)
            // With 40 strokes and 4 erased, realTotal = 1.2 + 2.0 = 3.2 and remaining = max(3,
            // 2.8) = 3 s of actual line drawing.
            var remaining = Math.Max(3.0, TargetSeconds - realTotal);
            // Erased lines are drawn twice, once misplaced and once correctly, so their length
            // counts twice.
            var lenSum = strokes.Sum(x => x.Length) + erase.Sum(i => strokes[i].Length);
            // Example: lenSum 2200 over 3 s gives 733.3 units/s; the floor of 40 keeps tiny plans
            // from crawling.
            var speed = Math.Max(40, lenSum / remaining);
            var els = new List<(string, string, string)>(strokes.Count + erase.Count + 8);
            // The first line starts 0.4 s after the stage renders, and each animation delay is
            // absolute from that moment.
            var t = 0.4;
            foreach (var (stroke, i) in strokes.Select((x, i) => (x, i)))
            {
                var dur = Math.Max(0.04, stroke.Length / speed);
                var len = F(stroke.Length);
                if (erase.Contains(i))
                {
                    // Shifts the misplaced copy by 1.5 to 3 px in each axis with a random sign,
                    // and rotates it by up to 2 degrees.
                    var dx = (rnd.NextDouble() * 1.5 + 1.5) * (rnd.Next(2) == 0 ? -1 : 1);
                    var dy = (rnd.NextDouble() * 1.5 + 1.5) * (rnd.Next(2) == 0 ? -1 : 1);
                    var rot = rnd.NextDouble() * 4 - 2;
                    var tr = $"transform:translate({F(dx)}px,{F(dy)}px) rotate({F(rot)}deg);transform-box:fill-box;transform-origin:center;";
                    // The dash offset equal to the length hides the line until sk-draw reveals it;
                    // sk-erase starts 0.2 s after drawing ends and fades it over 0.3 s.
                    els.Add((stroke.D, "m", tr + $"stroke-dasharray:{len};stroke-dashoffset:{len};" +
                        $"animation:sk-draw {F(dur)}s linear {F(t)}s forwards, sk-erase {F(0.3)}s ease-in {F(t + dur + 0.2)}s forwards;"));
                    // The correct line then starts right after the erase finishes, with no extra
                    // drawDur gap.
                    t += dur + 0.2 + 0.3;
                }
                els.Add((stroke.D, "s", $"stroke-dasharray:{len};stroke-dashoffset:{len};animation:sk-draw {F(dur)}s linear {F(t)}s forwards;"));
                // Example: a 50-unit stroke at 733.3 units/s gets max(0.04, 0.068) = 0.068 s, then
                // a 0.03 s gap.
                t += dur + drawDur;
            }
            // Rotus gecisi: cizim bittikten sonra en uzun 6 cizgi sirayla ve surekli yeniden izlenir.
            var retrace = strokes.Select((x, i) => (x, i)).OrderByDescending(p => p.x.Length).Take(6).ToList();
            // Retraces start 0.3 s after the last stroke and are staggered by 0.45 s each (the
            // third begins at t + 1.2). Each loops every 2.6 s and reads its own length from
            // --len.
            for (var n = 0; n < retrace.Count; n++)
            {
                var stroke = retrace[n].x;
                els.Add((stroke.D, "r", $"--len:{F(stroke.Length)};stroke-dasharray:{F(stroke.Length)};stroke-dashoffset:{F(stroke.Length)};" +
                    $"animation:sk-retrace 2.6s ease-in-out {F(t + 0.3 + n * 0.45)}s infinite;"));
            }
            return new StrokePlan
            {
                ViewBox = $"{F(-s.FrameWidth / 2)} {F(-s.FrameHeight / 2)} {F(s.FrameWidth)} {F(s.FrameHeight)}",
                Elements = els,
            };
        }
    }
}
