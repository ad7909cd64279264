using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using System.Threading;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Services;
using SQLite;

namespace GalriVio.Client.LocalDatabaseLibrary.Repositories;

/// <summary>
/// A typed repository over a single SQLite <c>[_collectionName]</c> table (<see cref="IRepository{T}"/>).
/// Every entity is stored as a JSON document in its <c>Json</c> column keyed by <c>LocalId</c>;
/// each registered indexed property is stored as its own indexed <c>TEXT</c> column so queries on
/// it can be pushed down to SQLite.
/// </summary>
/// <remarks>
/// <para><b>Connection &amp; locking.</b> Each instance borrows the shared SQLite connection for its
/// tenant from <see cref="LocalDatabaseContext"/> and serialises all access through that tenant's
/// lock object (see <see cref="EnterConnection"/>). Events raised while the lock is held are posted
/// through <c>DeferredRepositoryEvents</c> (see <see cref="RaiseEntityEvent"/>).</para>
/// <para><b>Multi-tenancy.</b> Unless <c>multiTenantDisabled</c> is set at construction, the
/// repository tracks the identity from <see cref="IAuthReadOnly.TenantContext"/>. On a tenant change
/// it swaps to the tenant's own database, rebuilds its schema and in-memory cache, calls
/// <see cref="OnTenantChanged(string)"/>, and exposes <see cref="CurrentTenant"/> /
/// <see cref="TenantGeneration"/>. A write attempted while the repository is still on the
/// <c>system</c> tenant even though a user is logged in is rejected with the
/// "tenant-not-initialized" response.</para>
/// <para><b>Caching.</b> An in-memory cache (<see cref="Cache"/>, keyed by <c>LocalId</c> via
/// <see cref="_byLocalId"/>) serves repeated reads; it is cleared on tenant change and kept current
/// by the write paths (<see cref="CacheEntity"/> / <see cref="CacheEntities"/>).</para>
/// </remarks>
/// <typeparam name="T">The concrete entity type stored and queried by this repository.</typeparam>
public class BaseRepositorySQLite<T> : IRepository<T> where T : IDbEntityObject, new()
{
    private SQLiteConnection _conn;
    protected string _collectionName;

    private volatile string _tenantKey = "system";

    /// <summary>
    /// The user-portion of the current tenant key. Volatile for lock-free reads.
    /// </summary>
    private volatile string _userId = "system";

    /// <summary>
    /// The organization-portion of the current tenant key, set only for an organization tenant.
    /// The system tenant never has one.
    /// </summary>
    private volatile string _organizationId;

    private readonly IAuthReadOnly _auth;
    private volatile int _tenantGeneration;
    private readonly bool _multiTenantDisabled;

    /// <summary>
    /// The monitor lock guarding this repository's serialised access to the shared connection.
    /// Re-pointed on a tenant swap.
    /// </summary>
    private object _connLock;

    protected SqliteJsonCollection _collection;

    private readonly List<T> _cache = [];
    private readonly Dictionary<int, T> _byLocalId = [];
    private readonly HashSet<string> _indexedColumns = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// JSON (de)serialisation options. The default resolver skips non-public setters, so
    /// <see cref="IncludePrivateMembers"/> is added to keep private-set members on read-back.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = GetJsonSerializerOptions();

    /// <summary>
    /// PropertyNamingPolicy null keeps the C# property names in the stored JSON, and enums are
    /// written by name. Renaming a property or an enum member changes what existing rows decode to.
    /// </summary>
    private static JsonSerializerOptions GetJsonSerializerOptions() => new()
    {
        PropertyNamingPolicy = null,
        WriteIndented = false,
        Converters = { new JsonStringEnumConverter() },
        TypeInfoResolver = new DefaultJsonTypeInfoResolver
        {
            Modifiers = { IncludePrivateMembers }
        }
    };

    /// <summary>
    /// Adds a JSON property for every non-fully-public property on an object type (private or
    /// internal getter/setter), and attaches a setter to existing properties that lack one.
    /// </summary>
    /// <remarks>
    /// Base types are walked down the hierarchy so members declared on a base class are picked up
    /// too. Indexers and <see cref="JsonIgnoreAttribute"/> members are skipped; fully public
    /// properties are left to the default resolver.
    /// </remarks>
    private static void IncludePrivateMembers(JsonTypeInfo typeInfo)
    {
        // Only object contracts carry properties; collections, dictionaries and primitives pass
        // through unchanged.
        if (typeInfo.Kind != JsonTypeInfoKind.Object)
            return;

        // These are the names the default resolver already produced, so that no property is added
        // twice.
        var existing = typeInfo.Properties
            .Where(p => p.AttributeProvider is PropertyInfo)
            .Select(p => ((PropertyInfo)p.AttributeProvider!).Name)
            .ToHashSet(StringComparer.Ordinal);

        var type = typeInfo.Type;

        // The walk goes from the concrete type up to object, not including it. DeclaredOnly makes
        // each level report only its own members. Because names are added to existing as they go,
        // a member hidden by a derived class is taken from the most derived declaration, and the
        // base one is skipped.
        while (type != null && type != typeof(object))
        {
        var propertyInfos = type.GetProperties(
            BindingFlags.DeclaredOnly | BindingFlags.Instance |
            BindingFlags.Public | BindingFlags.NonPublic);

            foreach (var pi in propertyInfos)
            {
                if (pi.GetIndexParameters().Length > 0) continue;
                if (pi.GetCustomAttribute<JsonIgnoreAttribute>() != null) continue;

                var getter = pi.GetMethod;
                var setter = pi.SetMethod;

                // A property missing either accessor, or with either accessor non-public, is not
                // fully public. A get-only public property therefore reaches the branch below,
                // where having no setter leaves it unchanged.
                var fullyPublic = (getter is { IsPublic: true }) && (setter is { IsPublic: true });

                if (fullyPublic) continue;

                if (existing.Contains(pi.Name))
                {
                    var existingProp = typeInfo.Properties.First(p =>
                        p.AttributeProvider is PropertyInfo pp && pp.Name == pi.Name);
                    // The default resolver includes a property with a public getter and a
                    // non-public setter, but gives it no setter. Without this step, such a
                    // property would serialise but come back unset when read.
                    if (existingProp.Set == null && pi.SetMethod != null)
                    {
                        var s = pi.SetMethod;
                        existingProp.Set = (obj, val) => s.Invoke(obj, [val]);
                    }
                    continue;
                }

                if (pi.GetMethod == null) continue; // no readable surface (write-only) - nothing to render

                var jp = typeInfo.CreateJsonPropertyInfo(pi.PropertyType, pi.Name);
                var g = pi.GetMethod;
                // Values go through reflection Invoke, so value-type properties are boxed on every
                // read and write.
                jp.Get = obj => g.Invoke(obj, null);
                if (pi.SetMethod != null)
                {
                    var s = pi.SetMethod;
                    jp.Set = (obj, val) => s.Invoke(obj, [val]);
                }

                typeInfo.Properties.Add(jp);
                existing.Add(pi.Name);
            }
            type = type.BaseType;
        }
    }

    public event EventHandler<T>? NewEntityInserted;
    public event EventHandler<T>? EntityUpdated;
    public event EventHandler<T>? EntityLocalIdPermanantlyDeleted;
    
    /// <summary>
    /// The tenant key this repository is currently reading and writing (<c>system</c> when signed out).
    /// </summary>
    public string CurrentTenant => _tenantKey;

    /// <summary>
    /// A counter that advances every time the repository finishes a tenant swap.
    /// </summary>
    public int TenantGeneration => _tenantGeneration;

