/*
 * Creates AI motion video entities, links them to events through junction records, and keeps their
 * references to covers, input videos and other media in line with cloud sync. SetCurrentEvent
 * stores the current event, which creation and add-to-current-event use when no event is passed
 * in. Creation inserts the motion video first and then the junction. If the junction insert fails,
 * the motion video is deleted again. For media that has no cloud id yet, a handler is attached to
 * its SyncCompleted event. The handler removes itself the first time it runs and writes the
 * resolved cloud ids back. Remote deletion of a cover clears the cover link but keeps the cover
 * type.
 */
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.Client.AiMotionVideoLibrary.Models.Entities;
using GalriVio.Client.AiMotionVideoLibrary.Models.ViewModels;
using GalriVio.Client.AiMotionVideoLibrary.Repositories;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using System.ComponentModel;
using System.Threading.Tasks;
using MediaType = GalriVio.UserDataLibrary.Core.Models.Dto.MediaType;

namespace GalriVio.Client.AiMotionVideoLibrary.Services;

public partial class AiMotionVideoService : INotifyPropertyChanged
{
    /// <summary>
    /// Only image covers are cleared, so a video-covered entry that happens to match the same cloud
    /// id keeps its link.
    /// </summary>
    public void OnImageRemoteDeleted(string imageCloudId)
    {
        // Cleared entries store string.Empty as their cover cloud id, so a blank query could match
        // entries that are already unlinked.
        if (string.IsNullOrEmpty(imageCloudId)) return;

        var affected = _aiAiMotionVideoRepository.GetByCoverMediaCloudId(imageCloudId)
            .Where(x => x.CoverMediaType == MediaType.Image)
            .ToList();
        if (affected.Count == 0) return;

        foreach (var ai in affected)
        {
            // Clear the relationship but keep CoverMediaType.
            ai.CoverMediaCloudId = string.Empty;
            // -1 marks "no cover". The attach methods below treat any id <= 0 as absent.
            ai.CoverMediaLocalId = -1;
            _aiAiMotionVideoRepository.Update(ai, skipChangeTracking: true);
        }
    }

    /// <summary>
    /// Same as the image case, but only entries whose CoverMediaType is Video are cleared.
    /// </summary>
    public void OnVideoRemoteDeleted(string videoCloudId)
    {
        if (string.IsNullOrEmpty(videoCloudId)) return;

        var affected = _aiAiMotionVideoRepository.GetByCoverMediaCloudId(videoCloudId)
            .Where(x => x.CoverMediaType == MediaType.Video)
            .ToList();

        if (affected.Count == 0) return;

        foreach (var ai in affected)
        {
            // Clear the relationship but keep CoverMediaType.
            ai.CoverMediaCloudId = string.Empty;
            ai.CoverMediaLocalId = -1;
            _aiAiMotionVideoRepository.Update(ai, skipChangeTracking: true);
        }
    }

    /// <summary>
    /// If eventDBInfo is null, LocalId reads as null and never equals a nonzero seed, so the seed
    /// is cleared. Example: seed 5 and new event 7 resets the seed, while new event 5 keeps it.
    /// </summary>
    public void SetCurrentEvent(EntityDbInfo eventDBInfo)
    {
        currentEventInfo = eventDBInfo;
        if (_seedEventLocalId != 0 && _seedEventLocalId != eventDBInfo?.LocalId)
        {
            _seedEventLocalId = 0;
            _seedEventCloudId = null;
        }

        RequestUpdateCurrentAiMotionVideoGalleryList(-1);
        RequestUpdateAllLocalAiMotionVideosGalleryList(-1);
        RequestGetEventMotions(eventDBInfo);
    }

