using System.Diagnostics;
using System.Text.Json;

namespace GalriVio.Client.PrintLibrary.Services.PixCut;

/// <summary>
/// Runs one print+cut job: checks the printer, declares one combined job, uploads the
/// cut path and the JPEG image, then polls the printer until the cut is confirmed.
///
/// <para>Detection:
/// <list type="bullet">
/// <item>the job id used is the id assigned at creation; when job-info keeps timing out,
/// another id from the printer's active job list is adopted;</item>
/// <item>job-state 9 = completion reported, 8 (or 7 with sub-state 7000) = cancelled, 7 = error;</item>
/// <item>transfer-status 3 outside job-state 1 = transfer failed;</item>
/// <item>success needs reported completion, idle polls after it and an observed cut phase.</item>
/// </list>
/// Recoverable alerts keep the runner waiting while the operator clears them on the printer.</para>
///
/// <para>Tolerance: GetStatus / GetJobInfo timeouts are retried a few times. The host may
/// cancel through the cancellation token, which also cancels the job on the printer.</para>
/// </summary>
public sealed class PixCutJobRunner
{
    private readonly PixCutProtocolClient _client;
    private readonly Func<TimeSpan, CancellationToken, Task> _delay;
    private readonly Action<string>? _log;

    // Idle polls after the printer reported completion before the job counts as done.
    private const int CompletionIdlePolls = 3;

    // Consecutive GetJobInfo timeouts tolerated before the job id is looked up again
    // in the printer's active job list.
    private const int MaxMissedJobInfoPolls = 3;

    public PixCutJobRunner(PixCutProtocolClient client,
        Func<TimeSpan, CancellationToken, Task>? delay = null,
        Action<string>? log = null)
    {
        _client = client ?? throw new ArgumentNullException(nameof(client));
        _delay = delay ?? Task.Delay;
        _log = log;
    }

