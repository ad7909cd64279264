/*
 * Entries that point at other entities are given the target's cloud id once that target has
 * synced. Each target repository registers a lookup under a string key, and its insert, update and
 * delete events request a scan. Requests pass through a CoalescedSignal, which waits for 500 ms of
 * quiet but never more than 5 s after the first request, then runs one scan. The scan calls each
 * registered owner's ResolvePendingReferences, and owners use ReferenceScope.Bind and Lookup to
 * read target state. No scan is requested until Start has been called, and a scan stops early once
 * the sync epoch moves on.
 */
using System.Collections.Concurrent;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;

namespace GalriVio.Client.UserDataLibrary.Services;

/// <summary>
/// Kayitli sahiplerin bekleyen referanslarini tarar. Hedef kayitlar degistiginde
/// tarama istenir; istekler birlestirilip tek taramada islenir.
/// </summary>
public sealed class ReferenceBinder
{
    private readonly CoalescedSignal _scanSignal;
    // Son tarama isteginin nedeni; yalniz izleme kaydinda kullanilir.
    private string _scanReason;
    /// <summary>
    /// 0 until Start runs, 1 after; while it is 0, RequestScan does nothing.
    /// </summary>
    private int _started;
    /// <summary>
    /// Maps a target key to a function from local id to target state; registering a key again
    /// replaces the function but adds another set of event subscriptions.
    /// </summary>
    private readonly ConcurrentDictionary<string, Func<int, ReferenceTargetInfo>> _lookups =
        new(StringComparer.Ordinal);
    private readonly List<IReferenceOwner> _owners = new();
    private readonly object _gate = new();
    // Taramalarin ust uste calismasini onler.
    private readonly object _scanLock = new();

    public ReferenceBinder(IAuthReadOnly auth)
    {
        _scanSignal = new CoalescedSignal(FlushScan, TimeSpan.FromMilliseconds(500), TimeSpan.FromSeconds(5));
        auth.TenantChanged += (_, _) => RequestScan("tenant");
    }

    /// <summary>
    /// Bir hedefin cozumunu kaydeder: yerel kimlikten kaydi bulur ve durumunu
    /// (eksik, hazir, basarisiz ya da bekliyor) bildirir.
    /// </summary>
    public void RegisterTarget<T>(
        string key,
        CloudSyncableRepository<T> repository,
        Func<T, bool> isFailed = null)
        where T : CloudSyncableObject, IDbEntityObject, new()
    {
        // The checks run in order: missing or deleted gives Missing, a cloud id gives Ready, the
        // isFailed predicate gives Failed, and anything else is Waiting.
        _lookups[key] = localId =>
        {
            var obj = repository.GetById(localId);
            if (obj == null || obj.Deleted || obj.CurrentSyncStatus == SyncStatus.LocalDeleted)
            {
                return ReferenceTargetInfo.Missing;
            }

            if (!string.IsNullOrEmpty(obj.CloudId))
            {
                return new ReferenceTargetInfo(ReferenceTargetState.Ready, obj.CloudId);
            }

            return isFailed?.Invoke(obj) == true
                ? new ReferenceTargetInfo(ReferenceTargetState.Failed, null)
                : ReferenceTargetInfo.Waiting;
        };

        repository.EntityUpdated += (_, e) =>
        {
            // Updates and inserts request a scan only for entities that already exist in the
            // cloud, because only those can turn a waiting reference into a ready one.
            if (e != null && e.IsCloudObjectExist)
            {
                RequestScan(key);
            }
        };
        repository.NewEntityInserted += (_, e) =>
        {
            if (e != null && e.IsCloudObjectExist)
            {
                RequestScan(key);
            }
        };
        repository.EntityLocalIdPermanantlyDeleted += (_, _) => RequestScan(key + " deleted");
    }

    public void RegisterOwner(IReferenceOwner owner)
    {
        lock (_gate)
        {
            if (!_owners.Contains(owner))
            {
                _owners.Add(owner);
            }
        }
    }

    public ReferenceTargetInfo Lookup(string key, int localId)
    {
        // An unregistered key reports Waiting rather than Missing, so Bind blocks instead of
        // clearing a local id whose target is merely not registered yet.
        return _lookups.TryGetValue(key, out var find)
            ? find(localId)
            : ReferenceTargetInfo.Waiting;
    }

    public ReferenceScope CreateScope()
    {
        return new ReferenceScope(this);
    }

    /// <summary>
    /// Taramayi etkinlestirir ve ilk taramayi ister. Yalniz ilk cagri etkilidir.
    /// </summary>
    public void Start()
    {
        if (Interlocked.Exchange(ref _started, 1) == 0)
        {
            RequestScan("startup");
        }
    }

    public void RequestScan(string reason)
    {
        if (Volatile.Read(ref _started) == 0)
        {
            return;
        }

        // Stores the reason only when none is pending, so the reason logged is the first one since
        // the last flush; later requests in the same batch are merged without a trace.
        System.Threading.Interlocked.CompareExchange(ref _scanReason, reason, null);
        _scanSignal.Raise();
    }

    private void FlushScan()
    {
        // Takes and clears the pending reason, so requests that arrive during the scan start a new
        // batch with their own reason.
        var reason = Interlocked.Exchange(ref _scanReason, null) ?? "?";
        // Flush disposes the timer before firing, so a new timer can fire while a scan is still
        // running; this lock makes that second scan wait.
        lock (_scanLock)
        {
            ScanCore(reason);
        }
    }

