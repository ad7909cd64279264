/*
 * Keeps an in-memory snapshot of the 50 newest active notifications from the local repository,
 * plus a server-reported unread count, and raises NotificationsChanged after each change. Server
 * lists and push payloads are upserted into the repository by ServerId. Local mark-read and
 * dismiss operations update the repository first and then post to the server without awaiting the
 * result. Static push handlers reach the service through the last constructed instance. They queue
 * "opened" acknowledgements in a static queue that is drained only while logged in, and they park
 * the tapped notification for the UI to collect. Login changes trigger a server load and a queue
 * flush, while logout clears the server count.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.NotificationLibrary.Interfaces;
using GalriVio.Client.NotificationLibrary.Models;
using GalriVio.Client.NotificationLibrary.Models.Entities;
using GalriVio.Client.NotificationLibrary.Repositories;
using GalriVio.NotificationLibrary.Core.Models.Api;

namespace GalriVio.Client.NotificationLibrary.Services;

public sealed class NotificationService : INotificationService
{
    private readonly NotificationLocalRepository _repository;
    private readonly IApiClientService _apiClient;
    private readonly IAuthReadOnly _auth;
    private readonly object _snapshotLock = new();
    /// <summary>
    /// This is the unread count last reported by the server, decremented locally on read or
    /// dismiss; it is guarded by _snapshotLock.
    /// </summary>
    private int _serverUnreadCount;
    /// <summary>
    /// The list is replaced as a whole under the lock and never changed in place, and readers
    /// receive copies.
    /// </summary>
    private List<NotificationDescriptor> _snapshot = new();
    /// <summary>
    /// Set by each constructor, so the most recently constructed service handles pushes; while it
    /// is null, push upserts are skipped.
    /// </summary>
    private static NotificationService? _instance;
    /// <summary>
    /// A 0/1 flag set with Interlocked, so at most one flush loop drains the queue at a time.
    /// </summary>
    private int _flushingOpened;

    // OPENED ACK: bu cihaz push'u açtığında sunucuya bildiriliyor (delivered ≠ engaged;
    // açılma oranı için zorunlu). Teslim edilemeyen
    // bildirimler kuyruğa alınır, login sonrasından itibaren tekrar denenir.
    private static readonly ConcurrentQueue<(string Id, bool ActionClicked)> _pendingOpened = new();

    // PUSH-OPEN: firlatan service push tiklamasini dogrudan yutabilir; UI bunu bu event'ten duyar.
    // Tap anlik pending'e konur: HomePage dinlemeye o an hazir degilse event kaybolmaz.
    // Gelen push da burada auth filtresiz local inbox'a yazilir/guncellenir.
    public static event Action? PushTapPending;
    /// <summary>
    /// Holds only the latest tap; a later tap overwrites one that has not been taken yet.
    /// </summary>
    private static NotificationDescriptor? _pendingTap;
    /// <summary>
    /// Remembers only the immediately previous tapped id, which is used for the duplicate check
    /// below.
    /// </summary>
    private static string? _lastTapServerId;

    /// <summary>HomePage acildiginda tek seferlik pending tap'i alir (yoksa null).</summary>
    public static NotificationDescriptor? TakePendingTap()
        => Interlocked.Exchange(ref _pendingTap, null);

    /// <summary>
    /// The steps run in order: parse, drop duplicates, upsert in the background, queue the opened
    /// ack, try a flush, park the tap, then raise the event. The tap is parked before the event is
    /// raised, so a handler calling TakePendingTap finds it. The ack is queued even when no
    /// instance exists yet, and it is sent later by a constructor or login flush.
    /// </summary>
    public static void OnPushTapped(IDictionary<string, string> data)
    {
        try
        {
            var descriptor = ParsePushPayload(data);
            if (descriptor is null)
                return;

            // Bazı ortamlarda (özellikle iOS) aynı push yolu iki kez ateşleyebiliyor.
            if (Interlocked.Exchange(ref _lastTapServerId, descriptor.ServerId) == descriptor.ServerId)
                return;

            Trace.WriteLine($"[NotificationService] push dokunusu id={descriptor.ServerId} type={descriptor.ActionType} route={descriptor.ActionRoute}");

            var instance = _instance;
            if (instance is not null)
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await instance.UpsertFromServerAsync(descriptor);
                    }
                    catch (Exception)
                    {
                    }
                });

            // ActionClicked is true when the payload carried an action route or URL.
            _pendingOpened.Enqueue((descriptor.ServerId, !string.IsNullOrEmpty(descriptor.ActionRoute) || !string.IsNullOrEmpty(descriptor.ActionUrl)));
            instance?.FlushPendingOpened();
            // A volatile write makes the parked descriptor visible to the thread that later takes
            // it.
            Volatile.Write(ref _pendingTap, descriptor);

            PushTapPending?.Invoke();
        }
        catch (Exception)
        {
            // Asla UI/uygulama akışını bozma.
        }
    }

    public static void OnPushReceived(IDictionary<string, string> data)
    {
        // Without an instance, the push is dropped rather than queued.
        if (_instance is not { } service) return;
        NotificationDescriptor? incoming = null;
        try
        {
            incoming = ParsePushPayload(data);
            if (incoming is null) return;
            // The repository work runs off the caller's thread, and its failures are swallowed.
            _ = Task.Run(async () =>
            {
                try
                {
                    await service.UpsertFromServerAsync(incoming);
                }
                catch (Exception)
                {
                }
            });
        }
        catch (Exception)
        {
            // Asla UI/uygulama akışını bozma.
        }
    }

    // Plugin push payload'unda NotificationEnvelope sözleşmesi (camelCase),
    // opsiyonel alanlar yalnızca doluysa gider.
    private static NotificationDescriptor? ParsePushPayload(IDictionary<string, string> d)
    {
        // Missing keys read as null.
        string? Read(string key) => d.TryGetValue(key, out var v) ? v : null;

        var notificationId = Read("notificationId");
        // A payload without notificationId is ignored entirely.
        if (string.IsNullOrWhiteSpace(notificationId)) return null;
        var actionRoute = Read("actionRoute") ?? Read("route");
        DateTime? pinned = null;
        var pinnedRaw = Read("pinnedUntilUtc");
        // Values without an offset are taken as UTC, values with an offset are converted to UTC,
        // and unparsable values leave pinned null.
        if (!string.IsNullOrEmpty(pinnedRaw) && DateTime.TryParse(
                pinnedRaw, null,
                System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out var p))
            pinned = p;

        // Both the "kind" and "iconType" keys pass through MapIconTypeToKind, so only exact
        // "Update" or "Promo" give a non-system kind. IssuedAtUtc is the receive time. The read
        // and dismiss stamps are null, so an upsert never clears existing stamps.
        return new NotificationDescriptor(0, notificationId, MapIconTypeToKind(Read("kind") ?? Read("iconType")),
            string.IsNullOrEmpty(Read("severity")) ? "info" : Read("severity")!,
            Read("title") ?? string.Empty, Read("body") ?? string.Empty,
            Read("iconUrl") ?? Read("iconType") ?? string.Empty, string.Empty, DateTime.UtcNow, null, null,
            string.Empty, string.IsNullOrEmpty(Read("actionType")) ? "None"
                : Read("actionType")!, Read("actionUrl"), actionRoute, pinned,
            string.IsNullOrEmpty(Read("priority")) ? "Normal" : Read("priority")!);
    }

    public NotificationService(
        NotificationLocalRepository repository,
        IApiClientService apiClient,
        IAuthReadOnly auth)
    {
        _repository = repository;
        _apiClient = apiClient;
        _auth = auth;

        // The snapshot is filled before the login subscription and instance registration, so early
        // readers already see local data.
        RebuildSnapshot();
        _auth.LoginStatusChanged += OnLoginStatusChanged;
        _instance = this;

        // If the user is already logged in, no LoginStatusChanged event may follow, so the load
        // and flush are started here.
        if (_auth.IsLoggedIn)
        {
            _ = Task.Run(() => LoadFromServerAsync());
            FlushPendingOpened();
        }
    }

    public IReadOnlyList<NotificationDescriptor> Notifications
    {
        get
        {
            lock (_snapshotLock)
                return _snapshot.ToArray();
        }
    }

    public int UnreadCount
    {
        get
        {
            // The snapshot holds at most 50 rows, so the server count can be larger. For example,
            // with 12 unread in the snapshot and 73 reported by the server, the result is 73;
            // after logout resets the server count, 3 local unread rows give 3.
            lock (_snapshotLock)
                return Math.Max(_snapshot.Count(n => n.IsUnread), _serverUnreadCount);
        }
    }

    public event EventHandler? NotificationsChanged;

    public Task<NotificationDescriptor> AddLocalAsync(
        string kind,
        string title,
        string body,
        string severity = "info",
        string iconKey = "",
        string deepLinkUri = "",
        string metadataJson = "",
        DateTime? issuedAtUtc = null)
    {
        // No ServerId is set, so this row stays local-only and is never posted to the server by
        // the read or dismiss methods.
        var entity = new NotificationLocalEntity
        {
            Kind = string.IsNullOrEmpty(kind) ? "system" : kind,
            Severity = string.IsNullOrEmpty(severity) ? "info" : severity,
            Title = title,
            Body = body,
            IconKey = iconKey,
            DeepLinkUri = deepLinkUri,
            MetadataJson = metadataJson,
            IssuedAtUtc = issuedAtUtc ?? DateTime.UtcNow
        };
        var response = _repository.InsertNew(entity);
        RebuildSnapshot();
        RaiseChanged();
        return Task.FromResult(ToDescriptor(response.ResponseObject ?? entity));
    }

    public Task<NotificationDescriptor> UpsertFromServerAsync(NotificationDescriptor incoming)
    {
        var entity = ToEntity(incoming);
        // Also used for push payloads; see UpsertByServerId for which fields are merged.
        var response = _repository.UpsertByServerId(entity);
        RebuildSnapshot();
        RaiseChanged();
        return Task.FromResult(ToDescriptor(response.ResponseObject ?? entity));
    }

    public async Task<bool> MarkAsReadAsync(int localId)
    {
        var entity = _repository.GetById(localId);
        // Read before MarkAsRead mutates the row, because the stamp decides whether the server
        // count drops.
        var wasUnread = entity is not null && entity.ReadAtUtc is null;
        var ok = _repository.MarkAsRead(localId, DateTime.UtcNow);
        if (ok)
        {
            RebuildSnapshot();
            if (wasUnread)
                lock (_snapshotLock) { if (_serverUnreadCount > 0) _serverUnreadCount--; }
            RaiseChanged();
        }
        // Only rows with a ServerId are posted; the post is not awaited, and a failure is
        // swallowed without a retry.
        if (ok && entity is not null && !string.IsNullOrEmpty(entity.ServerId))
        {
            _ = PostServerMarkReadAsync(entity.ServerId);
        }
        return await Task.FromResult(ok);
    }

    public Task<int> MarkAllAsReadAsync()
    {
        // Collected before MarkAllAsRead stamps them. Only unread rows among the 50 newest active
        // ones are posted, even though every unread row is marked locally.
        var unreadServerIds = _repository.GetActive(50)
            .Where(e => e.ReadAtUtc is null && !string.IsNullOrEmpty(e.ServerId))
            .ToList();
        var count = _repository.MarkAllAsRead(DateTime.UtcNow);
        if (count > 0)
        {
            RebuildSnapshot();
            // The server count is zeroed instead of decremented, since everything local is now
            // read.
            lock (_snapshotLock) { _serverUnreadCount = 0; }
            RaiseChanged();
        }
        foreach (var entity in unreadServerIds)
        {
            _ = PostServerMarkReadAsync(entity.ServerId);
        }
        return Task.FromResult(count);
    }

    public async Task<bool> DismissAsync(int localId)
    {
        var entity = _repository.GetById(localId);
        // As in MarkAsReadAsync, the unread state is captured before the repository stamps
        // ReadAtUtc.
        var wasUnread = entity is not null && entity.ReadAtUtc is null;
        var ok = _repository.Dismiss(localId, DateTime.UtcNow);
        if (ok)
        {
            RebuildSnapshot();
            if (wasUnread)
                lock (_snapshotLock) { if (_serverUnreadCount > 0) _serverUnreadCount--; }
            RaiseChanged();
        }
        if (ok && entity is not null && !string.IsNullOrEmpty(entity.ServerId))
        {
            _ = PostServerDismissAsync(entity.ServerId);
        }
        return await Task.FromResult(ok);
    }

    /// <summary>
    /// Rebuilds from the local repository only; no server request is made.
    /// </summary>
    public Task RefreshAsync()
    {
        RebuildSnapshot();
        RaiseChanged();
        return Task.CompletedTask;
    }

    public async Task LoadFromServerAsync(CancellationToken cancellationToken = default)
    {
        if (!_auth.IsLoggedIn) return;
        try
        {
            // Only unread items are requested, so locally known rows that were read elsewhere are
            // not updated by this call.
            var request = new GetNotificationsListRequest { IncludeRead = false };
            var response = await _apiClient.SendPostRequest<GetNotificationsListRequest, GetNotificationsListResponse>(
                "me/notifications/list", request);
            // The token is checked only after the request completes; it is not passed to the
            // request itself.
            if (cancellationToken.IsCancellationRequested) return;
            if (response is null || !response.Success || response.Items is null) return;
            foreach (var dto in response.Items)
            {
                var entity = ToEntity(dto);
                _repository.UpsertByServerId(entity);
            }
            // The server's count replaces any local decrements made since the previous load.
            lock (_snapshotLock) { _serverUnreadCount = response.UnreadCount; }
            RebuildSnapshot();
            RaiseChanged();
        }
        catch (OperationCanceledException) { }
        catch (Exception) { }
    }

    public async Task RefreshUnreadCountAsync(CancellationToken cancellationToken = default)
    {
        if (!_auth.IsLoggedIn) return;
        try
        {
            var response = await _apiClient.SendPostRequest<GetUnreadCountResponse>("me/notifications/unread-count");
            if (cancellationToken.IsCancellationRequested) return;
            if (!response.Success) return;
            // Only the count changes here, so the snapshot is not rebuilt before raising the
            // event.
            lock (_snapshotLock) { _serverUnreadCount = response.UnreadCount; }
            RaiseChanged();
        }
        catch (OperationCanceledException) { }
        catch (Exception) { }
    }

    private void OnLoginStatusChanged(object? sender, bool loggedIn)
    {
        if (loggedIn)
        {
            _ = Task.Run(() => LoadFromServerAsync());
            FlushPendingOpened();
        }
        else
        {
            // Local rows and the snapshot are kept on logout; only the server count is cleared.
            lock (_snapshotLock) { _serverUnreadCount = 0; }
        }
    }

    private async Task PostServerMarkReadAsync(string serverId)
    {
        try
        {
            await _apiClient.SendPostRequest<MarkNotificationReadRequest, GalriVio.BaseClassLibrary.Core.Responses.ApiResponse>(
                "me/notifications/read",
                new MarkNotificationReadRequest { NotificationId = serverId });
        }
        catch (Exception) { }
    }

    /// <summary>Teslim edilemeyen OPENED ack'leri sırayla gönderir; hata halinde durur ve kuyrukta bekler.</summary>
    private void FlushPendingOpened()
    {
        // Nothing is sent while logged out; the items wait for the next login, tap or construction
        // to trigger a flush.
        if (!_auth.IsLoggedIn || _pendingOpened.IsEmpty) return;
        // If another loop already holds the flag, this call returns, and that running loop also
        // drains items added meanwhile.
        if (Interlocked.Exchange(ref _flushingOpened, 1) == 1) return;

        _ = Task.Run(async () =>
        {
            try
            {
                // Logging out mid-drain stops the loop and leaves the remaining items queued.
                while (_auth.IsLoggedIn && _pendingOpened.TryDequeue(out var item))
                {
                    try
                    {
                        var ok = await _apiClient.SendPostRequest<MarkNotificationOpenedRequest, GalriVio.BaseClassLibrary.Core.Responses.ApiResponse>(
                            "me/notifications/opened",
                            new MarkNotificationOpenedRequest { NotificationId = item.Id, ActionClicked = item.ActionClicked });
                        // A response that is not a success is still treated as delivered; only
                        // exceptions put the item back.
                        Trace.WriteLine($"[NotificationService] opened id={item.Id} action={item.ActionClicked} success={ok?.Success}");
                    }
                    catch (Exception ex)
                    {
                        // The failed item goes to the back of the queue and draining stops until
                        // the next trigger.
                        _pendingOpened.Enqueue(item);
                        Trace.WriteLine($"[NotificationService] opened id={item.Id} failed: {ex.GetType().Name}");
                        return;
                    }
                }
            }
            finally
            {
                // Cleared in finally, so an early return or an exception still allows later
                // flushes.
                Volatile.Write(ref _flushingOpened, 0);
            }
        });
    }

    private async Task PostServerDismissAsync(string serverId)
    {
        try
        {
            await _apiClient.SendPostRequest<DismissNotificationRequest, GalriVio.BaseClassLibrary.Core.Responses.ApiResponse>(
                "me/notifications/dismiss",
                new DismissNotificationRequest { NotificationId = serverId });
        }
        catch (Exception) { }
    }

    private void RebuildSnapshot()
    {
        // The repository query runs outside the lock, and only the reference swap happens inside
        // it.
        var list = _repository.GetActive(50).Select(ToDescriptor).ToList();
        lock (_snapshotLock) { _snapshot = list; }
    }

    /// <summary>
    /// Handlers run on the calling thread, which may be a background task from a push or a server
    /// load.
    /// </summary>
    private void RaiseChanged() => NotificationsChanged?.Invoke(this, EventArgs.Empty);

    private static NotificationDescriptor ToDescriptor(NotificationLocalEntity e) => new(
        e.LocalId,
        e.ServerId,
        e.Kind,
        e.Severity,
        e.Title,
        e.Body,
        e.IconKey,
        e.DeepLinkUri,
        e.IssuedAtUtc,
        e.ReadAtUtc,
        e.DismissedAtUtc,
        e.MetadataJson,
        string.IsNullOrEmpty(e.ActionType) ? "None" : e.ActionType,
        e.ActionUrl,
        e.ActionRoute,
        e.PinnedUntilUtc,
        string.IsNullOrEmpty(e.Priority) ? "Normal" : e.Priority);

    private static NotificationLocalEntity ToEntity(NotificationDescriptor d) => new()
    {
        ServerId = d.ServerId ?? string.Empty,
        Kind = string.IsNullOrEmpty(d.Kind) ? "system" : d.Kind,
        Severity = string.IsNullOrEmpty(d.Severity) ? "info" : d.Severity,
        Title = d.Title,
        Body = d.Body,
        IconKey = d.IconKey ?? string.Empty,
        DeepLinkUri = d.DeepLinkUri ?? string.Empty,
        ActionType = string.IsNullOrEmpty(d.ActionType) ? "None" : d.ActionType,
        ActionUrl = d.ActionUrl,
        ActionRoute = d.ActionRoute,
        Priority = string.IsNullOrEmpty(d.Priority) ? "Normal" : d.Priority,
        PinnedUntilUtc = d.PinnedUntilUtc,
        IssuedAtUtc = d.IssuedAtUtc,
        ReadAtUtc = d.ReadAtUtc,
        DismissedAtUtc = d.DismissedAtUtc,
        MetadataJson = d.MetadataJson ?? string.Empty
    };

    /// <summary>
    /// Severity is always "info", and IssuedAtUtc comes from VisibleSinceUtc.
    /// </summary>
    private static NotificationLocalEntity ToEntity(NotificationDto dto) => new()
    {
        ServerId = dto.Id,
        Kind = MapIconTypeToKind(dto.IconType),
        Severity = "info",
        Title = dto.Title ?? string.Empty,
        Body = dto.Body ?? string.Empty,
        IconKey = dto.IconType ?? string.Empty,
        DeepLinkUri = string.Empty,
        ActionType = string.IsNullOrEmpty(dto.ActionType) ? "None" : dto.ActionType,
        ActionUrl = dto.ActionUrl,
        ActionRoute = dto.ActionRoute,
        Priority = string.IsNullOrEmpty(dto.Priority) ? "Normal" : dto.Priority,
        IssuedAtUtc = dto.VisibleSinceUtc,
        PinnedUntilUtc = dto.PinnedUntilUtc,
        ReadAtUtc = dto.ReadAtUtc,
        DismissedAtUtc = dto.DismissedAtUtc,
        MetadataJson = string.Empty
    };

    /// <summary>
    /// The match is exact and case-sensitive; null or any unlisted value maps to "system".
    /// </summary>
    private static string MapIconTypeToKind(string? iconType) => iconType switch
    {
        "Update" => "update",
        "Promo" => "credit",
        "Warning" => "system",
        "Info" => "system",
        _ => "system"
    };
}
