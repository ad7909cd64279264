/*
 * Keeps local AI effect data in step with the cloud along two paths: reconciling one event's
 * effect junctions with the server list, and pulling a batch of public effects into the local
 * repository as staged entities. The public Request methods only post to coalescers or debouncers,
 * which later drive the Process methods. The event path runs in a fixed order: remove stale
 * junctions, re-sort local ones, apply server names and orders, add missing ones, dedupe, then
 * realign to cloud order. Both pulls read the shared `_auth.UserId`, and the public pull also
 * reads `PublicEffectRequestCount` and serialises on `_lock`.
 */
using System.Diagnostics;
using GalriVio.Client.AiEffectLibrary.Models.Entities;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Services;

namespace GalriVio.Client.AiEffectLibrary.Services;

using System.ComponentModel;
using System.Text.Json;
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.AiEffectLibrary.Core.Models.Api;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.Client.ApiClientLibrary.Models;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.ImageProcessorLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.UserDataLibrary.Core.Models;
using Microsoft.Extensions.Logging;
using GalriVio.MediaTransformersBaseLibrary.Core.Extensions;

public partial class AiEffectService : INotifyPropertyChanged
{
    /// <summary>
    /// Does nothing unless the request carries an event with a cloud id and a user is signed in.
    /// </summary>
    private async Task ProcessGetEventAiMotionsGalleryAsync(AiEffectService.GetRequest request, CancellationToken token)
    {
        if (request?.DbInfo is null) return;
        if (string.IsNullOrEmpty(request?.DbInfo?.CloudId)) return;
        if (string.IsNullOrEmpty(_auth.UserId)) return;


        var dtos = AiEffectRepository.GetAll()
            .Select(x => new EntityVersionCheckModel
            {
                CloudId = x.CloudId,
                VersionNumber = x.ActiveServerVersion
            }).ToList();

        GetEventAiEffectsRequest req = new GetEventAiEffectsRequest
        {
            EventCloudId = request.DbInfo.CloudId
        };

        // The user id is captured before the awaited call so that a response arriving after an
        // account switch is discarded instead of being written into the new account's data.
        var requestUserId = _auth.UserId; // hesap-geçiş guard'ı
        GetEventAiEffectsResponse response = await _apiClientService.SendPostRequest<GetEventAiEffectsRequest, GetEventAiEffectsResponse>("aieffect/geteventeffects", req, TimeoutSeconds: 60);
        if (!string.Equals(_auth.UserId, requestUserId, StringComparison.Ordinal))
        {
            Trace.WriteLine("[TENANTGUARD] GetEventEffectJuncs cevabi atildi: istek sirasinda hesap degisti");
            return;
        }
        if (!response.Success) return;

        var changed = false;
        var addedFromCloud = false;

        var newJuncOfEvent = response.Juncs;
        if (newJuncOfEvent == null) return;
        var newMotionIds = newJuncOfEvent.Select(x => x.EffectCloudId).ToList();
        var currentJuncs = AiEffectEventJunctionRepository.GetListByEventLocalId(request.DbInfo.LocalId);
        // An empty server list while cloud-backed junctions exist locally is not trusted, so
        // nothing is deleted. For example, three local cloud junctions and zero from the server
        // keeps all three.
        if (newJuncOfEvent.Count == 0 && currentJuncs.Any(x => x.IsCloudObjectExist))
        {
            // bos cevap -> yerelde var; silme.
        }
        else
        {
            // Only junctions that exist in the cloud, carry an effect cloud id and are missing
            // from the server list are removed. Local-only junctions are never removed here.
            var toRemoveLocally = currentJuncs.Where(x =>
                 x.IsCloudObjectExist &&
                 x.IsEffectCloudIdExist &&
                 !newMotionIds
                     .Contains(x.EffectCloudId)).ToList();

            if (toRemoveLocally.Count > 0)
            {
                foreach (var toRemove in toRemoveLocally)
                {
                    DeleteFromEventByEffectId(toRemove.EffectCloudId, request.DbInfo.LocalId);
                }
            }
        }

        SortEffectsOfCurrentEventAndGiveNewSortOrderId(request.DbInfo.LocalId);

        // Server sort orders are renumbered to a contiguous 0..n-1 after ordering. For example, 5,
        // 2, 9 becomes 2→0, 5→1, 9→2, so gaps on the server do not leak into local orders.
        var newJuncOfEventOrdered = newJuncOfEvent.OrderBy(x => x.SortOrder).ToList();
        for (var i = 0; i < newJuncOfEventOrdered.Count(); i++)
        {
            newJuncOfEventOrdered[i].SortOrder = i;
        }
        foreach (var juncFromServer in newJuncOfEventOrdered.ToList())
        {
            // A failed lookup by effect and event cloud id means the junction is not local yet, so
            // it is added.
            var repoResp = AiEffectEventJunctionRepository.GetByAiEffectAndEventCloudId(juncFromServer.EffectCloudId, request.DbInfo.CloudId);
            if (!repoResp.Success)
            {
                if (await AddEffectToEventAsync(juncFromServer, request.DbInfo))
                    addedFromCloud = true;
            }
            else
            {
                var local = repoResp.ResponseObject;
                // The server values win when the local row is not newer, and equal timestamps also
                // take the server values. A null server name never overwrites the local name.
                var juncChanged = false;

                // Mevcut junction: yerelde daha yeni degismediyse ve deger farkliysa guncelle.
                if (local.UpdatedTime.ToUniversalTime() <= juncFromServer.UpdatedTime.ToUniversalTime())
                {
                    if (juncFromServer.Name != null && !juncFromServer.Name.Equals(local.Name))
                    {
                        local.Name = juncFromServer.Name;
                        changed = true;
                        juncChanged = true;
                    }

                    if (juncFromServer.SortOrder != local.SortOrder)
                    {
                        local.SortOrder = juncFromServer.SortOrder;
                        changed = true;
                        juncChanged = true;
                    }
                }

                // ANTI-FLAP: yalniz degisen mevcut junction'lar guncellenir; degismeyenlere Update cagrilmaz.
                if (juncChanged)
                {
                    AiEffectEventJunctionRepository.Update(local);
                    AiEffectEventJunctionRepository.MarkAsPulled(local);
                }
            }
        }

        // Deduping runs after additions, since newly added junctions may collide with existing
        // rows for the same effect.
        DedupeEventJunctions(request.DbInfo.LocalId);

        if (addedFromCloud)
        {
            // TryAdd keeps the first sort order seen when the server lists the same effect more
            // than once.
            Dictionary<string, int> cloudOrderByEffect = new();
            foreach (var juncFromServer in newJuncOfEvent)
            {
                if (!string.IsNullOrEmpty(juncFromServer.EffectCloudId))
                    cloudOrderByEffect.TryAdd(juncFromServer.EffectCloudId, juncFromServer.SortOrder);
            }
            // The realigned entities are written back with skipChangeTracking set, and the gallery
            // refreshes only if at least one entity was realigned.
            var aligned = JunctionCloudOrder.AlignToCloudOrder<AiEffectEventJunctionLocalEntity>(
                AiEffectEventJunctionRepository.GetListByEventLocalId(request.DbInfo.LocalId),
                junc => junc.EffectCloudId,
                junc => junc.SortOrder,
                (junc, order) => junc.SortOrder = order,
                cloudOrderByEffect);
            foreach (var astirilan in aligned)
                AiEffectEventJunctionRepository.Update(astirilan, skipChangeTracking: true);

            if (aligned.Count > 0)
                RequestUpdateCurrentEffectGalleryList(-1);
        }

        if (changed)
        {

            // After any name or order change, every junction of the event is re-read and saved
            // together, then the gallery is refreshed.
            var entitiesUpdated = AiEffectEventJunctionRepository.GetListByEventLocalId(request.DbInfo.LocalId);

            var entityUpdated = AiEffectEventJunctionRepository.UpdateMany(entitiesUpdated);
            RequestUpdateCurrentEffectGalleryList(-1);
        }

    }

