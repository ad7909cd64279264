using System;
using System.Linq;
using System.Linq.Expressions;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.VideoProcessorLibrary.Repositories;

/// <summary>
/// Repository for managing video files locally.
/// </summary>
public class VideoFileRepository : CloudSyncableRepository<VideoLocalEntity>
{
    #region (D) Derived Configuration Members

    /// <summary>
    /// Hides the base constant; this value is passed to the base constructor, so video records live
    /// in their own "Videos" collection.
    /// </summary>
    private new const string CollectionName = "Videos";

    #endregion

    #region (M) Private Members

    private readonly ILogger<VideoFileRepository> _logger;
    private readonly string _localStoragePath;

    /// <summary>
    /// Directory of the app's local video storage.
    /// </summary>
    public string LocalStoragePath => _localStoragePath;

    #endregion

    #region (C) Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="VideoFileRepository"/> class.
    /// </summary>
    /// <param name="logger">Logger instance.</param>
    /// <param name="localStoragePath">Local storage root path.</param>
    public VideoFileRepository(ILogger<VideoFileRepository> logger, string localStoragePath, IAuthReadOnly auth)
        : base(CollectionName, auth)
    {
        _logger = logger;
        // Files go into a "videos" subfolder. IsInsideLocalStorage measures containment against
        // this folder, not against the root that was passed in.
        _localStoragePath = Path.Combine(localStoragePath, "videos");
        // Does nothing if the folder already exists, so constructing the repository again is
        // harmless.
        Directory.CreateDirectory(_localStoragePath);
    }

    #endregion

    #region (M) Overriden Virtuals

    protected override void EnsureIndexes()
    {
        base.EnsureIndexes();
        // These indexes back the RemoteUrl lookup and the hash plus size lookup in CheckExist.
        _collection.EnsureIndex(x => x.RemoteUrl);
        _collection.EnsureIndex(x => x.LocalSha256Hash);
        _collection.EnsureIndex(x => x.LocalOriginalFileSizeBytes);
    }

    #endregion

    #region (M) Public Methods

    /// <summary>
    /// Find video by its remote URL.
    /// </summary>
    /// <param name="url">The remote URL of the video.</param>
    /// <returns>Video entity if found; otherwise null.</returns>
    public VideoLocalEntity? GetVideoByRemoteUrl(string? url)
    {
        return WithConnectionLock(() =>
        {
            // A null or empty URL returns null without any cache or database lookup.
            if (string.IsNullOrEmpty(url))
                return null;

            // The cache is checked first. A database hit is cached so the next lookup for the same
            // URL is served from memory.
            var entity = Cache.FirstOrDefault(x => x.RemoteUrl == url);
            if (entity != null)
                return entity;

            entity = _collection.FindOne(x => x.RemoteUrl == url);
            if (entity != null)
                CacheEntity(entity);

            return entity;
        });
    }

    /// <summary>
    /// Raised when a duplicate lookup matches a video that was rejected as an invalid media format.
    /// </summary>
    public event Action<VideoLocalEntity>? RejectedVideoReimported;

    /// <summary>
    /// Finds the non-deleted video matching the given SHA-256 hash and file size. Database lookup only, no file system access.
    /// </summary>
    public VideoLocalEntity? CheckExist(string shaHash, long fileSizeBytes)
    {
        // Searching from database to optimize RAM.
        var entity = WithConnectionLock(() =>
        {
            // Both hash and size must match, and soft-deleted records are excluded, so a deleted
            // copy never counts as a duplicate.
            var entity = _collection.FindOne(x => x.LocalSha256Hash == shaHash &&
                                                  x.LocalOriginalFileSizeBytes == fileSizeBytes && !x.Deleted);
            if (entity != null)
                CacheEntity(entity);
            return entity;
        });

        // Notify listeners when the match is a previously rejected import.
        if (entity?.ProcessingError?.StartsWith("InvalidMediaFormat", StringComparison.Ordinal) == true)
        {
            System.Diagnostics.Trace.WriteLine($"[VIDREJECT] reimport DEDUP HIT reddedilmis videoya: localId={entity.LocalId} file={entity.FileName}");
            // Handler exceptions are swallowed so the duplicate match is still returned to the
            // caller.
            try { RejectedVideoReimported?.Invoke(entity); }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine($"[VIDREJECT] reimport handler hata: {e.GetType().Name} {e.Message}");
            }
        }