    /// <summary>
    /// The event is checked before the model. A missing event with no current event, or a null
    /// model, returns a failure with no message.
    /// </summary>
    public async Task<RepositoryResponse<AiMotionVideoLocalEntity>> GenerateNewAiMotionVideoAsync(AiMotionVideoCreateEditViewModel newModel, EntityDbInfo? eventDBInfo = null, bool isDefault = false)
    {
        if (eventDBInfo == null)
        {
            if (currentEventInfo == null)
            {
                return new RepositoryResponse<AiMotionVideoLocalEntity>(false);
            }
            else
            {
                eventDBInfo = currentEventInfo;
            }
        }
        if (newModel == null)
        {
            return new RepositoryResponse<AiMotionVideoLocalEntity>(false);
        }
        // The returned sort order is discarded here. The junction added below uses insertFirst, so
        // it gets sort order 0.
        SortAiMotionVideosOfCurrentEventAndGiveNewSortOrderId(eventDBInfo.LocalId);
        AiMotionVideoLocalEntity newAiMotionVideoLocalEntity = new AiMotionVideoLocalEntity(newModel)
        {
            IsDefault = isDefault
        };
        // The aspect ratio is applied before the insert so that the stored record includes it.
        ApplyCoverAspectRatio(newAiMotionVideoLocalEntity);
        RepositoryResponse<AiMotionVideoLocalEntity> repoResult = AiMotionVideoRepository.Insert(newAiMotionVideoLocalEntity);
        if (!repoResult.Success)
        {
            _logger.LogError("Failed to create new FaceSwapGallery: {ErrorMessage}", repoResult.Message);
            return repoResult;
        }
        // Passing a null junction cloud id makes the junction start as LocalOnly. Passing
        // insertFirst puts the new motion video at the front of the event.
        RepositoryResponse<AiMotionVideoEventJunctionLocalEntity> junctionRepositoryResponse = await AddAiMotionVideoToEventAsync(newAiMotionVideoLocalEntity, eventDBInfo, null, true);
        if (!junctionRepositoryResponse.Success)
        {
            _logger.LogError("Failed to add FaceSwapGallery to event: {ErrorMessage}", junctionRepositoryResponse.Message);
            // This rolls back the insert, so a motion video is not left without an event link. The
            // caller gets a new failure response, not the junction error.
            AiMotionVideoRepository.Delete(newAiMotionVideoLocalEntity);
            await _userDialogNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Error, "An error occurred while creating the gallery. Please try again later.", "Failed to create gallery");
            return new RepositoryResponse<AiMotionVideoLocalEntity>(false)
            {
                Message = "Failed to add gallery to event."
            };
        }
        // The refresh uses the id the repository assigned on insert.
        RequestUpdateCurrentAiMotionVideoGalleryList(repoResult.ResponseObject.LocalId);
        CheckImagesPushed(repoResult.ResponseObject);
        return repoResult;
    }

    /// <summary>
    /// Subscribes to SyncCompleted on the cover media and writes the resolved CloudId back
    /// to the AiMotionVideoLocalEntity once it's available.
    /// </summary>
    public void AttachPendingCoverMediaCloudIdSync(AiMotionVideoLocalEntity entity, int coverMediaLocalId, MediaType coverMediaType)
    {
        // The <= 0 guard covers the -1 "no cover" marker and the 0 returned by the Resolve methods
        // when a lookup fails.
        if (entity == null || coverMediaLocalId <= 0) return;

        if (coverMediaType == MediaType.Video)
        {
            var video = _videoProcessorLocalService.Repository.GetById(coverMediaLocalId);
            // If the media already has a cloud id, there is nothing to wait for, so no handler is
            // attached.
            if (video == null || !string.IsNullOrEmpty(video.CloudId)) return;

            // The handler is declared as null first so the lambda can refer to itself and
            // unsubscribe, which makes it run only once.
            EventHandler? handler = null;
            handler = (_, _) =>
            {
                video.SyncCompleted -= handler;
                // If sync finishes without a cloud id, the handler has already detached. This
                // subscription will not try again.
                if (string.IsNullOrEmpty(video.CloudId)) return;
                entity.CoverMediaCloudId = video.CloudId;
                entity.CoverMediaLocalId = coverMediaLocalId;
                AiMotionVideoRepository.Update(entity, skipChangeTracking: true);
            };
            video.SyncCompleted += handler;
        }
        else
        {
            // Any cover type other than Video is looked up as an image.
            var image = _imageService.Repository.GetById(coverMediaLocalId);
            if (image == null || !string.IsNullOrEmpty(image.CloudId)) return;

            EventHandler? handler = null;
            handler = (_, _) =>
            {
                image.SyncCompleted -= handler;
                if (string.IsNullOrEmpty(image.CloudId)) return;
                entity.CoverMediaCloudId = image.CloudId;
                entity.CoverMediaLocalId = coverMediaLocalId;
                AiMotionVideoRepository.Update(entity, skipChangeTracking: true);
            };
            image.SyncCompleted += handler;
        }
    }

    /// <summary>
    /// This follows the cover pattern but writes InputVideoCloudId and InputVideoLocalId once the
    /// input video syncs.
    /// </summary>
    public void AttachPendingInputVideoCloudIdSync(AiMotionVideoLocalEntity entity, int inputVideoLocalId)
    {
        if (entity == null || inputVideoLocalId <= 0) return;

        var video = _videoProcessorLocalService.Repository.GetById(inputVideoLocalId);
        if (video == null || !string.IsNullOrEmpty(video.CloudId)) return;

        EventHandler? handler = null;
        handler = (_, _) =>
        {
            video.SyncCompleted -= handler;
            if (string.IsNullOrEmpty(video.CloudId)) return;
            entity.InputVideoCloudId = video.CloudId;
            entity.InputVideoLocalId = inputVideoLocalId;
            AiMotionVideoRepository.Update(entity, skipChangeTracking: true);
        };
        video.SyncCompleted += handler;
    }

    /// <summary>
    /// Returns 0 for a blank id, a failed lookup or a null result, and callers treat 0 as "no local
    /// media".
    /// </summary>
    private int ResolveImageLocalId(string? cloudId)
    {
        if (string.IsNullOrEmpty(cloudId)) return 0;
        var response = _imageService.Repository.GetByCloudId(cloudId);
        return response.Success && response.ResponseObject != null ? response.ResponseObject.LocalId : 0;
    }

    private int ResolveVideoLocalId(string? cloudId)
    {
        if (string.IsNullOrEmpty(cloudId)) return 0;
        var response = _videoProcessorLocalService.Repository.GetByCloudId(cloudId);
        return response.Success && response.ResponseObject != null ? response.ResponseObject.LocalId : 0;
    }

    /// <summary>
    /// For freshly-added motions referencing local images/videos that still need a cloud upload,
    /// subscribes to SyncCompleted on each dependency and writes the resolved CloudIds back onto
    /// the entity once all have synced.
    /// </summary>
    public void AttachPendingMotionInputMediaCloudIdSync(AiMotionVideoLocalEntity entity)
    {
        // Each reference whose media exists but has no cloud id gets a one-shot handler. Every
        // handler calls TryApply, which writes only when all ids have resolved, so the last
        // completion does the write. Example: two images and one video are pending, the first two
        // completions return early, and the third writes all three.
        if (entity == null) return;

        int pendingCount = 0;

        foreach (var id in entity.ReferenceImageLocalIds ?? new List<int>())
        {
            // Ids <= 0 and media missing from the repository get no subscription.
            var image = id > 0 ? _imageService.Repository.GetById(id) : null;
            if (image == null || !string.IsNullOrEmpty(image.CloudId)) continue;
            pendingCount++;

            EventHandler? handler = null;
            handler = (_, _) =>
            {
                image.SyncCompleted -= handler;
                TryApplyResolvedMotionInputMediaCloudIds(entity);
            };
            image.SyncCompleted += handler;
        }

        foreach (var id in entity.ReferenceVideoLocalIds ?? new List<int>())
        {
            var video = id > 0 ? _videoProcessorLocalService.Repository.GetById(id) : null;
            if (video == null || !string.IsNullOrEmpty(video.CloudId)) continue;
            pendingCount++;

            EventHandler? handler = null;
            handler = (_, _) =>
            {
                video.SyncCompleted -= handler;
                TryApplyResolvedMotionInputMediaCloudIds(entity);
            };
            video.SyncCompleted += handler;
        }
    }

    /// <summary>
    /// Both lists are rebuilt from current repository state on every call, in the same order as the
    /// local id lists, so their positions correspond.
    /// </summary>
    private void TryApplyResolvedMotionInputMediaCloudIds(AiMotionVideoLocalEntity entity)
    {
        var resolvedImageCloudIds = GetImageCloudIds(entity.ReferenceImageLocalIds);
        var resolvedVideoCloudIds = entity.ReferenceVideoLocalIds?.Select(id =>
        {
            var resp = id > 0 ? _videoProcessorLocalService.Repository.GetById(id) : null;
            return resp?.CloudId;
        }).Select(cid => cid ?? string.Empty).ToList();

        if (HasMissingCloudIds(resolvedImageCloudIds) || HasMissingCloudIds(resolvedVideoCloudIds))
            return;

        // A null local id list yields a null result, and the entity's existing cloud id list is
        // then left unchanged.
        if (resolvedImageCloudIds != null)
            entity.ReferenceImageCloudIds = resolvedImageCloudIds;

        if (resolvedVideoCloudIds != null)
            entity.ReferenceVideoCloudIds = resolvedVideoCloudIds;

        AiMotionVideoRepository.Update(entity, skipChangeTracking: true);
    }

    /// <summary>
    /// The junction insert is started on the thread pool and its result is not awaited.
    /// currentEventInfo is read when the task runs, not at this call.
    /// </summary>
    public void AddAiMotionVideoToCurrentEventByAiMotionVideoId(int aiMotionVideoLocalId)
    {
        var gal = AiMotionVideoRepository.GetById(aiMotionVideoLocalId);
        if (gal != null)
        {
            _ = Task.Run(() => AddAiMotionVideoToEventAsync(gal, currentEventInfo, null, insertFirst: true));

            if (gal.IsDefault)
            {
                // The id is copied into a local for the dispatcher lambda. The default list is
                // read and its change raised on the UI dispatcher. This happens whether or not the
                // junction insert succeeds.
                var localIdForFlag = gal.LocalId;
                _ = _uiDispatcher.InvokeAsync(() =>
                {
                    var defaultVm = DefaultAiMotionVideos.Where(x => x.LocalId == localIdForFlag).FirstOrDefault();
                    if (defaultVm != null)
                    {
                        defaultVm.AddedToCurrentEvent = true;
                        OnPropertyChanged(nameof(DefaultAiMotionVideos));
                    }
                });
            }
        }
    }

    /// <summary>
    /// Handles a junction that comes from the API. If the motion video is known locally, it is
    /// linked using the junction's cloud id.
    /// </summary>
    private async Task<bool> AddAiMotionVideoToEventAsync(AiMotionVideoEventJunctionDto juncFromApi, EntityDbInfo eventDbInfo)
    {
        var cloudSyncableRepositoryResponse = AiMotionVideoRepository.GetByCloudId(juncFromApi.AiMotionVideoCloudId);
        if (cloudSyncableRepositoryResponse.Success)
        {
            var gal = cloudSyncableRepositoryResponse.ResponseObject;
            return (await AddAiMotionVideoToEventAsync(gal, eventDbInfo, juncFromApi.CloudId)).Success;
        }
        else
        {
            // For an unknown motion video, only a RemoteOnly placeholder that is marked not ready
            // is inserted. No junction is created on this call, and the method returns false.
            AiMotionVideoLocalEntity newAiMotionVideoLocalEntity = new AiMotionVideoLocalEntity
            {
                CloudId = juncFromApi.AiMotionVideoCloudId,
                NotReadyToUse = true,
                CurrentSyncStatus = SyncStatus.RemoteOnly
            };
            AiMotionVideoRepository.Insert(newAiMotionVideoLocalEntity);
            return false;
        }
    }

    /// <summary>
    /// An existing link between this motion video and this event returns a failure with "Already
    /// exist!", so duplicates are never inserted.
    /// </summary>
    private async Task<RepositoryResponse<AiMotionVideoEventJunctionLocalEntity>> AddAiMotionVideoToEventAsync(AiMotionVideoLocalEntity aiAiMotionVideoLocalEntity, EntityDbInfo eventDBInfo, string? junctionCloudId = null, bool insertFirst = false)
    {
        if (AiMotionVideoEventJunctionRepository.GetByAiMotionVideoAndEventLocalId(aiAiMotionVideoLocalEntity.LocalId, eventDBInfo.LocalId) != null)
        {
            return new RepositoryResponse<AiMotionVideoEventJunctionLocalEntity>(false)
            {
                Message = "Already exist!"
            };
        }
        int sortOrder;
        if (insertFirst)
        {
            // insertFirst shifts the event's other motion videos so that position 0 is free for
            // the new junction. Otherwise the junction takes the sort order returned by the sort
            // call.
            ShiftAiMotionVideosForNewFirst(eventDBInfo.LocalId);
            sortOrder = 0;
        }
        else
        {
            sortOrder = SortAiMotionVideosOfCurrentEventAndGiveNewSortOrderId(eventDBInfo.LocalId);
        }
        var newJunction = new AiMotionVideoEventJunctionLocalEntity()
        {
            Name = string.Empty,
            AiMotionVideoLocalId = aiAiMotionVideoLocalEntity.LocalId,
            AiMotionVideoCloudId = aiAiMotionVideoLocalEntity.CloudId,
            EventLocalId = eventDBInfo.LocalId,
            EventCloudId = eventDBInfo.CloudId,
            GeneratedTime = DateTime.UtcNow,
            SortOrder = sortOrder,
            CurrentSyncStatus = SyncStatus.LocalOnly,
            UpdatedTime = DateTime.UtcNow
        };
        // A junction that already has a cloud id comes from the server, so it is marked Synced and
        // keeps that id.
        if (!string.IsNullOrEmpty(junctionCloudId))
        {
            newJunction.CurrentSyncStatus = SyncStatus.Synced;
            newJunction.CloudId = junctionCloudId;
        }
        var repositoryResponse = AiMotionVideoEventJunctionRepository.Insert(newJunction);
        if (!repositoryResponse.Success)
        {
            _logger.LogError("Failed to create junction for FaceSwapGallery: {ErrorMessage}", repositoryResponse.Message);
            return new RepositoryResponse<AiMotionVideoEventJunctionLocalEntity>(false);
        }
        // If the motion video has no cloud object yet, the junction waits for its sync. The
        // handler below then persists the updated junction.
        if (!aiAiMotionVideoLocalEntity.IsCloudObjectExist)
        {
            newJunction.AiMotionVideoSyncCompleted += NewJunction_AiMotionVideoSyncCompleted;
            newJunction.AttachAiMotionVideoSyncHandler(aiAiMotionVideoLocalEntity);
        }
        else
        {
            newJunction.AiMotionVideoCloudId = aiAiMotionVideoLocalEntity.CloudId;
            // Change tracking is skipped only when the junction came with a cloud id, which is the
            // Synced case.
            AiMotionVideoEventJunctionRepository.Update(newJunction, !string.IsNullOrEmpty(junctionCloudId));
        }
        // The junction's LocalId is available here because the insert above assigned it.
        RequestUpdateCurrentAiMotionVideoGalleryList(newJunction.LocalId);
        RequestUpdateAllLocalAiMotionVideosGalleryList(aiAiMotionVideoLocalEntity.LocalId);
        return repositoryResponse;
    }

    /// <summary>
    /// Persists the junction that the event passes in, with change tracking skipped.
    /// </summary>
    private void NewJunction_AiMotionVideoSyncCompleted(object? sender, AiMotionVideoEventJunctionLocalEntity e)
    {
        AiMotionVideoEventJunctionRepository.Update(e, skipChangeTracking: true);
    }
}
