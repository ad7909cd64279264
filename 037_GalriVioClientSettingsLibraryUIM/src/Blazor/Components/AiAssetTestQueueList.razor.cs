/*
 * Shows the background image-test jobs of one screen tab as a list, one row per job, and lets the
 * user open or dismiss them. The row snapshot in _jobs is read from the injected AiAssetTestQueue
 * for TabId when the component starts and again on each queue Changed or culture change. A
 * one-second timer re-renders rows while any job runs, so the elapsed time and the progress bar
 * advance. Open requests go through the queue's pending slot, which is read after the first render
 * and on each OpenRequested event. Event and timer callbacks may arrive off the renderer's thread,
 * so they go through InvokeAsync and check _disposed, which Dispose sets before it unsubscribes
 * and stops the timer.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;

// Görsel testi sonuç listesi: her arka plan işi alt alta bir satır.
//   · çalışan iş → "Test ediliyor · süre" satırı ve ilerleme çubuğu;
//   · bitince hazır satırı (tıkla → o iş için test ekranını aç);
//   · başarısız → neden + kapatma düğmesi.
// Satırın solundaki küçük görsel önizlemedir; satır bir düğme gibi davranır.
public class AiAssetTestQueueList : ComponentBase, IDisposable
{
    [Inject] private SettingsL10n L10n { get; set; } = default!;
    [Inject] private AiAssetTestQueue Queue { get; set; } = default!;

    /// <summary>Bu ekran sekmesi — kuyruk sekme bazlı.</summary>
    [Parameter, EditorRequired] public string TabId { get; set; } = "";

    /// <summary>Satıra tıklandı: o iş için test ekranını aç.</summary>
    [Parameter] public EventCallback<AiAssetTestJob> OnOpen { get; set; }

    /// <summary>
    /// Current snapshot of this tab's jobs, replaced whole by OnQueueChanged; while it is empty the
    /// component renders nothing.
    /// </summary>
    private IReadOnlyList<AiAssetTestJob> _jobs = Array.Empty<AiAssetTestJob>();
    /// <summary>
    /// Fires on a thread-pool thread, which is why OnTick only reaches the UI through Refresh and
    /// InvokeAsync.
    /// </summary>
    private Timer? _ticker;
    /// <summary>
    /// Set first thing in Dispose and checked by every callback, so timer ticks and queue events
    /// that are already in flight do nothing once the component is gone.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Emitted with the list on each render that has jobs. At 768px wide or less the media rule
    /// hides the open label and failure reason and moves the progress track to a thin bar along the
    /// row's bottom edge.
    /// </summary>
    private const string Styles = """
        <style>
                .ai-test-queue {
                    margin: 0 0 24px;
                    border: 1px solid var(--neutral-200, #e5e7eb);
                    border-radius: var(--radius-lg, 12px);
                    background: #fff;
                    overflow: hidden;
                }
                .ai-test-queue-title {
                    padding: 10px 16px;
                    font-size: 12px; font-weight: 600; letter-spacing: 0.04em; text-transform: uppercase;
                    color: var(--neutral-500, #6b7280);
                    background: var(--neutral-50, #f9fafb);
                    border-bottom: 1px solid var(--neutral-200, #e5e7eb);
                }
                .ai-test-queue-row {
                    position: relative; overflow: hidden;
                    display: flex; align-items: center; gap: 12px;
                    width: 100%; min-height: 56px; padding: 8px 12px 8px 16px;
                    background: none; border: 0; border-top: 1px solid var(--neutral-100, #f3f4f6);
                    font: inherit; text-align: left; color: var(--neutral-900, #111827);
                    cursor: pointer; touch-action: manipulation;
                    transition: background 150ms ease;
                }
                .ai-test-queue-title + .ai-test-queue-row { border-top: 0; }
                .ai-test-queue-row:hover, .ai-test-queue-row:active { background: var(--neutral-50, #f9fafb); }
                /* Ilerleme: ad ile durum yazisi arasindaki boslukta ince cubuk (Kerem, 2026-12-03: once dolan satir,
                   sonra satirin altinda cubuk denendi; ortadaki bos alan dolsun diye buraya alindi). Soldan saga dolar
                   (tahmini sureye gore); yalniz transform degisir (GPU), saniyede bir yeni olcege 1 sn'lik dogrusal gecisle
                   kayar. Dar ekranda ortada yer yok: cubuk satirin altina iner (asagidaki media kurali). */
                .ai-test-queue-track {
                    position: relative; flex: 1 1 0; min-width: 48px; height: 4px;
                    border-radius: 2px; overflow: hidden; pointer-events: none;
                    background: var(--neutral-100, #f3f4f6);
                }
                .ai-test-queue-fill {
                    position: absolute; left: 0; top: 0; right: 0; bottom: 0; pointer-events: none;
                    background: var(--brand-primary-500, #6366f1);
                    transform-origin: left center; transform: scaleX(0);
                    transition: transform 1000ms linear;
                    will-change: transform;
                }
                .ai-test-queue-row.is-ready .ai-test-queue-fill { background: var(--success-500, #10b981); transition: transform 300ms ease; }
                .ai-test-queue-row.is-failed .ai-test-queue-fill { background: var(--error-500, #f04438); transition: transform 300ms ease; }
                .ai-test-queue-thumb {
                    width: 40px; height: 40px; flex-shrink: 0;
                    border-radius: var(--radius-sm, 6px); overflow: hidden;
                    background: var(--neutral-100, #f3f4f6);
                }
                .ai-test-queue-thumb img { width: 100%; height: 100%; object-fit: cover; pointer-events: none; }
                .ai-test-queue-name {
                    flex: 0 1 auto; min-width: 0; max-width: 45%;
                    font-size: 14px; font-weight: 600;
                    overflow: hidden; text-overflow: ellipsis; white-space: nowrap;
                }
                .ai-test-queue-state {
                    display: inline-flex; align-items: center; gap: 8px; flex-shrink: 0;
                    font-size: 13px; font-weight: 500; font-variant-numeric: tabular-nums;
                    color: var(--neutral-600, #4b5563);
                }
                .ai-test-queue-row.is-ready .ai-test-queue-state { color: var(--success-700, #047857); }
                .ai-test-queue-row.is-failed .ai-test-queue-state { color: var(--error-700, #B42318); }
                .ai-test-queue-spinner {
                    width: 16px; height: 16px; border-radius: 50%;
                    border: 2px solid var(--neutral-200, #e5e7eb);
                    border-top-color: var(--brand-primary-500, #6366f1);
                    animation: aiTestQueueSpin 800ms linear infinite;
                    will-change: transform;
                }
                .ai-test-queue-open {
                    font-size: 13px; font-weight: 600; flex-shrink: 0;
                    color: var(--brand-primary-700, #4338ca);
                }
                .ai-test-queue-dismiss {
                    width: 40px; height: 40px; flex-shrink: 0;
                    display: inline-flex; align-items: center; justify-content: center;
                    background: none; border: 0; border-radius: var(--radius-sm, 6px);
                    color: var(--neutral-500, #6b7280);
                    cursor: pointer; touch-action: manipulation;
                    transition: background 150ms ease, color 150ms ease;
                }
                .ai-test-queue-dismiss:hover, .ai-test-queue-dismiss:active { background: var(--neutral-200, #e5e7eb); color: var(--neutral-900, #111827); }
                .ai-test-queue-dismiss svg { pointer-events: none; }
                .ai-test-queue-dismiss-gap { width: 40px; flex-shrink: 0; }
                @keyframes aiTestQueueSpin { to { transform: rotate(360deg); } }
                @media (max-width: 768px) {
                    .ai-test-queue-row { gap: 10px; padding-left: 12px; padding-right: 8px; }
                    .ai-test-queue-open { display: none; }
                    .ai-test-queue-reason { display: none; }
                    .ai-test-queue-name { flex: 1; max-width: none; }
                    .ai-test-queue-track {
                        position: absolute; left: 0; right: 0; bottom: 0; height: 3px;
                        min-width: 0; border-radius: 0;
                    }
                }
            </style>
        """;

    private const string DismissIcon =
        "<svg viewBox=\"0 0 24 24\" width=\"16\" height=\"16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\">" +
        "<line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With no jobs, not even the style block or the title is emitted.
        if (_jobs.Count == 0) return;

        builder.AddMarkupContent(0, Styles);
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "ai-test-queue");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "ai-test-queue-title");
        builder.AddContent(5, L10n["AiTestQueueTitle"]);
        builder.CloseElement();

        foreach (var job in _jobs)
        {
            // Running decides two things below: the spinner with elapsed time in the status, and a
            // spacer instead of the dismiss button.
            var running = job.State == AiAssetTestState.Running;

            builder.OpenElement(6, "div");
            // The state class is what the CSS uses to colour the fill and status text green for
            // ready and red for failed.
            builder.AddAttribute(7, "class", "ai-test-queue-row " + StateClass(job));
            builder.AddAttribute(8, "role", "button");
            builder.AddAttribute(9, "tabindex", "0");
            // The whole row is clickable for every state, running ones included, and hands the job
            // to the parent's OnOpen.
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAsync(job)));
            // Keying by job id keeps each row's elements matched to the same job when jobs are
            // added, removed or reordered, so the fill's scale transition continues instead of
            // restarting.
            builder.SetKey(job.Id);

            // Küçük önizleme görseli
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "ai-test-queue-thumb");
            // Without a thumbnail URL the grey 40×40 box stays empty.
            if (!string.IsNullOrEmpty(job.ThumbUrl))
            {
                builder.OpenElement(13, "img");
                builder.AddAttribute(14, "src", job.ThumbUrl);
                // An alt attribute with no value marks the thumbnail as decorative next to the
                // name shown beside it.
                builder.AddAttribute(15, "alt");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "ai-test-queue-name");
            // A null, empty or whitespace-only name falls back to the localized untitled label.
            builder.AddContent(19, string.IsNullOrWhiteSpace(job.Name) ? L10n["AiTestQueueUntitled"] : job.Name);
            builder.CloseElement();

            // İlerleme çubuğu
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "ai-test-queue-track");
            builder.OpenElement(23, "span");
            builder.AddAttribute(24, "class", "ai-test-queue-fill");
            // Only the transform changes between renders, and the CSS transition animates it over
            // one second, in step with the timer.
            builder.AddAttribute(25, "style", "transform:scaleX(" + FillScale(job) + ")");
            builder.CloseElement();
            builder.CloseElement();

            // Durum yazısı
            builder.OpenElement(27, "span");
            builder.AddAttribute(28, "class", "ai-test-queue-state");
            // Three status branches: running, done, and everything else, which is shown as failed.
            if (running)
            {
                builder.AddMarkupContent(29, "<span class=\"ai-test-queue-spinner\"></span>");
                builder.OpenElement(30, "span");
                builder.AddContent(31, L10n["AiTestQueueRunning"]);
                builder.AddMarkupContent(32, " · ");
                builder.AddContent(33, Elapsed(job));
                builder.CloseElement();
            }
            else if (job.State == AiAssetTestState.Done)
            {
                builder.OpenElement(34, "span");
                builder.AddContent(35, L10n["Ready"]);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(36, "span");
                builder.AddContent(37, L10n["TestFailed"]);
                builder.CloseElement();
                // The reason text is a localization key set by the queue; it is skipped when
                // absent and hidden by CSS on narrow screens.
                if (!string.IsNullOrEmpty(job.FailureTextKey))
                {
                    builder.OpenElement(38, "span");
                    builder.AddAttribute(39, "class", "ai-test-queue-reason");
                    builder.AddMarkupContent(40, " · ");
                    builder.AddContent(41, L10n[job.FailureTextKey]);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            builder.OpenElement(43, "span");
            builder.AddAttribute(44, "class", "ai-test-queue-open");
            builder.AddContent(45, L10n["AiTestQueueOpen"]);
            builder.CloseElement();

            // Çalışan işte kapatma yok; yalnız hizayı korumak için boşluk
            if (running)
            {
                // Same 40px width as the dismiss button, so the open labels line up across running
                // and finished rows.
                builder.AddMarkupContent(46, "<span class=\"ai-test-queue-dismiss-gap\"></span>");
            }
            else
            {
                builder.OpenElement(47, "button");
                builder.AddAttribute(48, "type", "button");
                builder.AddAttribute(49, "class", "ai-test-queue-dismiss");
                builder.AddAttribute(50, "title", L10n["Dismiss"]);
                builder.AddAttribute(51, "aria-label", L10n["Dismiss"]);
                // Removes the job from the queue with the reason "dismiss"; the row re-renders
                // through the queue's Changed event.
                builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Queue.Dismiss(job, "dismiss")));
                // Stops the click from also reaching the row's onclick, which would open the job
                // being dismissed.
                builder.AddEventStopPropagationAttribute(53, "onclick", true);
                builder.AddMarkupContent(54, DismissIcon);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Jobs are read before the first render so existing jobs show right away.
        _jobs = Queue.GetJobs(TabId);
        Queue.Changed += OnQueueChanged;
        Queue.OpenRequested += OnOpenRequested;
        // A culture change reuses the queue handler: re-reading the jobs is harmless and the
        // re-render picks up new texts.
        L10n.CultureChanged += OnQueueChanged;
        // First tick after one second, then every second for the component's lifetime; OnTick
        // decides whether a tick re-renders.
        _ticker = new Timer(_ => OnTick(), null, 1000, 1000);
    }

    /// <summary>
    /// Anything that is neither Done nor Failed gets the running look.
    /// </summary>
    private static string StateClass(AiAssetTestJob job) => job.State switch
    {
        AiAssetTestState.Done => "is-ready",
        AiAssetTestState.Failed => "is-failed",
        _ => "is-running"
    };

    /// <summary>
    /// Whole seconds since start, clamped at zero if the start time is later than now, shown as
    /// m:ss. For example 125 s gives "2:05"; minutes do not roll into hours, so 3700 s gives
    /// "61:40".
    /// </summary>
    private static string Elapsed(AiAssetTestJob job)
    {
        var s = (int)Math.Max(0, (DateTime.UtcNow - job.StartedAtUtc).TotalSeconds);
        return $"{s / 60}:{s % 60:00}";
    }

    // Ilerleme cubugunun soldan saga dolus orani (tahmini test suresine gore) + CSS degeri ("0"..."1"):
    // calismayan is → tam dolu, tahmin yok → 0, calisan is icin gecen/tahmini sure en cok %95.
    private static string FillScale(AiAssetTestJob job)
    {
        // Worked values: 30 s into a 40 s estimate gives 0.75; at 50 s the ratio 1.25 is held at
        // 0.95, so the bar only fills when the job stops running.
        double value;
        if (job.State != AiAssetTestState.Running) { value = 1; }
        else if (job.EstimatedSeconds <= 0) { value = 0; }
        else
        {
            double elapsed = Math.Max(0, (DateTime.UtcNow - job.StartedAtUtc).TotalSeconds);
            value = Math.Min(0.95, elapsed / job.EstimatedSeconds);
        }
        // Invariant culture keeps a dot as the decimal separator, which CSS needs, whatever the UI
        // culture; "0.###" gives e.g. "0.75", "0.333" or "1".
        return value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
    }

    private Task OpenAsync(AiAssetTestJob job) => OnOpen.InvokeAsync(job);

    /// <summary>
    /// Takes this tab's pending open request from the queue, if there is one, and passes the job to
    /// the parent. This lets a request made before the list existed be served on first render as
    /// well as while it is shown.
    /// </summary>
    private async Task OpenPendingAsync()
    {
        if (_disposed) return;
        var job = Queue.TakePendingOpen(TabId);
        if (job != null) await OnOpen.InvokeAsync(job);
    }

    private void OnOpenRequested()
    {
        if (_disposed) return;
        // Runs the open on the renderer's dispatcher because the event can be raised from any
        // thread; the task is discarded and failures from a torn-down renderer are dropped.
        try { _ = InvokeAsync(OpenPendingAsync); }
        catch (ObjectDisposedException) { }
        catch (InvalidOperationException) { /* renderer hazır değil */ }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Only the first render checks for a pending open; later requests arrive via
        // OnOpenRequested.
        if (firstRender) await OpenPendingAsync();
    }

    /// <summary>
    /// The timer keeps ticking with no running job but then skips the re-render; the check uses the
    /// current snapshot, so a job that finished waits for the queue's Changed to update it.
    /// </summary>
    private void OnTick()
    {
        if (_disposed) return;
        // Çalışan iş varken her sn'de yeniden çizim.
        if (!_jobs.Any(j => j.State == AiAssetTestState.Running)) return;
        Refresh();
    }

    private void OnQueueChanged()
    {
        if (_disposed) return;
        // A fresh snapshot is taken on every change, so rows always reflect the queue's current
        // list for this tab.
        _jobs = Queue.GetJobs(TabId);
        Refresh();
    }

    /// <summary>
    /// Queues StateHasChanged on the renderer's dispatcher. _disposed is checked again inside
    /// because Dispose may run between posting and execution.
    /// </summary>
    private void Refresh()
    {
        try
        {
            _ = InvokeAsync(() =>
            {
                if (_disposed) return;
                try { StateHasChanged(); }
                catch (ObjectDisposedException) { }       // yarış: dispose bizi yakaladı
            });
        }
        catch (ObjectDisposedException) { }               // dispose ile yarış — yut
        catch (InvalidOperationException) { /* renderer yok/henüz bağlı değil */ }
    }

    /// <summary>
    /// The flag is set before unsubscribing so a callback already running on another thread returns
    /// early; disposing the timer stops further ticks.
    /// </summary>
    public void Dispose()
    {
        _disposed = true;
        Queue.Changed -= OnQueueChanged;
        Queue.OpenRequested -= OnOpenRequested;
        L10n.CultureChanged -= OnQueueChanged;
        _ticker?.Dispose();
    }
}
