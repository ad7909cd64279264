/*
 * Takes guest media events from the remote control service, imports each ticket upload from the
 * cloud and waits for its local file. The result is handed to whoever awaits that capture index,
 * through a per-index TaskCompletionSource. A generation counter, incremented by Reset at each
 * session creation, lets imports started in an earlier session discard their result. Session
 * creation also decides whether a recent phone-upload request applies to the new session, which
 * IsGuestControlling reports.
 */
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.RemoteControlLibrary.Services;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.RemoteControlLibrary.Core.Enums;
using GalriVio.RemoteControlLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Services;

/// <summary>
/// CaptureFlow host'unun konuk medyası uzlaştırıcısı.
///
/// <para>
/// Telefondan gelen her medya, çekim sırasına (captureIndex) göre kendi yuvasına bağlanır;
/// çekim N'in medyası başka bir çekime yazılmaz.
/// </para>
/// </summary>
public sealed class RemoteGuestMediaService : IDisposable
{
    private readonly RemoteControlService _remote;
    private readonly IFileTypeMapper _fileTypes;
    private readonly SessionManagerService _sessions;

    /// <summary>
    /// Each slot is created lazily by whichever comes first, a waiter or an arriving import, so
    /// their order does not matter.
    /// </summary>
    private readonly ConcurrentDictionary<int, TaskCompletionSource<MediaLocalEntity?>> _byIndex = new();
    /// <summary>
    /// The counter is changed only through Interlocked and read through Volatile, because imports
    /// run on thread-pool tasks.
    /// </summary>
    private int _generation;

    /// <summary>
    /// Mevcut oturum için telefondan yükleme istendi mi.
    /// </summary>
    private bool _uploadForCurrentSession;
    /// <summary>
    /// DateTime.MinValue means no request is pending; the elapsed time from it is far beyond the
    /// lifetime, so it never counts.
    /// </summary>
    private DateTime _uploadRequestedAtUtc = DateTime.MinValue;

    /// <summary>
    /// Uzak konuk oturumu açık mı.
    /// </summary>
    public bool GuestSessionStarted { get; private set; }

    public RemoteGuestMediaService(RemoteControlService remote, IFileTypeMapper fileTypes, SessionManagerService sessions)
    {
        _remote = remote;
        _fileTypes = fileTypes;
        _sessions = sessions;

        _remote.GuestMediaArrived += OnGuestMediaArrived;
        _sessions.SessionCreated += OnSessionCreated;
    }

    private void OnSessionCreated(object? sender, SessionResultEntity session)
    {
        // Cancels waiters left over from the previous session before the new session is set up.
        Reset();
        if (_remote.IsConnected)
        {
            GuestSessionStarted = true;
        }

        // The request applies only if it was made less than two minutes before creation. For
        // example, 90 seconds earlier gives true and 150 seconds gives false. Clearing the
        // timestamp ties one request to one session.
        _uploadForCurrentSession = DateTime.UtcNow - _uploadRequestedAtUtc < UploadRequestLifetime;
        _uploadRequestedAtUtc = DateTime.MinValue;
        Trace.WriteLine($"[REMOTE] session created uploadFromPhone={_uploadForCurrentSession}");
    }

    public Task EndGuestSessionIfFinishedAsync()
    {
        // This guard means only the first call after a session starts reaches the remote service;
        // later calls complete immediately.
        if (!GuestSessionStarted)
        {
            return Task.CompletedTask;
        }
        GuestSessionStarted = false;
        _uploadForCurrentSession = false;
        return _remote.EndGuestSessionAsync();
    }

    /// <summary>
    /// Bir sonraki oturum için telefondan yükleme isteğini işaretler.
    /// </summary>
    public void RequestUploadForNextSession()
    {
        _uploadRequestedAtUtc = DateTime.UtcNow;
    }

    /// <summary>
    /// Uzak bağlantı açık ve mevcut oturum için yükleme istenmişse doğrudur.
    /// </summary>
    public bool IsGuestControlling => _remote.IsConnected && _uploadForCurrentSession;

    public event EventHandler<int>? MediaReady;

    /// <summary>
    /// Verilen çekimin medyasını bekler; bekleme <paramref name="ct"/> ile iptal edilebilir.
    /// </summary>
    public Task<MediaLocalEntity?> WaitForCaptureMediaAsync(int captureIndex, CancellationToken ct)
        => Slot(captureIndex).Task.WaitAsync(ct);

