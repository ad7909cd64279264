using GalriVio.Client.AppInformationLibrary.Models.Entities;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;

namespace GalriVio.Client.AppInformationLibrary.Repositories;

/// <summary>
/// Reads and acknowledges per-version log entries in the AppVersionLogs collection. GetByVersion
/// checks the base cache before the database, inside the base connection lock. SetAcknowledged uses
/// GetByVersion to find an entry, marks it and writes it back through Update.
/// </summary>
public class AppVersionLogRepository() : BaseRepositorySQLite<AppVersionLogEntity>(CollectionName, null, true)
{
    private const string CollectionName = "AppVersionLogs";

    public AppVersionLogEntity? GetByVersion(string version)
    {
        return WithConnectionLock(() =>
        {
            // Önce cache'den ara
            var cached = Cache.Find(x => x.AppVersion == version);
            // A cache hit is returned without checking Deleted; only rows read from the database
            // are filtered.
            if (cached != null) return cached;

            // DB'den al ve cache'e ekle
            var result = _collection.Find(x => x.AppVersion == version).FirstOrDefault();

            if (result == null) return null;

            // Soft-deleted rows count as missing and are not cached.
            if (result.Deleted) return null;

            CacheEntity(result);
            return result;
        });
    }

    public RepositoryResponse<AppVersionLogEntity> SetAcknowledged(Version version)
    {
        var entity = GetByVersion(version.ToString());
        if (entity == null)
        {
            // A missing entry gives a failed response; no entry is created.
            return new RepositoryResponse<AppVersionLogEntity>(false);
        }

        entity.Acknowledged = true;
        entity.UpdatedTime = DateTime.UtcNow;
        return Update(entity);
    }
}
