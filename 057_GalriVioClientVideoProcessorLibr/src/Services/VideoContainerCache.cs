using System;
using System.Collections.Concurrent;
using GalriVio.Client.VideoProcessorLibrary.UI.MAUI.Models.Entities;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;

namespace GalriVio.Client.VideoProcessorLibrary.UI.MAUI.Services;

/// <summary>
/// Thread-safe cache for video containers
/// </summary>
public class VideoContainerCache : IDisposable
{
    private readonly ConcurrentDictionary<int, VideoContainer> _cache = new();
    private readonly object _lockObject = new();
    private bool _disposed;

    /// <summary>
    /// Gets or creates a video container for the specified video entity
    /// </summary>
    /// <param name="videoEntity">The video entity</param>
    /// <returns>A VideoContainer for the specified video</returns>
    public VideoContainer GetOrCreateContainer(VideoLocalEntity videoEntity)
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(VideoContainerCache));

        if (videoEntity == null)
            throw new ArgumentNullException(nameof(videoEntity));

        // Check cache first
        if (_cache.TryGetValue(videoEntity.LocalId, out var existingContainer))
        {
            return existingContainer;
        }

        // Creation runs under the lock, so each id gets a single container even when callers race
        // past the lock-free lookup above.
        lock (_lockObject)
        {
            // Double-check pattern
            if (_cache.TryGetValue(videoEntity.LocalId, out existingContainer))
            {
                return existingContainer;
            }

            // Create new container
            var newContainer = VideoContainer.GenerateFromVideoEntity(videoEntity, null);
            // All adds happen under this lock, so the key is still absent here and TryAdd
            // succeeds.
            _cache.TryAdd(videoEntity.LocalId, newContainer);

            return newContainer;
        }
    }

    /// <summary>
    /// Removes a container from the cache
    /// </summary>
    /// <param name="localId">Local ID of the video</param>
    public void RemoveFromCache(int localId)
    {
        // The container is disposed as it leaves the cache, so references returned earlier must
        // not be used afterwards.
        if (_cache.TryRemove(localId, out var container))
        {
            container?.Dispose();
        }
    }

    /// <summary>
    /// Clears all cached containers
    /// </summary>
    public void ClearCache()
    {
        lock (_lockObject)
        {
            // Containers are disposed before the dictionary is emptied, while they can still be
            // reached.
            foreach (var container in _cache.Values)
            {
                container?.Dispose();
            }
            _cache.Clear();
        }
    }

    /// <summary>
    /// Checks if a container exists in cache
    /// </summary>
    /// <param name="localId">Local ID of the video</param>
    /// <returns>True if container exists in cache</returns>
    public bool IsInCache(int localId)
    {
        return _cache.ContainsKey(localId);
    }

    /// <summary>
    /// Gets the number of cached containers
    /// </summary>
    public int CacheCount => _cache.Count;

    /// <summary>
    /// Disposes the cache and all containers
    /// </summary>
    public void Dispose()
    {
        // Later calls do nothing once the flag is set.
        if (!_disposed)
        {
            ClearCache();
            _disposed = true;
        }
    }
}
