/*
 * Removes AiMotionVideos from an event, keeps the event's junction SortOrder values compact,
 * forwards generate-result calls to ResultService, and sets cover aspect ratios. Both removal
 * entry points resolve the video entity, then its junction for an event, and pass the junction id
 * to DeleteFromCurrentEventByJuncId. That method deletes the junction row, removes its view model
 * from AiMotionVideosOfCurrentEvent, recompacts SortOrder for the current event and requests
 * gallery refreshes. In this code, the bound collections AiMotionVideosOfCurrentEvent and
 * DefaultAiMotionVideos are changed only inside _uiDispatcher callbacks, so those changes run
 * after the calling method returns.
 */
using GalriVio.AiMotionVideoLibrary.Core.Models.Api;
using GalriVio.Client.AiMotionVideoLibrary.Models.Entities;
using GalriVio.Client.AiMotionVideoLibrary.Models.ViewModels;
using GalriVio.Client.AiMotionVideoLibrary.Repositories;
using GalriVio.Client.AiMotionVideoLibrary.Tasks;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Enums;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using CommunityToolkit.Mvvm.ComponentModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GalriVio.Client.AiMotionVideoLibrary.Services;

public partial class AiMotionVideoService : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling member's name when no name is passed; the calls here
    /// pass the collection name explicitly, so the binding for that collection re-reads it.
    /// </summary>
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Sorts all junctions of the given event by their existing SortOrder and reassigns
    /// canonical sequential SortOrder (0..N-1), writing only the rows whose value changed.
    /// Returns the number of junctions remaining in the event.
    /// </summary>
    private int SortAiMotionVideosOfCurrentEventAndGiveNewSortOrderId(int eventLocalId)
    {
        // OrderBy is stable, so junctions that share a SortOrder keep the order the repository
        // returned them in and get adjacent slots.
        var siblings = AiMotionVideoEventJunctionRepository.GetListByEventLocalId(eventLocalId)
            .OrderBy(x => x.SortOrder)
            .ToList();

        var dirty = new List<AiMotionVideoEventJunctionLocalEntity>();
        // Example: SortOrders [0, 2, 5] become [0, 1, 2]; only the second and third rows go into
        // dirty and are written.
        for (var i = 0; i < siblings.Count; i++)
        {
            if (siblings[i].SortOrder != i)
            {
                siblings[i].SortOrder = i;
                dirty.Add(siblings[i]);
            }
        }

        // Unlike the shift method, this call is made even when dirty is empty.
        AiMotionVideoEventJunctionRepository.UpdateMany(dirty);
        // The count is the number of junctions left after the removal, which is also one past the
        // highest slot now in use.
        return siblings.Count;
    }

    /// <summary>
    /// Moves every junction of the given event to the slots 1..N in their current order,
    /// leaving slot 0 free for a new first item.
    /// </summary>
    private void ShiftAiMotionVideosForNewFirst(int eventLocalId)
    {
        // Example: SortOrders [0, 1, 2] become [1, 2, 3], so all three rows are written; [1, 2, 3]
        // would write nothing.
        var siblings = AiMotionVideoEventJunctionRepository.GetListByEventLocalId(eventLocalId)
            .OrderBy(x => x.SortOrder)
            .ToList();

        var dirty = new List<AiMotionVideoEventJunctionLocalEntity>();
        for (var i = 0; i < siblings.Count; i++)
        {
            // Each item gets a unique slot 1..N — slot 0 stays free for the new insertion.
            var desiredSortOrder = i + 1;
            if (siblings[i].SortOrder != desiredSortOrder)
            {
                siblings[i].SortOrder = desiredSortOrder;
                dirty.Add(siblings[i]);
            }
        }
        // The write is skipped when every junction is already in its target slot.
        if (dirty.Count > 0)
        {
            AiMotionVideoEventJunctionRepository.UpdateMany(dirty);
        }
    }

    #region Remove

    private void DeleteFromEventByAiMotionVideoId(string aiMotionVideoCloudId, int eventLocalId)
    {
        // The cloud id lookup returns a response wrapper; a missing video gives a null
        // ResponseObject and ends the call without changes.
        var entity = AiMotionVideoRepository.GetByCloudId(aiMotionVideoCloudId).ResponseObject;

        if (entity == null)
        {
            return;
        }

        // The junction links this video to the given event; with no link there is nothing to
        // remove, and the default-video flag is left as it is.
        var junction = AiMotionVideoEventJunctionRepository.GetByAiMotionVideoAndEventLocalId(entity!.LocalId, eventLocalId);

        if (junction == null)
        {
            return;
        }

        DeleteFromCurrentEventByJuncId(junction.LocalId);

        // Default videos have a view model in DefaultAiMotionVideos whose AddedToCurrentEvent flag
        // must be cleared so the list shows the video as not added to the event.
        if (entity.IsDefault)
        {
            // Sync popup flag
            var targetLocalIdForFlag = entity.LocalId;
            _uiDispatcher.InvokeAsync(() =>
            {
                var viewModel = DefaultAiMotionVideos
                    .Where(x => x.LocalId == targetLocalIdForFlag)
                    .FirstOrDefault();

                if (viewModel != null)
                {
                    viewModel.AddedToCurrentEvent = false;
                    OnPropertyChanged(nameof(DefaultAiMotionVideos));
                }

            });
        }
    }

    /// <summary>
    /// Same as the cloud id variant, but finds the video by local id and always targets the current
    /// event, using event id 0 when no event is loaded.
    /// </summary>
    public void DeleteFromCurrentEventByAiMotionVideoId(int aiMotionVideoLocalId)
    {
        var entity = AiMotionVideoRepository.GetById(aiMotionVideoLocalId);

        if (entity == null)
        {
            return;
        }

        var junction = AiMotionVideoEventJunctionRepository.GetByAiMotionVideoAndEventLocalId(entity!.LocalId, currentEventInfo?.LocalId ?? 0);

        if (junction == null)
        {
            return;
        }

        DeleteFromCurrentEventByJuncId(junction.LocalId);

        if (entity.IsDefault)
        {
            // Sync popup flag
            var targetLocalIdForFlag = entity.LocalId;
            _uiDispatcher.InvokeAsync(() =>
            {
                var viewModel = DefaultAiMotionVideos
                    .Where(x => x.LocalId == targetLocalIdForFlag)
                    .FirstOrDefault();

                if (viewModel != null)
                {
                    viewModel.AddedToCurrentEvent = false;
                    OnPropertyChanged(nameof(DefaultAiMotionVideos));
                }

            });
        }
    }

    public void DeleteFromCurrentEventByJuncId(int juncLocalId)
    {
        // Works from the junction id alone, so both removal paths above and direct callers share
        // the same cleanup.
        var junciton = AiMotionVideoEventJunctionRepository.GetById(juncLocalId);

        if (junciton == null)
        {
            return;
        }

        // A junction that exists in the cloud gets a delete request through the repository; a
        // local-only junction is deleted directly.
        if (junciton.IsCloudObjectExist)
        {
            AiMotionVideoEventJunctionRepository.DeleteRequest(junciton);
        }
        else
        {
            AiMotionVideoEventJunctionRepository.Delete(junciton);
        }

        // Sync the UI list on the UI thread so a viewmodel inserted concurrently can't be iterated mid-remove.
        var juncLocalIdForRemove = junciton.LocalId;
        // The local id is copied before dispatch so the lambda does not capture the entity itself;
        // view models in AiMotionVideosOfCurrentEvent are matched on the junction's LocalId.
        _uiDispatcher.InvokeAsync(() =>
        {
            // ToList copies the matches first, because removing items from the collection while
            // enumerating it directly would throw.
            foreach (var receipe in AiMotionVideosOfCurrentEvent
                .Where(x => x.LocalId == juncLocalIdForRemove)
                .ToList())
            {
                AiMotionVideosOfCurrentEvent.Remove(receipe);
            }

            OnPropertyChanged(nameof(AiMotionVideosOfCurrentEvent));
        });

        // Recompact SortOrder so deleting an item from the middle doesn't leave a numeric hole.
        // Only the rows whose SortOrder changes are written.
        SortAiMotionVideosOfCurrentEventAndGiveNewSortOrderId(currentEventInfo?.LocalId ?? 0);

        // The gallery refreshes are requested after the deletion and the SortOrder compaction, so
        // they see the updated rows.
        RequestUpdateCurrentAiMotionVideoGalleryList(juncLocalId);
        RequestUpdateAllLocalAiMotionVideosGalleryList(-1);
    }

    #endregion

    #region Other Methods

    /// <summary>
    /// These members pass calls straight to ResultService, which creates, configures, runs and
    /// totals generate results.
    /// </summary>
    public AiMotionVideoGenerateResultLocalEntity GenerateResult(int captureResultLocalId)
    {
        return ResultService.GenerateResult(captureResultLocalId);
    }

    public void SetRequest(AiMotionVideoGenerateResultLocalEntity aiMotionVideoResult, AiMotionVideoGenerateRunRequest request)
    {
        ResultService.SetRequest(aiMotionVideoResult, request);
    }

    public void SetInputImage(AiMotionVideoGenerateResultLocalEntity aiMotionVideoResult, Client.ImageProcessorLibrary.Models.Entities.ImageLocalEntity image)
    {
        ResultService.SetInputImage(aiMotionVideoResult, image);
    }

    public void SetInputCloudId(AiMotionVideoGenerateResultLocalEntity aiMotionVideoResult, string cloudId)
    {
        ResultService.SetInputCloudId(aiMotionVideoResult, cloudId);
    }

    public void RunResult(AiMotionVideoGenerateResultLocalEntity aiMotionVideoResult, Action<AiMotionVideoGenerateResultLocalEntity> processCompletedAction)
    {
        ResultService.RunResult(aiMotionVideoResult, processCompletedAction);
    }

    public float GetTotalConsumedCreditsByIds(List<int> resultIds)
    {
        return ResultService.GetTotalConsumedCreditsByIds(resultIds);
    }

    #endregion

    #region Tasks

    internal async Task RunPullMediaAsync(AiMotionVideoLocalEntity entity)
    {
        // The task receives both ids and the repository, so it works against stored rows rather
        // than the passed object.
        var task = new AiMotionVideoPullMediasTask(entity.CloudId,entity.LocalId, AiMotionVideoRepository);
        await task.RunAsync();
        // The ratio is read only after the pull task completes, and it is set on the caller's
        // entity instance; no repository write happens in this method.
        ApplyCoverAspectRatio(entity);
    }

    /// <summary>
    /// Re-checks every AiMotionVideo whose cover ratio is unset or still on the default 1:1
    /// against its cover entity and stores the cover's real ratio where it differs.
    /// </summary>
    public void MigrateCoverAspectRatios()
    {
        // Any exception ends the pass silently; entities updated before it stay updated, and the
        // counters are local and not returned.
        try
        {
            // Null and soft-deleted rows are filtered out before the loop.
            var allAiMotionVideos = AiMotionVideoRepository.GetAll()
                .Where(x => x != null && !x.Deleted)
                .ToList();
            _ = allAiMotionVideos.Count;
            var skipped = 0;
            var repaired = 0;
            var indeterminate = 0;

            foreach (var entity in allAiMotionVideos)
            {
                // Example: ratios 0, 1.0 and 1.0005 are all revisited, while 0.5625 is left alone.
                var currentRatio = entity.CoverAspectRatio;

                // Only revisit anything still on the default. Stored 16:9 / 9:16 etc. are respected.
                if (currentRatio <= 0 || Math.Abs(currentRatio - 1.0) < 0.001)
                {
                    skipped++;
                    // With no cover media id the ratio cannot be resolved, so the entity is
                    // counted as indeterminate and stays unchanged.
                    if (entity.CoverMediaLocalId <= 0)
                    {
                        indeterminate++;
                        continue;
                    }

                    double resolvedRatio = 0;
                    // The cover id refers to the video repository or the image repository
                    // depending on CoverMediaType; any type other than Video is looked up as an
                    // image.
                    if (entity.CoverMediaType == MediaType.Video)
                    {
                        var cover = _videoProcessorLocalService.Repository.GetById(entity.CoverMediaLocalId);
                        if (cover != null && cover.Width > 0 && cover.Height > 0)
                        {
                            resolvedRatio = cover.AspectRatio;
                        }
                    }
                    else
                    {
                        var cover = _imageService.Repository.GetById(entity.CoverMediaLocalId);
                        if (cover != null && cover.Width > 0 && cover.Height > 0)
                        {
                            resolvedRatio = cover.AspectRatio;
                        }
                    }

                    // A missing cover or one with zero width or height leaves resolvedRatio at 0,
                    // and the stored value is kept.
                    if (resolvedRatio <= 0)
                    {
                        indeterminate++;
                        continue;
                    }
                    // When the cover really is square (within 0.001), nothing is written.
                    if (Math.Abs(resolvedRatio - currentRatio) < 0.001)
                    {
                        continue;
                    }

                    // Unlike ApplyCoverAspectRatio, this path persists the new ratio immediately.
                    entity.CoverAspectRatio = resolvedRatio;
                    AiMotionVideoRepository.Update(entity, true);
                    repaired++;
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Sets the AiMotionVideo's cover ratio from the width and height stored on its cover
    /// image or video entity.
    /// </summary>
    private void ApplyCoverAspectRatio(AiMotionVideoLocalEntity entity)
    {
        // Nothing happens for a null entity or one without a cover id, so the existing ratio is
        // kept.
        if (entity == null || entity.CoverMediaLocalId <= 0)
        {
            return;
        }
        // It uses the same repository choice and dimension checks as the migration, but it does
        // not skip ratios already set.
        if (entity.CoverMediaType == MediaType.Video)
        {
            var coverVideo = _videoProcessorLocalService.Repository.GetById(entity.CoverMediaLocalId);
            if (coverVideo != null && coverVideo.Width > 0 && coverVideo.Height > 0)
            {
                entity.CoverAspectRatio = coverVideo.AspectRatio;
            }
        }
        else
        {
            var coverImage = _imageService.Repository.GetById(entity.CoverMediaLocalId);
            if (coverImage != null && coverImage.Width > 0 && coverImage.Height > 0)
            {
                entity.CoverAspectRatio = coverImage.AspectRatio;
            }
        }
    }

    #endregion
}
