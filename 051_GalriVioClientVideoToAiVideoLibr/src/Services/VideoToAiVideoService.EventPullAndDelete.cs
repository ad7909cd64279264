/*
 * Reconciles the local junction rows between one event and its AI videos with the cloud list for
 * that event. Cloud-backed rows missing from the cloud answer are deleted, rows the cloud has
 * changed get its name and sort order, unknown ones are added, and after any addition the whole
 * event is realigned to cloud order. It also deletes an AI video: its junctions and the entity are
 * either removed locally or marked for deletion, and a cloud delete is sent when the entity is
 * marked. Gallery refreshes go through request methods, and the favorites one is debounced.
 */
using System.ComponentModel;
using System.Diagnostics;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.Client.VideoToAiVideoLibrary.Models.Entities;
using GalriVio.Client.VideoToAiVideoLibrary.Repositories;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Api;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;

namespace GalriVio.Client.VideoToAiVideoLibrary.Services;

public partial class VideoToAiVideoService : INotifyPropertyChanged
{
    /// <summary>
    /// Does nothing without a local event that has a cloud id and a signed-in user, and stops
    /// quietly on a failed or null response.
    /// </summary>
    private async Task ProcessGetEventAiVideosGalleryAsync(GetRequest request, CancellationToken token)
    {
        if (request?.DbInfo == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(request?.DbInfo?.CloudId))
        {
            return;
        }

        if (string.IsNullOrEmpty(_auth.UserId))
        {
            return;
        }

        var dataTosend = new GetEventVideoToAiVideosRequest()
        {
            EventCloudId = request.DbInfo.CloudId,
        };

        // The user id is captured before the await so that a response arriving after an account
        // switch can be recognised and dropped.
        var requestUserId = _auth.UserId;

        var result = await _apiClientService.SendPostRequest<GetEventVideoToAiVideosRequest, GetEventVideoToAiVideoResponse>(
            "videotoaivideo/getaivideoeventjuncs",
            dataTosend,
            60);

        if (!string.Equals(_auth.UserId, requestUserId, StringComparison.Ordinal))
        {
            Trace.WriteLine("[TENANTGUARD] GetEventAiVideoJuncs cevabi atildi: istek sirasinda hesap degisti");
            return;
        }

        if (!result.Success)
        {
            return;
        }

        var listChanged = false;
        var addedFromCloud = false;

        var newJuncOfEvent = result.Junc;
        if (newJuncOfEvent == null)
        {
            return;
        }

        // Cloud ids from the response, used below to find local rows the cloud no longer lists.
        var newAiVideoIds = newJuncOfEvent.Select(x => x.VideoToAiVideoCloudId).ToList();
        var localJuncOfEvent = VideoToAiVideoEventJunctionRepository.GetListByEventLocalId(request.DbInfo.LocalId);

        // Example: cloud returns [A] while local holds cloud-backed A and B, so B is deleted.
        // Cloud returns [] while local holds cloud-backed A, so this pass is skipped and A stays.
        if (newJuncOfEvent.Count != 0 || !localJuncOfEvent.Any(x => x.IsCloudObjectExist))
        {
            // Haritsiz (Junc:[]) cevap yerel tum satirlari silerdi. Junc:[] hem
            // gercek "event'te ai video yok" sinyali hem de GetAIVideoEvent'in
            // (cloudId bos/uyuyor degil) istegi atlayip gonderdigi sentinel olabiliyor;
            // lokal satir varsa her ikisini ayirdetmek guvenli degil, bos donus bu turda atlanir.
            var toDeleteToAiVideoJuncsList = localJuncOfEvent.Where(x =>
                x.IsCloudObjectExist &&
                x.IsVideoToAiVideoCloudIdExist &&
                !newAiVideoIds.Contains(x.VideoToAiVideoCloudId)).ToList();

            if (toDeleteToAiVideoJuncsList.Count > 0)
            {
                Debug.WriteLine($"GetAIVideoEvent sync. {toDeleteToAiVideoJuncsList.Count} toAiVideoJunc will be deleted locally.");
            }

            foreach (var juncToDelete in toDeleteToAiVideoJuncsList)
            {
                DeleteFromEventByVideoToAiVideoCloudId(juncToDelete.VideoToAiVideoCloudId, request.DbInfo.LocalId);
            }
        }

        // Walking the cloud list in ascending SortOrder means missing rows are added in cloud
        // order.
        foreach (var juncOfInterest in newJuncOfEvent.OrderBy(x => x.SortOrder).ToList())
        {
            var localVideoToAiVideoJunc = VideoToAiVideoEventJunctionRepository
                .GetByVideoToAiVideoAndEventCloudId(juncOfInterest.VideoToAiVideoCloudId, request.DbInfo.CloudId);

            if (localVideoToAiVideoJunc.Success)
            {
                var junkNeedsUpdate = false;
                var localVideoToAiVideoJuncInfo = localVideoToAiVideoJunc.ResponseObject;

                // The cloud wins on equal timestamps, so local 10:00 against cloud 10:00 still
                // takes the cloud values. Only a strictly newer local row keeps its own fields.
                if (localVideoToAiVideoJuncInfo.UpdatedTime.ToUniversalTime() <= juncOfInterest.UpdatedTime.ToUniversalTime())
                {
                    // A null cloud name never clears the local name.
                    if (juncOfInterest.Name != null && !juncOfInterest.Name.Equals(localVideoToAiVideoJuncInfo.Name))
                    {
                        localVideoToAiVideoJuncInfo.Name = juncOfInterest.Name;
                        listChanged = true;
                        junkNeedsUpdate = true;
                    }

                    if (juncOfInterest.SortOrder != localVideoToAiVideoJuncInfo.SortOrder)
                    {
                        localVideoToAiVideoJuncInfo.SortOrder = juncOfInterest.SortOrder;
                        listChanged = true;
                        junkNeedsUpdate = true;
                    }
                }

                // The row is saved and marked as pulled only when the name or the sort order
                // actually changed.
                if (junkNeedsUpdate)
                {
                    VideoToAiVideoEventJunctionRepository.Update(localVideoToAiVideoJuncInfo, false);
                    VideoToAiVideoEventJunctionRepository.MarkAsPulled(localVideoToAiVideoJuncInfo);
                }
            }
            else
            {
                // Only a successful add sets addedFromCloud, which triggers the realignment below.
                if (await AddVideoToAiVideoToEventAsync(juncOfInterest, request.DbInfo))
                {
                    addedFromCloud = true;
                }
            }
        }

        if (addedFromCloud)
        {
            // Junctions with an empty cloud id are skipped. TryAdd keeps the first sort order when
            // a cloud id repeats.
            var cloudSortOrderByVideoToAiVideoId = new Dictionary<string, int>();
            foreach (var juncInfo in newJuncOfEvent)
            {
                if (!string.IsNullOrEmpty(juncInfo.VideoToAiVideoCloudId))
                {
                    cloudSortOrderByVideoToAiVideoId.TryAdd(juncInfo.VideoToAiVideoCloudId, juncInfo.SortOrder);
                }
            }

            // Works on a fresh read of the event's local rows, which includes the ones just added.
            // Each junction it returns is saved.
            var updatedJunctions = JunctionCloudOrder.AlignToCloudOrder(
                VideoToAiVideoEventJunctionRepository.GetListByEventLocalId(request.DbInfo.LocalId),
                x => x.VideoToAiVideoCloudId,
                x => x.SortOrder,
                (x, order) => x.SortOrder = order,
                cloudSortOrderByVideoToAiVideoId);
            foreach (var updatedJunction in updatedJunctions)
            {
                VideoToAiVideoEventJunctionRepository.Update(updatedJunction, true);
            }

            if (updatedJunctions.Count > 0)
            {
                listChanged = true;
            }
        }

        // A single list refresh covers every change made in this pass.
        if (listChanged)
        {
            RequestUpdateCurrentVideoToAiVideoGalleryList();
        }
    }