    /// <summary>Tüm bekleyen yuvaları iptal eder ve temizler.</summary>
    public void Reset()
    {
        // Incrementing the generation before clearing makes imports already in flight drop their
        // result instead of filling a slot of the new session.
        Interlocked.Increment(ref _generation);
        foreach (var slot in _byIndex.Values)
        {
            // Anyone awaiting these tasks gets a cancellation instead of waiting indefinitely.
            slot.TrySetCanceled();
        }
        _byIndex.Clear();
    }

    /// <summary>
    /// Verilen çekimin yuvasını kaldırır ve iptal eder.
    /// </summary>
    public void ForgetCapture(int captureIndex)
    {
        // If media for this index arrives later, it creates and completes a fresh slot.
        if (_byIndex.TryRemove(captureIndex, out var slot))
        {
            slot.TrySetCanceled();
        }
    }

    private TaskCompletionSource<MediaLocalEntity?> Slot(int index)
        => _byIndex.GetOrAdd(index, static _ => new TaskCompletionSource<MediaLocalEntity?>(TaskCreationOptions.RunContinuationsAsynchronously));

    private void OnGuestMediaArrived(object? sender, GuestMediaReady media)
    {
        // Paylaşım yüklemeleri çekim yuvalarına bağlanmaz.
        if (media.IsSharedUpload)
        {
            Trace.WriteLine("[REMOTE] shared upload media ignored - capture flow takes ticket media only");
            return;
        }

        // Running the import on the thread pool lets the remote event handler return immediately.
        _ = Task.Run(() => ImportAsync(media));
    }

    private async Task ImportAsync(GuestMediaReady ready)
    {
        var generation = Volatile.Read(ref _generation);
        // A negative index is clamped to slot 0; for example, -1 becomes 0.
        var captureIndex = Math.Max(0, ready.CaptureIndex);
        // Any media type other than video is treated as an image.
        var mediaType = ready.MediaType == RemoteMediaType.Video ? MediaType.Video : MediaType.Image;

        MediaLocalEntity? local = null;
        try
        {
            var processor = _fileTypes.GetMediaProcessorService(mediaType);
            var import = await processor.ImportFromCloudByCloudIdAsync(ready.CloudId, true, true).ConfigureAwait(false);
            if (import?.Success == true && import.ResponseObject is not null)
            {
                // A successful cloud import is not enough; the entity is returned only once its
                // local file exists.
                local = await WaitDownloadedAsync(processor, import.ResponseObject.LocalId).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"[REMOTE] guest media import failed index={captureIndex}: {ex.GetType().Name} {ex.Message}");
        }

        Trace.WriteLine($"[REMOTE] guest media index={captureIndex} type={mediaType} ready={local != null}");
        // A mismatch means Reset ran during the import, so the media belongs to an older session.
        if (generation != Volatile.Read(ref _generation))
        {
            Trace.WriteLine($"[REMOTE] guest media index={captureIndex} belongs to a previous session - ignored");
            return;
        }

        var slot = Slot(captureIndex);
        // Tamamlanmış yuva yenisiyle değiştirilir.
        if (slot.Task.IsCompleted)
        {
            // A completed slot cannot take a second result, so it is replaced. Callers that
            // already awaited the old task keep the earlier media.
            _byIndex.TryRemove(captureIndex, out _);
            slot = Slot(captureIndex);
        }
        // A failed or timed-out import completes the slot with null, so waiters wake up without
        // media instead of hanging.
        slot.TrySetResult(local);
        MediaReady?.Invoke(this, captureIndex);
    }

    public static readonly TimeSpan DownloadTimeout = TimeSpan.FromMinutes(3);
    private static readonly TimeSpan UploadRequestLifetime = TimeSpan.FromMinutes(2);

    private static async Task<MediaLocalEntity?> WaitDownloadedAsync(IMediaProcessorService processor, int localId)
    {
        // Polls every 400 ms for up to three minutes, which is at most about 450 checks.
        var deadline = DateTime.UtcNow + DownloadTimeout;
        while (DateTime.UtcNow < deadline)
        {
            var entity = processor.GetByLocalId(localId)?.ResponseObject;
            if (entity is not null && !string.IsNullOrEmpty(entity.LocalPath) && FileHelper.Exists(entity.LocalPath))
            {
                return entity;
            }
            await Task.Delay(400).ConfigureAwait(false);
        }

        Trace.WriteLine($"[REMOTE] guest media download timed out localId={localId}");
        return null;
    }

    public void Dispose()
    {
        _remote.GuestMediaArrived -= OnGuestMediaArrived;
        _sessions.SessionCreated -= OnSessionCreated;
    }
}