    /// <summary>
    /// Posts to a coalescer rather than fetching directly, so the fetch runs later through the
    /// coalescer.
    /// </summary>
    public void RequestGetOwnEffects()
    {
        _getOwnEffectsCoalescer.Post(new UpdateRequest(-1));
    }

    public void RequestGetPublicEffects()
    {
    }

    public void RequestGetEditorEffects()
    {
        _getEditorEffectsCoalescer.Post(new UpdateRequest(-1));
    }

    public void RequestUpdateEditorEffectsEffectsGalleryList()
    {
        _updateEditorEffectsDebouncer.Request(-1);
    }

    /// <summary>
    /// Grows the public page size. With 5 effects it is set to 20, and 5 &gt; 10 fails, so it stays
    /// 20. With 15 effects and a size of 20, 15 &gt; 10 holds, so it becomes 35. With 15 effects
    /// and a size of 40, it stays 40.
    /// </summary>
    private async Task ProcessIncreasePublicRequestCountAsync(UpdateRequest request, CancellationToken token)
    {
        var publicEffects = GetPublicEffects(_auth.UserId);
        if (publicEffects.Count < 10)
        {
            PublicEffectRequestCount = 20;
        }
        if (publicEffects.Count > PublicEffectRequestCount - 10)
        {
            PublicEffectRequestCount = publicEffects.Count + 20;
        }
    }