    private void ScanCore(string reason)
    {
        // Tarama bu akisin donemini kaydeder; donem degisirse tarama yarida birakilir.
        SyncWriteContext.BeginSyncWork();

        IReferenceOwner[] owners;
        lock (_gate)
        {
            // Copied under the registration lock so owners added during a scan do not change the
            // array being iterated.
            owners = _owners.ToArray();
        }

        var resolved = 0;
        foreach (var o in owners)
        {
            // Checked before each owner but not inside one, so an owner already running finishes
            // even if the epoch moves on.
            if (SyncWriteContext.IsStale)
            {
                return;
            }
            try
            {
                resolved += o.ResolvePendingReferences();
            }
            catch (Exception e)
            {
                // Bir sahibin hatasi oteki sahipleri ve sonraki taramalari engellemesin.
                System.Diagnostics.Trace.WriteLine($"[REFBIND] {o.Name} taranamadi: {e.GetType().Name}: {e.Message}");
            }
        }

        System.Diagnostics.Trace.WriteLine($"[REFBIND] tarama ({reason}): {resolved} kayit guncellendi");
    }
}

/// <summary>
/// Tek bir cozum calismasinin sonucunu tutar: degisiklik, bekleyen referans
/// ve sahibin kaldirilmasi gerekip gerekmedigi.
/// </summary>
public sealed class ReferenceScope
{
    private readonly ReferenceBinder _binder;

    public ReferenceScope(ReferenceBinder binder)
    {
        _binder = binder;
    }

    public bool Changed { get; set; }
    public bool Blocking { get; private set; }
    public bool Orphaned { get; private set; }
    public string OrphanReason { get; private set; }

    public ReferenceTargetInfo Lookup(string key, int localId)
    {
        return _binder?.Lookup(key, localId) ?? ReferenceTargetInfo.Waiting;
    }

    /// <summary>
    /// Bir referansi cozer: cloud kimligi varsa dokunmaz; yoksa yerel kimlikten
    /// hedefi arar. Hedef hazirsa kimligi [setCloudId] ile yazar, bekliyorsa
    /// (istenirse) engelli isaretler, bulunamazsa yerel kimligi temizler ya da
    /// sahibi sahipsiz isaretler.
    /// </summary>
    public void Bind(string key,
        string cloudId,
        int? localId,
        Action<string> setCloudId,
        Action clearLocalId,
        bool blocking = true,
        MissingReferenceTarget missing = MissingReferenceTarget.Clear)
    {
        // A reference that already has a cloud id, or that has no local id, has nothing to
        // resolve.
        if (!string.IsNullOrEmpty(cloudId) || !localId.HasValue)
        {
            return;
        }

        var info = Lookup(key, localId.Value);
        if (info.State == ReferenceTargetState.Waiting)
        {
            if (blocking)
            {
                Blocking = true;
            }
            return;
        }

        if (info.State == ReferenceTargetState.Ready && !string.IsNullOrEmpty(info.CloudId))
        {
            setCloudId(info.CloudId);
            Changed = true;
            return;
        }

        // Missing, Failed, and Ready with an empty id all reach this point; for example, key "x",
        // local id 7 and Missing give the OrphanReason "x 7 Missing".
        if (missing == MissingReferenceTarget.RemoveOwner)
        {
            Orphaned = true;
            OrphanReason = $"{key} {localId.Value} {info.State}";
            return;
        }

        clearLocalId();
        Changed = true;
    }

    /// <summary>
    /// Calismayi, cozulemeyen bir referans yuzunden engelli isaretler.
    /// </summary>
    public void MarkBlocking()
    {
        Blocking = true;
    }
}

/// <summary>
/// Merges bursts of Raise calls into one call of the fire action: each Raise pushes the due time
/// out to quiet, but never past max after the first Raise of the batch.
/// </summary>
public sealed class CoalescedSignal
{
    private readonly Action _fire;
    private readonly TimeSpan _quiet;
    private readonly TimeSpan _max;
    private Timer _timer;
    private DateTime _firstUtc;
    private readonly object _gate = new();

    public CoalescedSignal(Action fire, TimeSpan quiet, TimeSpan max)
    {
        _fire = fire;
        _quiet = quiet;
        _max = max;
    }

    public void Raise()
    {
        lock (_gate)
        {
            if (_timer == null)
            {
                _firstUtc = DateTime.UtcNow;
                _timer = new Timer(_ => Flush(), null, _quiet, Timeout.InfiniteTimeSpan);
                return;
            }

            // Example with quiet 500 ms and max 5 s: raises every 200 ms keep pushing the timer
            // out until about 4.5 s have passed, then left drops below 500 ms and the timer is due
            // at 5 s. Once left is zero or less, the due time is left as it was.
            var left = _max - (DateTime.UtcNow - _firstUtc);
            if (left > TimeSpan.Zero)
            {
                _timer.Change(left < _quiet ? left : _quiet, Timeout.InfiniteTimeSpan);
            }
        }
    }

    private void Flush()
    {
        lock (_gate)
        {
            // The timer is cleared under the lock before firing, so a Raise during the fire action
            // starts a new batch instead of changing a disposed timer.
            _timer?.Dispose();
            _timer = null;
        }

        try
        {
            _fire();
        }
        catch (Exception e)
        {
            // Exceptions from the fire action are caught and traced, so they do not escape the
            // timer callback.
            System.Diagnostics.Trace.WriteLine("[SIGNAL] dinleyici hatasi: " + e.GetType().Name + ": " + e.Message);
        }
    }
}
