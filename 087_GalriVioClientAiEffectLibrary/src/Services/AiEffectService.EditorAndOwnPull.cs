/*
 * Pulls AI effects from the server into the local AiEffectRepository for two galleries: the editor
 * catalog and the signed-in user's own effects. Each pull sends the CloudId and
 * ActiveServerVersion of local entities as ExceptIds. For each returned effect it then deletes the
 * local copy, skips it, re-stages the existing entity, or inserts a new entity flagged
 * NotReadyToUse, and finally requests a refresh of the matching gallery list. The editor pull
 * holds _lock for its whole body, while the own pull takes no lock. Helpers cover deleting on the
 * server, collapsing local rows that share a CloudId, and removing user-owned copies of system
 * defaults.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Diagnostics;
using GalriVio.AiEffectLibrary.Core.Models.Api;
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.AiEffectLibrary.Repositories;
using GalriVio.Client.AiEffectLibrary.Models.Entities;
using GalriVio.UserDataLibrary.Core.Models;

namespace GalriVio.Client.AiEffectLibrary.Services
{
    public partial class AiEffectService : INotifyPropertyChanged
    {
        private async Task ProcessGetEditorEffectsGalleryAsync(UpdateRequest r, CancellationToken token)
        {
            // Waits 200 ms before the user check, so the delay happens even when nobody is signed
            // in and the method then returns.
            await Task.Delay(200);
            if (string.IsNullOrEmpty(_auth.UserId)) return;
            // The lock is released in the finally block, so the early return after a failed
            // response still frees it.
            await _lock.WaitAsync();
            try
            {
                var local = GetEditorEffects();
                // Yerel varsayılan efektler de ExceptIds listesine eklenir; aynı CloudId yalnız bir kez gönderilir.
                var localDefaults = AiEffectRepository.GetDefaultList()
                    .Where(x => x != null && !x.Deleted && x.IsCloudObjectExist)
                    .ToList();
                // Editor effects come before defaults in the concatenation, and the grouping keeps
                // only the first of each CloudId. If both share CloudId "a", the editor entity's
                // version is the one sent.
                var versionControlList = local.Concat(localDefaults)
                    .GroupBy(x => x.CloudId)
                    .Select(g => g.First())
                    .Select(x => new EntityVersionCheckModel()
                    {
                        CloudId = x.CloudId,
                        VersionNumber = x.ActiveServerVersion
                    }).ToList();

                var request = new GetEditorAiEffectRequest()
                {
                    ExceptIds = versionControlList
                };
                var getResponse = await _apiClientService.SendPostRequest<GetEditorAiEffectRequest, GetPublicAiEffectResponse>("aieffect/geteditoreffects", request, 60);
                // On failure, _notAllowedCatalogCloudIds keeps the set from the last successful
                // pull.
                if (!getResponse.Success) return;

                var serverEffects = getResponse.Effects;

                // Bu uygulamaya izinsiz katalog efektlerinin ID'lerini sakla.
                var notAllowed = getResponse.NotAllowedForAppIds ?? new List<string>();
                // The set is replaced, not merged, on each successful pull. A null list from the
                // server yields an empty set and clears earlier entries.
                _notAllowedCatalogCloudIds = new HashSet<string>(notAllowed);
                if (notAllowed.Count > 0)
                    Trace.WriteLine($"[AIEFFCAT] geteditoreffects: {notAllowed.Count} katalog efekti bu uygulamaya izinsiz -> galeride gizleniyor");

                foreach (var serverEffect in serverEffects)
                {
                    var result = AiEffectRepository.GetByCloudId(serverEffect.CloudId);

                    if (result.Success)
                    {
                        var effect = result.ResponseObject;

                        // A local tombstone is removed through DeleteAsync even when the server
                        // still has the effect at a newer version.
                        if (effect.Deleted)
                        {
                            await DeleteAsync(effect);
                            continue;
                        }

                        // Artık herkese açık olmayan / silinen katalog efektlerini galeriden temizle.
                        if (serverEffect.IsDeleted || (!serverEffect.IsPublic && !serverEffect.IsDefault))
                        {
                            await DeleteAsync(effect);
                            continue;
                        }

                        // The server version is already staged locally, so staging it again would
                        // repeat work.
                        if (effect.StagingServerVersion != null && effect.StagingServerVersion == serverEffect.VersionNumber) continue;

                        // Entities owned by the current user are re-staged even when versions
                        // match, and CloudId, owner and editor flag are overwritten from the
                        // server copy.
                        if (effect.ActiveServerVersion != serverEffect.VersionNumber || effect.IsOwnedByUser(_auth.UserId))
                        {
                            effect.CloudId = serverEffect.CloudId;
                            effect.OwnerUserId = serverEffect.UserId;
                            effect.IsEditor = serverEffect.IsEditor;
                            effect.NotReadyToUse = true;
                            effect.UpdateStagingParameters(serverEffect, serverEffect.VersionNumber, serverEffect.UpdatedAtUtc);
                            // Passes true here, while the own-effects pull and DeleteCloudAsync
                            // pass false for the same parameter.
                            AiEffectRepository.Update(effect, true);
                        }
                    }
                    else
                    {
                        var newEffect = new AiEffectLocalEntity();
                        // Staging parameters are applied before CloudId, owner and flags are
                        // assigned, and the entity goes in through Upsert rather than Update.
                        newEffect.UpdateStagingParameters(serverEffect, serverEffect.VersionNumber, serverEffect.UpdatedAtUtc);
                        newEffect.CloudId = serverEffect.CloudId;
                        newEffect.OwnerUserId = serverEffect.UserId;
                        newEffect.IsEditor = serverEffect.IsEditor;
                        newEffect.NotReadyToUse = true;

                        AiEffectRepository.Upsert(newEffect);
                    }
                }

                // Requested only after a successful pull and while the lock is still held.
                RequestUpdateEditorEffectsEffectsGalleryList();

            }
            finally { _lock.Release(); }

            // The one-second wait runs after the lock is released, so other lock holders can
            // proceed while this call is still pending.
            await Task.Delay(1000);
        }

        private async Task ProcessGetOwnEffectsGalleryAsync(UpdateRequest r, CancellationToken token)
        {
            if (string.IsNullOrEmpty(_auth.UserId)) return;

            // Only the user's own effects are sent as ExceptIds here, without the default list
            // that the editor pull adds.
            var local = GetOwnEffects(_auth.UserId);
            var versionControlList = local.Select(x => new EntityVersionCheckModel()
            {
                CloudId = x.CloudId,
                VersionNumber = x.ActiveServerVersion
            }).ToList();

            var request = new GetOwnAiEffectRequest()
            {
                ExceptIds = versionControlList
            };

            var getResponse = await _apiClientService.SendPostRequest<GetOwnAiEffectRequest, GetOwnAiEffectResponse>("aieffect/getowneffects", request, 60);
            if (!getResponse.Success) return;

            // IsDefault olanları (varsayılanlar) ÖNE al.
            var serverEffects = getResponse.Effects
                .OrderByDescending(x => x?.IsDefault ?? false)
                .ToList();

            foreach (var serverEffect in serverEffects)
            {
                var result = AiEffectRepository.GetByCloudId(serverEffect.CloudId);

                if (result.Success)
                {
                    var effect = result.ResponseObject;

                    // If reconciliation is not due, the entity is left untouched and skipped, even
                    // when the server holds a newer version.
                    if (effect.Deleted || serverEffect.IsDeleted)
                    {
                        // Yerelde ya da sunucuda silinmiş efekt yalnız uzlaştırma zamanı geldiyse yerelden silinir.
                        if (_syncPolicy.ShouldReconcileNow())
                            await DeleteAsync(effect);
                        continue;
                    }

                    if (effect.StagingServerVersion != null && effect.StagingServerVersion == serverEffect.VersionNumber) continue;

                    // Unlike the editor pull, ownership does not force a re-stage here, and
                    // CloudId, owner and flags are not rewritten.
                    if (effect.ActiveServerVersion != serverEffect.VersionNumber)
                    {
                        effect.UpdateStagingParameters(serverEffect, serverEffect.VersionNumber, serverEffect.UpdatedAtUtc);
                        AiEffectRepository.Update(effect, false);
                    }
                }
                else
                {
                    // New own-effect entities get only CloudId and NotReadyToUse besides staging.
                    // OwnerUserId and IsEditor are not set here.
                    var newEffect = new AiEffectLocalEntity();
                    newEffect.UpdateStagingParameters(serverEffect, serverEffect.VersionNumber, serverEffect.UpdatedAtUtc);
                    newEffect.CloudId = serverEffect.CloudId;
                    newEffect.NotReadyToUse = true;

                    AiEffectRepository.Upsert(newEffect);
                }
            }

            // The gallery refresh is requested before the default cleanup, so deletions made by
            // the cleanup come after that request.
            RequestUpdateMyEffectsEffectsGalleryList();
            await CleanupUserOwnedDefaultsAsync();

            // Sunucudan efekt geldiyse ve uzlaştırma zamanıysa güncel etkinlik efektlerini iste.
            if (getResponse.Effects != null && getResponse.Effects.Count > 0 && _syncPolicy.ShouldReconcileNow())
                RequestGetCurrentEventEffects();

            // Seed bekleyen bir etkinlik varsa varsayılan efektleri arka planda ona aktar.
            if (_seedEventLocalId != 0)
            {
                // Started without awaiting, so this method can return before seeding finishes.
                _ = Task.Run(() => SeedDefaultsToNewEventAsync());
            }
        }

        private async Task DeleteCloudAsync(AiEffectLocalEntity effect)
        {
            if (string.IsNullOrEmpty(_auth.UserId)) return;

            // An effect the user does not own is never sent to the server. Its CloudId is cleared
            // and it is marked deleted and synced locally only.
            if (!effect.IsOwnedByUser(_auth.UserId))
            {
                //Kullanıcıya ait olmayan efekt sunucudan silinmez, yalnız yerelde silinmiş olarak işaretlenir
                effect.CloudId = null;
                effect.Deleted = true;
                effect.CurrentSyncStatus = UserDataLibrary.Models.SyncStatus.Synced;
                AiEffectRepository.Update(effect, false);
                return;
            }

            var request = new GetAiEffectRequest()
            {
                CurrentServerVersion = effect.ActiveServerVersion,
                CloudId = effect.CloudId
            };

            // Sends the entity's current server version along with its CloudId.
            var getResponse = await _apiClientService.SendPostRequest<GetAiEffectRequest, GetAiEffectResponse>("aieffect/deleteeffect", request, 60);

            if (effect == null) return;

            // On failure the entity is left unchanged, still carrying its CloudId and not marked
            // deleted.
            if (getResponse.Success)
            {
                effect.CloudId = null;
                effect.Deleted = true;
                effect.CurrentSyncStatus = UserDataLibrary.Models.SyncStatus.Synced;
                AiEffectRepository.Update(effect, false);
            }
        }

        private void ClearDuplicatedCloudIds()
        {
            // Rows with a null or blank CloudId are excluded, so they are never treated as
            // duplicates of each other.
            var duplicates = AiEffectRepository.GetAll()
                .Where(x => !string.IsNullOrWhiteSpace(x.CloudId))
                .GroupBy(x => x.CloudId);

            var toRemove = new List<AiEffectLocalEntity>();
            foreach (var group in duplicates)
            {
                var local = group.ToList();
                if (local.Count > 1)
                {
                    // The highest ActiveServerVersion survives. Among versions 3, 5 and 5, the
                    // first 5 in GetAll order is kept because the ordering is stable.
                    var keep = local.OrderByDescending(x => x.ActiveServerVersion).First();
                    var remove = local.Where(x => x.LocalId != keep.LocalId);
                    toRemove.AddRange(remove);
                }
            }

            // Removal goes straight through the repository, not DeleteAsync, and starts only after
            // every group has been scanned.
            foreach (var item in toRemove)
                AiEffectRepository.Delete(item);
        }

        private async Task CleanupUserOwnedDefaultsAsync()
        {
            var defaults = AiEffectRepository.GetDefaultList().Where(x => x != null && !x.Deleted).ToList();
            // Collects the DefaultIds carried by system defaults, meaning those not owned by
            // CurrentUserId and with a non-empty DefaultId.
            var systemDefIds = defaults.Where(x => x.IsDefault && !x.IsOwnedByUser(CurrentUserId) && !string.IsNullOrEmpty(x.DefaultId)).Select(x => x.DefaultId).ToHashSet();
            // A user-owned default is removed only when a system default shares its DefaultId.
            // With system "x" and user copies "x" and "y", only "x" is deleted.
            var toRemove = defaults.Where(x => x.IsDefault && x.IsOwnedByUser(CurrentUserId) && !string.IsNullOrEmpty(x.DefaultId) && systemDefIds.Contains(x.DefaultId)).ToList();
            foreach (var def in toRemove)
                await DeleteAsync(def);
        }

        public void RequestUpdateDefaultEffectsGalleryList()
        {
            // Hands the refresh to _updateDefaultEffectsDebouncer instead of rebuilding the list
            // here.
            _updateDefaultEffectsDebouncer.Request(-1);
        }
    }
}