    public void IncreasePublicRequestCount()
    {
        _increasePublicRequestCountCoalescer.Post(new UpdateRequest(-1));
    }
    /// <summary>
    /// Public effects are cloud-backed, non-default effects marked public and not owned by the
    /// current user.
    /// </summary>
    private List<AiEffectLocalEntity> GetPublicEffects(string userId)
    {
        return AiEffectRepository.GetAll().Where(x =>
            x.IsCloudObjectExist &&
            !x.IsDefault &&
            x.IsPublic == true &&
            !x.IsOwnedByUser(_auth.UserId)
            ).ToList();
    }
    /// <summary>
    /// Own effects are cloud-backed effects owned by the current user, including default ones.
    /// </summary>
    private List<AiEffectLocalEntity> GetOwnEffects(string userId)
    {
        return AiEffectRepository.GetAll().Where(x =>
            x.IsCloudObjectExist &&
            x.IsOwnedByUser(_auth.UserId) == true
        ).ToList();
    }
    /// <summary>
    /// Editor effects are cloud-backed, non-default, public effects flagged as editor.
    /// </summary>
    private List<AiEffectLocalEntity> GetEditorEffects()
    {
        return AiEffectRepository.GetAll().Where(x =>
            x.IsCloudObjectExist &&
            !x.IsDefault &&
            x.IsPublic == true &&
            x.IsEditor == true
        ).ToList();
    }

    /// <summary>
    /// Sends the cloud ids and versions of the public effects already held as ExceptIds, together
    /// with the current page size, and stores the returned effects locally.
    /// </summary>
    private async Task ProcessGetPublicEffectsGalleryAsync(UpdateRequest r, CancellationToken token)
    {
        await Task.Delay(200);
        // logoff/splash: oturum yoksa havuz istegi atilmaz
        if (string.IsNullOrEmpty(_auth.UserId)) return;
            // The lock is held across the network call and all repository writes, and the finally
            // block releases it on the early return too.
            await _lock.WaitAsync();
        try
        {

            var dtos = GetPublicEffects(_auth.UserId)
                .Select(x => new EntityVersionCheckModel
                {
                    CloudId = x.CloudId,
                    VersionNumber = x.ActiveServerVersion
                }).ToList();

            GetPublicAiEffectRequest req = new GetPublicAiEffectRequest
            {
                ExceptIds = dtos,
                Count = PublicEffectRequestCount
            };

            GetPublicAiEffectResponse? response = await _apiClientService.SendPostRequest<GetPublicAiEffectRequest, GetPublicAiEffectResponse>("aieffect/getpubliceffects", req, TimeoutSeconds: 60);
            if (!response.Success) return;

            foreach (var newEffectDto in response.Effects)
            {
                var repositoryResponse = AiEffectRepository.GetByCloudId(newEffectDto.CloudId);
                if (repositoryResponse.Success)
                {
                    var entity = repositoryResponse.ResponseObject;
                    // An entity already deleted locally is passed to DeleteAsync rather than
                    // refreshed.
                    if (entity.Deleted)
                    {
                        await DeleteAsync(entity);
                        continue;
                    }

                    // Effects the server reports as deleted, no longer public, or now editor
                    // effects are removed from the public pool.
                    if (newEffectDto.IsDeleted || newEffectDto.IsPublic == false || newEffectDto.IsEditor)
                    {
                        await this.DeleteAsync(entity);
                        continue;
                    }
                    // A version that is already staged is skipped, which avoids restaging it on
                    // every pull.
                    if (entity.StagingServerVersion == newEffectDto.VersionNumber)
                    {
                        continue;
                    }
                    // New parameters are staged only when the server version differs from the
                    // active one.
                    if (entity.ActiveServerVersion != newEffectDto.VersionNumber)
                    {
                        entity.UpdateStagingParameters(newEffectDto, newEffectDto.VersionNumber, newEffectDto.UpdatedAtUtc);

                        AiEffectRepository.Update(entity, true);
                    }
                }
                else
                {
                    // Unknown effects are created as staged and marked NotReadyToUse, so they stay
                    // unusable until the staged version becomes usable.
                    AiEffectLocalEntity entity = new AiEffectLocalEntity();
                    entity.UpdateStagingParameters(newEffectDto, newEffectDto.VersionNumber, newEffectDto.UpdatedAtUtc);
                    entity.CloudId = newEffectDto.CloudId;
                    entity.OwnerUserId = newEffectDto.UserId;
                    entity.NotReadyToUse = true;
                    AiEffectRepository.Upsert(entity);
                }
            }

            RequestUpdatePublicEffectsEffectsGalleryList(-1);
        }
        finally
        {
            _lock.Release();
        }

        // This delay runs after the lock is released, so it spaces out successive pulls without
        // blocking other lock users.
        await Task.Delay(1000);
    }
}