        return entity;
    }

    #region Hard delete

    /// <summary>
    /// Deletes the database record of a video. The file is deleted only if it lies inside
    /// the local storage directory; files outside it are left untouched.
    /// Returns (success, localFileDeleted, error).
    /// </summary>
    public (bool Success, bool LocalFileDeleted, string? Error) HardDeleteRecordKeepingForeignFiles(int localId)
    {
        var entity = GetById(localId);
        if (entity == null) return (false, false, "Video not found");

        // Delete the file only if it lives inside local storage.
        bool localFileDeleted = false;
        try
        {
            // A file outside local storage is never deleted, even when it exists.
            if (IsInsideLocalStorage(entity.LocalPath) && FileHelper.Exists(entity.LocalPath))
            {
                FileHelper.Delete(entity.LocalPath);
                localFileDeleted = true;
            }
            else if (!string.IsNullOrEmpty(entity.LocalPath))
            {
                System.Diagnostics.Trace.WriteLine($"[MEDIADELETE] dosya uygulama klasorunde DEGIL, dokunulmadi: {entity.LocalPath}");
            }
        }
        catch (Exception e)
        {
            // A failed file delete is only logged. The record is still deleted below.
            System.Diagnostics.Trace.WriteLine($"[MEDIADELETE] dosya silinemedi localId={localId}: {e.GetType().Name} {e.Message}");
        }

        // Always delete the DB record, whether or not the file was deleted.
        try
        {
            var resp = Delete(entity);
            // A null response counts as success; only an explicit failure is reported.
            if (resp != null && !resp.Success)
            {
                System.Diagnostics.Trace.WriteLine($"[MEDIADELETE] DB satiri silinemedi localId={localId}: {resp.Message}");
                return (false, localFileDeleted, resp.Message ?? "DB delete failed");
            }
            return (true, localFileDeleted, null);
        }
        catch (Exception de)
        {
            System.Diagnostics.Trace.WriteLine($"[MEDIADELETE] DB satiri silinemedi localId={localId}: {de.GetType().Name} {de.Message}");
            return (false, localFileDeleted, de.Message);
        }
    }

    private bool IsInsideLocalStorage(string path)
    {
        if (string.IsNullOrEmpty(path) || path.StartsWith("vfs://", StringComparison.Ordinal)) return false;
        try
        {
            // The trailing separator stops sibling folders from matching: with base
            // "/data/videos/", "/data/videos2/a.mp4" is outside. GetFullPath resolves "..", so
            // "videos/../x" is outside too.
            var basePath = System.IO.Path.GetFullPath(_localStoragePath).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            return System.IO.Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
        catch { return false; }
    }

    #endregion

    /// <summary>
    /// Deletes a video by its local ID.
    /// </summary>
    /// <param name="localId">Local ID of the video to delete.</param>
    /// <returns>True if the video was deleted; otherwise, false.</returns>
    public async Task<bool> Delete(int localId)
    {
        try
        {
            var entity = GetById(localId);
            if (entity == null)
                return false;

            // Delete the physical file(s) if they exist
            if (FileHelper.Exists(entity.LocalPath))
            {
                FileHelper.Delete(entity.LocalPath);
                _logger.LogInformation("Deleted physical file: {LocalPath}", entity.LocalPath);
            }

            // Delete the record in local
            var resp = Delete(entity);
            if (resp != null && !resp.Success)
            {
                _logger.LogWarning("Could not delete video record {localId}: {Message}", localId, resp.Message);
                return false;
            }
            _logger.LogInformation("Deleted video record: {localId}", localId);
            return true;
        }
        catch (Exception exc)
        {
            _logger.LogError(exc, "Error deleting image: {localId}", localId);
            return false;
        }
    }

    /// <summary>
    /// Sets the video processing error, using the same text as error code and display message.
    /// </summary>
    internal void SetErrorCloudSyncStatus(VideoLocalEntity currentVideoEntity, string v)
    {
        // The same text serves as both the error code and the display message.
        SetErrorCloudSyncStatus(currentVideoEntity, v, v);
    }

    /// <summary>
    /// Marks the video as failed in video processing, storing the processing error code
    /// and the message to display.
    /// </summary>
    internal void SetErrorCloudSyncStatus(VideoLocalEntity currentVideoEntity, string processingError, string displayMessage)
    {
        // The status and error are set before Update, so one write persists both.
        currentVideoEntity.CurrentSyncStatus = GalriVio.Client.UserDataLibrary.Models.SyncStatus.SyncFailed;
        currentVideoEntity.ProcessingError = processingError;
        currentVideoEntity.SetErrorCloudSyncStatus(displayMessage);
        Update(currentVideoEntity, false);
    }

    #endregion

}
