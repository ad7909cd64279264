/*
 * Imports a motion video entity's staged media from the cloud into the local image and video
 * stores, or performs the atomic swap at once when nothing is staged. Each successful import gets
 * a download sync handler bound to the entity's local id. The first failed import marks the entity
 * as failed and ends the loop.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.Client.AiMotionVideoLibrary.Models.Entities;
using GalriVio.Client.ApiClientLibrary.Services;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.VideoProcessorLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Services;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.AiMotionVideoLibrary.Services;

public partial class AiMotionVideoService : INotifyPropertyChanged
{
    public async Task ConfirmStagedImagesAsync(AiMotionVideoLocalEntity entity)
    {
        var medias = GetEntityStagingMedias(entity);
        if (medias.Count == 0)
        {
            // With no staged media there is nothing to download, so the swap happens right away;
            // when media exist, this method never calls it.
            AtomicSwap(entity.LocalId);
            return;
        }

        // Default entities, or entities whose staging settings are default, have their imports
        // queued at high priority.
        var followSelected = entity.IsDefault || entity.StagingSettings?.IsDefault == true;

        // Media whose type is neither Image nor Video match no branch and are skipped.
        foreach (var media in medias)
        {
            if (media.MediaType == MediaType.Image)
            {
                var importResult = await _imageService.ImportFromCloudByCloudIdAsync(media.CloudId,
                    highPriority: followSelected);
                if (importResult.Success == false)
                {
                    // A failure returns immediately, so media after this one are not imported;
                    // skipChangeTracking keeps this status write out of change tracking.
                    entity.CurrentSyncStatus = SyncStatus.SyncFailed;
                    AiMotionVideoRepository.Update(entity, skipChangeTracking: true);
                    return;
                }

                // Ties the imported image's download to this entity through its local id.
                AttachImageDownloadSyncHandler(importResult.Image!, entity.LocalId);
            }
            else if (media.MediaType == MediaType.Video)
            {
                var importResult = await _videoProcessorLocalService.ImportFromCloudByCloudIdAsync(media.CloudId,
                    highPriority: followSelected);
                if (importResult.Success == false)
                {
                    entity.CurrentSyncStatus = SyncStatus.SyncFailed;
                    AiMotionVideoRepository.Update(entity, skipChangeTracking: true);
                    return;
                }

                // Same binding as for images, using the video handler.
                AttachVideoDownloadSyncHandler(importResult.Video!, entity.LocalId);
            }
        }
    }
}
