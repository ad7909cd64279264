/*
 * Buffers camera-triggered photos for one consumer, with all state guarded by a single lock.
 * Deliver does one of three things: it completes a waiting task, stores the photo as pending, or
 * recognises a companion file of the previous press. A companion has the same base name, a
 * different extension and arrives 0 to 5 seconds later. NoteConsumed feeds that companion check
 * for frames consumed elsewhere. TakePending and WaitAsync both consume the pending photo through
 * TakePendingLocked, which drops photos ten minutes old or more. Waiter tasks are completed and
 * their registrations disposed only after the lock is released.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.Client.CaptureLibrary.Interfaces;

namespace GalriVio.Client.CaptureLibrary.Services;

/// <summary>
/// Holds one camera-triggered photo until it is taken, or hands it straight to a waiting caller.
/// A companion file of the same press (same name, other extension, within
/// <see cref="CompanionWindow"/>) is skipped; a JPEG companion replaces a pending non-JPEG frame.
/// </summary>
public sealed class CameraTriggeredPhotoSlot
{
    /// <summary>How long a pending photo stays takeable.</summary>
    public static readonly TimeSpan PendingWindow = TimeSpan.FromMinutes(10);

    /// <summary>How long after a frame its companion file still counts as the same press.</summary>
    public static readonly TimeSpan CompanionWindow = TimeSpan.FromSeconds(5);

    private readonly Action<string> _log;
    /// <summary>
    /// Defaults to local time; a caller can supply its own clock, which every expiry check and log
    /// stamp then reads.
    /// </summary>
    private readonly Func<DateTimeOffset> _clock;
    private readonly object _lock = new object();
    /// <summary>
    /// Set and cleared together with _pendingCameraFileName; a later non-companion Deliver
    /// overwrites an older pending photo.
    /// </summary>
    private CameraTriggeredPhoto _pending;
    private string _pendingCameraFileName;
    /// <summary>
    /// At most one waiter exists; its token registration is kept so whoever completes or cancels
    /// the waiter can dispose it.
    /// </summary>
    private TaskCompletionSource<CameraTriggeredPhoto> _waiter;
    private CancellationTokenRegistration _waiterRegistration;
    /// <summary>
    /// Reference frame for companion detection, updated by non-companion deliveries and by
    /// NoteConsumed.
    /// </summary>
    private string _lastCameraFileName;
    private DateTimeOffset _lastAt;

    public CameraTriggeredPhotoSlot(Action<string> log = null, Func<DateTimeOffset> clock = null)
    {
        _log = log;
        _clock = clock ?? (() => DateTimeOffset.Now);
    }

    /// <summary>True while a photo is pending and not yet expired.</summary>
    public bool HasPending
    {
        get
        {
            lock (_lock)
            {
                CameraTriggeredPhoto pending = _pending;
                // Uses the same bound as TakePendingLocked: received 12:00:00, pending until just
                // before 12:10:00, expired from 12:10:00 on.
                return pending != null && _clock() - pending.ReceivedAt < PendingWindow;
            }
        }
    }

    /// <summary>True while a caller waits for the next photo.</summary>
    public bool IsWaiting
    {
        get
        {
            lock (_lock)
                return _waiter != null;
        }
    }

    /// <summary>Hands a photo to the waiting caller, or keeps it pending.</summary>
    public CameraTriggeredDelivery Deliver(CameraTriggeredPhoto photo, string cameraFileName)
    {
        TaskCompletionSource<CameraTriggeredPhoto> waiter = null;
        CancellationTokenRegistration registration = default;
        CameraTriggeredDelivery delivery;
        lock (_lock)
        {
            // Example: IMG_0001.CR2 at 12:00:00, then IMG_0001.JPG at 12:00:03, gives a 3 s gap
            // with the same base name and a different extension, so it is a companion. Companions
            // leave _lastAt unchanged.
            if (IsCompanionLocked(cameraFileName, photo.ReceivedAt))
            {
                // Replacement happens only when the pending photo is still the previous press and
                // a JPEG follows a non-JPEG; if that press already went to a waiter or was taken,
                // the JPEG is just skipped.
                if (_pending != null
                    && string.Equals(_pendingCameraFileName, _lastCameraFileName, StringComparison.OrdinalIgnoreCase)
                    && !IsJpeg(_pendingCameraFileName)
                    && IsJpeg(cameraFileName))
                {
                    Log($"[CAMTRIG] bekleyen kare JPEG eşiyle değişti ({_pendingCameraFileName} → {cameraFileName})");
                    // Keeping the first frame's ReceivedAt means expiry and the notBefore floor
                    // stay measured from the original press.
                    _pending = photo with { ReceivedAt = _pending.ReceivedAt };
                    _pendingCameraFileName = cameraFileName;
                    // Later companions compare against the JPEG name but still use the first
                    // frame's time.
                    _lastCameraFileName = cameraFileName;
                    return CameraTriggeredDelivery.CompanionReplacedPending;
                }

                Log($"[CAMTRIG] eş dosya atlandı ({cameraFileName}) — {_lastCameraFileName} ile aynı basış");
                return CameraTriggeredDelivery.Companion;
            }

            _lastCameraFileName = cameraFileName;
            _lastAt = photo.ReceivedAt;
            // WaitAsync consumes any pending photo before registering, so a waiter normally exists
            // only when nothing is pending.
            if (_waiter != null)
            {
                waiter = _waiter;
                _waiter = null;
                registration = _waiterRegistration;
                _waiterRegistration = default;
                delivery = CameraTriggeredDelivery.ToWaiter;
            }
            else
            {
                _pending = photo;
                _pendingCameraFileName = cameraFileName;
                delivery = CameraTriggeredDelivery.Pending;
            }
        }

        if (waiter != null)
        {
            // The registration is disposed before completion so the cancel callback cannot race
            // the result.
            registration.Dispose();
            waiter.TrySetResult(photo);
        }

        return delivery;
    }

    /// <summary>Records a frame consumed elsewhere, so its companion file is recognised.</summary>
    public void NoteConsumed(string cameraFileName, DateTimeOffset at)
    {
        lock (_lock)
        {
            // Only the companion reference changes; a pending photo stays as it is.
            _lastCameraFileName = cameraFileName;
            _lastAt = at;
        }
    }

    /// <summary>Takes the pending photo, unless it expired or arrived before <paramref name="notBefore"/>.</summary>
    public CameraTriggeredPhoto TakePending(DateTimeOffset? notBefore = null)
    {
        // The pending slot is emptied even when the photo is rejected as expired or too early.
        lock (_lock)
            return TakePendingLocked(notBefore);
    }

    /// <summary>Drops the pending photo, if any.</summary>
    public void Discard(string reason)
    {
        CameraTriggeredPhoto discarded;
        lock (_lock)
        {
            discarded = _pending;
            _pending = null;
            _pendingCameraFileName = null;
        }

        if (discarded != null)
            Log($"[CAPTIME] {Stamp()} bekleyen gövde çekimi atıldı ({Path.GetFileName(discarded.FilePath)}, {discarded.ReceivedAt.ToLocalTime():HH:mm:ss}): {reason}");
    }

    /// <summary>Returns the pending photo at once, or waits for the next delivered one.
    /// A newer wait cancels an older one.</summary>
    public Task<CameraTriggeredPhoto> WaitAsync(CancellationToken ct)
    {
        TaskCompletionSource<CameraTriggeredPhoto> tcs;
        TaskCompletionSource<CameraTriggeredPhoto> previous;
        lock (_lock)
        {
            // No notBefore floor applies here; an expired pending photo is dropped and the call
            // goes on to wait.
            CameraTriggeredPhoto pending = TakePendingLocked(null);
            if (pending != null)
            {
                Log("[CAPTIME] " + Stamp() + " bekleyen gövde çekimi alındı: " + Path.GetFileName(pending.FilePath));
                return Task.FromResult(pending);
            }

            // An already-cancelled token returns at once and leaves any existing waiter in place.
            if (ct.IsCancellationRequested)
                return Task.FromCanceled<CameraTriggeredPhoto>(ct);

            previous = _waiter;
            // Asynchronous continuations keep awaiting code from running inline on the thread that
            // calls Deliver or TrySetCanceled.
            tcs = new TaskCompletionSource<CameraTriggeredPhoto>(TaskCreationOptions.RunContinuationsAsynchronously);
            _waiter = tcs;
        }

        // The older waiter is cancelled outside the lock.
        previous?.TrySetCanceled();
        CancellationTokenRegistration registration = ct.Register(() =>
        {
            lock (_lock)
            {
                // The identity check stops a late callback from clearing a newer wait.
                if (_waiter == tcs)
                {
                    _waiter = null;
                    _waiterRegistration = default;
                }
            }

            tcs.TrySetCanceled(ct);
        });
        lock (_lock)
        {
            // If the callback already ran, or a delivery or newer wait took the slot, nothing will
            // dispose this registration later, so it is disposed here.
            if (_waiter == tcs)
                _waiterRegistration = registration;
            else
                registration.Dispose();
        }

        return tcs.Task;
    }

    /// <summary>Cancels the current wait, if any.</summary>
    public void CancelWait()
    {
        TaskCompletionSource<CameraTriggeredPhoto> waiter;
        CancellationTokenRegistration registration;
        lock (_lock)
        {
            waiter = _waiter;
            _waiter = null;
            registration = _waiterRegistration;
            _waiterRegistration = default;
        }

        // With no waiter this is a no-op; the pending photo is never touched.
        if (waiter == null)
            return;
        registration.Dispose();
        waiter.TrySetCanceled();
    }

    private CameraTriggeredPhoto TakePendingLocked(DateTimeOffset? notBefore)
    {
        // The slot is cleared before any check, so every call consumes the photo whether or not it
        // is returned.
        CameraTriggeredPhoto pending = _pending;
        _pending = null;
        _pendingCameraFileName = null;
        if (pending == null)
            return null;

        DateTimeOffset now = _clock();
        if (now - pending.ReceivedAt >= PendingWindow)
        {
            Log($"[CAPTIME] {Stamp()} bekleyen gövde çekimi süresi geçmiş ({(now - pending.ReceivedAt).TotalMinutes:0.0} dk) — alınmadı");
            return null;
        }

        // Example: exposure floor 12:00:10 and photo received 12:00:08, so it arrived 2.0 s
        // earlier and is dropped.
        if (notBefore is DateTimeOffset floor && pending.ReceivedAt < floor)
        {
            Log($"[CAPTIME] {Stamp()} bekleyen gövde çekimi bu pozdan ÖNCE gelmiş ({(floor - pending.ReceivedAt).TotalSeconds:0.0} sn) — alınmadı, atıldı");
            return null;
        }

        return pending;
    }

    /// <summary>
    /// Callers must hold _lock. The same extension means a new press (IMG_0001.JPG twice); a
    /// negative gap means an older timestamp and is never a companion.
    /// </summary>
    private bool IsCompanionLocked(string cameraFileName, DateTimeOffset at)
    {
        if (_lastCameraFileName == null)
            return false;
        if (!string.Equals(Path.GetFileNameWithoutExtension(_lastCameraFileName), Path.GetFileNameWithoutExtension(cameraFileName), StringComparison.OrdinalIgnoreCase))
            return false;
        if (string.Equals(Path.GetExtension(_lastCameraFileName), Path.GetExtension(cameraFileName), StringComparison.OrdinalIgnoreCase))
            return false;
        TimeSpan gap = at - _lastAt;
        return gap >= TimeSpan.Zero && gap <= CompanionWindow;
    }

    private static bool IsJpeg(string cameraFileName)
    {
        // A null name has no extension, so it is not a JPEG.
        string extension = Path.GetExtension(cameraFileName ?? "");
        return extension.Equals(".jpg", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".jpeg", StringComparison.OrdinalIgnoreCase);
    }

    private string Stamp() => _clock().ToLocalTime().ToString("HH:mm:ss.fff");

    /// <summary>
    /// Deliver and TakePendingLocked call this while holding _lock, so the log callback runs under
    /// the lock.
    /// </summary>
    private void Log(string message)
    {
        try
        {
            _log?.Invoke(message);
        }
        catch
        {
            // Logging must never break delivery.
        }
    }
}