    /// <summary>
    /// Whether <paramref name="tenantKey"/> is the tenant this repository currently operates on
    /// (case-insensitive).
    /// </summary>
    public bool IsCurrentTenant(string tenantKey)
        => tenantKey != null
           && string.Equals(LocalDatabaseContext.SanitizeTenantKey(tenantKey),
               LocalDatabaseContext.SanitizeTenantKey(_tenantKey), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The signed-in user this repository is currently reading and writing for, or <c>system</c>
    /// when signed out.
    /// </summary>
    public string CurrentUserId => _userId;

    /// <summary>
    /// The organization this repository is currently reading and writing for, or <c>null</c> when
    /// signed out or on a user's private tenant.
    /// </summary>
    public string? CurrentOrganizationId => _organizationId;

    /// <summary>
    /// Whether <paramref name="userId"/> is the signed-in user this repository operates for
    /// (case-insensitive).
    /// </summary>
    public bool IsCurrentUser(string userId)
        => userId != null
           && string.Equals(LocalDatabaseContext.SanitizeTenantKey(userId),
               LocalDatabaseContext.SanitizeTenantKey(_userId), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Whether <paramref name="organizationId"/> is the organization this repository operates for
    /// (case-insensitive), <c>false</c> when there is no current organization.
    /// </summary>
    public bool IsCurrentOrganization(string organizationId)
    {
        var current = _organizationId;
        // The field is read once into a local, so the null check and the comparison see the same
        // value even if a tenant swap writes it concurrently.
        if (current == null || string.IsNullOrWhiteSpace(organizationId)) return false;
        return string.Equals(LocalDatabaseContext.SanitizeTenantKey(organizationId),
            LocalDatabaseContext.SanitizeTenantKey(current), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The in-memory cache of entities. Mutations to it go through <see cref="CacheEntity"/> /
    /// <see cref="CacheEntities"/> / <see cref="ClearCache"/>.
    /// </summary>
    protected List<T> Cache => _cache;

    /// <summary>
    /// The lock object currently guarding this repository's connection.
    /// </summary>
    protected object ConnectionLock => _connLock;

    /// <summary>
    /// Runs <paramref name="action"/> while holding the repository's connection lock.
    /// </summary>
    protected void WithConnectionLock(Action action)
    {
        // Subclasses should keep their use of Cache and the connection inside this method, so it
        // is serialised with the repository's own operations.
        using (EnterConnection())
        {
            action();
        }
    }

    /// <summary>
    /// Runs <paramref name="func"/> while holding the repository's connection lock and returns its result.
    /// </summary>
    protected TResult WithConnectionLock<TResult>(Func<TResult> func)
    {
        using (EnterConnection())
        {
            return func();
        }
    }

    /// <summary>
    /// Builds a repository over the SQLite table for <paramref name="collectionName"/>, bound to
    /// the identity reported by <paramref name="auth"/>.
    /// </summary>
    /// <param name="collectionName">The SQLite table (= collection) name for this entity type.</param>
    /// <param name="auth">
    /// Source of truth for the current tenant identity, watched via
    /// <see cref="IAuthReadOnly.TenantChanged"/> unless <paramref name="multiTenantDisabled"/> is set.
    /// </param>
    /// <param name="multiTenantDisabled">
    /// When <c>true</c>, skip wiring the <c>TenantChanged</c> subscription and stay on the
    /// <c>system</c> tenant. Writes are then not subject to the tenant-not-initialized guard.
    /// </param>
    public BaseRepositorySQLite(string collectionName, IAuthReadOnly auth, bool multiTenantDisabled = false)
    {
        _auth = auth;
        _multiTenantDisabled = multiTenantDisabled;
        // Assigned before the table and index setup below, which use _collectionName.
        _collectionName = collectionName;

        if (!multiTenantDisabled)
        {
            // Set the tenant from what the repository was built with, before the
            // TenantChanged subscription below is wired.
            SetInitialTenant(auth.TenantContext);
        }

        _conn = LocalDatabaseContext.AcquireSQLiteConnection(_tenantKey);
        _connLock = LocalDatabaseContext.GetSQLiteLock(_tenantKey);
        
        EnsureTable();
        // Columns added by earlier runs count as indexed, and from here on they are written on
        // every insert and update, whether or not EnsureIndexes still declares them.
        LoadExistingIndexedColumns();
        _collection = new SqliteJsonCollection(this);
        // EnsureIndexes runs last because subclasses reach EnsureIndex through _collection, which
        // has to exist by then.
        EnsureIndexes();
        if (!multiTenantDisabled)
        {
            auth.TenantChanged += Auth_TenantChanged;
            // Reconcile in case the tenant changed between reading TenantContext above and
            // subscribing here.
            var context = auth.TenantContext;
            ApplyTenantContext(context?.UserId, context?.OrganizationId);
        }
    }

    private void Auth_TenantChanged(object? sender, CommonLibrary.Models.TenantContext? context)
        => ApplyTenantContext(context?.UserId, context?.OrganizationId);

    /// <summary>
    /// Sets the initial tenant without tearing anything down. Used by the constructor only.
    /// </summary>
    private void SetInitialTenant(CommonLibrary.Models.TenantContext? context)
    {
        var tenantKey = LocalDatabaseContext.ComposeTenantKey(context?.UserId, context?.OrganizationId);

        _tenantKey = tenantKey;
        _userId = tenantKey == "system"
            ? "system"
            : context!.UserId!;
        _organizationId = tenantKey == "system"
            || string.IsNullOrWhiteSpace(context?.OrganizationId)
            ? null
            : context!.OrganizationId;
    }

    /// <summary>
    /// The landing spot for <see cref="IAuthReadOnly.TenantChanged"/>; a repeated call for the
    /// current tenant is a no-op.
    /// </summary>
    internal void ApplyTenantContext(string? userId, string? organizationId)
    {
        var tenantKey = LocalDatabaseContext.ComposeTenantKey(userId, organizationId);
        var normalizedUser = string.IsNullOrWhiteSpace(userId)
            ? "system"
            : userId!;
        // The organization is dropped whenever the composed key is system, so the system tenant
        // never carries one.
        var normalizedOrg = tenantKey == "system"
            || string.IsNullOrWhiteSpace(organizationId)
            ? null
            : organizationId;
        ChangeTenant(tenantKey, normalizedUser, normalizedOrg);
    }

    /// <summary>
    /// Takes the connection lock and runs <c>EnsureTableCore</c>.
    /// </summary>
    private void EnsureTable()
    {
        using var _ = EnterConnection();
        EnsureTableCore();
    }

    /// <summary>
    /// Creates the collection table (if missing) and its base-column indexes. Caller must already
    /// hold the connection lock (<see cref="EnsureTable"/> and <see cref="ChangeTenant"/> do).
    /// </summary>
    private void EnsureTableCore()
    {
        // The collection name is inserted verbatim, bracket-quoted for the table but bare inside
        // the index names, so it must work as part of a plain identifier. A table created here has
        // no indexed columns; EnsureIndexColumn adds those with ALTER TABLE.
        var sql = $$"""
                    
                    CREATE TABLE IF NOT EXISTS [{{_collectionName}}] (
                        LocalId INTEGER PRIMARY KEY,
                        Json TEXT NOT NULL,
                        GeneratedTime TEXT,
                        UpdatedTime TEXT,
                        Deleted INTEGER DEFAULT 0
                    );

                    CREATE INDEX IF NOT EXISTS idx_{{_collectionName}}_UpdatedTime ON [{{_collectionName}}](UpdatedTime);
                    CREATE INDEX IF NOT EXISTS idx_{{_collectionName}}_GeneratedTime ON [{{_collectionName}}](GeneratedTime);
                    CREATE INDEX IF NOT EXISTS idx_{{_collectionName}}_Deleted ON [{{_collectionName}}](Deleted);
                    """;

        _conn.Execute(sql);
    }

    private void LoadExistingIndexedColumns()
    {
        // Any column that is not one of the five base columns is taken to be an indexed column.
        IList<TableInfoRow> cols = _conn.Query<TableInfoRow>($"PRAGMA table_info([{_collectionName}])");
        foreach (var c in cols)
        {
            if (!IsBaseColumn(c.name))
                _indexedColumns.Add(c.name);
        }
    }

    private static bool IsBaseColumn(string name) =>
        name.Equals("LocalId", StringComparison.OrdinalIgnoreCase) ||
        name.Equals("Json", StringComparison.OrdinalIgnoreCase) ||
        name.Equals("GeneratedTime", StringComparison.OrdinalIgnoreCase) ||
        name.Equals("UpdatedTime", StringComparison.OrdinalIgnoreCase) ||
        name.Equals("Deleted", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Hook invoked after the constructor (or a tenant change) has ensured the table and opened
    /// the collection; concrete repositories override this to
    /// declare their indexed entity properties via <see cref="SqliteJsonCollection.EnsureIndex"/>.
    /// </summary>
    /// <remarks>
    /// Called by the constructor and again from <c>ChangeTenant</c> after a tenant switch swaps the
    /// connection and reopens the collection, so the new tenant's database is indexed the same way.
    /// </remarks>
    protected virtual void EnsureIndexes(){}

    /// <summary>
    /// Swaps the repository to the database for a new signed-in user, or back to the
    /// shared system database on sign-out, and clears the in-memory cache.
    /// </summary>
    /// <remarks>
    /// Hands the old connection to <see cref="LocalDatabaseContext.ReleaseSQLiteConnection"/>
    /// rather than disposing it.
    /// </remarks>
    /// <param name="tenantKey">The new tenant key (composed by the caller); must be non-blank.</param>
    /// <param name="userId">The new tenant's user-portion.</param>
    /// <param name="organizationId">The new tenant's organization-portion (null for the system tenant or a private one).</param>
    private void ChangeTenant(string tenantKey, string? userId, string? organizationId)
    {
        if (string.IsNullOrWhiteSpace(tenantKey))
            throw new ArgumentNullException(nameof(tenantKey));

        using var _ = EnterConnection();

        // This comparison happens after the lock is taken. If two calls race for the same tenant,
        // only one swap happens, and the second sees the new key and returns. It also makes the
        // constructor's reconcile call a no-op when the tenant did not change in between.
        if (_tenantKey == tenantKey)
            return;

        var previous = _tenantKey;

        // The identity fields and the generation counter are written while this thread holds the
        // previous tenant's lock. The counter is incremented only here, so it advances exactly
        // once per completed swap.
        _tenantKey = tenantKey;
        _userId = userId;
        _organizationId = organizationId;
        _tenantGeneration++;

        _conn = LocalDatabaseContext.AcquireSQLiteConnection(_tenantKey);

        // Release the previous tenant's connection once the new one is acquired.
        LocalDatabaseContext.ReleaseSQLiteConnection(previous);

        EnsureTableCore();
        // Indexed columns belong to each database file. The set is rebuilt from the new tenant's
        // table, then EnsureIndexes adds and backfills any declared column that this file lacks.
        _indexedColumns.Clear();
        LoadExistingIndexedColumns();
        _collection = new SqliteJsonCollection(this);
        EnsureIndexes();

        // The cache still holds the previous tenant's entities. It is emptied before
        // OnTenantChanged runs, so an override that reads through the repository loads from the
        // new database.
        ClearCache();
        OnTenantChanged(_tenantKey);

        // Once _connLock points at the new tenant's lock, any thread still waiting in
        // EnterConnection on the old object sees the mismatch and retries on this one. It is
        // published only after the rebuild, so no thread sees the swap half done.
        _connLock = LocalDatabaseContext.GetSQLiteLock(_tenantKey);
    }

    /// <summary>
    /// Occurs after a tenant switch has fully landed: new connection open, collection reopened,
    /// in-memory cache cleared. Override to rebuild state that depends on the entity data.
    /// </summary>
    protected virtual void OnTenantChanged(string newTenant) { }

    public List<T> GetAll()
    {
        using (EnterConnection())
        {
            // Live entities already in the cache are served from it.
            var fromCache = Cache
                .Where(x => !x.Deleted)
                .OrderByDescending(x => x.UpdatedTime)
                .ToList();

            // Anything still in the database but missing from the cache is decoded and folded in.
            var sql = $@"
SELECT LocalId, Json, Deleted
FROM [{_collectionName}]
WHERE Deleted=0
ORDER BY UpdatedTime DESC";

            // Every live row is decoded, cached ones included. That is how missing ids are found
            // and how blobs with a mismatched LocalId get corrected.
            var rows = _conn.Query<SqlRow>(sql);
            var fromDb = DeserializeAndHealBatch(rows);

            var cachedIds = fromCache.Select(x => x.LocalId).ToHashSet();
            var missingFromCache = fromDb.Where(x => !cachedIds.Contains(x.LocalId)).ToList();
            CacheEntities(missingFromCache);

            // The result is the cached entities in UpdatedTime order, followed by the newly loaded
            // ones in database order. Cached instances take precedence over decoded copies of the
            // same rows, so callers keep getting one object per id.
            fromCache.AddRange(missingFromCache);
            return fromCache;
        }
    }

    /// <summary>
    /// Total number of rows in this collection's table, counting everything including deleted rows.
    /// </summary>
    /// <returns>The row count of the collection's SQLite table.</returns>
    public long CountAll()
    {
        using (EnterConnection())
        {
            var total = _conn.ExecuteScalar<long>($"SELECT COUNT(1) FROM [{_collectionName}]");
            return total;
        }
    }

    public T GetById(int id)
    {
        if (id <= 0) return default!;

        using (EnterConnection())
        {
            if (_byLocalId.TryGetValue(id, out var cached)) return cached;

            var row = _conn.Query<SqlRow>(
                $@"
SELECT LocalId, Json, Deleted
FROM [{_collectionName}]
WHERE LocalId = ?",
                id).FirstOrDefault();

            // Deleted is selected into SqlRow for this check. Queries that do not select it leave
            // SqlRow.Deleted at 0.
            if (row == null || row.Deleted == 1) return default!;

            var entity = DeserializeAndHeal(row.LocalId, row.Json);
            if (entity == null) return default!;

            CacheEntity(entity);
            return entity;
        }
    }

    public bool TryGetById(int id, out T entity)
    {
        var result = GetById(id);
        // This relies on GetById returning default for a non-positive id, a missing or deleted
        // row, or an unreadable blob.
        if (result == null)
        {
            entity = default!;
            return false;
        }

        entity = result;
        return true;
    }

    /// <summary>
    /// Hook letting a repository reject writes on commit paths (<see cref="Insert(T)"/>,
    /// <see cref="Update(T,bool)"/>, <see cref="UpdateMany"/>, <see cref="Upsert"/>): return
    /// <c>false</c> to make the write return a failed <c>write-not-allowed</c> response without a
    /// database round trip. Runs after the tenant check. Defaults to allowing writes.
    /// </summary>
    /// <param name="item">The entity about to be committed.</param>
    protected virtual bool IsWriteAllowed(T item) => true;

    /// <summary>
    /// True when this repository is still on the <c>system</c> tenant even though
    /// <see cref="IAuthReadOnly"/> reports a signed-in user.
    /// </summary>
    private bool IsTenantNotInitialized()
        => !_multiTenantDisabled
           && _tenantKey == "system"
           && _auth.IsLoggedIn
           && LocalDatabaseContext.ComposeTenantKey(_auth.UserId, null) != "system";

    /// <summary>
    /// Logs and builds the refusal for a write that happened while the repository was still on the
    /// system tenant even though a user is logged in.
    /// </summary>
    private RepositoryResponse<T> TenantNotInitialized(T item)
    {
        Trace.WriteLine(
            $"[LocalDatabaseService] write to [{_collectionName}] REJECTED: logged in as " +
            $"'{_auth.UserId}' but repository is still on the 'system' tenant. " +
            "The IAuthReadOnly implementation must raise TenantChanged on login and on session restore.");

        return new RepositoryResponse<T>(false) { ResponseObject = item, Message = "tenant-not-initialized" };
    }

    /// <summary>
    /// Builds the refusal for a write that <see cref="IsWriteAllowed"/> rejected.
    /// </summary>
    private static RepositoryResponse<T> WriteNotAllowed(T item)
    {
        return new RepositoryResponse<T>(false) { ResponseObject = item, Message = "write-not-allowed" };
    }

    /// <summary>
    /// Commits a single entity as an insert, with a fresh <c>GeneratedTime</c>/<c>UpdatedTime</c>
    /// of now (UTC).
    /// </summary>
    /// <remarks>
    /// For an unsaved item (<c>LocalId == 0</c>) a new row is inserted and the SQLite-assigned
    /// <c>LocalId</c> is stamped onto the item (then the JSON is re-serialised so the stored payload
    /// carries it). For an item that already has an id, an <c>INSERT OR REPLACE</c> overwrites
    /// it. The item is added to the in-memory cache and <c>NewEntityInserted</c> is raised.
    /// </remarks>
    /// <param name="item">The entity to insert; <c>null</c> yields a failed response with no message.</param>
    /// <returns>
    /// A success response carrying the (id-stamped) item, or a failed response carrying the item plus
    /// the reason if the guards or a database error stopped it.
    /// </returns>
    public virtual RepositoryResponse<T> Insert(T item)
    {
        if (item == null)
            return new RepositoryResponse<T>(false);

        using (EnterConnection())
        {
            if (IsTenantNotInitialized())
                return TenantNotInitialized(item);

            if (!IsWriteAllowed(item))
                return WriteNotAllowed(item);

            try
            {
                // On this path both times are always set to now, overwriting any caller-set
                // values. Upsert sends new items here, so its own GeneratedTime handling only
                // matters for items that already have an id.
                item.GeneratedTime = DateTime.UtcNow;
                item.UpdatedTime = DateTime.UtcNow;

                var json = JsonSerializer.Serialize(item, JsonOptions);
                var indexed = BuildIndexedColumnValues(item);

                // For a new item, the JSON above was serialised while LocalId was still 0. The row
                // is inserted without LocalId so SQLite assigns the rowid. That id is then stamped
                // on the item, and the blob is rewritten so its LocalId matches the key. Both
                // statements run in one transaction. An exception inside it, including the rowid
                // check, rolls the insert back and lands in the catch below.
                if (item.LocalId == 0)
                {
                    var (cols, args) = BuildInsertColumnsAndArgs(includeLocalId: false, json, item, indexed);
                    
                    _conn.RunInTransaction(() =>
                    {
                        _conn.Execute(
                            $"INSERT INTO [{_collectionName}] ({cols}) VALUES ({BuildPlaceholders(args.Count)})",
                            args.ToArray());

                        var newId = _conn.ExecuteScalar<long>("SELECT last_insert_rowid()");

                        // A real row can never be rowid 0; treat it as a failed INSERT rather than
                        // committing an entity that overlaps the "unsaved" sentinel (0).
                        if (newId <= 0)
                            throw new InvalidOperationException(
                                $"last_insert_rowid() returned {newId} for [{_collectionName}]; INSERT did not produce a valid rowid.");

                        item.LocalId = (int)newId;

                        var json2 = JsonSerializer.Serialize(item, JsonOptions);

                        _conn.Execute(
                            $"UPDATE [{_collectionName}] SET Json = ? WHERE LocalId = ?",
                            json2, item.LocalId);
                    });
                }
                else
                {
                    // An item that already carries an id replaces any row with that LocalId
                    // entirely. This includes GeneratedTime, which was just stamped to now.
                    var (cols, args) = BuildInsertColumnsAndArgs(includeLocalId: true, json, item, indexed);
                    _conn.Execute(
                        $"INSERT OR REPLACE INTO [{_collectionName}] ({cols}) VALUES ({BuildPlaceholders(args.Count)})",
                        args.ToArray());
                }

                CacheEntity(item);
                RaiseEntityEvent(NewEntityInserted, item);

                return new RepositoryResponse<T>(true) { ResponseObject = item };
            }
            catch (Exception ex)
            {
                return new RepositoryResponse<T>(false) { ResponseObject = item, Message = ex.Message };
            }
        }
    }

    /// <summary>
    /// Inserts when <paramref name="expectedTenant"/> still names the live tenant; otherwise
    /// refuses (no row written, no event raised) and the response carries
    /// <c>Message = "tenant-mismatch"</c>.
    /// </summary>
    /// <param name="item">The entity to insert; <c>null</c> yields a failed response with no message.</param>
    /// <param name="expectedTenant">The tenant key the caller believes is current; must match
    /// <see cref="CurrentTenant"/> for the write to proceed.</param>
    /// <returns>The <see cref="Insert(T)"/> response, or a failed response with
    /// <c>Message = "tenant-mismatch"</c> when the expectation is stale.</returns>
    public RepositoryResponse<T> Insert(T item, string expectedTenant)
    {
        if (item == null)
            return new RepositoryResponse<T>(false);

        using (EnterConnection())
        {
            // The lock is held across the tenant check and the write, so the tenant cannot switch
            // between them. Insert re-enters the same monitor.
            if (!TenantMatches(expectedTenant))
                return new RepositoryResponse<T>(false) { ResponseObject = item, Message = "tenant-mismatch" };

            return Insert(item);
        }
    }

    /// <summary>
    /// True when <paramref name="expectedTenant"/> still names the live tenant,
    /// compared case-insensitively. Call inside the connection lock.
    /// </summary>
    private bool TenantMatches(string expectedTenant) => expectedTenant != null && IsCurrentTenant(expectedTenant);

    /// <summary>
    /// Updates when <paramref name="expectedTenant"/> still names the live tenant; otherwise
    /// refuses (no row written, no event raised) with <c>Message = "tenant-mismatch"</c>.
    /// </summary>
    public RepositoryResponse<T> Update(T item, string expectedTenant, bool ignoreUpdatedTime = false)
    {
        if (item == null)
            return new RepositoryResponse<T>(false);

        using (EnterConnection())
        {
            // As with Insert, the check and the write happen under one hold of the lock.
            if (!TenantMatches(expectedTenant))
                return new RepositoryResponse<T>(false) { ResponseObject = item, Message = "tenant-mismatch" };

            return Update(item, ignoreUpdatedTime);
        }
    }

    /// <summary>
    /// Re-serialises and overwrites the entity's row (and all its indexed columns) by id.
    /// Stamps <c>UpdatedTime</c> (unless <paramref name="ignoreUpdatedTime"/> is set) but leaves
    /// <c>GeneratedTime</c> untouched.
    /// </summary>
    /// <remarks>
    /// Raises <c>EntityUpdated</c> after caching the item and reports failure when no row with that
    /// <c>LocalId</c> exists.
    /// </remarks>
    /// <param name="item">The entity whose row is overwritten; <c>null</c> yields a failed response.</param>
    /// <param name="ignoreUpdatedTime">When <c>true</c>, preserve the caller-set <c>UpdatedTime</c>.</param>
    /// <returns>
    /// A success response carrying the item when a row was updated; a failed response when no row
    /// matched, or when the guards or a database error stopped it.
    /// </returns>
    public RepositoryResponse<T> Update(T item, bool ignoreUpdatedTime = false)
    {
        if (item == null)
            return new RepositoryResponse<T>(false);

        using (EnterConnection())
        {
            if (IsTenantNotInitialized())
                return TenantNotInitialized(item);

            if (!IsWriteAllowed(item))
                return WriteNotAllowed(item);

            try
            {
                if (!ignoreUpdatedTime)
                    item.UpdatedTime = DateTime.UtcNow;

                var json = JsonSerializer.Serialize(item, JsonOptions);
                var indexed = BuildIndexedColumnValues(item);
                
                // Only these columns and the indexed ones are rewritten. GeneratedTime keeps
                // whatever the row already holds, regardless of the item's value.
                var setCols = new List<string> { "Json = ?", "UpdatedTime = ?", "Deleted = ?" };
                var args = new List<object> { json, item.UpdatedTime.ToString("o"), item.Deleted ? 1 : 0 };

                foreach (var kv in indexed)
                {
                    setCols.Add($"[{kv.Key}] = ?");
                    // A null property value is written as empty text, not NULL. NULL is what
                    // ReconcileIndexedColumn looks for when it backfills.
                    args.Add(kv.Value ?? "");
                }

                args.Add(item.LocalId);

                var rows = _conn.Execute(
                    $"UPDATE [{_collectionName}] SET {string.Join(", ", setCols)} WHERE LocalId = ?",
                    args.ToArray());

                // A count of zero means no row has this LocalId. The item is then neither cached
                // nor announced.
                if (rows > 0)
                {
                    CacheEntity(item);
                    RaiseEntityEvent(EntityUpdated, item);
                    return new RepositoryResponse<T>(true) { ResponseObject = item };
                }

                // 0 (nothing to update) or negative/error → failure
                return new RepositoryResponse<T>(false) { ResponseObject = item };
            }
            catch (Exception ex)
            {
                return new RepositoryResponse<T>(false) { ResponseObject = item, Message = ex.Message };
            }
        }
    }

    /// <summary>
    /// Updates many entities in a single transaction: each row's <c>Json</c>, <c>UpdatedTime</c>,
    /// <c>Deleted</c> and indexed columns are written with one <c>UPDATE</c> per item.
    /// </summary>
    /// <remarks>
    /// A failure rolls back the whole transaction and reports failure. After a successful commit
    /// each item is cached and <c>EntityUpdated</c> is raised for it.
    /// </remarks>
    /// <param name="items">The entities to update; <c>null</c> yields a failed response. An empty enumerable yields success immediately.</param>
    /// <returns>
    /// A success response carrying <paramref name="items"/> when the transaction committed; a failed
    /// response otherwise.
    /// </returns>
    public RepositoryResponse<IEnumerable<T>> UpdateMany(IEnumerable<T> items)
    {
        if (items == null)
            return new RepositoryResponse<IEnumerable<T>>(false);

        var list = items.ToList();

        // An empty batch succeeds without taking the lock or checking the tenant.
        if (list.Count == 0)
            return new RepositoryResponse<IEnumerable<T>>(true) { ResponseObject = items };

        using (EnterConnection())
        {
            if (IsTenantNotInitialized())
            {
                // The refusal for the first item is built only to get the log line. The response
                // returned carries the whole batch.
                TenantNotInitialized(list[0]);
                return new RepositoryResponse<IEnumerable<T>>(false) { ResponseObject = items, Message = "tenant-not-initialized" };
            }

            // Every item is checked before the transaction starts, so one rejected item means
            // nothing in the batch is written.
            foreach (var item in list)
            {
                if (!IsWriteAllowed(item))
                    return new RepositoryResponse<IEnumerable<T>>(false) { ResponseObject = items, Message = "write-not-allowed" };
            }

            try
            {
                // All the UPDATEs run in one transaction, so an exception from any of them rolls
                // back the earlier ones in the batch.
                _conn.RunInTransaction(() =>
                {
                    foreach (var item in list)
                    {
                        item.UpdatedTime = DateTime.UtcNow;

                        var json = JsonSerializer.Serialize(item, JsonOptions);
                        var indexed = BuildIndexedColumnValues(item);

                        var setCols = new List<string> { "Json = ?", "UpdatedTime = ?", "Deleted = ?" };
                        var args = new List<object> { json, item.UpdatedTime.ToString("o"), item.Deleted ? 1 : 0 };

                        foreach (var kv in indexed)
                        {
                            setCols.Add($"[{kv.Key}] = ?");
                            args.Add(kv.Value ?? "");
                        }

                        args.Add(item.LocalId);

                        _conn.Execute(
                            $"UPDATE [{_collectionName}] SET {string.Join(", ", setCols)} WHERE LocalId = ?",
                            args.ToArray());
                    }
                });

                // The cache and events are touched only after the commit, so a rolled-back batch
                // leaves both as they were.
                foreach (var item in list)
                {
                    CacheEntity(item);
                    RaiseEntityEvent(EntityUpdated, item);
                }

                return new RepositoryResponse<IEnumerable<T>>(true) { ResponseObject = items };
            }
            catch (Exception ex)
            {
                return new RepositoryResponse<IEnumerable<T>>(false) { ResponseObject = items, Message = ex.Message };
            }
        }
    }

    public RepositoryResponse<T> Delete(T item)
    {
        if (item == null)
            return new RepositoryResponse<T>(false);

        using (EnterConnection())
        {
            try
            {
                // The row is removed outright. The cache entry is dropped and
                // EntityLocalIdPermanantlyDeleted is raised even when no row matched; only the
                // response reflects rows > 0.
                var rows = _conn.Execute(
                    $"DELETE FROM [{_collectionName}] WHERE LocalId = ?",
                    item.LocalId);

                // Keep the cache coherent with what's actually on disk.
                _cache.RemoveAll(x => x.LocalId == item.LocalId);
                _byLocalId.Remove(item.LocalId);

                RaiseEntityEvent(EntityLocalIdPermanantlyDeleted, item);
                return new RepositoryResponse<T>(rows > 0);
            }
            catch (Exception ex)
            {
                return new RepositoryResponse<T>(false) { Message = ex.Message };
            }
        }
    }

    public RepositoryResponse<T> DeleteRequest(T item)
    {
        if (item == null)
            return new RepositoryResponse<T>(false);

        using (EnterConnection())
        {
            try
            {
                // This is a soft delete. Update keeps the row with Deleted = 1, so it drops out of
                // every Deleted=0 query and appears in GetDeletedEntities. Update also re-stamps
                // UpdatedTime to now.
                item.Deleted = true;
                item.UpdatedTime = DateTime.UtcNow;
                return Update(item);
            }
            catch (Exception ex)
            {
                return new RepositoryResponse<T>(false) { Message = ex.Message };
            }
        }
    }

    public List<T> GetDeletedEntities()
    {
        using (EnterConnection())
        {
            var sql = $@"
SELECT LocalId, Json
FROM [{_collectionName}]
WHERE Deleted=1
ORDER BY UpdatedTime DESC";

            var rows = _conn.Query<SqlRow>(sql);
            return DeserializeAndHealBatch(rows);
        }
    }

    public T GetOldest()
    {
        using (EnterConnection())
        {
            var row = _conn.Query<SqlRow>(
                    $@"
SELECT LocalId, Json
FROM [{_collectionName}]
WHERE Deleted=0
ORDER BY GeneratedTime ASC
LIMIT 1")
                .FirstOrDefault();

            if (row == null)
                return default!;

            var entity = DeserializeAndHeal(row.LocalId, row.Json);
            if (entity == null)
                return default!;

            // When the cache already holds this entity, the cached instance is returned and the
            // decoded copy discarded. The same applies in GetNewest and GetMostRecentlyChanged.
            var cached = _cache.Find(x => x.LocalId == entity.LocalId && x.Deleted == false);
            if (cached != null) return cached;

            CacheEntity(entity);
            return entity;
        }
    }

    public T GetNewest()
    {
        using (EnterConnection())
        {
            var row = _conn.Query<SqlRow>(
                    $@"
SELECT LocalId, Json
FROM [{_collectionName}]
WHERE Deleted=0
ORDER BY GeneratedTime DESC
LIMIT 1")
                .FirstOrDefault();

            if (row == null)
                return default!;

            var entity = DeserializeAndHeal(row.LocalId, row.Json);
            if (entity == null)
                return default!;

            var cached = _cache.Find(x => x.LocalId == entity.LocalId && x.Deleted == false);
            if (cached != null) return cached;

            CacheEntity(entity);
            return entity;
        }
    }

    public T GetMostRecentlyChanged()
    {
        using (EnterConnection())
        {
            var row = _conn.Query<SqlRow>(
                    $@"
SELECT LocalId, Json
FROM [{_collectionName}]
WHERE Deleted=0
ORDER BY UpdatedTime DESC
LIMIT 1")
                .FirstOrDefault();

            if (row == null)
                return default!;

            var entity = DeserializeAndHeal(row.LocalId, row.Json);
            if (entity == null)
                return default!;

            var cached = _cache.Find(x => x.LocalId == entity.LocalId && x.Deleted == false);
            if (cached != null) return cached;

            CacheEntity(entity);
            return entity;
        }
    }

    public void ClearRepository()
    {
        using (EnterConnection())
        {
            // Every row is removed, soft-deleted ones included, and no events are raised.
            ClearCache();
            _conn.Execute($"DELETE FROM [{_collectionName}]");
        }
    }

    /// <summary>
    /// Raises an entity event by posting each subscriber dispatch through
    /// <c>DeferredRepositoryEvents</c>, in subscription order.
    /// </summary>
    private void RaiseEntityEvent(EventHandler<T>? handler, T item)
    {
        if (handler is null)
            return;

        // Splitting the multicast delegate posts each subscriber on its own, in invocation-list
        // order, rather than as one combined call.
        foreach (var sub in handler.GetInvocationList().Cast<EventHandler<T>>())
            DeferredRepositoryEvents.Post(sub, () => sub(this, item));
    }

    /// <summary>
    /// Inserts the entity if it's new (<c>LocalId == 0</c>), otherwise overwrites its existing row.
    /// </summary>
    /// <remarks>
    /// Useful when the caller doesn't already know whether the entity has been persisted.
    /// <c>GeneratedTime</c> is set to now only when it is more than 30 years old; otherwise any
    /// caller-set <c>GeneratedTime</c> is preserved (a new item goes through <see cref="Insert(T)"/>).
    /// </remarks>
    /// <param name="item">The entity to write; <c>null</c> yields a failed response with no message.</param>
    /// <returns>
    /// A success response carrying the item (with its assigned <c>LocalId</c> for a new insert) or
    /// echoing it for an update; a failed response with the error message if the operation failed.
    /// </returns>
    public RepositoryResponse<T> Upsert(T item)
    {
        if (item == null)
            return new RepositoryResponse<T>(false);

        using (EnterConnection())
        {
            if (IsTenantNotInitialized())
                return TenantNotInitialized(item);

            if (!IsWriteAllowed(item))
                return WriteNotAllowed(item);

            try
            {
                // Anything older than 30 years counts as unset. DateTime's default, MinValue, is
                // far older than that, so a GeneratedTime that was never assigned becomes now,
                // while a real earlier creation time is kept.
                if (item.GeneratedTime < DateTime.UtcNow.AddYears(-30))
                    item.GeneratedTime = DateTime.UtcNow;

                item.UpdatedTime = DateTime.UtcNow;

                // New item: LocalId == 0
                if (item.LocalId == 0)
                    return Insert(item);

                // Existing item: INSERT OR REPLACE on LocalId
                var json = JsonSerializer.Serialize(item, JsonOptions);
                var indexed = BuildIndexedColumnValues(item);
                var (cols, args) = BuildInsertColumnsAndArgs(true, json, item, indexed);

                _conn.Execute(
                    $"INSERT OR REPLACE INTO [{_collectionName}] ({cols}) VALUES ({BuildPlaceholders(args.Count)})",
                    args.ToArray());

                CacheEntity(item);
                // This path raises NewEntityInserted, not EntityUpdated, even when it replaced an
                // existing row.
                RaiseEntityEvent(NewEntityInserted, item);

                return new RepositoryResponse<T>(true) { ResponseObject = item };
            }
            catch (Exception ex)
            {
                return new RepositoryResponse<T>(false) { ResponseObject = item, Message = ex.Message };
            }
        }
    }

    public List<T> FindAll(Expression<Func<T, bool>> predicate)
    {
        using (EnterConnection())
        {
            var results = _collection.FindAll(predicate);
            CacheEntities(results);
            return results;
        }
    }

    /// <summary>
    /// Returns the live entities with the given <c>LocalId</c>s, in the order of
    /// <paramref name="ids"/> (duplicates removed). Cached entities are served from the cache;
    /// the rest are read from the database and cached.
    /// </summary>
    public List<T> GetListByIds(List<int> ids)
    {
        if (ids == null || ids.Count == 0)
            return new List<T>();

        using (EnterConnection())
        {
            // Duplicates are removed first because the ToDictionary below would throw on a
            // repeated id.
            ids = ids.Distinct().ToList();

            var cachedOut = Cache.Where(x => !x.Deleted && ids.Contains(x.LocalId)).ToList();
            var cachedIds = cachedOut.Select(x => x.LocalId).ToHashSet();

            var missingIds = ids.Where(i => !cachedIds.Contains(i)).ToList();

            var dbOut = new List<T>();
            if (missingIds.Count > 0)
            {
                var ph = string.Join(",", missingIds.Select(_ => "?"));
                var sqlDb =
                    $"SELECT LocalId, Json FROM [{_collectionName}] WHERE Deleted=0 AND LocalId IN ({ph})";

                var dbRows = _conn.Query<SqlRow>(sqlDb, missingIds.Cast<object>().ToArray());
                dbOut = DeserializeAndHealBatch(dbRows);

                CacheEntities(dbOut);
            }

            var merged = cachedOut.Concat(dbOut).ToList();
            var indexLookup = ids.Select((id, index) => new { id, index })
                                    .ToDictionary(x => x.id, x => x.index);

            // This restores the caller's id order, since cached and database results arrive in
            // separate groups. Ids with no live row are simply absent.
            return merged.OrderBy(x => indexLookup.TryGetValue(x.LocalId, out var index) ? index : int.MaxValue)
                         .ToList();
        }
    }

    public List<T> GetByLocalIds(List<int> targetLocalIds)
    {
        return GetListByIds(targetLocalIds);
    }

    public List<T> GetExceptByLocalIds(List<int> list)
    {
        using (EnterConnection())
        {
            // A null or empty list excludes nothing, so every live entity is returned.
            var cachedOut = Cache.Where(x => !x.Deleted && !(list?.Contains(x.LocalId) ?? false)).ToList();

            IList<SqlRow> rows;
        
            if (list != null && list.Count > 0)
            {
                var ph = string.Join(",", list.Select(_ => "?"));
                rows = _conn.Query<SqlRow>(
                    $@"SELECT LocalId, Json FROM [{_collectionName}] WHERE Deleted=0 AND LocalId NOT IN ({ph})",
                    list.Cast<object>().ToArray());
            }
            else
            {
                rows = _conn.Query<SqlRow>(
                    $@"SELECT LocalId, Json FROM [{_collectionName}] WHERE Deleted=0");
            }
        
            var all = DeserializeAndHealBatch(rows);
        
            var cachedIds = cachedOut.Select(x => x.LocalId).ToHashSet();
            var dbOut = all.Where(x => !cachedIds.Contains(x.LocalId)).ToList();

            cachedOut.AddRange(dbOut);

            CacheEntities(dbOut);

            return cachedOut;
        }
    }

    /// <summary>
    /// Single-entity cache write: removes any prior copy with the same <c>LocalId</c>, then
    /// re-adds, keeping <see cref="Cache"/> and <see cref="_byLocalId"/> in sync.
    /// </summary>
    protected void CacheEntity(T item)
    {
        if (item == null) return;
        // Removing any prior copy first keeps at most one instance per LocalId in the list, in
        // step with the dictionary.
        _cache.RemoveAll(x => x.LocalId == item.LocalId);
        _cache.Add(item);
        _byLocalId[item.LocalId] = item;
    }

    /// <summary>Bulk version of <see cref="CacheEntity"/>; de-duplicates by <c>LocalId</c> once.</summary>
    protected void CacheEntities(List<T> items)
    {
        if (items == null || items.Count == 0) return;
        var ids = items.Select(x => x.LocalId).ToHashSet();
        _cache.RemoveAll(x => ids.Contains(x.LocalId));
        _cache.AddRange(items);
        foreach (var it in items) _byLocalId[it.LocalId] = it;
    }

    private void ClearCache()
    {
        _cache.Clear();
        _byLocalId.Clear();
    }

    /// <summary>
    /// Deserialises the JSON payload into <typeparamref name="T"/>, swallowing any
    /// error and returning the default value instead.
    /// </summary>
    private static T? DeserializeSafe(string? json)
    {
        // Null or malformed JSON, or a blob that does not fit T, yields default, and callers skip
        // that row.
        try { return JsonSerializer.Deserialize<T>(json!, JsonOptions); }
        catch { return default; }
    }

    /// <summary>
    /// Deserialises a single row's JSON and, if the blob's <c>LocalId</c> differs from the
    /// row's primary key, fixes the entity and rewrites the blob to match.
    /// </summary>
    private T DeserializeAndHeal(int rowLocalId, string? json)
    {
        var entity = DeserializeSafe(json);
        if (entity == null) return default!;

        // The row's primary key is authoritative, and the blob is corrected on read so later reads
        // decode the right id. Rows with an id of 0 or less are left as they are.
        if (rowLocalId > 0 && entity.LocalId != rowLocalId)
        {
            entity.LocalId = rowLocalId;
            var fixedJson = JsonSerializer.Serialize(entity, JsonOptions);
            _conn.Execute(
                $"UPDATE [{_collectionName}] SET Json = ? WHERE LocalId = ?",
                fixedJson, rowLocalId);
        }

        return entity;
    }

    /// <summary>
    /// <see cref="DeserializeAndHeal"/> over many rows: rows that fail to deserialise are skipped,
    /// and mismatched blobs are collected and written back inside a single transaction.
    /// </summary>
    private List<T> DeserializeAndHealBatch(IEnumerable<SqlRow> rows)
    {
        var result = new List<T>();
        var mismatches = new List<(int rowLocalId, string healedJson)>();

        foreach (var row in rows)
        {
            var entity = DeserializeSafe(row.Json);
            if (entity == null) continue;

            if (row.LocalId > 0 && entity.LocalId != row.LocalId)
            {
                entity.LocalId = row.LocalId;
                mismatches.Add((row.LocalId, JsonSerializer.Serialize(entity, JsonOptions)));
            }

            result.Add(entity);
        }

        // The corrective writes are collected during decoding and then applied together in one
        // transaction.
        if (mismatches.Count > 0)
        {
            using var _ = EnterConnection();
            _conn.RunInTransaction(() =>
            {
                foreach (var (rowLocalId, healedJson) in mismatches)
                    _conn.Execute(
                        $"UPDATE [{_collectionName}] SET Json = ? WHERE LocalId = ?",
                        healedJson, rowLocalId);
            });
        }

        return result;
    }

    /// <summary>
    /// Idempotently adds an indexed column: <c>ALTER TABLE ADD COLUMN</c> (skipped if already
    /// present), then builds the index and backfills rows that lack a value. No-op for
    /// null/blank names.
    /// </summary>
    private void EnsureIndexColumn(string propertyName)
    {
        if (string.IsNullOrWhiteSpace(propertyName)) return;

        using (EnterConnection())
        {
            // The set is case-insensitive, like SQLite column names. ALTER TABLE leaves the new
            // column NULL in every existing row, which is exactly what the backfill below fills
            // in.
            if (!_indexedColumns.Contains(propertyName))
            {
                _conn.Execute($"ALTER TABLE [{_collectionName}] ADD COLUMN [{propertyName}] TEXT");
                _indexedColumns.Add(propertyName);
            }
            
            // This runs even for a column that already exists, so rows still NULL in it are filled
            // each time EnsureIndexes runs.
            ReconcileIndexedColumn(propertyName);
        }
    }

    /// <summary>
    /// Creates the index for an indexed column and fills the column for every row where it is
    /// NULL, using the property value read from that row's JSON. A no-op once no row has a NULL
    /// for the column.
    /// </summary>
    private void ReconcileIndexedColumn(string propertyName)
    {
        _conn.Execute($"CREATE INDEX IF NOT EXISTS idx_{_collectionName}_{propertyName} ON [{_collectionName}]([{propertyName}])");

        // This is the early exit once every row has a value. Rows whose property value is null are
        // filled with empty text, as writes store them.
        if (_conn.ExecuteScalar<long>($"SELECT COUNT(1) FROM [{_collectionName}] WHERE [{propertyName}] IS NULL") == 0)
            return;

        // A column with no matching property on T stays indexed but is never backfilled.
        var prop = typeof(T).GetProperty(propertyName,
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (prop == null) return;

        // Collected first and written afterwards in one transaction.
        var nulls = _conn.Query<SqlRow>($"SELECT LocalId, Json FROM [{_collectionName}] WHERE [{propertyName}] IS NULL");
        var updates = new List<(int localId, string value)>(nulls.Count);

        foreach (var row in nulls)
        {
            // Skip rows whose JSON can't be read.
            var item = DeserializeSafe(row.Json);
            if (item == null)
                continue;

            // The value is rendered with ToString, exactly as BuildIndexedColumnValues does on
            // write, so backfilled and written rows compare alike.
            var value = prop.GetValue(item)?.ToString() ?? "";
            updates.Add((row.LocalId, value));
        }

        if (updates.Count == 0)
            return;

        _conn.RunInTransaction(() =>
        {
            foreach (var (localId, value) in updates)
                _conn.Execute($"UPDATE [{_collectionName}] SET [{propertyName}] = ? WHERE LocalId = ?",
                    value, localId);
        });
    }

    /// <summary>
    /// Reads the current value of each registered indexed column off <paramref name="item"/> as a
    /// string (null when the value is null), for the caller to write alongside the <c>Json</c> blob.
    /// </summary>
    private Dictionary<string, string> BuildIndexedColumnValues(T item)
    {
        var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        foreach (var colName in _indexedColumns)
        {
            var prop = typeof(T).GetProperty(colName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            // A column with no property on T is left out and is not written.
            if (prop == null)
            {
                continue;
            }

            var v = prop.GetValue(item);
            // Query translation has to reproduce this ToString rendering: an enum member is stored
            // by its name, a bool as "True" or "False". Null goes in as null here and becomes ""
            // when bound.
            dict[colName] = v?.ToString()!;
        }

        return dict;
    }

    /// <summary>
    /// Assembles the column list and parallel argument list for an <c>INSERT</c>/<c>INSERT OR REPLACE</c>:
    /// optionally <c>LocalId</c> first, then the fixed <c>Json</c>/<c>GeneratedTime</c>/<c>UpdatedTime</c>/<c>Deleted</c>
    /// columns, then one (bracket-quoted) column per registered indexed property. The returned
    /// column and argument lists are index-aligned.
    /// </summary>
    private (string colsSql, List<object> args) BuildInsertColumnsAndArgs(
        bool includeLocalId,
        string json,
        T item,
        Dictionary<string, string> indexed)
    {
        var cols = new List<string>();
        var args = new List<object>();

        if (includeLocalId)
        {
            cols.Add("LocalId");
            args.Add(item.LocalId);
        }

        cols.Add("Json");
        args.Add(json);

        cols.Add("GeneratedTime");
        // Times are stored as round-trip "o" text, and the ORDER BY GeneratedTime and UpdatedTime
        // queries compare that text.
        args.Add(item.GeneratedTime.ToString("o"));

        cols.Add("UpdatedTime");
        args.Add(item.UpdatedTime.ToString("o"));

        cols.Add("Deleted");
        args.Add(item.Deleted ? 1 : 0);

        foreach (var kv in indexed)
        {
            cols.Add($"[{kv.Key}]");
            args.Add(kv.Value ?? "");
        }

        return (string.Join(", ", cols), args);
    }

    /// <summary>A comma-separated run of <c>?</c> placeholders sized to the parameter list.</summary>
    private static string BuildPlaceholders(int count) =>
        string.Join(", ", Enumerable.Repeat("?", count));

    /// <summary>
    /// Scope for a held repository connection lock.
    /// </summary>
    /// <remarks>
    /// Wraps the shared lock object returned by <see cref="LocalDatabaseContext.GetSQLiteLock"/>;
    /// disposing it exits the monitor and then the deferred-events scope.
    /// </remarks>
    private readonly struct ConnectionScope : IDisposable
    {
        private readonly object _lockObj;

        public ConnectionScope(object lockObj) => _lockObj = lockObj;

        public void Dispose()
        {
            // The monitor is released before the deferred-events scope is closed. Whatever that
            // scope does on exit therefore runs with this repository's lock no longer held.
            Monitor.Exit(_lockObj);
            DeferredRepositoryEvents.Exit();
        }
    }

    /// <summary>
    /// Enters the deferred-events scope and then the monitor lock for the current connection.
    /// If a tenant switch replaced the lock object while waiting, the stale lock is released and
    /// the current one is taken instead.
    /// </summary>
    private ConnectionScope EnterConnection()
    {
        // Open the deferred-events scope before taking the repository lock; the scope is closed
        // again if taking the lock fails.
        DeferredRepositoryEvents.Enter();
        try
        {
            // A tenant swap can replace the lock object while this thread is waiting in
            // Monitor.Enter. Re-reading _connLock after the lock is taken catches that case. A
            // thread that wakes up holding the old tenant's lock releases it and loops to take the
            // current one, so a returned scope always holds the lock that belongs to the
            // connection now in _conn. Monitor is re-entrant, so nested calls from the same thread
            // pass straight through, as when Upsert calls Insert or DeleteRequest calls Update.
            while (true)
            {
                var current = Volatile.Read(ref _connLock);
                Monitor.Enter(current);
                if (current == Volatile.Read(ref _connLock))
                    return new ConnectionScope(current);
                Monitor.Exit(current);
            }
        }
        catch
        {
            DeferredRepositoryEvents.Exit();
            throw;
        }
    }

    /// <summary>
    /// The methods here use repo._conn directly and take no lock themselves.
    /// BaseRepositorySQLite.FindAll calls in while holding EnterConnection.
    /// </summary>
    protected class SqliteJsonCollection(BaseRepositorySQLite<T> repo)
    {
        public void EnsureIndex<TField>(
            Expression<Func<T, TField>> field)
        {
            var propertyName = GetSimplePropertyName(field);
            repo.EnsureIndexColumn(propertyName);
        }

        public T FindOne(Expression<Func<T, bool>> predicate)
        {
            if (TryBuildWhere(predicate.Body, out var whereSql, out var args, out var fullyPushed))
            {
                // LIMIT 1 is added only when SQL alone decides the match. Otherwise the first SQL
                // row could fail the rest of the predicate, so every candidate is fetched and
                // filtered in memory.
                var limit = fullyPushed ? " LIMIT 1" : "";
                
                var sql = $@"SELECT LocalId, Json FROM [{repo._collectionName}] WHERE Deleted=0 AND {whereSql}{limit}";
                
                var rows = repo._conn.Query<SqlRow>(sql, args.ToArray());
                var typed = repo.DeserializeAndHealBatch(rows);
                return fullyPushed
                    ? typed.FirstOrDefault()!
                    : typed.FirstOrDefault(predicate.Compile())!;
            }

            var compiled = predicate.Compile();
            var allRows = repo._conn
                .Query<SqlRow>($"SELECT LocalId, Json FROM [{repo._collectionName}] WHERE Deleted=0");
            return repo.DeserializeAndHealBatch(allRows)
                .FirstOrDefault(compiled)!;
        }

        public IEnumerable<T> Find(Expression<Func<T, bool>> predicate)
        {
            if (TryBuildWhere(predicate.Body, out var whereSql, out var args, out var fullyPushed))
            {
                var sql = $"SELECT LocalId, Json FROM [{repo._collectionName}] WHERE Deleted=0 AND {whereSql}";
                var rows = repo._conn.Query<SqlRow>(sql, args.ToArray());
                var typed = repo.DeserializeAndHealBatch(rows);
                // Whenever some clause stayed in memory, the SQL result is a superset of the
                // answer, so the compiled predicate is applied again.
                return fullyPushed ? typed : typed.Where(predicate.Compile()).ToList();
            }

            var compiled = predicate.Compile();
            var allRows = repo._conn
                .Query<SqlRow>($"SELECT LocalId, Json FROM [{repo._collectionName}] WHERE Deleted=0");
            return repo.DeserializeAndHealBatch(allRows)
                .Where(compiled)
                .ToList();
        }

        public List<T> FindAll(Expression<Func<T, bool>> predicate)
            => Find(predicate).ToList();

        public long LongCount(Expression<Func<T, bool>> predicate)
        {
            if (TryBuildWhere(predicate.Body, out var whereSql, out var args, out var fullyPushed))
            {
                // COUNT runs in SQL only when every clause was pushed. Otherwise the rows are
                // decoded and counted in memory.
                if (fullyPushed)
                {
                    var sqlCount = $"SELECT COUNT(1) FROM [{repo._collectionName}] WHERE Deleted=0 AND {whereSql}";
                    return repo._conn.ExecuteScalar<long>(sqlCount, args.ToArray());
                }

                var sqlRows = $"SELECT LocalId, Json FROM [{repo._collectionName}] WHERE Deleted=0 AND {whereSql}";
                var rows = repo._conn.Query<SqlRow>(sqlRows, args.ToArray());
                var typed = repo.DeserializeAndHealBatch(rows);
                return typed.LongCount(predicate.Compile());
            }
            else
            {
                var compiled = predicate.Compile();
                var allRows = repo._conn
                    .Query<SqlRow>($"SELECT LocalId, Json FROM [{repo._collectionName}] WHERE Deleted=0");
                return repo.DeserializeAndHealBatch(allRows)
                    .LongCount(compiled);
            }
        }

        public T Insert(T item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            var r = repo.Insert(item);
            // A failed repository response, including a tenant or write-allowed refusal, becomes
            // an exception here.
            if (!r.Success || r.ResponseObject == null)
                throw new InvalidOperationException("Insert failed.");
            return r.ResponseObject;
        }

        public bool Update(T item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            var r = repo.Update(item);
            return r.Success;
        }

        public int DeleteAll()
        {
            // The count includes soft-deleted rows and is taken before the delete, so it equals
            // the number of rows removed.
            var before = repo._conn.ExecuteScalar<int>($"SELECT COUNT(1) FROM [{repo._collectionName}]");
            repo._conn.Execute($"DELETE FROM [{repo._collectionName}]");
            repo.ClearCache();
            return before;
        }

        private static string GetSimplePropertyName<TField>(Expression<Func<T, TField>> expr)
        {
            Expression body = expr.Body;

            // A value-type property selected as object arrives wrapped in Convert, which is
            // unwrapped here. For nested access such as x => x.A.B, the result is B, the last
            // member.
            if (body is UnaryExpression ue && ue.Operand != null)
                body = ue.Operand;

            if (body is MemberExpression me)
                return me.Member.Name;

            throw new NotSupportedException("EnsureIndex supports only simple property access, e.g. x => x.CloudId");
        }

        // -----------------------------
        // SQL translation (safe subset)
        // -----------------------------
        private bool TryBuildWhere(Expression body, out string whereSql, out List<object> args, out bool fullyPushed)
        {
            whereSql = "";
            args = new List<object>();
            fullyPushed = true;

            // Flatten AND chain into conjuncts
            var conjuncts = new List<Expression>();
            // Only && chains are split. An || or any other shape stays a single conjunct, which
            // cannot be translated and is left to the in-memory predicate.
            FlattenAnd(body, conjuncts);

            var sqlParts = new List<string>();
            var anyTranslated = false;

            foreach (var c in conjuncts)
            {
                // Deleted == false and !Deleted are already covered by the fixed Deleted=0 prefix
                // every query uses. Such a clause is skipped without making the result inexact.
                if (IsNotDeletedClause(c)) continue;

                if (TryTranslateClause(c, out var clauseSql, out var clauseArgs, out var exact))
                {
                    sqlParts.Add(clauseSql);
                    args.AddRange(clauseArgs);
                    anyTranslated = true;
                    if (!exact) fullyPushed = false;
                }
                else
                {
                    // An untranslated conjunct is left out of the SQL, so the clauses that did
                    // translate still narrow the rows. Example: x => x.CloudId == id &&
                    // x.Name.StartsWith("a"), with only CloudId indexed, gives "[CloudId] = ?"
                    // with one argument and fullyPushed false.
                    fullyPushed = false;
                }
            }

            // When nothing translated, the method returns false so callers fall back to a plain
            // scan instead of appending an empty condition.
            if (!anyTranslated)
            {
                args.Clear();
                return false;
            }

            whereSql = string.Join(" AND ", sqlParts);
            return true;
        }

        private static void FlattenAnd(Expression expr, List<Expression> conjuncts)
        {
            if (expr is BinaryExpression be && be.NodeType == ExpressionType.AndAlso)
            {
                FlattenAnd(be.Left, conjuncts);
                FlattenAnd(be.Right, conjuncts);
                return;
            }

            conjuncts.Add(expr);
        }

        private bool TryTranslateClause(Expression expr, out string clauseSql, out List<object> args, out bool exact)
        {
            clauseSql = "";
            args = [];
            exact = true;

            // Equal / NotEqual
            if (expr is BinaryExpression { NodeType: ExpressionType.Equal or ExpressionType.NotEqual } b)
            {
                if (!TryGetColumnAndValue(b.Left, b.Right, out var prop, out var value))
                    return false;

                // Only registered indexed columns are pushed to SQL. Comparisons on any other
                // property stay in memory.
                if (!repo._indexedColumns.Contains(prop))
                    return false;

                if (b.NodeType == ExpressionType.Equal)
                {
                    clauseSql = $"[{prop}] = ?";
                    // A null value is bound as "", which is how writes store a null property. The
                    // clause is inexact for a null or empty value, because a stored "" stands for
                    // either.
                    args.Add(value ?? "");

                    exact = !string.IsNullOrEmpty(value);
                    return true;
                }
                else
                {
                    if (value == null)
                    {
                        // x.Prop != null becomes IS NOT NULL. Rows that stored "" for a null
                        // property still pass here and are removed by the in-memory predicate.
                        clauseSql = $"[{prop}] IS NOT NULL";
                    }
                    else
                    {
                        // In SQL, != is never true for a NULL column, so NULL rows are added
                        // explicitly. Not-equal clauses are always inexact, and the in-memory
                        // predicate has the final say.
                        clauseSql = $"([{prop}] != ? OR [{prop}] IS NULL)";
                        args.Add(value);
                    }

                    exact = false;
                    return true;
                }
            }

            // !x.Member (bool false pattern)
            if (expr is UnaryExpression { NodeType: ExpressionType.Not } u)
            {
                if (Unwrap(u.Operand) is MemberExpression me && me.Expression is ParameterExpression)
                {
                    var prop = me.Member.Name;
                    if (!repo._indexedColumns.Contains(prop))
                        return false;

                    clauseSql = $"[{prop}] = ?";
                    // !x.Flag is matched against "False", the text ToString produces for a bool.
                    // It stays inexact so the compiled predicate re-checks each row.
                    args.Add("False");

                    exact = false;
                    return true;
                }
            }

            return false;
        }

        private static bool IsNotDeletedClause(Expression expr)
        {
            // x.Deleted == false
            if (expr is UnaryExpression { NodeType: ExpressionType.Not } u)
            {
                if (Unwrap(u.Operand) is MemberExpression me &&
                    me.Expression is ParameterExpression &&
                    me.Member.Name.Equals("Deleted", StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            if (expr is BinaryExpression { NodeType: ExpressionType.Equal } b)
            {
                if (TryGetColumnAndValue(b.Left, b.Right, out var prop, out var value))
                {
                    return prop.Equals("Deleted", StringComparison.OrdinalIgnoreCase) &&
                           string.Equals(value, "False", StringComparison.OrdinalIgnoreCase);
                }
            }

            return false;
        }

        private static bool TryGetColumnAndValue(Expression left, Expression right, out string prop, out string? value)
        {
            prop = "";
            value = null;

            left = Unwrap(left);
            right = Unwrap(right);

            // Only a member read directly off the lambda parameter, such as x.Prop, counts as a
            // column. The other side is evaluated as a closed expression, and the member may be on
            // either side.
            if (left is MemberExpression me && me.Expression is ParameterExpression)
            {
                prop = me.Member.Name;
                try { value = EvalToColumnString(right, me); } catch { return false; }
                return true;
            }

            // symmetric: constant == x.Member
            if (right is MemberExpression me2 && me2.Expression is ParameterExpression)
            {
                prop = me2.Member.Name;
                try { value = EvalToColumnString(left, me2); } catch { return false; }
                return true;
            }

            return false;
        }

        /// <summary>
        /// The compiler wraps enum and nullable comparisons in Convert. Stripping one layer exposes
        /// the member or the constant.
        /// </summary>
        private static Expression Unwrap(Expression e)
        {
            // Unwrap implicit converts (e.g., int -> object)
            if (e is UnaryExpression u &&
                (u.NodeType == ExpressionType.Convert || u.NodeType == ExpressionType.ConvertChecked))
                return u.Operand;

            return e;
        }

        /// <summary>
        /// Evaluates a pushdown value expression and renders it as the string the indexed column
        /// holds. When the member is an enum (or nullable enum) and the value is not already of that
        /// enum type, it is converted to the enum so it renders by name. Returns null when
        /// the value is null, and throws when evaluation fails.
        /// </summary>
        private static string? EvalToColumnString(Expression valueExpr, MemberExpression memberExpr)
        {
            // Evaluation fails when the expression refers to the lambda parameter itself. The
            // failure goes to the caller, which then leaves the clause untranslated.
            var lambda = Expression.Lambda(valueExpr);
            object value = lambda.Compile().DynamicInvoke()!;

            if (value == null)
                return null;

            var memberType = (memberExpr.Member as PropertyInfo)?.PropertyType;
            if (memberType != null)
            {
                var enumType = Nullable.GetUnderlyingType(memberType) ?? memberType;
                // A comparison against an enum property compiles to Convert(x.Prop) == constant,
                // with the constant in the underlying integer type, so the value arrives here as
                // an int. Example: with Active = 1, x => x.Status == Status.Active yields 1 here,
                // and Enum.ToObject turns it into "Active", the name that ToString put in the
                // column.
                if (enumType.IsEnum && value.GetType() != enumType)
                {
                    try
                    {
                        return Enum.ToObject(enumType, value).ToString();
                    }
                    catch
                    {
                        // Not convertible to the enum: fall back to the plain string below.
                    }
                }
            }

            return value.ToString();
        }
    }

    // -------------------- Helpers --------------------

    private class SqlRow
    {
        public int LocalId { get; set; }
        public int Deleted { get; set; }
        public string Json { get; set; } = "";
    }
    
    private class TableInfoRow
    {
        public int cid { get; set; }
    
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        [SuppressMessage("ReSharper", "IdentifierTypo")]
        public string name { get; set; } = "";
        public string type { get; set; } = "";
        public int notnull { get; set; }
        public string dflt_value { get; set; } = "";
        public int pk { get; set; }
    }
}
