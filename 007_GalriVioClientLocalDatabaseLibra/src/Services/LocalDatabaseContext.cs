using SQLite;

namespace GalriVio.Client.LocalDatabaseLibrary.Services
{
    /// <summary>
    /// Process-wide, multi-tenant SQLite connection manager.
    ///
    /// Each tenant is a (userId, organizationId) pair — or just userId for personal data.
    /// Each tenant gets its own database file on disk and its own cached SQLite
    /// connection, so services that share a tenant share the connection and the lock that
    /// guards it.
    ///
    /// Tenant key format:
    ///   ""                   → "system" (startup data that has no user context yet)
    ///   "userId"             → personal data (no org)
    ///   "userId__org__orgId" → organization data
    ///
    /// Each tenant has its own lock obtained via <see cref="GetSQLiteLock"/>. Services must hold
    /// that lock around any SQLite access so that concurrent operations on the same tenant do
    /// not step on each other.
    /// </summary>
    public static class LocalDatabaseContext
    {
        private static readonly Dictionary<string, SQLiteConnection> _sqliteInstances
            = new(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, object> _sqliteLocks
            = new(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, int> _refCounts
            = new(StringComparer.OrdinalIgnoreCase);
        // Tenants whose connections should remain open for the process lifetime even if every
        // ref-count has been released, i.e. any tenant whose connection was requested
        // via GetSQLiteConnection.
        private static readonly HashSet<string> _pinnedTenants
            = new(StringComparer.OrdinalIgnoreCase);

        private static readonly object _lock = new();
        private static string _databasePassword = "";
        private static string _appDataPath = "";
        private static bool _initialized;
        internal const string OrganizationSeparator = "__org__";

        /// <summary>Call once at application startup, before any database access.</summary>
        public static void Initialize(string databasePassword, string appDataPath)
        {
            // Connections already cached keep the path and settings they were opened with.
            lock (_lock)
            {
                _databasePassword = databasePassword;
                _appDataPath = appDataPath;
                _initialized = true;
                if (!Directory.Exists(_appDataPath))
                    Directory.CreateDirectory(_appDataPath);
            }
        }

        // ─── Tenant key helpers ───────────────────────────────────────────────

        internal static string SanitizeTenantKey(string tenantKey)
            => tenantKey
                .Replace("@", "_at_")
                .Replace(".", "_dot_")
                .Replace(":", "_")
                .Replace(" ", "_")
                .Replace("-", "");

        internal static string ComposeTenantKey(string userId, string? organizationId)
        {
            // A blank userId maps to "system" even when an organizationId is given.
            if (string.IsNullOrWhiteSpace(userId))
                return "system";
            return string.IsNullOrWhiteSpace(organizationId)
                ? userId
                : $"{userId}{OrganizationSeparator}{organizationId}";
        }

        internal static string DatabaseFileName(string tenantKey)
            => $"{SanitizeTenantKey(tenantKey)}_sqlite.db3";

        // ─── Connection management ────────────────────────────────────────────

        /// <summary>
        /// Returns (and lazily creates) the SQLite connection for the given tenant and pins it
        /// open for the process lifetime. Safe to call from any service.
        /// </summary>
        public static SQLiteConnection GetSQLiteConnection(string tenantKey = "system")
        {
            var safe = SanitizeTenantKey(tenantKey);
            lock (_lock)
            {
                // Pinning is permanent, since nothing removes a tenant from _pinnedTenants. From
                // then on ReleaseSQLiteConnection never closes this connection.
                _pinnedTenants.Add(safe);
                return OpenOrGetLocked(safe);
            }
        }

        /// <summary>
        /// Acquires a ref-count for the tenant's connection. The connection stays open as long as
        /// at least one acquire has not been paired with <see cref="ReleaseSQLiteConnection"/>
        /// or the tenant is pinned.
        /// </summary>
        internal static SQLiteConnection AcquireSQLiteConnection(string tenantKey)
        {
            var safe = SanitizeTenantKey(tenantKey);
            lock (_lock)
            {
                var conn = OpenOrGetLocked(safe);
                // Counted even for pinned tenants, so acquires and releases stay paired either
                // way.
                _refCounts[safe] = _refCounts.TryGetValue(safe, out var rc) ? rc + 1 : 1;
                return conn;
            }
        }

        /// <summary>
        /// Releases a previously acquired ref-count and closes the tenant's connection if it is
        /// no longer pinned and no other acquires remain. Safe to call after a tenant has already
        /// been released.
        /// </summary>
        internal static void ReleaseSQLiteConnection(string tenantKey)
        {
            var safe = SanitizeTenantKey(tenantKey);
            lock (_lock)
            {
                // No count means nothing to release, so an extra release is a no-op and the count
                // never goes below zero.
                if (!_refCounts.TryGetValue(safe, out var rc))
                    return;

                if (rc > 1)
                {
                    _refCounts[safe] = rc - 1;
                    return;
                }

                _refCounts.Remove(safe);
                if (_pinnedTenants.Contains(safe))
                    return;

                // Last release of an unpinned tenant closes and drops the connection, and a later
                // acquire opens a new one. The tenant's lock object stays in _sqliteLocks, so
                // callers keep using the same lock across the reopen.
                if (_sqliteInstances.Remove(safe, out var conn))
                    conn.Close();
            }
        }

        /// <summary>
        /// Test/diagnostic helper — returns whether a tenant's SQLite connection is currently
        /// open in the cache (i.e. has been acquired but not closed, or has been pinned).
        /// </summary>
        internal static bool IsSQLiteConnectionOpen(string tenantKey)
        {
            var safe = SanitizeTenantKey(tenantKey);
            lock (_lock)
                return _sqliteInstances.ContainsKey(safe);
        }

        private static SQLiteConnection OpenOrGetLocked(string safeTenant)
        {
            // Checked before the cache, so nothing can be cached before Initialize.
            if (!_initialized)
                throw new InvalidOperationException("LocalDatabaseContext is not initialized. Call Initialize(...) first.");

            if (_sqliteInstances.TryGetValue(safeTenant, out var exisiting))
                return exisiting;

            // The trailing true stores DateTime values as ticks. Existing files depend on it.
            var conn = new SQLiteConnection(
                Path.Combine(_appDataPath, safeTenant + "_sqlite.db3"),
                SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.FullMutex,
                true);

            conn.ExecuteScalar<string>("PRAGMA journal_mode=WAL");
            // A locked database is waited on for up to 5 seconds before the busy error is raised.
            conn.BusyTimeout = TimeSpan.FromSeconds(5);

            _sqliteInstances[safeTenant] = conn;
            // Only created if missing, so a lock handed out by GetSQLiteLock before the connection
            // opened is reused rather than replaced. Locks are never removed.
            if (!_sqliteLocks.ContainsKey(safeTenant))
                _sqliteLocks[safeTenant] = new object();

            return conn;
        }

        /// <summary>Returns the lock object that guards SQLite access for the given tenant.</summary>
        public static object GetSQLiteLock(string tenantKey = "system")
        {
            var safe = SanitizeTenantKey(tenantKey);
            lock (_lock)
            {
                if (_sqliteLocks.TryGetValue(safe, out var existing))
                    return existing;
                var lockObj = new object();
                _sqliteLocks[safe] = lockObj;
                return lockObj;
            }
        }
    }
}
