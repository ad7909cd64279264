/*
 * Pulls an event's AI motion video links from the cloud and reconciles the local junction table
 * with them, then refreshes the gallery when anything changed. It also deletes motion videos
 * locally and in the cloud, and queues debounced refreshes of the favorites gallery. The pull
 * removes stale cloud-backed links, then updates or adds links in cloud sort order, then realigns
 * local sort orders if any link was added. Deletion handles junctions first and only then the
 * video, and refreshes three gallery lists.
 */
using GalriVio.AiMotionVideoLibrary.Core.Models.Api;
using GalriVio.Client.AiMotionVideoLibrary.Models.Entities;
using GalriVio.Client.AiMotionVideoLibrary.Repositories;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.UserDataLibrary.Core.Models;
using Microsoft.Extensions.Logging;
using System.ComponentModel;

namespace GalriVio.Client.AiMotionVideoLibrary.Services;

public partial class AiMotionVideoService : INotifyPropertyChanged
{
    private async Task ProcessGetEventAiMotionsGalleryAsync(GetRequest request, CancellationToken token)
    {
        if (request?.DbInfo == null)
            return;
        if (string.IsNullOrEmpty(request?.DbInfo?.CloudId))
            return;
        if (string.IsNullOrEmpty(_auth.UserId))
            return;

        _ = AiMotionVideoRepository.GetAll().Select(x => new EntityVersionCheckModel()
        {
            CloudId = x.CloudId,
            VersionNumber = x.ActiveServerVersion
        }).ToList();

        var getRequest = new GetEventAiMotionsRequest
        {
            EventCloudId = request.DbInfo.CloudId
        };

        // The user id is captured before the await so the response can be checked against the
        // account that made the request.
        var requestUserId = _auth.UserId;

        var response = await _apiClientService.SendPostRequest
            <GetEventAiMotionsRequest, GetEventAiMotionResponse>
            ("aimotionvideo/getmotioneventjuncs", getRequest);

        // If the signed-in account changed while awaiting, the response belongs to another user
        // and is dropped before any local write.
        if (!string.Equals(_auth.UserId, requestUserId, StringComparison.Ordinal))
        {
            System.Diagnostics.Trace.WriteLine("[TENANTGUARD] GetEventMotionJuncs cevabi atildi: istek sirasinda hesap degisti");
            return;
        }
        if (!response.Success)
            return;

        var listChanged = false;
        var addedFromCloud = false;

        var newJuncOfEvent = response.Junc;

        if (newJuncOfEvent == null)
            return;

        var newMotionIds = newJuncOfEvent.Select(x => x.AiMotionVideoCloudId).ToList();

        var allJuncs = AiMotionVideoEventJunctionRepository.GetListByEventLocalId(request.DbInfo.LocalId);

        // An empty cloud list never removes cloud-backed local links: with no cloud links and some
        // cloud-backed local ones this branch is skipped, and with none the filter finds nothing.
        // For example, cloud [A,B] and cloud-backed local A,B,C removes C only.
        if (newJuncOfEvent.Count != 0 || !allJuncs.Any(x => x.IsCloudObjectExist))
        {
            var missingMotionIds = allJuncs
                .Where(x => x.IsCloudObjectExist && x.IsAiMotionVideoCloudIdExist && !newMotionIds.Contains(x.AiMotionVideoCloudId))
                .ToList();

            var missingCount = missingMotionIds.Count;

            foreach (var junc in missingMotionIds)
            {
                DeleteFromEventByAiMotionVideoId(junc.AiMotionVideoCloudId, request.DbInfo.LocalId);
            }
        }

        foreach (var item in newJuncOfEvent.OrderBy(x => x.SortOrder).ToList())
        {
            var getLocalJuncResult = AiMotionVideoEventJunctionRepository.GetByAiMotionVideoAndEventCloudId(item.AiMotionVideoCloudId, request.DbInfo.CloudId);

            if (getLocalJuncResult.Success)
            {
                var updateNeed = false;
                var localJunc = getLocalJuncResult.ResponseObject;

                // Times are compared in UTC; a local link edited more recently than the cloud copy
                // keeps its name and sort order.
                var skipLocalJuncUpdate = localJunc.UpdatedTime.ToUniversalTime() > item.UpdatedTime.ToUniversalTime();
                if (!skipLocalJuncUpdate)
                {
                    if (item.Name != null && !item.Name.Equals(localJunc.Name))
                    {
                        localJunc.Name = item.Name;
                        listChanged = true;
                        updateNeed = true;
                    }
                    if (item.SortOrder != localJunc.SortOrder)
                    {
                        localJunc.SortOrder = item.SortOrder;
                        listChanged = true;
                        updateNeed = true;
                    }
                }
                // The junction is saved and marked as pulled only when its name or sort order
                // actually changed.
                if (updateNeed)
                {
                    AiMotionVideoEventJunctionRepository.Update(localJunc);
                    AiMotionVideoEventJunctionRepository.MarkAsPulled(localJunc);
                }
            }
            else
            {
                // A cloud link with no local match is added; only a true result sets the flag that
                // triggers sort realignment.
                var addAiMotionVideoToEventAsyncResult = await AddAiMotionVideoToEventAsync(item, request.DbInfo);
                if (addAiMotionVideoToEventAsyncResult)
                    addedFromCloud = true;
            }
        }

        if (addedFromCloud)
        {
            // Maps each cloud video id to its sort order; empty ids are skipped and TryAdd keeps
            // the first order seen for a duplicate id.
            var cloudSortOrderByAiMotionVideoCloudId = new Dictionary<string, int>();
            foreach (var cloudJunc in newJuncOfEvent)
            {
                if (!string.IsNullOrEmpty(cloudJunc.AiMotionVideoCloudId))
                    cloudSortOrderByAiMotionVideoCloudId.TryAdd(cloudJunc.AiMotionVideoCloudId, cloudJunc.SortOrder);
            }

            var jointList = JunctionCloudOrder.AlignToCloudOrder(
            AiMotionVideoEventJunctionRepository.GetListByEventLocalId(request.DbInfo.LocalId),
            x => x.AiMotionVideoCloudId,
            x => x.SortOrder,
            (x, order) => x.SortOrder = order,
            cloudSortOrderByAiMotionVideoCloudId);
            foreach (var junc in jointList)
            {
                // Realigned junctions are saved with change tracking skipped, and any realigned
                // junction counts as a list change.
                AiMotionVideoEventJunctionRepository.Update(junc, skipChangeTracking: true);
            }
            if (jointList.Count > 0)
                listChanged = true;
        }

        if (listChanged)
        {
            RequestUpdateCurrentAiMotionVideoGalleryList();
        }
    }
    public async Task DeleteAsync(AiMotionVideoLocalEntity? entity)
    {
        if (entity == null)
            return;

        // Cloud-backed junctions only get a delete request, while local-only ones are removed at
        // once.
        var junctions = AiMotionVideoEventJunctionRepository.GetListByAiMotionVideoLocalId(entity.LocalId);
        foreach (var junc in junctions)
        {
            if (junc.IsCloudObjectExist)
                AiMotionVideoEventJunctionRepository.DeleteRequest(junc);
            else
                AiMotionVideoEventJunctionRepository.Delete(junc);
        }

        // The video is removed outright only when it had no junctions and no cloud copy; otherwise
        // a delete request is stored and the cloud delete is attempted.
        if (junctions.Count == 0 && !entity.IsCloudObjectExist)
            AiMotionVideoRepository.Delete(entity);
        else
        {
            AiMotionVideoRepository.DeleteRequest(entity);
            await DeleteCloudAsync(entity);
        }

        // All three gallery lists are refreshed with this video's local id, whichever delete path
        // ran.
        RequestUpdateCurrentAiMotionVideoGalleryList(entity.LocalId);
        RequestUpdateAllLocalAiMotionVideosGalleryList(entity.LocalId);
        RequestUpdateFavoritesAiMotionVideosGalleryList(entity.LocalId);
    }
    private async Task DeleteCloudAsync(AiMotionVideoLocalEntity effect)
    {
        if (string.IsNullOrEmpty(_auth.UserId))
            return;
        // Only a video owned by the signed-in user is deleted in the cloud; the request carries
        // its current server version and cloud id.
        if (!effect.IsOwnedByUser(_auth.UserId))
            return;

        var request = new GetAiMotionRequest
        {
            CurrentServerVersion = effect.ActiveServerVersion,
            CloudId = effect.CloudId
        };

        var response = await _apiClientService.SendPostRequest<GetAiMotionRequest, GetAiMotionResponse>("aimotionvideo/deletemotion", request);

        if (effect == null)
            return;

        // On success the cloud id is cleared and the entity is saved as deleted with CloudDeleted
        // status.
        if (response.Success)
        {
            effect.CloudId = null;
            effect.Deleted = true;
            effect.CurrentSyncStatus = SyncStatus.CloudDeleted;
            AiMotionVideoRepository.Update(effect);
        }
    }

    public void RequestUpdateFavoritesAiMotionVideosGalleryList(int aiMotionVideoLocalId = -1)
    {
        // The id defaults to -1; TryAdd ignores an id already queued, and the debouncer receives
        // the same id.
        updateFavoritesAiMotionVideoGalleryForceIds.TryAdd(aiMotionVideoLocalId, 0);
        _updateFavoriteAiMotionVideosDebouncer.Request(aiMotionVideoLocalId);
    }
}
