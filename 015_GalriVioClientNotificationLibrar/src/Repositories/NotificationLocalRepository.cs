/*
 * Stores notification rows in a SQLite-backed collection through the base repository, and matches
 * rows from the server by ServerId. Read and dismissed states are nullable UTC timestamps.
 * "Active" means not soft-deleted and not dismissed, and "unread" also requires ReadAtUtc to be
 * null. UpsertByServerId merges incoming server content into the matching row, and it only moves
 * read and dismiss stamps from unset to set, never back.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.NotificationLibrary.Models.Entities;

namespace GalriVio.Client.NotificationLibrary.Repositories;

public class NotificationLocalRepository : BaseRepositorySQLite<NotificationLocalEntity>
{
    private const string CollectionName = "Notifications";

    public NotificationLocalRepository(IAuthReadOnly auth)
        : base(CollectionName, auth, multiTenantDisabled: false)
    {
    }

    /// <summary>
    /// Adds indexes for the fields the queries below filter or sort on (ServerId lookups,
    /// IssuedAtUtc ordering, ReadAtUtc and DismissedAtUtc filters), plus Kind.
    /// </summary>
    protected override void EnsureIndexes()
    {
        // The base indexes are created first, so overriding here adds to them rather than
        // replacing them.
        base.EnsureIndexes();
        _collection.EnsureIndex(x => x.ServerId);
        _collection.EnsureIndex(x => x.Kind);
        _collection.EnsureIndex(x => x.IssuedAtUtc);
        _collection.EnsureIndex(x => x.ReadAtUtc);
        _collection.EnsureIndex(x => x.DismissedAtUtc);
    }

    public NotificationLocalEntity? GetByServerId(string serverId)
    {
        // A null or empty id returns null without querying, so rows stored with an empty ServerId
        // are never matched as a single server notification.
        if (string.IsNullOrEmpty(serverId)) return null;
        return _collection.FindOne(x => x.ServerId == serverId && !x.Deleted);
    }

    /// <summary>
    /// Read rows are included; only deleted and dismissed rows are left out. Results are newest
    /// first by IssuedAtUtc and capped at limit.
    /// </summary>
    public List<NotificationLocalEntity> GetActive(int limit = 50)
    {
        return _collection
            .Find(x => !x.Deleted && x.DismissedAtUtc == null)
            .OrderByDescending(x => x.IssuedAtUtc)
            .Take(limit)
            .ToList();
    }

    public long CountUnread()
    {
        // Dismissed rows are excluded even when ReadAtUtc is still null.
        return _collection.LongCount(x => !x.Deleted && x.ReadAtUtc == null && x.DismissedAtUtc == null);
    }

    public RepositoryResponse<NotificationLocalEntity> UpsertByServerId(NotificationLocalEntity incoming)
    {
        // Without a server id there is nothing to match on, so each such call inserts a new row.
        if (string.IsNullOrEmpty(incoming.ServerId))
            return InsertNew(incoming);

        var existing = GetByServerId(incoming.ServerId);
        if (existing is null)
            return InsertNew(incoming);

        // Only content fields are overwritten; the row's ServerId and local identity are kept.
        existing.Kind = incoming.Kind;
        existing.Severity = incoming.Severity;
        existing.Title = incoming.Title;
        existing.Body = incoming.Body;
        existing.IconKey = incoming.IconKey;
        existing.DeepLinkUri = incoming.DeepLinkUri;
        existing.ActionType = incoming.ActionType;
        existing.ActionUrl = incoming.ActionUrl;
        existing.ActionRoute = incoming.ActionRoute;
        existing.Priority = incoming.Priority;
        existing.IssuedAtUtc = incoming.IssuedAtUtc;
        existing.PinnedUntilUtc = incoming.PinnedUntilUtc;
        existing.MetadataJson = incoming.MetadataJson;
        // For example, a row read locally at 10:00 stays read when the server still reports
        // ReadAtUtc as null, and an earlier local stamp is not replaced by a later server stamp.
        if (existing.ReadAtUtc is null && incoming.ReadAtUtc is not null)
            existing.ReadAtUtc = incoming.ReadAtUtc;
        if (existing.DismissedAtUtc is null && incoming.DismissedAtUtc is not null)
            existing.DismissedAtUtc = incoming.DismissedAtUtc;

        _collection.Update(existing);
        return new RepositoryResponse<NotificationLocalEntity>(true) { ResponseObject = existing };
    }

    public RepositoryResponse<NotificationLocalEntity> InsertNew(NotificationLocalEntity entity)
    {
        var inserted = _collection.Insert(entity);
        // Success means Insert returned a value; if it returned null, the argument itself is
        // handed back.
        return new RepositoryResponse<NotificationLocalEntity>(inserted != null) { ResponseObject = inserted ?? entity };
    }

    public bool MarkAsRead(int localId, DateTime utcNow)
    {
        var entity = GetById(localId);
        // Returns false for a missing row or an already-read row, so the first read time is kept
        // and callers can tell nothing changed.
        if (entity is null || entity.ReadAtUtc is not null)
            return false;
        entity.ReadAtUtc = utcNow;
        _collection.Update(entity);
        return true;
    }

    public int MarkAllAsRead(DateTime utcNow)
    {
        // The rows are materialized before the loop that updates them, and the return value is the
        // number of rows stamped.
        var entities = _collection.Find(x => !x.Deleted && x.ReadAtUtc == null && x.DismissedAtUtc == null).ToList();
        foreach (var entity in entities)
        {
            entity.ReadAtUtc = utcNow;
            _collection.Update(entity);
        }
        return entities.Count;
    }

    public bool Dismiss(int localId, DateTime utcNow)
    {
        var entity = GetById(localId);
        if (entity is null || entity.DismissedAtUtc is not null)
            return false;
        entity.DismissedAtUtc = utcNow;
        // Dismissing also stamps ReadAtUtc, so the row reads as read anywhere only ReadAtUtc is
        // checked.
        if (entity.ReadAtUtc is null)
            entity.ReadAtUtc = utcNow;
        _collection.Update(entity);
        return true;
    }
}
