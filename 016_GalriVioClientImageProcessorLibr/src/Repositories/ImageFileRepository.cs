using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.ImageProcessorLibrary.Repositories;

/// <summary>
/// Repository for image file database operations using local SQLite
/// </summary>
public class ImageFileRepository : CloudSyncableRepository<ImageLocalEntity>
{
    private const string CollectionName = "Images";

    private readonly ILogger<ImageFileRepository> _logger;
    private readonly string _localStoragePath;

    public string LocalStoragePath
    {
        get
        {
            return _localStoragePath;
        }
    }

    public ImageFileRepository(ILogger<ImageFileRepository> logger, string localStoragePath, IAuthReadOnly auth)
        : base(CollectionName, auth)
    {
        _logger = logger;

        // Create images subfolder under the given storage path
        _localStoragePath = Path.Combine(localStoragePath, "images");

        // Ensure storage directory exists
        Directory.CreateDirectory(_localStoragePath);
    }

    /// <summary>
    /// Ensure indexes for file queries
    /// </summary>
    protected override void EnsureIndexes()
    {
        // Keep the base indexes; the ones below only add the lookup fields used in this class.
        base.EnsureIndexes();

        _collection.EnsureIndex(x => x.RemoteUrl);
        _collection.EnsureIndex(x => x.LocalSha256Hash);
        _collection.EnsureIndex(x => x.LocalOriginalFileSizeBytes);
    }

    internal RepositoryResponse<ImageLocalEntity> GetByCloudId(string cloudId)
    {
        return WithConnectionLock(() =>
        {
            // A null or empty id gives an unsuccessful response instead of a query.
            if (string.IsNullOrEmpty(cloudId))
            {
                return new RepositoryResponse<ImageLocalEntity>(false);
            }

            var cached = this.Cache.FirstOrDefault(x => x.CloudId == cloudId && !x.Deleted);
            if (cached != null)
            {
                return new RepositoryResponse<ImageLocalEntity>(true) { ResponseObject = cached };
            }

            var entity = _collection.FindOne(x => x.CloudId == cloudId && !x.Deleted);
            if (entity == null)
            {
                return new RepositoryResponse<ImageLocalEntity>(false);
            }

            // Cache the hit so a repeat lookup by the same cloud id skips the database.
            CacheEntity(entity);
            return new RepositoryResponse<ImageLocalEntity>(true) { ResponseObject = entity };
        });
    }

    /// <summary>
    /// The stored image with this cloud id; when there is none, a row is inserted as RemoteOnly
    /// so the image sync pulls it from the cloud.
    /// </summary>
    public RepositoryResponse<ImageLocalEntity> GetByCloudIdOrPushAsNew(string cloudId)
    {
        var existing = GetByCloudId(cloudId);
        if (existing?.Success == true) return existing;

        return Insert(new ImageLocalEntity
        {
            CloudId = cloudId,
            CurrentSyncStatus = UserDataLibrary.Models.SyncStatus.RemoteOnly
        });
    }

    /// <summary>
    /// Get a file by remote URL
    /// </summary>
    public ImageLocalEntity? GetImageByRemoteUrl(string url)
    {
        return WithConnectionLock(() =>
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            // Check cache first
            var cached = this.Cache.FirstOrDefault(x => x.RemoteUrl == url && !x.Deleted);
            if (cached != null)
            {
                return cached;
            }

            // Database lookup
            var entity = _collection.FindOne(x => x.RemoteUrl == url && !x.Deleted);
            if (entity == null)
            {
                return null;
            }

            CacheEntity(entity);
            return entity;
        });
    }

    /// <summary>
    /// Check if a file exists by SHA256 hash and file size (for duplicate detection)
    /// Requires BOTH hash and file size to match to prevent collision false positives
    /// </summary>
    public ImageLocalEntity? CheckExist(string shaHash, long fileSizeBytes)
    {
        return WithConnectionLock(() =>
        {
            // Use direct database lookup (don't read entire cache - could have 10k+ entries)
            // Database has index on LocalSha256Hash so this is fast
            var result = _collection.FindOne(x => x.LocalSha256Hash == shaHash && x.LocalOriginalFileSizeBytes == fileSizeBytes && !x.Deleted);

            if (result != null)
            {
                CacheEntity(result);
            }

            return result;
        });
    }

    /// <summary>
    /// Get files by LocalIds in a single database query
    /// Used by UI layer batch loading for performance
    /// </summary>
    /// <param name="ids">Collection of LocalIds to retrieve</param>
    /// <returns>List of files matching the provided IDs</returns>
    public List<ImageLocalEntity> GetByLocalIds(IEnumerable<int> ids)
    {
        return WithConnectionLock(() =>
        {
            // Materialise ids once, because the list is scanned several times below and a lazy
            // sequence would be enumerated again each time.
            var idList = ids.ToList();

            // Get cached entities
            var cachedEntities = this.Cache.Where(x => idList.Contains(x.LocalId) && !x.Deleted).ToList();

            var cachedIds = cachedEntities.Select(x => x.LocalId).ToHashSet();

            // Find IDs not in cache
            var bsonIds = idList.Where(id => !cachedIds.Contains(id)).ToList();

            if (bsonIds.Any())
            {
                // OPTIMIZATION: Single query using `where IN (...)` instead of N sequential lookups
                var bsonEntities = _collection.Find(x => bsonIds.Contains(x.LocalId)).Where(x => !x.Deleted).ToList();
                CacheEntities(bsonEntities);
                cachedEntities.AddRange(bsonEntities);
            }

            return cachedEntities;
        });
    }

    /// <summary>
    /// Delete file with physical cleanup
    /// </summary>
    public async Task<bool> Delete(int imageId)
    {
        try
        {
            var entity = GetById(imageId);
            if (entity == null)
            {
                return false;
            }

            // Delete physical original file if exists
            if (FileHelper.Exists(entity.LocalPath))
            {
                // Files are removed before the record. If any delete throws, the catch returns
                // false and keeps the record, but files already deleted stay gone.
                FileHelper.Delete(entity.LocalPath);
                _logger.LogInformation("Deleted physical file: {LocalPath}", entity.LocalPath);
            }

            // Delete physical variant files
            foreach (var variant in entity.Variants)
            {
                if (FileHelper.Exists(variant.LocalPath))
                {
                    FileHelper.Delete(variant.LocalPath);
                    _logger.LogInformation("Deleted physical file: {LocalPath}", variant.LocalPath);
                }
            }

            // Delete database record using BaseRepositorySQLite method
            this.DeleteRequest(entity);

            _logger.LogInformation("Deleted image record: {ImageId}", imageId);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting image: {ImageId}", imageId);
            return false;
        }
    }
}
