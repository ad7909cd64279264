/*
 * Stores audio entities in the "Audio" collection through the cloud-syncable base repository and
 * keeps their files under an "audios" folder. The cloud-id and remote-URL lookups check the
 * in-memory cache first and fall back to the database, caching any hit, while the duplicate check
 * by hash and size goes straight to the database. All three lookups run inside WithConnectionLock
 * and skip entries flagged Deleted.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Threading.Tasks;
using GalriVio.Client.AudioProcessorLibrary.Models.Entities;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Repositories;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;

namespace GalriVio.Client.AudioProcessorLibrary.Repositories;

public class AudioFileRepository : CloudSyncableRepository<AudioLocalEntity>
{
    private const string CollectionName = "Audio";
    private readonly ILogger<AudioFileRepository> _logger;
    private readonly string _localStoragePath;
    public string LocalStoragePath => _localStoragePath;
    public AudioFileRepository(ILogger<AudioFileRepository> logger,
                                          string localStoragePath,
                                          IAuthReadOnly auth)
    : base(CollectionName, auth)
    {
        _logger = logger;
        // CreateDirectory does nothing when the folder already exists, so constructing the
        // repository again does not fail.
        _localStoragePath = Path.Combine(localStoragePath, "audios");
        Directory.CreateDirectory(_localStoragePath);
    }

    protected override void EnsureIndexes()
    {
        base.EnsureIndexes();
        // These indexes back the FindOne queries below: RemoteUrl serves the URL lookup, and the
        // hash and original size serve CheckExist.
        _collection.EnsureIndex(x => x.RemoteUrl);          // 按URL查找
        _collection.EnsureIndex(x => x.LocalSha256Hash);    // 按哈希查找（去重）
        _collection.EnsureIndex(x => x.LocalOriginalFileSizeBytes);   // 按文件大小查找（去重）
    }

    /// <summary>
    /// Returns success false for an empty id or when nothing matches, and otherwise returns true
    /// with the entity in ResponseObject.
    /// </summary>
    internal RepositoryResponse<AudioLocalEntity> GetByCloudId(string cloudId)
    {
        return WithConnectionLock(() =>
        {
            if (string.IsNullOrEmpty(cloudId))
                return new RepositoryResponse<AudioLocalEntity>(false);

            // 先查缓存
            var cached = Cache.FirstOrDefault(x => x.CloudId == cloudId && !x.Deleted);
            if (cached is not null)
                return new RepositoryResponse<AudioLocalEntity>(true) { ResponseObject = cached };

            // 查数据库
            var entity = _collection.FindOne(x => x.CloudId == cloudId && !x.Deleted);
            if (entity is null)
                return new RepositoryResponse<AudioLocalEntity>(false);

            CacheEntity(entity);
            return new RepositoryResponse<AudioLocalEntity>(true) { ResponseObject = entity };
        });
    }


    /// <summary>
    /// Returns null for an empty url or when no non-deleted entity has that URL.
    /// </summary>
    public AudioLocalEntity? GetImageByRemoteUrl(string url)
    {
        return WithConnectionLock(() =>
        {
            if (string.IsNullOrEmpty(url)) return null;

            // 先查缓存
            var cached = Cache.FirstOrDefault(x => x.RemoteUrl == url && !x.Deleted);
            if (cached is not null) return cached;

            // 查数据库
            var entity = _collection.FindOne(x => x.RemoteUrl == url && !x.Deleted);
            if (entity is null) return null;

            CacheEntity(entity);
            return entity;
        });
    }

    /// <summary>
    /// A match needs both the hash and the original file size to be equal. A hit is cached so that
    /// later cache-first lookups can find it.
    /// </summary>
    public AudioLocalEntity? CheckExist(string shaHash, long fileSizeBytes)
    {
        return WithConnectionLock(() =>
        {
            // 直接查数据库，找到后加入缓存
            var entity = _collection.FindOne(x => x.LocalSha256Hash == shaHash && x.LocalOriginalFileSizeBytes == fileSizeBytes && !x.Deleted);
            if (entity != null) CacheEntity(entity);
            return entity;
        });
    }


    /// <summary>
    /// Any string the Uri constructor rejects, such as a relative path or null, yields "unknown"
    /// instead of throwing.
    /// </summary>
    private string GetDomainFromUrl(string url)
    {
        try
        {
            var uri = new Uri(url);
            return uri.Host;
        }
        catch
        {
            return "unknown";
        }
    }

    /// <summary>
    /// Returns false when no entity has the id or when any step throws; the exception is logged
    /// rather than propagated.
    /// </summary>
    public async Task<bool> Delete(int imageId)
    {
        try
        {
            var image = GetById(imageId);
            if (image == null) return false;

            // 删除文件
            if (FileHelper.Exists(image.LocalPath))
            {
                FileHelper.Delete(image.LocalPath);
                _logger.LogInformation("Deleted physical file: {LocalPath}", image.LocalPath);
            }

            // 删除数据库记录
            DeleteRequest(image);

            _logger.LogInformation("Deleted audio record: {ImageId}", imageId);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting image: {ImageId}", imageId);
            return false;
        }
    }

}
