using GalriVio.AppInformationLibrary.Core.Models;
using GalriVio.Client.AppInformationLibrary.Models;
using GalriVio.Client.AppInformationLibrary.Models.Entities;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;

namespace GalriVio.Client.AppInformationLibrary.Repositories;

/// <summary>
/// Keeps the application information record in the SQLite collection named AppInfo, with a memory
/// copy on top. Save clears the collection, inserts a new entity and caches the inserted result.
/// Get returns that cached instance, or falls back to the first stored row.
/// </summary>
public class AppInfoLocalRepository(IAuthReadOnly auth) : BaseRepositorySQLite<AppInfoLocalEntity>(CollectionName, auth)
{
    private const string CollectionName = "AppInfo";

    /// <summary>
    /// Shared by Save and Get; once it is set, Get stops reading the database.
    /// </summary>
    private AppInfoLocalEntity? appInfo;

    public RepositoryResponse<AppInfoLocalEntity> Save(ApplicationInformationDTO app, List<PromotionalContentImages> promotionalContentImages)
    {
        // Clearing first is what lets Get treat the first stored row as the current record.
        ClearRepository();

        AppInfoLocalEntity appInfoLocalEntity = new AppInfoLocalEntity(app, promotionalContentImages);
        AppInfoLocalEntity? result = _collection.Insert(appInfoLocalEntity);

        if (result != null)
        {
            appInfo = result;
            return new RepositoryResponse<AppInfoLocalEntity>(true) { ResponseObject = result };
        }

        return new RepositoryResponse<AppInfoLocalEntity>(false);
    }

    public AppInfoLocalEntity? Get()
    {
        if (appInfo != null)
        {
            return appInfo;
        }

        // An empty collection gives null, which is not cached, so the next call queries the
        // database again.
        appInfo = GetAll().FirstOrDefault();
        return appInfo;
    }
}
