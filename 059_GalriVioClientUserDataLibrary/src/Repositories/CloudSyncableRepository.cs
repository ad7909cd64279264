/*
 * Keeps SQLite-backed cloud-syncable entities and a CloudId-to-entity dictionary over the
 * in-memory cache, which is filled lazily, extended in place or rebuilt when marked invalid.
 * Before a write or delete it checks the sync epoch, organization membership and owner tenant.
 * Update compares content hashes and moves Synced entities to LocalChanged. Callers bracket an
 * upload with BeginSyncing and MarkAsSynced, so an edit made during the upload is recorded and the
 * entity ends as LocalChanged rather than Synced.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Services;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace GalriVio.Client.UserDataLibrary.Repositories;

public partial class CloudSyncableRepository<T> : BaseRepositorySQLite<T>
    where T : CloudSyncableObject, GalriVio.Client.LocalDatabaseLibrary.Interfaces.IDbEntityObject, new()
{
/// <summary>
/// LocalIds whose upload is in progress, used as a concurrent set (the byte value is unused);
/// filled by BeginSyncing and cleared by EndSyncing, MarkAsSynced and MarkAsPulled.
/// </summary>
private readonly ConcurrentDictionary<int, byte> _currentlySyncing = new();
/// <summary>
/// LocalIds changed by Update while listed in _currentlySyncing; each MarkAsSynced overload
/// consumes the entry and puts the entity back to LocalChanged.
/// </summary>
private readonly ConcurrentDictionary<int, byte> _dirtyDuringSync = new();

// CloudId indeksi: GetByCloudId / Insert aramaları O(1) dictionary üzerinden yapılır.
// Cache büyüdükçe yalnızca yeni girdiler eklenir; sayım tutarsızsa ya da
// InvalidateCloudIdIndex() çağrıldıysa indeks baştan kurulur.
// _indexCacheCount negatifse indeks HİÇ kurulmamıştır → ilk EnsureFastIndexes kurar.
// Tenant sınırı: OnTenantChanged → indeks geçersiz kılınır.
private readonly Dictionary<string, T> _cloudIdIndex = new();
/// <summary>
/// Count of cache entries the index already covers.
/// </summary>
private int _indexCacheCount = -1;
/// <summary>
/// Volatile because InvalidateCloudIdIndex sets it without taking the connection lock; the clearing
/// itself waits for EnsureFastIndexes.
/// </summary>
private volatile bool _pendingInvalidate;

public CloudSyncableRepository(string collectionName, IAuthReadOnly auth) : base(collectionName, auth, false) { }

/// <summary>
/// CloudId indeksini geçersiz kılar; bir sonraki erişimde indeks baştan kurulur.
/// </summary>
public void InvalidateCloudIdIndex()
{
    // Only raises the flag, so the dictionary is never changed here, outside the lock the other
    // callers hold.
    _pendingInvalidate = true;
}

private void EnsureFastIndexes()
{
    if (_pendingInvalidate)
    {
        // Consumed before the count checks, so the -1 set here forces the full rebuild below.
        _pendingInvalidate = false;
        _cloudIdIndex.Clear();
        _indexCacheCount = -1;
    }

    var cache = Cache;
    var count = cache.Count;
    // Equal counts are taken to mean nothing new; entities changed in place reach the index
    // through IndexCachedEntity instead.
    if (_indexCacheCount == count) return; // happy path: önceki çağrılarla eşit

    // Growth is handled as appends at the end: with 10 entries indexed and a cache of 13, only
    // positions 10, 11 and 12 are read.
    if (_indexCacheCount >= 0 && count > _indexCacheCount)
    {
        // Hızlı işlemlerle büyüdü (ör. pull insert) → sadece yeni girdileri işle.
        for (int i = _indexCacheCount; i < count; i++)
        {
            var e = cache[i];
            if (e == null || e.Deleted || string.IsNullOrEmpty(e.CloudId)) continue;
            _cloudIdIndex[e.CloudId] = e;
        }
        _indexCacheCount = count;
        return;
    }

    // (İlk kurulum dâhil) asimetrik boşalma → tek-seferlik O(n) tam yeniden kurma
    _cloudIdIndex.Clear();
    // Reached on first build (-1) or when the cache shrank; if two entries share a CloudId, the
    // later one in cache order wins.
    foreach (T e in cache)
    {
         if (e == null || e.Deleted || string.IsNullOrEmpty(e.CloudId))
            continue;
         _cloudIdIndex[e.CloudId] = e;
    }
    _indexCacheCount = count;
}

private void IndexCachedEntity(T e)
{
    // A deleted entity is not indexed, but an older entry under its CloudId is left; lookups check
    // Deleted on every hit.
    if (e == null || e.Deleted)
    {
        return;
    }

    if (!string.IsNullOrEmpty(e.CloudId))
    {
        _cloudIdIndex[e.CloudId] = e;
    }

    // Marks the whole cache as covered, so the next EnsureFastIndexes takes its early return.
    _indexCacheCount = Cache.Count;
}

/// <summary>
/// Tenant (kullanıcı) değişiminde CloudId indeksi sızmasın diye
/// base'in temizliğine ek olarak indeks geçersiz kılınır.
/// </summary>
protected override void OnTenantChanged(string newTenant)
{
    base.OnTenantChanged(newTenant);
    // Base cleanup runs first; the index is only flagged and is cleared on its next use.
    InvalidateCloudIdIndex();
}

/// <summary>
/// Reddedilen yazmaların loglanması için çağıran zincirini (en fazla 8 adım) kısa biçimde döndürür.
/// </summary>
private static string RejectCallerStack()
{
    try
    {
        // Skips this method and its direct caller, and reads no file or line information.
        var frames = new StackTrace(2, false).GetFrames() ?? Array.Empty<StackFrame>();
        var names = frames
            .Select(f => f.GetMethod())
            .Where(m => m?.DeclaringType != null)
            .Select(m =>
            {
                var t = m!.DeclaringType!;
                // A nested type whose name starts with '<' is replaced by its declaring type, and
                // the text between '<' and '>' becomes the method name: '<LoadAsync>d__5' gives
                // 'LoadAsync'.
                var type = t.DeclaringType != null && t.Name.StartsWith("<") ? t.DeclaringType! : t;
                var method = t.Name.StartsWith("<") ? t.Name.Substring(1, Math.Max(0, t.Name.IndexOf('>') - 1)) : m.Name;
                return (ns: type.FullName ?? "", display: type.Name + "." + method);
            })
            .Where(x => x.ns.StartsWith("GalriVio", StringComparison.Ordinal)
                && !x.ns.Contains("CloudSyncableRepository", StringComparison.Ordinal))
            .Select(x => x.display)
            .Distinct()
            .Take(8);
        // Only GalriVio frames outside this class are kept, without repeats, up to 8, joined as
        // callee <- caller.
        return string.Join(" <- ", names);
    }
    catch
    {
        // Any failure gives a placeholder, so building a rejection log line never throws.
        return "<stack yok>";
    }
}

/// <summary>
/// Senkron dönemi, kurum üyeliği ve sahiplik (tenant) kontrolleri.
/// </summary>
protected override bool IsWriteAllowed(T item)
{
    // A stale sync epoch rejects every write before any ownership check.
    if (SyncWriteContext.IsStale)
    {
        Trace.WriteLine($"[SYNCWRITE] REJECT<{typeof(T).Name}> localId={item.LocalId} cloudId={item.CloudId}: senkron isi surerken kullanici degisti (beklenen donem={SyncWriteContext.ExpectedEpoch.Value}, simdiki={SyncWriteContext.CurrentEpoch}) | stack: {RejectCallerStack()}");
        return false;
    }

    // With a non-blank OrganizationId, membership alone decides; the owner-tenant check below is
    // not reached.
    if (item is IOrganizationScopedEntity scoped && !string.IsNullOrWhiteSpace(scoped.OrganizationId))
    {
        // Kurum-kapsamlı sahiplik: üyelik kümesine göre karar verilir.
        if (OrganizationMembership.IsMember(scoped.OrganizationId))
        {
            return true;
        }
        Trace.WriteLine($"[ORGGUARD] IsWriteAllowed REJECT<{typeof(T).Name}> org={scoped.OrganizationId} uyelikYuklendi={OrganizationMembership.IsLoaded} uyeOrgSayisi={OrganizationMembership.OrganizationIds.Count} cloudId={item.CloudId}");
        return false;
    }

    if (item is IOwnedSyncableEntity owned)
    {
        // Sahibi aktif tenant dışında olan (sistem ve paylaşılan içerik hariç) yazmalar reddedilir.
        var ownerUserId = owned.OwnerUserId;
        // An empty owner, the owner "system" in any letter case, and shared content all pass; any
        // other owner must be the current tenant.
        if (!string.IsNullOrEmpty(ownerUserId)
            && !string.Equals(ownerUserId, "system", StringComparison.OrdinalIgnoreCase)
            && !owned.IsSharedContent
            && !IsCurrentTenant(ownerUserId))
        {
            Trace.WriteLine($"[TENANTGUARD] IsWriteAllowed REJECT<{typeof(T).Name}> owner={ownerUserId} tenant={CurrentTenant} cloudId={item.CloudId} → cross-tenant write engellendi | stack: {RejectCallerStack()}");
            return false;
        }
    }

    // Entities that are neither organization-scoped nor owned are allowed.
    return true;
}

/// <summary>
/// Hides the base Delete with new, so a call through a base-typed reference skips this epoch check
/// and index upkeep.
/// </summary>
public new RepositoryResponse<T> Delete(T item)
{
    if (SyncWriteContext.IsStale)
    {
        Trace.WriteLine($"[SYNCWRITE] DELETE REJECT<{typeof(T).Name}> localId={item?.LocalId}: senkron isi surerken kullanici degisti | stack: {RejectCallerStack()}");
        return new RepositoryResponse<T>(false);
    }
    var result = base.Delete(item);
    // The index entry is removed only if it still points to the same LocalId, so another entity
    // holding that CloudId stays indexed.
    if (result != null && result.Success && item != null && !string.IsNullOrEmpty(item.CloudId))
    {
        _ = WithConnectionLock(() =>
        {
            if (_cloudIdIndex.TryGetValue(item.CloudId, out var current)
                  && current != null && current.LocalId == item.LocalId)
            {
                _cloudIdIndex.Remove(item.CloudId);
            }
            return true;
        });
    }
    return result;
}

protected override void EnsureIndexes()
{
    base.EnsureIndexes();

    _collection.EnsureIndex(x => x.CurrentSyncStatus);
    _collection.EnsureIndex(x => x.CloudId);
}

public override RepositoryResponse<T> Insert(T item)
{
    // The CloudId lookup and the insert run inside one lock call, so a duplicate CloudId returns
    // the stored entity instead of adding a row.
    var result = WithConnectionLock(() =>
    {
        if (item != null && !string.IsNullOrEmpty(item.CloudId))
        {
            EnsureFastIndexes();
            if (_cloudIdIndex.TryGetValue(item.CloudId, out var existing) && existing != null
                && existing.CloudId == item.CloudId && !existing.Deleted)
            {
                // The caller gets the existing object as ResponseObject, not the item it passed.
                return new RepositoryResponse<T>(true) { ResponseObject = existing };
            }

            // Covers non-deleted rows with this CloudId that are not in the cache or index.
            var fullCheck = _collection
                .Find(x => x.CloudId == item.CloudId && !x.Deleted)
                .FirstOrDefault();

            if (fullCheck != null)
            {
                IndexCachedEntity(fullCheck);
                return new RepositoryResponse<T>(true) { ResponseObject = fullCheck };
            }
        }

        // A null item or empty CloudId skips the duplicate check and goes straight to the base
        // insert.
        var inserted = base.Insert(item);
        if (inserted != null && inserted.Success && inserted.ResponseObject != null)
        {
            IndexCachedEntity(inserted.ResponseObject);
        }
        return inserted;
    });
    return result;
}

/// <summary>
/// Call before uploading, so Update can notice edits made during the upload.
/// </summary>
public void BeginSyncing(int localId) => _currentlySyncing.TryAdd(localId, 0);

public void EndSyncing(int localId) => _currentlySyncing.TryRemove(localId, out _);

/// <summary>
/// True only on the first call after a recorded edit; later calls return false until Update records
/// another.
/// </summary>
public bool ConsumeIsDirty(int localId) => _dirtyDuringSync.TryRemove(localId, out _);

public List<T> GetNotSyncedEntities()
{
    return WithConnectionLock(() =>
    {
        var tenant = CurrentTenant;
        var inMemory = Cache
            .Where(x => x.CurrentSyncStatus != SyncStatus.Synced
                && !x.Deleted
                && IsTenantMatch(x.OwnerUserId))
            .ToList();

        // Unsynced rows not already cached are added to the result and to the cache, so later
        // calls return the same instances.
        var fromDb = _collection.Find(x =>
            (int)x.CurrentSyncStatus != (int)SyncStatus.Synced
            && !x.Deleted
            && IsTenantMatch(x.OwnerUserId))
            .ToList();

        var cachedIds = inMemory.Select(x => x.LocalId).ToList();
        var additional = fromDb.Where(x => !cachedIds.Contains(x.LocalId)).ToList();

        inMemory.AddRange(additional);

        CacheEntities(additional);

        return inMemory;
    });
}

public void MarkAsPulled(T entity)
{
    if (entity == null) throw new ArgumentNullException(nameof(entity));
    // Reloads by LocalId so the repository's own instance is changed; an unknown LocalId returns
    // silently.
    entity = GetById(entity.LocalId);
    if (entity == null) return;
    EndSyncing(entity.LocalId);
    ConsumeIsDirty(entity.LocalId);
    entity.MarkAsPulled();
    // skipChangeTracking leaves changed false, so the pulled state is neither turned into
    // LocalChanged nor recorded as dirty.
    Update(entity, skipChangeTracking: true);
}

public void MarkAsSynced(T entity, string cloudId)
{
    if (entity == null)
        throw new ArgumentNullException(nameof(entity));

    entity = GetById(entity.LocalId);
    if (entity == null) return;

    EndSyncing(entity.LocalId);
    // An edit made during upload leaves its LocalId here; the entity still gets its cloudId but
    // returns to LocalChanged, so the next sync sends it again.
    var dirtyDuringSync = ConsumeIsDirty(entity.LocalId);
    entity.MarkAsSynced(cloudId);
    if (dirtyDuringSync)
    {
        entity.MarkAsLocalChanged();
    }
    // base.Update bypasses this class's hash check, which would otherwise treat the status change
    // as a local edit.
    base.Update(entity, ignoreUpdatedTime: false);
    WithConnectionLock(() =>
    {
        // Indexed here because the entity may only now have a CloudId.
        EnsureFastIndexes();
        IndexCachedEntity(entity);
    });
}

public RepositoryResponse<T> UpdateSyncStatus(int localId, SyncStatus fileSyncStatus)
{
    try
    {
        var entity = GetById(localId);

        if(entity == null)
        {
            var resp = new RepositoryResponse<T>(false);
            resp.Message = $"Error updating sync status {localId}";
            return resp; 
        }

        entity.UpdateCloudSyncStatus(fileSyncStatus, 0d);

        // Writes through base.Update, skipping the hash check and the dirty-during-sync record.
        base.Update(entity, ignoreUpdatedTime: false);

        return new RepositoryResponse<T>(true)
        {
            ResponseObject = entity
        };
    }
    catch (Exception ex)
    {
        var resp = new RepositoryResponse<T>(false);
        resp.Message = $"Error updating sync status {localId}: {ex.Message}";
        return resp; 
    }
}

/// <summary>
/// Same steps as the entity overload, but reports a missing entity or any exception as a failed
/// response instead of throwing.
/// </summary>
public RepositoryResponse<T> MarkAsSynced(int localId, string cloudId)
{
    try
    {
        var existEntity = GetById(localId);

        if (existEntity == null)
        {
            return new RepositoryResponse<T>(false);
        }

        EndSyncing(localId);
        var dirtyDuringSync = ConsumeIsDirty(localId);
        existEntity.MarkAsSynced(cloudId);
        if (dirtyDuringSync)
        {
            existEntity.MarkAsLocalChanged();
        }
        base.Update(existEntity, ignoreUpdatedTime: false);
        WithConnectionLock(() =>
        {
            EnsureFastIndexes();
            IndexCachedEntity(existEntity);
        });

        return new RepositoryResponse<T>(true)
        {
            ResponseObject = existEntity
        };
    }
    catch (Exception ex)
    {
        var resp = new RepositoryResponse<T>(false);
        resp.Message = $"Error marking {localId} as synced: {ex.Message}";
        return resp; 
    }
}

public T GetNewestSynced()
{
    return WithConnectionLock(() =>
    {
        // Newest by GeneratedTime among Synced, non-deleted rows of the current tenant that have a
        // CloudId; a cached instance is preferred so callers share one object.
        var firstItem = _collection
            .Find(x => x.CurrentSyncStatus == SyncStatus.Synced && !string.IsNullOrEmpty(x.CloudId)
                && !x.Deleted && IsTenantMatch(x.OwnerUserId))
            .OrderByDescending(x => x.GeneratedTime)
            .FirstOrDefault();

        if (firstItem == null)
            return null;

        var cached = Cache.Find(x =>
            x.CurrentSyncStatus == SyncStatus.Synced &&
            !string.IsNullOrEmpty(x.CloudId) &&
            x.LocalId == firstItem.LocalId &&
            !x.Deleted &&
            IsTenantMatch(x.OwnerUserId));

        if (cached != null)
            return cached;

        CacheEntity(firstItem);
        return firstItem;
    });
}

public RepositoryResponse<T> DeleteRequest(T item)
{
    // Soft delete: the row stays, flagged Deleted with status LocalDeleted.
    item.CurrentSyncStatus = SyncStatus.LocalDeleted;
    item.Deleted = true;

    // Status is already LocalDeleted, so Update's Synced-to-LocalChanged step does not override
    // it; UpdateSyncStatus then reloads and writes LocalDeleted again.
    Update(item);
    UpdateSyncStatus(item.LocalId, SyncStatus.LocalDeleted);
    return new RepositoryResponse<T>(true) { ResponseObject = item };
}

public new RepositoryResponse<T> Update(T item, bool skipChangeTracking = false)
{
    var changed = false;

    if (!skipChangeTracking)
    {
        if (item is IContentHashable hashable)
        {
            var newHash = hashable.ComputeContentHash();
            // A null hash always counts as a change.
            if (newHash == null || hashable.ContentHash != newHash)
            {
                changed = true;
                hashable.LocalModifiedAtUtc = DateTime.UtcNow;
                hashable.ContentHash = newHash;
            }
        }
        else
        {
            // Without a content hash every tracked update counts as a change.
            changed = true;
        }
    }

    // Only Synced moves to LocalChanged; other statuses such as LocalDeleted are kept.
    if (item.CurrentSyncStatus == SyncStatus.Synced && changed)
    {

        item.CurrentSyncStatus = SyncStatus.LocalChanged;
    }

    // Records an edit made while the entity's upload is in progress.
    if (changed && _currentlySyncing.ContainsKey(item.LocalId))
    {
        _dirtyDuringSync.TryAdd(item.LocalId, 0);
    }

    return base.Update(item, skipChangeTracking);
}

public RepositoryResponse<IEnumerable<T>> UpdateMany(IEnumerable<T> items)
{
    // Every item becomes LocalChanged whatever its hash or earlier status; no dirty-during-sync
    // entry is recorded.
    foreach (var item in items)

    {
        // Birden fazla öğenin hash'i tek tek taranmadan dirty kabul edilir.
        item.CurrentSyncStatus = SyncStatus.LocalChanged;
    }

    return base.UpdateMany(items);
}

public RepositoryResponse<T> GetByCloudId(string cloudId)
{
    return WithConnectionLock(() =>
    {
        if (string.IsNullOrEmpty(cloudId))
            return new RepositoryResponse<T>(false);

        EnsureFastIndexes();
        // A hit must still carry this CloudId and not be deleted; otherwise the database is asked.
        if (_cloudIdIndex.TryGetValue(cloudId, out var cached) && cached != null
            && cached.CloudId == cloudId && !cached.Deleted)
        {
            return new RepositoryResponse<T>(true) { ResponseObject = cached };
        }

        // This query does not filter Deleted; a deleted row is returned and cached, but
        // IndexCachedEntity leaves it out of the index.
        var fromDb = _collection.FindOne(x => x.CloudId == cloudId);
        if (fromDb == null)
            return new RepositoryResponse<T>(false);

        CacheEntity(fromDb);
        IndexCachedEntity(fromDb);
        return new RepositoryResponse<T>(true) { ResponseObject = fromDb };
    });
}
}