    public async Task<PixCutJobResult> RunComboAsync(
        byte[] jpeg, byte[] plt,
        IProgress<PixCutProgress>? progress = null,
        CancellationToken ct = default,
        int mediaSize = 5013,
        int mediaType = 2030)
    {
        var sw = Stopwatch.StartNew();
        int? jobId = null;
        PixCutStatus? status = null;
        var cutObserved = false;
        var busySeenByHeartbeat = false;

        PixCutJobResult Finish(PixCutJobOutcome outcome, string message, IReadOnlyList<int>? alerts = null)
        {
            _log?.Invoke($"[PIXCUT] is {jobId?.ToString() ?? "-"}: {outcome} — {message} ({sw.Elapsed.TotalSeconds:F0} sn, kesim goruldu={cutObserved})");
            return new PixCutJobResult(outcome, jobId, cutObserved,
                alerts ?? status?.Alerts ?? Array.Empty<int>(), message, sw.Elapsed, status);
        }

        void Report(PixCutPhase phase, double fraction, string text)
            => progress?.Report(new PixCutProgress(phase, fraction, jobId, status, text));

        // The size limit is checked before any contact with the printer, so a rejected image
        // leaves jobId and status null and the result carries no alerts.
        if (jpeg.Length > 1048576)
            return Finish(PixCutJobOutcome.Rejected, $"print image is {jpeg.Length} bytes; the printer takes at most 1048576");

        try
        {
            // Phase 1: is the printer usable at all?
            Report(PixCutPhase.Checking, 0, "checking printer");
            _client.DrainAll();
            status = _client.GetStatus();
            if (status.IsBusy)
                return Finish(PixCutJobOutcome.NotReady, "printer is busy with another job");
            if (status.IsError || status.HasAlerts)
                return Finish(PixCutJobOutcome.NotReady,
                    $"printer not ready: {PixCutAlerts.DescribeAll(status.Alerts)} (state {status.State}/{status.SubState})");

            // Phase 2: one combined job for the cut path and the image.
            Report(PixCutPhase.Declaring, 0, "declaring job");
            try
            {
                jobId = _client.CreateComboJob(jpeg.Length, plt.Length,
                    copies: 1, mediaSize: mediaSize, mediaType: mediaType);
            }
            catch (PixCutDeviceException ex)
            {
                // No job exists yet, so there is nothing to cancel on the printer.
                return Finish(PixCutJobOutcome.Rejected, ex.Message, ex.ErrorCode is { } c ? [c] : null);
            }

            // Phase 3: upload both items while a heartbeat notes whether the printer gets busy.
            using var heartbeatCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // The heartbeat runs alongside the uploads because the printer may start working, and
            // even finish, before polling begins. Without the flag, a job that never shows busy
            // during polling could not be told apart from one that never started.
            var heartbeat = HeartbeatLoopAsync(s =>
            {
                if (s.IsBusy) busySeenByHeartbeat = true;
            }, heartbeatCts.Token);
            try
            {
                // Both uploads share one 0..1 scale. For example, with plt 200,000 and jpeg
                // 800,000 bytes, the cut path at half reports 0.1 and the image at half reports
                // 0.6.
                var total = plt.Length + jpeg.Length;   // shared overall progress scale
                Report(PixCutPhase.UploadingCut, 0, "sending cut path");
                await _client.UploadAsync(plt, jobId.Value,
                    fraction => Report(PixCutPhase.UploadingCut, fraction * plt.Length / total, "sending cut path"),
                    _delay, ct).ConfigureAwait(false);
                // The cast keeps the division in floating point; integer division would give 0.
                Report(PixCutPhase.UploadingImage, (double)plt.Length / total, "sending image");
                await _client.UploadAsync(jpeg, jobId.Value,
                    fraction => Report(PixCutPhase.UploadingImage, (plt.Length + fraction * jpeg.Length) / total, "sending image"),
                    _delay, ct).ConfigureAwait(false);
            }
            catch (PixCutDeviceException ex)
            {
                // The job was already declared, so it is cancelled before reporting the rejection.
                TryCancel(jobId.Value);
                return Finish(PixCutJobOutcome.Rejected, ex.Message, ex.ErrorCode is { } c ? [c] : null);
            }
            finally
            {
                // Stop the heartbeat and await it before busySeenByHeartbeat is read, so the flag
                // is final and no heartbeat GetStatus overlaps the polling loop.
                heartbeatCts.Cancel();
                // The heartbeat ends with OperationCanceledException from its delay; only that is
                // swallowed here, and any host cancellation resurfaces from the upload.
                try { await heartbeat.ConfigureAwait(false); } catch (OperationCanceledException) { }
            }

            // Phase 4: poll until the cut is confirmed, the job fails, or the host cancels
            return await PollAsync(jobId.Value, busySeenByHeartbeat,
                id => jobId = id,   // re-assigned if the printer hands us a different active job
                s => status = s,    // the printer's last observed state for the returned result
                () => cutObserved = true,   // the cut phase was observed
                (phase, fraction, text) => Report(phase, fraction, text),
                Finish,
                sw, ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // jobId is still null if cancellation arrives before the job is declared.
            if (jobId is { } id) TryCancel(id);
            return Finish(PixCutJobOutcome.Cancelled, "cancelled by host");
        }
        catch (PixCutTimeoutException ex)
        {
            if (jobId is { } id) TryCancel(id);
            return Finish(PixCutJobOutcome.Timeout, ex.Message);
        }
        catch (PixCutDeviceException ex)
        {
            return Finish(PixCutJobOutcome.PrinterError, ex.Message, ex.ErrorCode is { } c ? [c] : null);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            if (jobId is { } id) TryCancel(id);
            return Finish(PixCutJobOutcome.ConnectionLost, $"{ex.GetType().Name}: {ex.Message}");
        }
    }

    /// <summary>
    /// Queries the printer status at the heartbeat interval until cancelled; a failed
    /// query is logged and skipped.
    /// </summary>
    private async Task HeartbeatLoopAsync(Action<PixCutStatus> onStatus, CancellationToken ct)
    {
        var interval = _client.Timings.HeartbeatInterval;
        while (!ct.IsCancellationRequested)
        {
            // The first status query comes one interval after start. A cancelled delay throws,
            // which ends the loop.
            await _delay(interval, ct).ConfigureAwait(false);
            try
            {
                onStatus(_client.GetStatus());
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // One unanswered status check is not a cancellation; the main flow handles timeouts
                _log?.Invoke($"[PIXCUT] canlilik sorgusu basarisiz: {ex.Message}");
            }
        }
    }

    /// <summary>Best-effort cancel of the job we created; never throws (a failed cancel is logged).</summary>
    private void TryCancel(int jobId)
    {
        try { _client.CancelJob(jobId); }
        catch (Exception ex) { _log?.Invoke($"[PIXCUT] is {jobId} iptal edilemedi: {ex.Message}"); }
    }

    private async Task<PixCutJobResult> PollAsync(int jobId, bool busyAlreadySeen,
        Action<int> setJobId,
        Action<PixCutStatus> setStatus,
        Action markCut,
        Action<PixCutPhase, double, string> report,
        Func<PixCutJobOutcome, string, IReadOnlyList<int>?, PixCutJobResult> done,
        Stopwatch sw, CancellationToken ct)
    {
        var timings = _client.Timings;
        var busySeen = busyAlreadySeen;          // the heartbeat may have caught the printer already working
        var cutStarted = false;
        var completionReported = false;
        var actionAlertLogged = false;
        var completionIdlePolls = 0;
        int idlePolls = 0, missedInfoPolls = 0, missedStatusPolls = 0;

        // All three are needed. A completion report with no cut phase, or with too few idle polls
        // after it, is not a success.
        bool CutConfirmed() => completionReported && completionIdlePolls >= CompletionIdlePolls && cutStarted;

        while (true)
        {
            ct.ThrowIfCancellationRequested();
            // The stopwatch started before the status check, so upload time counts toward
            // MaxJobDuration.
            if (sw.Elapsed > timings.MaxJobDuration)
            {
                TryCancel(jobId);
                return done(PixCutJobOutcome.Timeout,
                    $"job did not finish within {timings.MaxJobDuration.TotalMinutes:F0} min", null);
            }

            // status is checked first on every pass
            PixCutStatus st;
            try
            {
                st = _client.GetStatus();
                missedStatusPolls = 0;
            }
            catch (PixCutTimeoutException)
            {
                // While a recoverable alert is standing, tolerate more missed status queries
                // before giving up.
                if (++missedStatusPolls >= (actionAlertLogged ? 10 : MaxMissedJobInfoPolls)) throw;
                // A missed status poll skips the whole pass, so job-info is never read without
                // fresh status. Past the threshold the timeout is rethrown and ends the run as
                // Timeout.
                await _delay(timings.PollInterval, ct).ConfigureAwait(false);
                continue;
            }

            // Stored before the error checks so every outcome, including errors, carries the
            // latest printer state.
            setStatus(st);
            if (st.IsError)
            {
                // An alert the operator can clear on the printer keeps the job waiting;
                // any other error ends it.
                if (st.AllAlertsRecoverable)
                {
                    if (!actionAlertLogged)
                    {
                        _log?.Invoke($"[PIXCUT] mudahale gerekli: {PixCutAlerts.DescribeAll(st.Alerts)}");
                        actionAlertLogged = true;
                    }
                    report(PixCutPhase.ActionRequired, 0, PixCutAlerts.DescribeAll(st.Alerts));
                    await _delay(timings.PollInterval, ct).ConfigureAwait(false);
                    continue;
                }

                // Without alerts, report the printer's sub-state.
                var msg = st.HasAlerts ? PixCutAlerts.DescribeAll(st.Alerts) : $"printer error sub-state {st.SubState}";
                return done(PixCutJobOutcome.PrinterError, msg, st.Alerts);
            }

            actionAlertLogged = false;
            if (st.IsBusy)
            {
                // Busy resets both idle counters, so only consecutive idle polls count toward the
                // thresholds.
                busySeen = true;
                idlePolls = 0;
                completionIdlePolls = 0;
            }
            else if (st.IsIdle)
            {
                // Idle polls before completion count only after busy has been seen, so a printer
                // that is idle before the job starts does not end the run.
                if (completionReported) completionIdlePolls++;
                else if (busySeen) idlePolls++;
            }

            if (PixCutConstants.IsCutPhase(st.SubState)) cutStarted = true;
            if (cutStarted) markCut();

            // job-info carries job-state (9 = completed, 8 = cancelled, 7 = error) but may
            // time out; after repeated misses the id is checked against the printer's
            // active job list.
            JsonElement? info;
            try
            {
                info = _client.GetJobInfo(jobId);
                missedInfoPolls = 0;
            }
            catch (PixCutTimeoutException)
            {
                missedInfoPolls = missedInfoPolls + 1;
                if (missedInfoPolls >= MaxMissedJobInfoPolls)
                {
                    // The job id may have changed on the printer: adopt another active job id
                    // if there is one.
                    int? validated = null;
                    try
                    {
                        // FirstOrDefault yields 0 when no other id is listed, and the next line
                        // turns any id of 0 or less into "none".
                        validated = _client.GetActiveJobIds().FirstOrDefault(id => id != jobId);
                        if (validated <= 0) validated = null;
                    }
                    catch (Exception listEx) when (listEx is not OperationCanceledException)
                    {
                        _log?.Invoke($"[PIXCUT] aktif is listesi alinamadi: {listEx.Message}");
                    }

                    if (validated is { } newId)
                    {
                        _log?.Invoke($"[PIXCUT] aktif is no {newId} benimsendi (eski {jobId})");
                        jobId = newId;
                        setJobId(newId);
                        missedInfoPolls = 0;
                        // The loop continues without delay, so the adopted id is queried on the
                        // next pass.
                        continue;
                    }
                }
                // Once the cut is confirmed, missing job-info no longer matters.
                if (CutConfirmed())
                    break;
                // While the printer is busy, job-info misses are waited out. Once it is not busy,
                // the timeout ends the run. The counter stays at or above the limit, so each
                // further miss checks the active list again.
                if (missedInfoPolls >= MaxMissedJobInfoPolls && !st.IsBusy)
                    throw;
                await _delay(timings.PollInterval, ct).ConfigureAwait(false);
                continue;
            }

            // With no job-info, completion can only be judged from status.
            if (info is not { } jobInfo)
            {
                if (completionReported && st.IsIdle && completionIdlePolls >= CompletionIdlePolls)
                {
                    if (cutStarted)
                        break;
                    return done(PixCutJobOutcome.UnconfirmedCut,
                        "printer reported completion but no physical cut phase was observed", null);
                }
                await _delay(timings.PollInterval, ct).ConfigureAwait(false);
                continue;
            }

            var jState = PixCutProtocolClient.ToInt(jobInfo, "job-state");
            var jSub = PixCutProtocolClient.ToInt(jobInfo, "job-sub-state");
            var cutContours = PixCutProtocolClient.ToInt(jobInfo, "cut-contours");
            var cuttingProgress = PixCutProtocolClient.ToInt(jobInfo, "cutting-progress");
            // A missing transfer-status becomes -1 so it never matches the failure value 3.
            var transferStatus = jobInfo.TryGetProperty("transfer-status", out _)
                ? PixCutProtocolClient.ToInt(jobInfo, "transfer-status")
                : -1;
            if (PixCutConstants.IsCutPhase(jSub) || cutContours > 0) cutStarted = true;
            if (cutStarted) markCut();

            if (cutContours > 0)
            {
                // The fraction is capped at 1. For example, 10 of 40 contours gives 0.25, and 45
                // of 40 gives 1.0.
                var cutFraction = Math.Min(1.0, (double)cuttingProgress / cutContours);
                report(PixCutPhase.Cutting, cutFraction,
                    $"cutting {cuttingProgress}/{cutContours}");
            }
            else
            {
                report(PixCutPhase.Printing, 0, $"job state {jState}/{jSub}, printer {st.State}/{st.SubState}");
            }

            // 8 = cancelled; 7 with sub-state 7000 = cancelled on the printer as well
            if (jState == 8 || jState == 7 && jSub == 7000)
                return done(PixCutJobOutcome.Cancelled,
                    $"job cancelled on the printer (state {jState}/{jSub})", null);

            // transfer-status 3 is ignored while job-state is 1.
            if (transferStatus == 3 && jState != 1)
                return done(PixCutJobOutcome.TransferFailed, "job transfer failed (transfer-status=3)", null);

            // This check comes after the cancellation check, because job-state 7 with sub-state
            // 7000 counts as a cancellation, not a failure.
            if (jState == 7)
            {
                return done(PixCutJobOutcome.Failed,
                    st.HasAlerts ? PixCutAlerts.DescribeAll(st.Alerts) : $"job failed (sub-state {jSub})",
                    st.Alerts);
            }

            // job-state 9 only marks completion as reported; success still needs idle polls
            // after it and an observed cut phase.
            if (jState == 9)
            {
                completionReported = true;
                if (st.IsIdle) completionIdlePolls = Math.Max(1, completionIdlePolls);
            }

            if (CutConfirmed())
                break;

            // The printer went busy and then idle for 3 consecutive polls without ever reporting
            // job-state 9.
            if (st.IsIdle && busySeen && !completionReported && idlePolls >= CompletionIdlePolls)
                return done(PixCutJobOutcome.UnconfirmedCompletion,
                    "printer returned to idle without confirming job completion", null);

            if (completionReported && st.IsIdle && completionIdlePolls >= CompletionIdlePolls && !cutStarted)
                return done(PixCutJobOutcome.UnconfirmedCut,
                    "printer reported completion but no physical cut phase was observed", null);

            await _delay(timings.PollInterval, ct).ConfigureAwait(false);
        }
        report(PixCutPhase.Completed, 1, "done");
        // Alerts are passed as empty so stale ones from an earlier status are not attached to a
        // success.
        return done(PixCutJobOutcome.Success, "print and cut completed", Array.Empty<int>());
    }
}
