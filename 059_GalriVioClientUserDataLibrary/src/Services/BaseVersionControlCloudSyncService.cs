/*
 * Drives optimistic-concurrency cloud sync for one entity type. The base sync loop calls the
 * sealed create, update and get overrides, which send requests through abstract methods that
 * subclasses supply, then write the entity's sync status, server version and server timestamp back
 * through EntityRepository. Failures are sorted by HTTP status and by result codes the subclass
 * defines. Forbidden parks an entity as SyncFailed until the next login. Conflicts are settled by
 * comparing the local modification time with the server update time. Not-found and deleted codes
 * lead to re-creation or local deletion. At login, stale and rejected entities are reset so the
 * queue tries them again.
 */
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.UserDataLibrary.Core.Interfaces;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Net;

namespace GalriVio.Client.UserDataLibrary.Services;

/// <summary>
/// Specialized abstract service layer for entities utilizing optimistic concurrency control 
/// with unique numerical versioning metrics and DTO models.
/// </summary>
public abstract class BaseVersionControlCloudSyncService<TEntity, TDtoModel, TResultCode> : BaseEntityCloudSyncService<TEntity>
    where TEntity : CloudSyncableVersionControlObject<TDtoModel>, new()
    where TDtoModel : class, IVersionControlDtoModel
    where TResultCode : struct
{
    /// <summary>
    /// Boundary that DescribeCloudIdAge compares a decoded creation time against.
    /// </summary>
    private static readonly DateTime MigrationCutoffUtc = new DateTime(2026, 6, 4, 0, 0, 0, DateTimeKind.Utc);

    protected BaseVersionControlCloudSyncService(
        ILogger<CloudSyncServiceBase> logger,
        IApiClientService apiClientService,
        IAuthReadOnly authService)
        : base(logger, apiClientService, authService)
    {
    }

    /// <summary>
    /// Subclasses map their own result-code enum here; each is matched against result.ResultCode
    /// with EqualityComparer, so any struct type works.
    /// </summary>
    protected abstract TResultCode ConflictResultCode { get; }
    protected abstract TResultCode NotFoundResultCode { get; }
    protected abstract TResultCode UnauthorizedResultCode { get; }

    /// <summary>
    /// Null by default, which skips the deleted-code checks in UpdateCloudAsync and GetCloudAsync
    /// unless a subclass overrides it.
    /// </summary>
    protected virtual TResultCode? DeletedResultCode => null;

    protected override async Task OnLoginInitAsync()
    {
        try
        {
            // Entities that claim Synced but are still NotReadyToUse never got their full server
            // state, so they are switched to RemoteOnly, the status UpdateCloudAsync also uses to
            // fetch server state.
            var remoteOnlyStale = EntityRepository.GetAll()
                .Where(x => x.CurrentSyncStatus == SyncStatus.Synced
                         && x.NotReadyToUse
                         && !x.Deleted)
                .ToList();

            // All statuses are changed in memory before any is saved; any repository error is
            // swallowed so login still reaches the retry step.
            foreach (var e in remoteOnlyStale) e.CurrentSyncStatus = SyncStatus.RemoteOnly;

            foreach (var e in remoteOnlyStale)
                EntityRepository.Update(e, false);
        }
        catch { }

        // Runs even if the stale-entity pass above threw.
        RetryPermanentlyRejectedOnce();
        await Task.CompletedTask;
    }

    /// <summary>
    /// Gives every permanently rejected (SyncFailed) entity one more attempt at login.
    /// </summary>
    private void RetryPermanentlyRejectedOnce()
    {
        try
        {
            // Only non-deleted SyncFailed entities are reset; deleted ones stay rejected.
            var rejected = EntityRepository.GetAll()
                .Where(x => x.CurrentSyncStatus == SyncStatus.SyncFailed && !x.Deleted)
                .ToList();

            foreach (var e in rejected)
            {
                // The new status picks the operation to retry: no CloudId means create again
                // (LocalOnly), CloudId with incomplete data means fetch (RemoteOnly), otherwise
                // push the update (LocalChanged).
                e.CurrentSyncStatus = string.IsNullOrEmpty(e.CloudId)
                    ? SyncStatus.LocalOnly
                    : e.NotReadyToUse ? SyncStatus.RemoteOnly : SyncStatus.LocalChanged;
                EntityRepository.Update(e, true);
                MainQueue.Enqueue(e.LocalId);
            }

            if (rejected.Count > 0)
            {
                System.Diagnostics.Trace.WriteLine(
                    $"[SYNCREJECT] {typeof(TEntity).Name} girişte {rejected.Count} reddedilmiş kayıt bir kez yeniden deneniyor");
            }
        }
        catch { }
    }

    /// <summary>
    /// Only 403 counts as permanent; every other failing status falls through to the ordinary retry
    /// handling of the caller.
    /// </summary>
    private static bool IsPermanentRejection(HttpStatusCode status) => status == HttpStatusCode.Forbidden;

    /// <summary>
    /// The default parks the entity as SyncFailed without enqueuing it, so only
    /// RetryPermanentlyRejectedOnce at the next login gives it another try.
    /// </summary>
    protected virtual void OnPermanentRejection(TEntity entity, string operation, HttpStatusCode status, string resultCode)
    {
        System.Diagnostics.Trace.WriteLine(
            $"[SYNCREJECT] {typeof(TEntity).Name} {operation} kalici red status={(int)status} code={resultCode ?? "-"} localId={entity.LocalId} cloudId={entity.CloudId ?? "<null>"} -> SyncFailed, girise kadar yeniden denenmez");
        entity.CurrentSyncStatus = SyncStatus.SyncFailed;
        EntityRepository.Update(entity, true);
    }

    /// <summary>
    /// Raised once for each resolved update conflict, whichever side won; subscriber exceptions are
    /// caught and logged.
    /// </summary>
    public event EventHandler<SyncConflictResolvedEventArgs> ConflictResolved;

    /// <summary>
    /// LocalIds that already got one immediate retry after a local-wins conflict; an entry is
    /// removed only by a successful update, so repeated conflicts fall back to the normal queue.
    /// </summary>
    private readonly ConcurrentDictionary<int, byte> _immediateConflictRetry = new();

    protected virtual void OnCreateSuccess(TEntity entity, TDtoModel serverDto)
    {
    }
    
    /// <summary>
    /// On a non-permanent failure the entity returns to LocalOnly and is re-enqueued so the create
    /// is tried again.
    /// </summary>
    protected sealed override async Task CreateCloudAsync(TEntity entity)
    {
        var result = await SendCreateRequestAsync(entity);
        if (!result.Success)
        {
            // A default StatusCode (0, no response status) is passed on as null.
            OnSyncFailure(BuildSyncErrorContext(entity, "Create", result.StatusCode != default ? result.StatusCode : null, result.ResultCodeName, result.Message));
            if (IsPermanentRejection(result.StatusCode)) { OnPermanentRejection(entity, "Create", result.StatusCode, result.ResultCodeName); return; }
            entity.CurrentSyncStatus = SyncStatus.LocalOnly;
            MainQueue.Enqueue(entity.LocalId);
            return;
        }

        // Reloads by LocalId after the await; if the record was removed meanwhile, nothing is
        // marked synced.
        entity = EntityRepository.GetById(entity.LocalId);
        if (entity == null) return;

        var serverDto = result.DtoModel;
        // Without a server DTO the entity keeps its current status and is not marked synced.
        if (serverDto == null) return;

        // Server version and timestamp become the expected base for the next update request.
        entity.ActiveServerVersion = serverDto.VersionNumber;
        entity.ActiveServerUpdatedAtUtc = serverDto.UpdatedAtUtc;
        entity.OwnerUserId = serverDto.UserId;
        OnCreateSuccess(entity, serverDto);
        EntityRepository.Update(entity, true);
        // MarkAsSynced runs after Update and receives the server's CloudId.
        EntityRepository.MarkAsSynced(entity.LocalId, serverDto.CloudId);
    }

    protected sealed override async Task UpdateCloudAsync(TEntity entity)
    {
        // An entity with a CloudId but version 0 and incomplete data never received server state,
        // so sending an update would only conflict; it is switched to fetch instead.
        if (!string.IsNullOrEmpty(entity.CloudId) && entity.ActiveServerVersion == 0 && entity.NotReadyToUse)
        {
            _logger.LogWarning(
                "[CloudSyncFailure] orphan Update detected — entity {Type} localId={LocalId} cloudId={CloudId} has ActiveServerVersion=0; switching to RemoteOnly to fetch server state",
                typeof(TEntity).Name, entity.LocalId, entity.CloudId);
            entity.CurrentSyncStatus = SyncStatus.RemoteOnly;
            EntityRepository.Update(entity, true);
            MainQueue.Enqueue(entity.LocalId);
            return;
        }

        var result = await SendUpdateRequestAsync(entity);
        if (!result.Success)
        {
            OnSyncFailure(BuildSyncErrorContext(entity, "Update", result.StatusCode != default ? result.StatusCode : null, result.ResultCodeName ?? result.ResultCode.ToString(), result.Message));
            // A timeout sets LocalChanged in memory only; it is neither saved nor re-enqueued
            // here.
            if (result.StatusCode == HttpStatusCode.RequestTimeout) { entity.CurrentSyncStatus = SyncStatus.LocalChanged; return; }
            
            // An update rejected as unauthorized is marked synced under the known CloudId and not
            // retried.
            if (result.StatusCode == HttpStatusCode.Unauthorized
                && EqualityComparer<TResultCode>.Default.Equals(result.ResultCode, UnauthorizedResultCode))
            {
                var cid = (result.DtoModel as IVersionControlDtoModel)?.CloudId ?? entity.CloudId;
                if (!string.IsNullOrEmpty(cid)) { EntityRepository.MarkAsSynced(entity.LocalId, cid); }
                return;
            }
            
            if (EqualityComparer<TResultCode>.Default.Equals(result.ResultCode, ConflictResultCode))
            {
                // Strictly newer local time wins, so equal timestamps go to the server. Example:
                // local 10:00:05 vs server 10:00:03 means local wins.
                var localModifiedEpoch = entity.LocalModifiedAtUtc.ToUniversalTime();
                var localWins = localModifiedEpoch > result.ServerUpdatedAtUtc.ToUniversalTime();

                var sentExpectedVersion = entity.ActiveServerVersion;
                var localModifiedAtUtc = entity.LocalModifiedAtUtc.ToUniversalTime();
                // A snapshot is taken only when local loses, since only then are its contents
                // overwritten.
                var discardedSnapshot = localWins ? null : CaptureDiscardedSnapshot(entity);

                if (localWins)
                {
                    var advanceFrom = entity.ActiveServerVersion;
                    entity.ActiveServerVersion = result.ServerVersion;
                    entity.ActiveServerUpdatedAtUtc = result.ServerUpdatedAtUtc.ToUniversalTime();

                    // Adopting the server version lets the next update pass the version check.
                    // Example: sent version 4, server reports 6, first conflict for this entity,
                    // so it is re-enqueued and synced at once; a second conflict only saves the
                    // version.
                    if (result.ServerVersion > advanceFrom
                        && _immediateConflictRetry.TryAdd(entity.LocalId, 0))
                    {
                        entity.CurrentSyncStatus = SyncStatus.LocalChanged;
                        EntityRepository.Update(entity, true);
                        MainQueue.Enqueue(entity.LocalId);
                        ForceSyncNow();
                    }
                    else
                    {
                        EntityRepository.Update(entity, true);
                    }
                }
                else
                {
                    // Server wins: its DTO is staged with its version, status becomes PullSyncing
                    // and a sync run is forced to apply it.
                    entity.UpdateStagingParameters(result.DtoModel, result.ServerVersion, result.ServerUpdatedAtUtc.ToUniversalTime());
                    entity.CurrentSyncStatus = SyncStatus.PullSyncing;
                    EntityRepository.Update(entity, true);
                    ForceSyncNow();
                }
                ReportConflictResolved(entity, result, serverWon: !localWins, sentExpectedVersion, localModifiedAtUtc, discardedSnapshot);
                return;
            }

            // The deleted code is checked before not-found, so a subclass can route both to
            // different handlers.
            if (DeletedResultCode.HasValue && EqualityComparer<TResultCode>.Default.Equals(result.ResultCode, DeletedResultCode.Value))
            { await OnServerDeleted(entity); return; }
            
            if (EqualityComparer<TResultCode>.Default.Equals(result.ResultCode, NotFoundResultCode))
            { await OnUpdateNotFound(entity); return; }

            if (IsPermanentRejection(result.StatusCode)) 
            { OnPermanentRejection(entity, "Update", result.StatusCode, result.ResultCode.ToString()); return; }
            
            // Any other failure leaves the change pending and queues it again.
            entity.CurrentSyncStatus = SyncStatus.LocalChanged; 
            MainQueue.Enqueue(entity.LocalId);
            return;
        }

        entity = EntityRepository.GetById(entity.LocalId);
        if (entity == null) return;

        // Success: store the new server version, mark synced, and clear the immediate-retry flag
        // so a later conflict can retry once again.
        entity.ActiveServerVersion = result.ServerVersion;
        entity.ActiveServerUpdatedAtUtc = result.ServerUpdatedAtUtc;
        EntityRepository.Update(entity, true);
        EntityRepository.MarkAsSynced(entity.LocalId, entity.CloudId);
        _immediateConflictRetry.TryRemove(entity.LocalId, out _);

        // When the server reports conflicts in the accepted update, the entity is reloaded and set
        // to RemoteOnly so the server's resulting copy is fetched.
        if (result.ConflictCount > 0)
        {
            System.Diagnostics.Trace.WriteLine(
                $"[SYNCMERGE] {typeof(TEntity).Name} localId={entity.LocalId} cloudId={entity.CloudId} cakisma={result.ConflictCount} -> sunucu hali yeniden cekiliyor");
            entity = EntityRepository.GetById(entity.LocalId);
            if (entity != null)
            {
                entity.CurrentSyncStatus = SyncStatus.RemoteOnly;
                EntityRepository.Update(entity, true);
                MainQueue.Enqueue(entity.LocalId);
            }
        }
    }

    /// <summary>
    /// Returns the DTO as JSON capped at 4000 characters plus a marker; a 5000-character JSON keeps
    /// its first 4000. Returns null for a null DTO, empty JSON or any serialization error.
    /// </summary>
    private static string CaptureDiscardedSnapshot(TEntity entity)
    {
        try
        {
            var dto = entity.GetDtoModel();
            if (dto == null) return null;
            var json = System.Text.Json.JsonSerializer.Serialize(dto);
            if (string.IsNullOrEmpty(json)) return null;
            const int kMaxChars = 4000;
            return json.Length <= kMaxChars ? json : json.Substring(0, kMaxChars) + "...[kirpildi]";
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine(
                $"[SYNCCONFLICT] snapshot alinamadi type={typeof(TEntity).Name} localId={entity.LocalId} ex={ex.GetType().Name}: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Builds the event args, writes a trace line and raises ConflictResolved. The content hash is
    /// attached only when the server won, and a hash error leaves it null.
    /// </summary>
    private void ReportConflictResolved(
        TEntity entity,
        CloudUpdateResult<TDtoModel, TResultCode> result,
        bool serverWon,
        long sentExpectedVersion,
        DateTime localModifiedAtUtc,
        string discardedSnapshot)
    {
        string localHash = null;
        try { localHash = entity.ComputeContentHash(); } catch { }

        var args = new SyncConflictResolvedEventArgs
        {
            EntityType = typeof(TEntity).Name,
            LocalId = entity.LocalId,
            CloudId = entity.CloudId,
            LocalModifiedAtUtc = localModifiedAtUtc,
            ServerUpdatedAtUtc = result.ServerUpdatedAtUtc.ToUniversalTime(),
            LocalExpectedVersion = sentExpectedVersion,
            ServerVersion = result.ServerVersion,
            ServerWon = serverWon,
            DiscardedLocalSnapshotJson = discardedSnapshot,
            DiscardedLocalContentHash = serverWon ? localHash : null
        };

        System.Diagnostics.Trace.WriteLine(
            $"[SYNCCONFLICT] type={args.EntityType} localId={args.LocalId} cloudId={(args.CloudId ?? "<null>")} " +
            $"winner={(serverWon ? "server" : "local")} " +
            $"localMod={args.LocalModifiedAtUtc:yyyy-MM-dd HH:mm:ss.fff} " +
            $"srvUpd={args.ServerUpdatedAtUtc:yyyy-MM-dd HH:mm:ss.fff} " +
            $"delta={args.Delta.TotalMilliseconds:F0}ms " +
            $"expectedVer={args.LocalExpectedVersion} srvVer={args.ServerVersion} " +
            $"discarded={(!serverWon ? "yok" : (discardedSnapshot == null ? "SNAPSHOT-YOK" : $"{discardedSnapshot.Length}ch hash={localHash ?? "<null>"}"))}");

        // A failing subscriber is caught so the sync path that called this continues.
        try { ConflictResolved?.Invoke(this, args); }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine(
                $"[SYNCCONFLICT] abone hatasi type={args.EntityType} localId={args.LocalId} ex={ex.GetType().Name}: {ex.Message}");
        }
    }

    /// <summary>
    /// Fetches server state and either stages it, keeps newer local edits, or handles deleted,
    /// not-found and forbidden outcomes.
    /// </summary>
    protected sealed override async Task GetCloudAsync(TEntity entity)
    {
        var result = await SendGetRequestAsync(entity);
        if (!result.Success)
        {
            OnSyncFailure(BuildSyncErrorContext(entity, "Get", result.StatusCode != default ? result.StatusCode : null, result.ResultCodeName ?? result.ResultCode.ToString(), result.Message));
            
            if (DeletedResultCode.HasValue && EqualityComparer<TResultCode>.Default.Equals(result.ResultCode, DeletedResultCode.Value))
            { await OnServerDeleted(entity); return; }

            if (EqualityComparer<TResultCode>.Default.Equals(result.ResultCode, NotFoundResultCode))
            {
                // A usable entity that is not waiting on a fetch is treated as present locally but
                // lost on the server and recreated; otherwise the local copy is deleted.
                if (!entity.NotReadyToUse && entity.CurrentSyncStatus != SyncStatus.RemoteOnly)
                {
                    RecreateAfterPhantomNotFound(entity, "Get");
                }
                else
                {
                    await DeleteEntityAsync(entity);
                }
                return;
            }

            // Any other failure returns with the status unchanged, except Forbidden, which parks
            // the entity.
            if (IsPermanentRejection(result.StatusCode)) { OnPermanentRejection(entity, "Get", result.StatusCode, result.ResultCode.ToString()); }
            return;
        }

        entity = EntityRepository.GetById(entity.LocalId);
        if (entity == null) return;

        var dtoModel = result.DtoModel;
        if (dtoModel == null) return;

        // Same non-zero version means nothing new, but RemoteOnly entities are always re-staged
        // because their local data is incomplete.
        if (dtoModel.VersionNumber == entity.ActiveServerVersion && dtoModel.VersionNumber != 0
            && entity.CurrentSyncStatus != SyncStatus.RemoteOnly) return;

        // Pending local edits newer than the server copy are kept; only the server version is
        // adopted so the next update does not conflict.
        if (entity.CurrentSyncStatus == SyncStatus.LocalChanged)
        {
            if (entity.UpdatedTime.ToUniversalTime() > dtoModel.UpdatedAtUtc.ToUniversalTime())
            {
                entity.ActiveServerVersion = dtoModel.VersionNumber;
                entity.ActiveServerUpdatedAtUtc = dtoModel.UpdatedAtUtc.ToUniversalTime();
                EntityRepository.Update(entity, true);
                return;
            }
        }

        // In every other case the server copy is staged and a sync run is forced to apply it.
        entity.UpdateStagingParameters(dtoModel, dtoModel.VersionNumber, dtoModel.UpdatedAtUtc.ToUniversalTime());
        EntityRepository.Update(entity, true);
        ForceSyncNow();
    }

    protected sealed override async Task PullMediaAsync(TEntity entity) => await PullEntityMediaAsync(entity);
    protected sealed override async Task DeleteLocalAsync(TEntity entity) => await DeleteEntityAsync(entity);

    /// <summary>
    /// Each cycle runs the base job first, then the subclass's event update check.
    /// </summary>
    protected sealed override async Task JobAsync(CancellationToken stoppingToken)
    {
        await base.JobAsync(stoppingToken);
        await CheckForEventUpdatesAsync();
    }

    protected abstract Task<CloudCreateResult<TDtoModel>> SendCreateRequestAsync(TEntity entity);
    protected abstract Task<CloudUpdateResult<TDtoModel, TResultCode>> SendUpdateRequestAsync(TEntity entity);
    protected abstract Task<CloudGetResult<TDtoModel, TResultCode>> SendGetRequestAsync(TEntity entity);
    protected abstract Task DeleteEntityAsync(TEntity entity);
    protected abstract Task PullEntityMediaAsync(TEntity entity);
    protected abstract Task CheckForEventUpdatesAsync();
    
    /// <summary>
    /// By default a server-side deletion deletes the local entity.
    /// </summary>
    protected virtual async Task OnServerDeleted(TEntity entity) => await DeleteEntityAsync(entity);
    protected virtual async Task OnUpdateNotFound(TEntity entity)
    {
        RecreateAfterPhantomNotFound(entity, "Update");
        await Task.CompletedTask;
    }

    /// <summary>
    /// Drops the server identity of an entity the server no longer knows and queues it to be created again.
    /// </summary>
    protected void RecreateAfterPhantomNotFound(TEntity entity, string context)
    {
        // Clearing CloudId and version to LocalOnly sends the entity back through CreateCloudAsync
        // on the next queue pass.
        entity.CloudId = null;
        entity.ActiveServerVersion = 0;
        entity.ActiveServerUpdatedAtUtc = default;
        entity.CurrentSyncStatus = SyncStatus.LocalOnly;
        EntityRepository.Update(entity, true);
        MainQueue.Enqueue(entity.LocalId);
        ForceSyncNow();
    }

    /// <summary>
    /// Reads the first 8 characters of the CloudId as hexadecimal Unix seconds and labels the
    /// result by comparing it with MigrationCutoffUtc; short, empty or unparsable ids get fixed
    /// fallback texts.
    /// </summary>
    private static string DescribeCloudIdAge(string cloudId)
    {
        if (string.IsNullOrEmpty(cloudId) || cloudId.Length < 8)
            return "(cloudId yok/geçersiz)";
        try
        {
            var createdAt = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(cloudId.Substring(0, 8), 16)).UtcDateTime;
            var phase = createdAt < MigrationCutoffUtc ? "PRE-MIGRATION (phantom riski yüksek)" : "post-migration";
            return $"objectIdTime={createdAt:yyyy-MM-dd} {phase}";
        }
        catch
        {
            return "(objectId parse edilemedi)";
        }
    }
}
