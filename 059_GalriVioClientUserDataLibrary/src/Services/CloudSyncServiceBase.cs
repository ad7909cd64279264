/*
 * Runs a restartable background sync loop for each instance, plus a watchdog that restarts the
 * loop when its heartbeat goes silent. The loop calls the overridable JobAsync only while the
 * service is logged in, online, unpaused and ready. Derived services feed local ids into a main
 * queue, a low-priority queue and a guest-waiting queue. Guest items get per-id retry backoff, and
 * other instances briefly yield while any recently active instance holds ready guest work. Login
 * starts the loop and runs an init hook after an optional static gate, and logout stops it;
 * DrainAllAsync stops every instance and then advances the tenant epoch that TenantChangedSince
 * compares against.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.UserDataLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.UserDataLibrary.Services
{
    /// <summary>
    /// The constructor adds every instance to two static registries, which is how DrainAllAsync and
    /// the guest-yield check reach instances other than the current one.
    /// </summary>
    public class CloudSyncServiceBase : ICloudSyncService
    {
        /// <summary>
        /// Snapshotted by DrainAllAsync so each constructed instance can be stopped together.
        /// </summary>
        private static readonly ConcurrentBag<CloudSyncServiceBase> _allInstances = new();

        /// <summary>
        /// Static, so the default wait before StopSyncAsync cancels in-flight transfers is shared
        /// by all services; a timeout passed to StopSyncAsync overrides it.
        /// </summary>
        public static TimeSpan TransferGracePeriod { get; set; } = TimeSpan.FromSeconds(10);

        /// <summary>
        /// The login handler waits on this task for up to 10 s. It starts uncompleted, so until
        /// ReleaseTenantSwitchGate runs, each login waits the full timeout.
        /// RunContinuationsAsynchronously keeps waiters from running inline on the thread that
        /// releases the gate.
        /// </summary>
        private static volatile TaskCompletionSource<bool> _tenantSwitchGate = new(TaskCreationOptions.RunContinuationsAsynchronously);
        /// <summary>
        /// Arming swaps in a fresh source; Release only completes whichever source is current when
        /// it is called.
        /// </summary>
        public static void ArmTenantSwitchGate() => _tenantSwitchGate = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        public static void ReleaseTenantSwitchGate() => _tenantSwitchGate.TrySetResult(true);

        protected static long CurrentTenantEpoch => SyncWriteContext.CurrentEpoch;

        /// <summary>
        /// Capture CurrentTenantEpoch when an operation starts and call this before writing its
        /// result. For example, if the operation starts at epoch 4 and DrainAllAsync advances the
        /// epoch to 5, this traces the skip and returns true.
        /// </summary>
        protected bool TenantChangedSince(long epochAtStart, string operation, int localId)
        {
            if (epochAtStart == CurrentTenantEpoch) return false;
            System.Diagnostics.Trace.WriteLine(
                $"[TENANTEPOCH] {GetType().Name} {operation} localId={localId}: is surerken kullanici degisti -> sonuc YAZILMADI (kayit eski tenant'ta bekliyor)");
            return true;
        }

        /// <summary>
        /// Read this on every transfer: StopSyncAsync cancels the source only after the grace
        /// period runs out, then always replaces it with a new one.
        /// </summary>
        protected CancellationToken TransferCancellationToken => _transferCts.Token;

        protected ConcurrentQueue<int> MainQueue => _syncIdQueue;

        protected ConcurrentQueue<int> SecondQueue => _syncLowPrioratyIdQueue;

        protected ConcurrentQueue<int> GuestWaitingQueue => _guestWaitingIdQueue;

        protected void EnqueueGuestWaiting(int id) => _guestWaitingIdQueue.Enqueue(id);

        private static readonly ConcurrentDictionary<CloudSyncServiceBase, byte> s_guestServices = new();
        /// <summary>
        /// Indexed by attempt count minus one and capped at the last entry, so failures 1–5 wait 1,
        /// 2, 4, 8 and 15 s, and every later failure waits 15 s.
        /// </summary>
        private static readonly TimeSpan[] GuestRetryDelays =
        [
            TimeSpan.FromSeconds(1),
            TimeSpan.FromSeconds(2),
            TimeSpan.FromSeconds(4),
            TimeSpan.FromSeconds(8),
            TimeSpan.FromSeconds(15),
        ];

        /// <summary>
        /// Ignored unless id is the item DrainGuestWaitingAsync is processing right now. Example: a
        /// third failure gives attempts=3, index 2, and a 4 s wait before the id may be tried
        /// again.
        /// </summary>
        protected void ReportGuestFailure(int id)
        {
            if (_currentGuestId != id) return;
            int attempts = _guestBackoff.TryGetValue(id, out var cur) ? cur.attempts + 1 : 1;
            var delay = GuestRetryDelays[Math.Min(attempts - 1, GuestRetryDelays.Length - 1)];
            _guestBackoff[id] = (attempts, DateTime.UtcNow + delay);
            // Tells the finally block in DrainGuestWaitingAsync to keep the backoff entry rather
            // than clear it.
            _currentGuestFailed = true;
            System.Diagnostics.Trace.WriteLine($"[FIRSTAI] {DateTime.UtcNow:HH:mm:ss.fff} {GetType().Name} misafir isi basarisiz id={id} deneme={attempts} -> {delay.TotalSeconds:0} sn sonra");
        }

        private void ClearGuestBackoff(int id) => _guestBackoff.TryRemove(id, out _);

        /// <summary>
        /// Upper bound on how long YieldToGuestWorkAsync waits for other instances' guest work.
        /// </summary>
        private static readonly TimeSpan GuestYieldMax = TimeSpan.FromSeconds(20);
        /// <summary>
        /// The per-turn attempted set is cleared at most this often, so a guest id gets one attempt
        /// per 2 s window.
        /// </summary>
        private static readonly TimeSpan GuestRetrySpacing = TimeSpan.FromSeconds(2);

        private const int IntegrityMismatchMaxAttempts = 3;

        /// <summary>
        /// Counts mismatches per localId. The first and second calls return true, and the third
        /// returns false and removes the counter, so a later mismatch starts again at 1.
        /// </summary>
        protected bool ShouldRetryIntegrityMismatch(int localId)
        {
            int attempt = _integrityMismatchAttempts.AddOrUpdate(localId, 1, (_, n) => n + 1);
            bool retry = attempt < IntegrityMismatchMaxAttempts;
            System.Diagnostics.Trace.WriteLine(
                $"[INTEGRITY] {GetType().Name} localId={localId} uyusmazlik deneme={attempt}/{IntegrityMismatchMaxAttempts} -> {(retry ? "bastan yeniden yuklenecek" : "kalici hata")}");
            if (!retry) _integrityMismatchAttempts.TryRemove(localId, out _);
            return retry;
        }

        protected void ForgetIntegrityMismatch(int localId) => _integrityMismatchAttempts.TryRemove(localId, out _);

        /// <summary>
        /// Returns at once if this instance has its own guest work or no other instance holds any.
        /// Otherwise it polls every 100 ms until one of those changes, 20 s pass, or cancellation
        /// is requested. It traces only waits of at least 100 ms.
        /// </summary>
        protected async Task YieldToGuestWorkAsync(CancellationToken stoppingToken)
        {
            if (!_guestWaitingIdQueue.IsEmpty || ActiveGuestElsewhere(out _) <= 0) return;
            var sw = System.Diagnostics.Stopwatch.StartNew();
            string holders = "";
            while (_guestWaitingIdQueue.IsEmpty && ActiveGuestElsewhere(out holders) > 0
                   && sw.Elapsed < GuestYieldMax && !stoppingToken.IsCancellationRequested)
            {
                try { await Task.Delay(100, stoppingToken); }
                catch (OperationCanceledException) { break; }
            }
            if (sw.ElapsedMilliseconds >= 100)
                System.Diagnostics.Trace.WriteLine($"[GUESTYIELD] {GetType().Name} misafir isi icin {sw.ElapsedMilliseconds} ms bekledi ({holders})");
        }

        /// <summary>
        /// Counts guest ids of other instances that are ready now, meaning not in backoff, plus
        /// each in-flight id. Example: another service has [5,7] queued, 7 backing off, and 9 in
        /// flight, so it contributes 2. Distinct only affects the trace text.
        /// </summary>
        private int ActiveGuestElsewhere(out string holders)
        {
            int total = 0;
            var parts = new List<string>();
            var now = DateTime.UtcNow;
            foreach (var svc in s_guestServices.Keys)
            {
                if (ReferenceEquals(svc, this)) continue;
                // Instances whose last job turn is older than 10 s count as idle, so a stopped
                // service cannot hold others in the yield loop.
                if (now - svc._lastJobTurnUtc > TimeSpan.FromSeconds(10)) continue;
                var ids = svc._guestWaitingIdQueue.ToArray()
                    .Where(id => !svc._guestBackoff.TryGetValue(id, out var e) || e.readyAtUtc <= now)
                    .ToList();
                // int.MinValue is the "nothing in flight" sentinel for both guest id fields.
                int inflight = svc._guestInFlightId;
                if (inflight != int.MinValue) ids.Add(inflight);
                if (ids.Count == 0) continue;
                total += ids.Count;
                parts.Add(svc.GetType().Name + ":[" + string.Join(",", ids.Distinct()) + "]");
            }
            holders = string.Join(" ", parts);
            return total;
        }

        /// <summary>
        /// Visits at most the number of items queued at entry, so items re-enqueued during this
        /// call are not visited twice. The process callback should call ReportGuestFailure when it
        /// fails; otherwise the id counts as succeeded.
        /// </summary>
        protected async Task DrainGuestWaitingAsync(
            Func<int, CancellationToken, Task> process,
            CancellationToken stoppingToken)
        {
            // Refreshes the watchdog heartbeat and possibly resets the per-window attempted set
            // before choosing items.
            ReportJobProgress();
            int count = _guestWaitingIdQueue.Count;
            for (int i = 0; i < count && !stoppingToken.IsCancellationRequested; i++)
            {
                if (!_guestWaitingIdQueue.TryDequeue(out int id)) break;
                // Ids still backing off, or already tried in this window (Add returns false), go
                // back to the tail untouched.
                if ((_guestBackoff.TryGetValue(id, out var gate) && gate.readyAtUtc > DateTime.UtcNow)
                    || !_guestAttemptedThisTurn.Add(id))
                {
                    _guestWaitingIdQueue.Enqueue(id);
                    continue;
                }
                var guestSw = System.Diagnostics.Stopwatch.StartNew();
                System.Diagnostics.Trace.WriteLine($"[FIRSTAI] {DateTime.UtcNow:HH:mm:ss.fff} {GetType().Name} misafir isi BASLADI id={id}");
                // _currentGuestId gates ReportGuestFailure; _guestInFlightId is volatile because
                // other instances read it in ActiveGuestElsewhere.
                _currentGuestId = id;
                _guestInFlightId = id;
                _currentGuestFailed = false;
                try { await process(id, stoppingToken); }
                finally
                {
                    // On success the backoff entry is dropped, so the next failure starts at 1 s.
                    // If process throws without reporting a failure, the entry is also cleared and
                    // the exception propagates.
                    if (!_currentGuestFailed) ClearGuestBackoff(id);
                    _currentGuestId = int.MinValue;
                    _guestInFlightId = int.MinValue;
                    System.Diagnostics.Trace.WriteLine($"[FIRSTAI] {DateTime.UtcNow:HH:mm:ss.fff} {GetType().Name} misafir isi BITTI id={id} {guestSw.ElapsedMilliseconds} ms");
                }
            }
        }

        /// <summary>
        /// Long-running JobAsync overrides should call this periodically. It keeps the watchdog
        /// from restarting the loop after 5 silent minutes and keeps this instance counted as
        /// active by other instances.
        /// </summary>
        protected void ReportJobProgress()
        {
            var now = DateTime.UtcNow;
            LastHeartbeatUtc = now;
            _lastJobTurnUtc = now;
            if (now - _lastGuestAttemptResetUtc >= GuestRetrySpacing)
            {
                _guestAttemptedThisTurn.Clear();
                _lastGuestAttemptResetUtc = now;
            }
        }

        protected readonly ILogger<CloudSyncServiceBase> _logger;
        /// <summary>
        /// Wait between job turns unless ForceSyncNow cuts it short.
        /// </summary>
        protected readonly TimeSpan _checkInterval = TimeSpan.FromSeconds(10);
        /// <summary>
        /// The constructor replaces this only with values above 100 ms, so passing 50 ms leaves 100
        /// ms.
        /// </summary>
        protected readonly TimeSpan _cpuSleepTime = TimeSpan.FromMilliseconds(100);
        private readonly TimeSpan _watchdogTimeout = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Guards swapping _cts and _intervalDelayCts and setting _isStopped in RunSync,
        /// RestartAsync and at loop exit.
        /// </summary>
        private readonly object _lifecycleLock = new();

        private readonly IApiClientService _apiClientService;
        protected readonly IAuthReadOnly _auth;

        /// <summary>
        /// Starts true; ServiceStatus checks it before touching _cts, which stays null until
        /// RunSync.
        /// </summary>
        private volatile bool _isStopped = true;

        private CancellationTokenSource _transferCts = new();

        private readonly ConcurrentQueue<int> _syncIdQueue = new();
        private readonly ConcurrentQueue<int> _syncLowPrioratyIdQueue = new();
        private readonly ConcurrentQueue<int> _guestWaitingIdQueue = new();

        private volatile int _guestInFlightId = int.MinValue;
        private DateTime _lastJobTurnUtc = DateTime.MinValue;

        private readonly ConcurrentDictionary<int, (int attempts, DateTime readyAtUtc)> _guestBackoff = new();
        private int _currentGuestId = int.MinValue;

        private readonly ConcurrentDictionary<int, int> _integrityMismatchAttempts = new();

        /// <summary>
        /// Ids already tried in the current 2 s window; cleared at each job turn and by
        /// ReportJobProgress.
        /// </summary>
        private readonly HashSet<int> _guestAttemptedThisTurn = new();
        private DateTime _lastGuestAttemptResetUtc = DateTime.MinValue;

        protected IApiClientService ApiClientService => _apiClientService;


        private Task? _mainLoopTask;
        private Task? _watchdogTask;
        /// <summary>
        /// 0/1 flag switched with Interlocked so only one watchdog-triggered restart runs at a
        /// time.
        /// </summary>
        private volatile int _isRestarting;
        /// <summary>
        /// Stored as ticks so Interlocked can read and write the heartbeat atomically across
        /// threads.
        /// </summary>
        private long _lastHeartbeatTicks;

        private volatile bool _isPaused = false;
        /// <summary>
        /// Held false while login init runs; the loop skips turns until it turns true again.
        /// </summary>
        protected volatile bool _readyToProcess = true;

        /// <summary>
        /// Set by ForceSyncNow. If it is set during a turn, the following interval wait is skipped.
        /// </summary>
        private bool _isForcedNow;
        /// <summary>
        /// Pause before each job turn; derived services may override it.
        /// </summary>
        protected virtual int JobLoopDelayMs => 200;
        private DateTime LastHeartbeatUtc
        {
            get => new DateTime(System.Threading.Interlocked.Read(ref _lastHeartbeatTicks), DateTimeKind.Utc);
            set => System.Threading.Interlocked.Exchange(ref _lastHeartbeatTicks, value.Ticks);
        }
        private void Beat() => LastHeartbeatUtc = DateTime.UtcNow;

        private string? _lastSkipReason = null;

        /// <summary>
        /// Created by RunSync and RestartAsync before any loop reads them.
        /// </summary>
        private CancellationTokenSource _intervalDelayCts = null!;
        private CancellationTokenSource _cts = null!;
        private TenantContext _lastTenantContext = TenantContext.None;
        private bool _currentGuestFailed;
        /// <summary>
        /// Shared by every progress reporter of this instance, so concurrent transfers throttle one
        /// another.
        /// </summary>
        private DateTime lastProgressNotificationTime;

        /// <summary>
        /// Registers the instance and subscribes to auth events but does not start the loop; a
        /// login event does that through RunSync.
        /// </summary>
        public CloudSyncServiceBase(ILogger<CloudSyncServiceBase> logger, IApiClientService apiClientService,
            IAuthReadOnly auth,
            TimeSpan? cpuSleepTime = null)
        {
            _logger = logger;


            _isStopped = true;

            _apiClientService = apiClientService;
            _auth = auth;

            s_guestServices.TryAdd(this, 0);
            _auth.LoginStatusChanged += _auth_LoginStatusChanged;
            _auth.TenantChanged += _auth_TenantChanged;
            _allInstances.Add(this);
            lastProgressNotificationTime = DateTime.UtcNow;
            if (cpuSleepTime != null)
            {
                if(cpuSleepTime.Value.TotalMilliseconds>100)
                    _cpuSleepTime = cpuSleepTime.Value;
            }
        }


        /// <summary>
        /// Runs after login before processing resumes; exceptions it throws are swallowed by the
        /// caller.
        /// </summary>
        protected virtual Task OnLoginInitAsync() 
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only reacts when the previous user id is non-empty and matches the next one
        /// case-insensitively while the organization differs. Example: user "A"/org "1" to user
        /// "a"/org "2" triggers the login path, but a change of user does not. A null context is
        /// treated as TenantContext.None.
        /// </summary>
        private void _auth_TenantChanged(object? sender, TenantContext next)
        {
            var prev = _lastTenantContext;
            _lastTenantContext = next ?? TenantContext.None;
            bool userSame = !string.IsNullOrEmpty(prev.UserId)
                && string.Equals(prev.UserId, _lastTenantContext.UserId, StringComparison.OrdinalIgnoreCase);
            bool orgDiff = !string.Equals(prev.OrganizationId, _lastTenantContext.OrganizationId, StringComparison.OrdinalIgnoreCase);
            if (userSame && orgDiff)
            {
                System.Diagnostics.Trace.WriteLine("[ORGSWITCH] " + GetType().Name + " org gecisi -> yeniden baslatiliyor");
                // Reuses the login path. If the loop is still running and not cancelled, RunSync
                // inside it does nothing, so only the init hook and a forced turn run.
                _auth_LoginStatusChanged(this, true);
            }
        }

        /// <summary>
        /// On login it marks the service not ready and starts the loop if stopped. It then, in the
        /// background, waits for the gate, runs init and forces a turn. On logout it stops and
        /// clears queued state.
        /// </summary>
        private void _auth_LoginStatusChanged(object? sender, bool e)
        {
            if (e)
            {
                _readyToProcess = false;
                RunSync();
                _ = Task.Run(async () =>
                {
                    try { await _tenantSwitchGate.Task.WaitAsync(TimeSpan.FromSeconds(10)); }
                    catch (TimeoutException) { /* gercek oturum yeni acildi — bekleme yok */ }

                    var initSw = System.Diagnostics.Stopwatch.StartNew();
                    SyncWriteContext.BeginSyncWork();
                    try
                    {
                        await OnLoginInitAsync();
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // In finally so a failing init still re-enables processing and triggers an
                        // immediate turn.
                        _readyToProcess = true;
                        ForceSyncNow();
                    }
                });
            }
            else
            {
                _readyToProcess = false;
                StopSync();
            }
        }

        /// <summary>
        /// Drops updates arriving within 100 ms of the last one unless progress has reached 1. For
        /// example, 0.4 arriving 50 ms after an update is dropped, while 1.0 is always forwarded.
        /// </summary>
        protected Progress<double>? GenerateProgress(CloudSyncableObject syncableObject)
        {
            return new Progress<double>((double progress) =>
            {
                if ((DateTime.UtcNow - lastProgressNotificationTime).TotalMilliseconds < 100 && progress < 1)
                {
                    return;
                }
                syncableObject.UpdateCloudSyncStatus(SyncStatus.Syncing, progress);
                lastProgressNotificationTime = DateTime.UtcNow;
            });
        }
        /// <summary>
        /// Checks in order stopped, stopping, paused, working.
        /// </summary>
        public SyncServiceStatus ServiceStatus
        {
            get
            {
                if (_isStopped) return SyncServiceStatus.Stopped;
                if (_cts.IsCancellationRequested) return SyncServiceStatus.Stopping;
                if (_isPaused) return SyncServiceStatus.Paused;
                return SyncServiceStatus.Working;
            }
        }

        /// <summary>
        /// Default does nothing; derived services override it to process their queues.
        /// </summary>
        protected virtual async Task JobAsync(CancellationToken stoppingToken)
        {
            await Task.CompletedTask;
        }

        private async Task StartAsync(CancellationToken stoppingToken)
        {
            _isStopped = false;
            _logger.LogInformation("{Service} started. Check Interval: {Interval}", GetType().Name, _checkInterval);

            Beat();

            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    Beat();
                    // If any precondition fails, the loop waits 1 s and rechecks. The skip reason
                    // is stored only when it changes.
                    if (_isPaused || !_apiClientService.IsInternetConnected || !IsLoggedIn || !_readyToProcess)
                    {
                        var skipReason =
                            $"isPaused={_isPaused}, hasInternet={_apiClientService.IsInternetConnected}, isLoggedIn={IsLoggedIn}, readyToProcess={_readyToProcess}";
                        if (skipReason != _lastSkipReason)
                        {
                            _lastSkipReason = skipReason;
                        }

                        await Task.Delay(1000, stoppingToken);
                        continue;
                    }

                    // Backs off 5 s while the API reports the service unavailable.
                    if (!_apiClientService.IsServiceAvailable)
                    {
                        if ("serviceUnavailable(503)" != _lastSkipReason)
                        {
                            _lastSkipReason = "serviceUnavailable(503)";
                        }

                        await Task.Delay(TimeSpan.FromSeconds(5), stoppingToken);
                        continue;
                    }

                    _lastSkipReason = null;

                    // Cleared before the turn, so a ForceSyncNow during JobAsync still skips the
                    // wait that follows it.
                    _isForcedNow = false;


                    await Task.Delay(JobLoopDelayMs);

                    SyncWriteContext.BeginSyncWork();

                    // Yeni is turu -> misafir ilk-deneme bu turda once.
                    _guestAttemptedThisTurn.Clear();
                    // Starts the 2 s window that ReportJobProgress measures from.
                    _lastGuestAttemptResetUtc = DateTime.UtcNow;
                    // Marks this instance active so other instances' ActiveGuestElsewhere counts
                    // its guest work.
                    _lastJobTurnUtc = DateTime.UtcNow;
                    await JobAsync(stoppingToken);

                    Beat();
                }
                catch (TaskCanceledException)
                {
                    break;
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Other exceptions are logged and followed by a 1 s pause; the loop keeps
                    // running.
                    _logger.LogError(ex, "{Service} loop error.", GetType().Name);
                    Beat();
                    try { await Task.Delay(1000, stoppingToken); } catch { }
                }

                try
                {
                    if (!_isForcedNow)
                    {
                        // A fresh source each time, so an earlier ForceSyncNow cancellation does
                        // not cut this wait short. Cancelling it through ForceSyncNow starts the
                        // next iteration at once.
                        _intervalDelayCts = new CancellationTokenSource();
                        await Task.Delay(_checkInterval, _intervalDelayCts.Token);
                    }
                }
                catch (TaskCanceledException)
                {
                }
                catch (OperationCanceledException)
                {
                }
            }

            // The exiting loop marks the service stopped, unless RunSync has already started a
            // newer loop with its own token.
            lock (_lifecycleLock)
            {
                if (_cts.Token == stoppingToken) _isStopped = true;
            }
        }

        /// <summary>
        /// Checks every 10 s and ignores silence while stopped or paused. After 5 minutes without a
        /// heartbeat it calls the hook and restarts; the CompareExchange prevents overlapping
        /// restarts.
        /// </summary>
        private async Task WatchdogLoopAsync(CancellationToken token)
        {
            Beat();

            while (!token.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(TimeSpan.FromSeconds(10), token);

                    if (_isStopped || _isPaused)
                        continue;

                    var since = DateTime.UtcNow - LastHeartbeatUtc;
                    if (since > _watchdogTimeout)
                    {
                        _logger.LogWarning("Watchdog: {Since} süredir nabız yok. Yeniden başlatılıyor...", since);
                        try { OnWatchdogRestarting(since); } catch { }
                        if (System.Threading.Interlocked.CompareExchange(ref _isRestarting, 1, 0) == 0)
                        {
                            try { await RestartAsync().ConfigureAwait(false); }
                            finally { System.Threading.Interlocked.Exchange(ref _isRestarting, 0); }
                        }
                    }
                }
                catch (OperationCanceledException) { break; }
                catch (Exception ex) { _logger.LogError(ex, "Watchdog error."); }
            }
        }

        protected virtual void OnWatchdogRestarting(TimeSpan silentFor) { }

        /// <summary>
        /// Cancels under the lock, awaits the old loop outside it, disposes, then creates new
        /// sources and a new loop and watchdog. The watchdog that called this used the old token,
        /// so it exits on its next delay and leaves the new one running.
        /// </summary>
        private async Task RestartAsync()
        {
            try
            {
                lock (_lifecycleLock)
                {
                    try { _cts?.Cancel(); } catch { }
                    try { _intervalDelayCts?.Cancel(); } catch { }
                }

                try { if (_mainLoopTask != null) await _mainLoopTask.ConfigureAwait(false); } catch { }

                try { _cts?.Dispose(); } catch { }
                try { _intervalDelayCts?.Dispose(); } catch { }

                lock (_lifecycleLock)
                {
                    _cts = new CancellationTokenSource();
                    _intervalDelayCts = new CancellationTokenSource();

                    _isPaused = false;
                    // Stays true until the new StartAsync sets it false.
                    _isStopped = true;
                    Beat();

                    _mainLoopTask = Task.Run(async () => await StartAsync(_cts.Token));
                    _watchdogTask = Task.Run(async () => await WatchdogLoopAsync(_cts.Token));

                    _logger.LogInformation("{Service} watchdog tarafından yeniden başlatıldı.", GetType().Name);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "{Service} restart failed.", GetType().Name);
                throw;
            }
        }

        /// <summary>
        /// After the delay, optionally queues localId at the main queue's tail and forces an
        /// immediate turn.
        /// </summary>
        public async Task ForceAfterTimeAsync(TimeSpan tsDelay, int? localId = null)
        {
            await Task.Delay(tsDelay);
            if(localId!=null)
                MainQueue.Enqueue(localId.Value);
            ForceSyncNow();
        }
        /// <summary>
        /// Cancels the current interval wait; if a turn is running, the flag makes the loop skip
        /// the next wait instead.
        /// </summary>
        public void ForceSyncNow()
        {
            _isForcedNow = true;
            _intervalDelayCts?.Cancel();
        }

        /// <summary>
        /// The loop keeps running but skips turns, and the watchdog ignores heartbeat silence
        /// meanwhile.
        /// </summary>
        public void PauseSync()
        {
            _isPaused = true;
            _logger.LogInformation("Cloud sync paused.");
        }


        public bool IsLoggedIn => _auth.IsLoggedIn;

        public void ResumeSync()
        {
            _isPaused = false;
            _logger.LogInformation("Cloud sync resumed.");
        }

        /// <summary>
        /// Requests cancellation without waiting and clears queues immediately, even if a turn is
        /// still running.
        /// </summary>
        public void StopSync()
        {
            _cts?.Cancel();
            _isPaused = false;
            ClearSyncState();
            _logger.LogInformation("Cloud sync stopped.");
        }

        /// <summary>
        /// Waits up to the grace period for the loop to end. On timeout it cancels transfers and
        /// waits 3 s more. Exceptions from the loop count as a graceful end, and the transfer
        /// source is replaced and state cleared in every case.
        /// </summary>
        public async Task StopSyncAsync(TimeSpan? timeout = null)
        {
            _cts?.Cancel();
            _isPaused = false;
            try { _intervalDelayCts?.Cancel(); } catch { }
            var main = _mainLoopTask;
            if (main != null)
            {
                bool graceful;
                try
                {
                    await main.WaitAsync(timeout ?? TransferGracePeriod).ConfigureAwait(false);
                    graceful = true;
                }
                catch (TimeoutException) { graceful = false; }
                catch (OperationCanceledException) { graceful = true; }
                catch { graceful = true; }
                if (!graceful)
                {
                    System.Diagnostics.Trace.WriteLine(
                        $"[Tenant-drain] {GetType().Name} sure doldu -> suren aktarim IPTAL ediliyor");
                    try { _transferCts.Cancel(); } catch { }
                    try { await main.WaitAsync(TimeSpan.FromSeconds(3)).ConfigureAwait(false); }
                    catch (TimeoutException)
                    {
                        _logger.LogWarning(
                            "[Tenant-drain] {Service} drain timeout — write-guard devreye girecek.",
                            GetType().Name);
                        System.Diagnostics.Trace.WriteLine(
                            $"[Tenant-drain] {GetType().Name} iptal sonrasi da bitmedi -> tenant-epoch korumasi devrede");
                    }
                    catch { }
                }
            }
            // Replaced so the next loop's transfers do not start with a cancelled token.
            var oldTransferCts = _transferCts;
            _transferCts = new CancellationTokenSource();
            try { oldTransferCts.Dispose(); } catch { }
            ClearSyncState();
            _logger.LogInformation("[Tenant-drain] {Service} drained.", GetType().Name);
        }

        /// <summary>
        /// TUM CloudSyncService'lerin bu tenant'taki is bitimini
        /// (suren aktarim dahil, grace+cancel) bekler, ardindan yeni epoga gecer.
        /// </summary>
        public static async Task DrainAllAsync(TimeSpan? timeout = null)
        {
            // Stops all instances in parallel, so the total wait is about one grace period plus 3
            // s rather than the sum. The epoch advances only after every instance has drained.
            var all = _allInstances.ToArray();
            var sw = System.Diagnostics.Stopwatch.StartNew();
            await Task.WhenAll(all.Select(s => s.StopSyncAsync(timeout))).ConfigureAwait(false);
            // Is + drain bitti -> yeni epok: bundan sonraki
            // yazimlar cikis/gecis oncesi toplanana DOKUNAMAZ.
            SyncWriteContext.AdvanceEpoch();
        }

        /// <summary>
        /// Empties all three queues and drops every guest backoff entry and integrity counter.
        /// </summary>
        protected virtual void ClearSyncState()
        {
            while (_syncIdQueue.TryDequeue(out _)) ;
            while (_syncLowPrioratyIdQueue.TryDequeue(out _)) ;
            while (_guestWaitingIdQueue.TryDequeue(out _)) ;
            foreach (var localId in _guestBackoff.Keys.ToList())
                ClearGuestBackoff(localId);
            _integrityMismatchAttempts.Clear();
        }

        /// <summary>
        /// Starts a new loop and watchdog with fresh tokens under the lifecycle lock; login and org
        /// changes call it.
        /// </summary>
        public void RunSync()
        {
            lock (_lifecycleLock)
            {
                // RunSync is a no-op while the loop is running and has not been asked to stop.
                if (!_isStopped && !_cts.IsCancellationRequested)
                {
                    _logger.LogWarning("{Service} zaten çalışıyor. RunSync yoksayılıyor.", GetType().Name);
                    return;
                }

                // A new source means the old loop, when it exits, sees a different token and
                // leaves _isStopped alone.
                _cts = new CancellationTokenSource();
                _intervalDelayCts = new CancellationTokenSource();
                _isStopped = false;

                _mainLoopTask = Task.Run(async () => await StartAsync(_cts.Token));
                _watchdogTask = Task.Run(async () => await WatchdogLoopAsync(_cts.Token));
            }
        }
    }
}
