/*
 * Keeps an app-wide list of AI asset test jobs across all tabs and tells the UI when they change.
 * Start adds a job; Complete moves a running job to Done or Failed, notifies Completed
 * subscribers, and then either drops the job if it was shown in a window or shows a toast. The
 * toast's action calls RequestOpen, which records a pending job and raises OpenRequested, and the
 * screen for that tab claims it with TakePendingOpen. Dismiss removes finished jobs, and Guard
 * fails a job that is left running. _gate protects the list and the pending job, and events are
 * raised outside the lock.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using System.Linq;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

/// <summary>
/// Tüm uygulama testi kuyruğu. Kuyruk yalnızca işi işaretler; ekran `TakePendingOpen` yoklar.
/// Uygulama genelinde tutulan <see cref="AiAssetTestJob"/> kayıtlarını kapsar.
/// </summary>
public sealed class AiAssetTestQueue
{
    private readonly ToastService _toast;
    private readonly SettingsL10n _l10n;
    private readonly IAppTelemetry _telemetry;
    /// <summary>
    /// Holds running and finished jobs for every tab. A job leaves only when Complete removes one
    /// shown in a window or when Dismiss removes a finished one.
    /// </summary>
    private readonly List<AiAssetTestJob> _jobs = [];
    private readonly object _gate = new();
    /// <summary>
    /// Only one open request is pending at a time, so a later RequestOpen replaces an earlier one.
    /// </summary>
    private AiAssetTestJob _pendingOpen;

    public AiAssetTestQueue(ToastService toast, SettingsL10n l10n, IAppTelemetry telemetry)
    {
        _toast = toast;
        _l10n = l10n;
        _telemetry = telemetry;
    }

    /// <summary>Kuyruktaki işlerin listesi değişti.</summary>
    public event Action Changed;

    /// <summary>Deneme biten iş; abonelere kuyruktan düşmeden önce bildirilir.</summary>
    public event Action<AiAssetTestJob> Completed;

    /// <summary>Kullanıcı toast'tan sonucu açmak istedi.</summary>
    public event Action OpenRequested;

    /// <summary>Toast'tan açılması beklenen sonucun sekme kimliği.</summary>
    public string PendingOpenTabId
    {
        get { lock (_gate) return _pendingOpen?.TabId; }
    }

    public void RequestOpen(AiAssetTestJob job)
    {
        lock (_gate)
        {
            // A job that was already dismissed or removed is ignored, so clicking a stale toast
            // does nothing.
            if (!_jobs.Contains(job))
                return;
            _pendingOpen = job;
        }
        _telemetry.Log("ai_test_queue_row", ("action", "toast_open"), ("tab", job.TabId), ("state", job.State.ToString()));
        // Subscriber exceptions are swallowed so the toast callback still returns normally.
        try { OpenRequested?.Invoke(); } catch { }
    }

    public AiAssetTestJob TakePendingOpen(string tabId)
    {
        lock (_gate)
        {
            // On a tab mismatch the pending job is left in place, so the screen for the right tab
            // can still claim it.
            if (_pendingOpen?.TabId != tabId)
                return null;
            var job = _pendingOpen;
            _pendingOpen = null;
            // The pending slot is cleared even when the job has left the list in the meantime; in
            // that case the caller gets null.
            return _jobs.Contains(job) ? job : null;
        }
    }

    /// <summary>Sekmenin işleri, başlama sırasına göre.</summary>
    public IReadOnlyList<AiAssetTestJob> GetJobs(string tabId)
    {
        lock (_gate)
            return [.. _jobs.Where(j => j.TabId == tabId).OrderBy(j => j.StartedAtUtc)];
    }

    /// <summary>
    /// Kayıt için en son başlatılan deneme; kayıt henüz saklanmamışsa (kimlik yok) null döner.
    /// </summary>
    public AiAssetTestJob FindLatest(string tabId, int itemLocalId)
    {
        // A record that has not been saved has no id above zero and never matches a job.
        if (itemLocalId <= 0) return null;
        lock (_gate)
            return _jobs.Where(j => j.TabId == tabId && j.ItemLocalId == itemLocalId)
                        .OrderByDescending(j => j.StartedAtUtc).FirstOrDefault();
    }

    public AiAssetTestJob Start(AiAssetTestJob job)
    {
        // Start leaves State unchanged, and Complete and Guard act only on jobs whose State is
        // Running.
        lock (_gate) _jobs.Add(job);
        RaiseChanged();
        return job;
    }

    private static bool IsPhone
    {
        get
        {
            // Any exception here counts as not a phone, so failure details are added to the toast.
            try { return DeviceInfo.Current.Idiom == DeviceIdiom.Phone; } catch { return false; }
        }
    }

    /// <summary>Deneme bitti; sonuç kuyruktan düşmeden önce <see cref="Completed"/> gider.</summary>
    public void Complete(AiAssetTestJob job, bool success, bool shownInWindow)
    {
        lock (_gate)
        {
            // Only the first completion counts. A later call, such as Guard after a normal
            // Complete, returns here.
            if (job.State != AiAssetTestState.Running)
                return;
            job.State = success ? AiAssetTestState.Done : AiAssetTestState.Failed;
            // FinishedAtUtc feeds the wait_seconds value that Dismiss logs.
            job.FinishedAtUtc = DateTime.UtcNow;
        }

        // Gösterildi işareti Completed abonelerinden ÖNCE konur.
        if (shownInWindow)
            job.MarkShownInWindow();

        // Each subscriber runs on its own, so one that throws doesn't stop the rest. ShownInWindow
        // is read only after all subscribers have run, so a subscriber that marks the job shown
        // also suppresses the toast and removes the job.
        var handlers = Completed;
        if (handlers != null)
            foreach (Action<AiAssetTestJob> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(job);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"[AITESTQUEUE] Completed abonesi hata verdi: {ex.GetType().Name} {ex.Message}");
                }
            }

        // Pencerede gösterilen sonuç kuyruktan düşer; gösterilmeyen için toast çıkar.
        if (job.ShownInWindow)
        {
            lock (_gate)
                _jobs.Remove(job);
            RaiseChanged();
            return;
        }
        // A job that was not shown stays queued in its finished state, so the tab list and the
        // toast's Open action can still reach it.
        RaiseChanged();

        // A job whose name is blank uses the localized untitled label.
        var name = string.IsNullOrWhiteSpace(job.Name) ? _l10n["AiTestQueueUntitled"] : job.Name;
        var text = _l10n.F(success ? "AiTestQueueToastReady" : "AiTestQueueToastFailed", name);
        // Telefonda toast metni kısa kalır; hata ayrıntısı yalnız daha geniş ekranlarda eklenir.
        if (!success && !string.IsNullOrEmpty(job.FailureTextKey) && !IsPhone)
            text = text.TrimEnd('.', ' ') + ". " + _l10n[job.FailureTextKey];

        // The toast stays for 8 seconds on success and 10 seconds on failure. Its action goes
        // through RequestOpen, which ignores the job if it has been dismissed by then.
        _toast.ShowWithAction(text, _l10n["AiTestQueueOpen"], () =>
        {
            RequestOpen(job);
            return Task.CompletedTask;
        }, success ? ToastType.Success : ToastType.Error, durationMs: success ? 8000 : 10000);
    }

    public void Dismiss(AiAssetTestJob job, string reason = "dismiss")
    {
        lock (_gate)
        {
            // Çalışan iş silinmez.
            if (job.State == AiAssetTestState.Running)
                return;
            // Remove returns false for a job that is no longer listed, so no telemetry is logged
            // and Changed is not raised.
            if (!_jobs.Remove(job))
                return;
        }
        // The wait is counted from FinishedAtUtc, or from StartedAtUtc if FinishedAtUtc is unset.
        // For example, a job finished 42.6 seconds ago logs 43.
        _telemetry.Log("ai_test_queue_row", ("action", reason), ("tab", job.TabId), ("state", job.State.ToString()),
            ("saved", job.ItemLocalId > 0), ("wait_seconds", (int)Math.Round((DateTime.UtcNow - (job.FinishedAtUtc ?? job.StartedAtUtc)).TotalSeconds)));
        RaiseChanged();
    }

    /// <summary>Çalışan bir işin yeniden açıldığını telemetriye yazar; iş kuyrukta kalır.</summary>
    public void LogReopenedWhileRunning(AiAssetTestJob job) =>
        _telemetry.Log("ai_test_queue_row", ("action", "open_running"), ("tab", job.TabId), ("state", job.State.ToString()),
            ("saved", job.ItemLocalId > 0), ("wait_seconds", (int)Math.Round((DateTime.UtcNow - job.StartedAtUtc).TotalSeconds)));

    /// <summary>Sistem hatası veya iptal dönüş yolunu kaçırırsa deneme sonsuza dek "çalışıyor" kalmasın.</summary>
    public IDisposable Guard(AiAssetTestJob job) => new JobGuard(this, job);

    /// <summary>
    /// Meant to be disposed after a run. If the run already called Complete, the state is no longer
    /// Running and Dispose does nothing.
    /// </summary>
    private sealed class JobGuard : IDisposable
    {
        private readonly AiAssetTestQueue _queue;
        private readonly AiAssetTestJob _job;

        public JobGuard(AiAssetTestQueue queue, AiAssetTestJob job)
        {
            _queue = queue;
            _job = job;
        }

        public void Dispose()
        {
            if (_job.State != AiAssetTestState.Running)
                return;
            System.Diagnostics.Trace.WriteLine($"[AITESTQUEUE] kosu kapatilmadan cikildi, basarisiz sayildi: tab={_job.TabId} item={_job.ItemLocalId}");
            // The job is failed and marked as not shown in a window, so it stays queued and a
            // failure toast appears.
            _queue.Complete(_job, false, false);
        }
    }

    /// <summary>
    /// Handlers are isolated the same way as for Completed: an exception is traced and the
    /// remaining handlers still run.
    /// </summary>
    private void RaiseChanged()
    {
        var handlers = Changed;
        if (handlers == null)
            return;
        foreach (Action handler in handlers.GetInvocationList())
        {
            try
            {
                handler();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"[AITESTQUEUE] Changed abonesi hata verdi: {ex.GetType().Name} {ex.Message}");
            }
        }
    }
}
