/*
 * Prepares an AI effect's staging images before its atomic swap. Each cloud-backed image is either
 * bound to an existing local record or imported from the cloud, and then gets a download-sync
 * handler keyed to the effect's LocalId. When the effect has no staging media, the swap runs at
 * once. When an import fails, the effect is marked SyncFailed and saved, and processing stops.
 */
namespace GalriVio.Client.AiEffectLibrary.Services;

using System.ComponentModel;
using GalriVio.Client.AiEffectLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.UserDataLibrary.Core.Models.Dto;

public partial class AiEffectService : INotifyPropertyChanged
{
    public partial record OrderChangeRequest
    {
        public int ToOrder { get; init; }
    }

    public record GetRequest(EntityDbInfo DbInfo);

    private async Task AtomicSwapStagingMediasAsync(AiEffectLocalEntity entity)
    {
        var mediaEntities = GetEntityStagingMedias(entity);
        // Default context holds if either the entity or its staging settings is flagged default,
        // and a null StagingSettings counts as false. The flag drives both the refetch check and
        // the import call.
        var isDefaultContext = entity.IsDefault || (entity.StagingSettings?.IsDefault ?? false);
        if (mediaEntities.Count == 0)
        {
            AtomicSwap(entity.LocalId);
            return;
        }

        var downloadedFromCloud = 0;
        var pendingInSwapQueue = 0;

        foreach (var mediaInfo in mediaEntities)
        {
            // Only images that have a cloud id are handled here. Other media types and entries
            // without a cloud id count toward neither tally.
            if (mediaInfo.CloudId is null || mediaInfo.MediaType != GalriVio.UserDataLibrary.Core.Models.Dto.MediaType.Image) continue;

            var existing = _imageService.Repository.GetByCloudId(mediaInfo.CloudId);
            // Varsayılan bağlamda DB girdisi olup yerel dosya yolu boş kalan görüntüler
            // yeniden indirilir.
            var needsRefetch = existing?.Success == true
                && existing.ResponseObject is not null
                && isDefaultContext
                && !existing.ResponseObject.HighPriority
                && string.IsNullOrEmpty(existing.ResponseObject.LocalPath);

            if (existing?.Success == true && existing.ResponseObject is not null && !needsRefetch)
            {
                downloadedFromCloud++;
                AttachImageDownloadSyncHandler(existing.ResponseObject, entity.LocalId);
                continue;
            }

            pendingInSwapQueue++;
            var importResult = await _imageService.ImportFromCloudByCloudIdAsync(mediaInfo.CloudId, isDefaultContext, false);
            // A failed import aborts the whole loop. Images earlier in the list keep their
            // attached handlers, while later ones are never attempted.
            if (!importResult.Success)
            {
                ((CloudSyncableObject)entity).CurrentSyncStatus = SyncStatus.SyncFailed;
                ((CloudSyncableRepository<AiEffectLocalEntity>)AiEffectRepository).Update(entity, true);
                return;
            }

            AttachImageDownloadSyncHandler(importResult.Image!, entity.LocalId);
        }

        // No image was bound or queued for download, so the swap runs at once.
        if (downloadedFromCloud == 0 && pendingInSwapQueue == 0)
        {
            AtomicSwap(entity.LocalId);
        }
    }
}
