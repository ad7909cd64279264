/*
 * Links AI motion video entities to the cloud ids of their cover media and manages their event
 * junctions. CheckImagesPushed finds the cover image or video and either sets its cloud id at once
 * or waits for that media's SyncCompleted event, with mediaPushJunctionRecords noting pending
 * waits. CopyEventJuncs re-adds one event's videos to another, and helpers turn image local ids
 * into cloud-id lists.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GalriVio.BaseClassLibrary.Core.Interfaces;
using GalriVio.Client.AiMotionVideoLibrary.Models;
using GalriVio.Client.AiMotionVideoLibrary.Models.Entities;
using GalriVio.Client.AiMotionVideoLibrary.Repositories;
using GalriVio.Client.ApiClientLibrary.Services;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.AiMotionVideoLibrary.Services;

public partial class AiMotionVideoService : INotifyPropertyChanged
{
    /// <summary>
    /// Entities that no longer exist are skipped, and an image already in the cloud gets its id set
    /// at once.
    /// </summary>
    private void AttachImagePushSyncHandler(ImageLocalEntity image, int entityLocalId)
    {
        if (AiMotionVideoRepository.GetById(entityLocalId) == null)
        {
            return;
        }

        if (image.IsCloudObjectExist)
        {
            SetMediaCloudId(entityLocalId, image);
            return;
        }

        if (IsPushAttached(entityLocalId, MediaType.Image, image.LocalId))
            return;

        // Declared before being assigned so the lambda can unsubscribe itself once a sync reports
        // an image with a local path.
        EventHandler handler = null;
        handler = (sender, e) =>
        {
            if (sender is ImageLocalEntity img && !string.IsNullOrEmpty(img.LocalPath))
            {
                SetMediaCloudId(entityLocalId, img);
                image.SyncCompleted -= handler;
            }
        };
        
        // The record uses the same entity, media type and image id that IsPushAttached checks
        // above.
        mediaPushJunctionRecords.Add(new MediaBindRecord(entityLocalId, MediaType.Image, image.LocalId));
        image.SyncCompleted += handler;
    }
    
    public void CheckImagesPushed(AiMotionVideoLocalEntity entity)
    {
        // Only a set cover (id above zero) without a cloud id is handled, and a missing cover
        // record resets the id to -1, so later calls here skip it.
        if (entity.CoverMediaLocalId > 0 && string.IsNullOrEmpty(entity.CoverMediaCloudId))
        {
            if (entity.CoverMediaType == MediaType.Image)
            {
                var image = _imageService.Repository.GetById(entity.CoverMediaLocalId);
                if (image == null)
                {
                    entity.CoverMediaLocalId = -1;
                    return;
                }

                AttachImagePushSyncHandler(image, entity.LocalId);
            }
            else if (entity.CoverMediaType == MediaType.Video)
            {
                var video = _videoProcessorLocalService.Repository.GetById(entity.CoverMediaLocalId);
                if (video == null)
                {
                    entity.CoverMediaLocalId = -1;
                    return;
                }

                AttachVideoPushSyncHandler(video, entity.LocalId);
            }
        }
    }
    
    public async Task CopyEventJuncs(EntityDbInfo from, EntityDbInfo to)
    {
        // Read in SortOrder so the target event receives the videos in the same order.
        var junctions = AiMotionVideoEventJunctionRepository
            .GetListByEventLocalId(from.LocalId)
            .OrderBy(x => x.SortOrder);

        foreach (var junction in junctions)
        {
            var entity = AiMotionVideoRepository.GetById(junction.AiMotionVideoLocalId);

            await AddAiMotionVideoToEventAsync(entity, to, null, false);
        }
    }
    
    public void DeleteEventJuncs(EntityDbInfo entityDbInfo)
    {
        var junctions = AiMotionVideoEventJunctionRepository
            .GetListByEventLocalId(entityDbInfo.LocalId)
            .OrderBy(x => x.SortOrder);
        
        foreach (var junction in junctions)
        {
            AiMotionVideoEventJunctionRepository.Delete(junction);
        }
    }
    
    /// <summary>
    /// Null input gives null, and any id of zero or less, or with no image or cloud id, becomes an
    /// empty string, so [5, 0] with image 5 holding "abc" gives ["abc", ""].
    /// </summary>
    private List<string> GetImageCloudIds(List<int> ids)
    {
        if (ids == null) return null;
        return ids
            .Select(id => id > 0 ? _imageService.Repository.GetById(id)?.CloudId : null)
            .Select(cloudId => cloudId ?? string.Empty)
            .ToList();
    }
    
    /// <summary>
    /// True only for a non-null list holding a null or empty entry, like those made by
    /// GetImageCloudIds.
    /// </summary>
    internal static bool HasMissingCloudIds(List<string> list) => list != null && list.Any(string.IsNullOrEmpty);
    
    /// <summary>
    /// Frame sources that are not images give 0.
    /// </summary>
    private int GetFrameSourceImageLocalId(AiMotionFrameSource frameSource) =>
        frameSource.SourceType == AiMotionFrameSourceType.Image
            ? ResolveImageLocalId(frameSource.ImageCloudId)
            : 0;
    
    public record UpdateRequest(int ForceChangeId);
    
    public record GetRequest(EntityDbInfo DbInfo);
    
    public record OrderChangeRequest(int FromId, int ToOrder);
}