    /// <summary>
    /// Null input is ignored. After deletion the current, all-local and favorites lists are all
    /// asked to refresh for this entity.
    /// </summary>
    public async Task DeleteAsync(VideoToAiVideoLocalEntity entity)
    {
        if (entity == null)
        {
            return;
        }

        var juncs = VideoToAiVideoEventJunctionRepository.GetListByVideoToAiVideoLocalId(entity.LocalId);

        foreach (var junc in juncs)
        {
            // A junction that exists in the cloud gets a delete request, while a local-only
            // junction is removed outright.
            if (junc.IsCloudObjectExist)
            {
                VideoToAiVideoEventJunctionRepository.DeleteRequest(junc);
            }
            else
            {
                VideoToAiVideoEventJunctionRepository.Delete(junc);
            }
        }

        // The entity is removed outright only when it had no junctions and no cloud object.
        // Example: one local-only junction makes Count 1, so the entity is still marked and the
        // cloud delete is attempted.
        if (juncs.Count == 0 && !entity.IsCloudObjectExist)
        {
            VideoToAiVideoRepository.Delete(entity);
        }
        else
        {
            VideoToAiVideoRepository.DeleteRequest(entity);

            await DeleteCloudAsync(entity);
        }

        RequestUpdateCurrentVideoToAiVideoGalleryList(entity.LocalId);
        RequestUpdateAllLocalVideoToAiVideosGalleryList(entity.LocalId);
        RequestUpdateFavoritesVideoToAiVideosGalleryList(entity.LocalId);
    }

    /// <summary>
    /// Skipped when nobody is signed in or the signed-in user does not own the entity. The request
    /// carries the entity's active server version and cloud id.
    /// </summary>
    private async Task DeleteCloudAsync(VideoToAiVideoLocalEntity effect)
    {
        if (string.IsNullOrEmpty(_auth.UserId))
        {
            return;
        }

        if (!effect.IsOwnedByUser(_auth.UserId))
        {
            return;
        }

        var dataTosend = new GetVideoToAiVideoRequest
        {
            CurrentServerVersion = effect.ActiveServerVersion,
            CloudId = effect.CloudId,
        };

        var result = await _apiClientService.SendPostRequest<GetVideoToAiVideoRequest, GetVideoToAiVideoResponse>(
            "videotoaivideo/deleteaivideo",
            dataTosend,
            60);

        if (effect == null)
        {
            return;
        }

        // On success the cloud id is cleared and the entity is saved as deleted with CloudDeleted
        // status. On failure the entity is left unchanged.
        if (result.Success)
        {
            effect.CloudId = null;
            effect.Deleted = true;
            effect.CurrentSyncStatus = SyncStatus.CloudDeleted;

            VideoToAiVideoRepository.Update(effect, false);
        }
    }


    /// <summary>
    /// -1 is the default id. TryAdd keeps one entry per id however often it is requested, and the
    /// debouncer receives every request.
    /// </summary>
    public void RequestUpdateFavoritesVideoToAiVideosGalleryList(int videoToAiVideoLocalId = -1)
    {
        updateFavoritesVideoToAiVideoGalleryForceIds.TryAdd(videoToAiVideoLocalId, 0);
        _updateFavoriteVideoToAiVideosDebouncer.Request(videoToAiVideoLocalId);
    }
}
