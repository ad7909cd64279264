/*
 * Promotes a session result entity's staged server data to its active fields once every media file
 * it references is available locally. CheckMediasPulled gets the staged media list from
 * GetStagingMedias and asks the host to resolve each item. It stops at the first item that is
 * unresolved or not downloaded; otherwise it calls AtomicSwap. Under the caller's lock, AtomicSwap
 * applies the staged settings, maps cloud media ids to local ids, moves the staged version and
 * timestamp into the active fields, clears staging and saves. It notifies the host after releasing
 * the lock.
 */
using GalriVio.Client.SessionManagementLibrary.Data.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data.Models;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Data.Repositories;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalriVio.Client.SessionManagementLibrary.Data.Services
{
    /// <summary>
    /// SyncKit Pull helpers for SessionHandler: STAGING → ACTIVE atomic swap.
    /// See .SYNCKIT/03-architecture/patterns/pattern-1-pull.md
    /// </summary>
    public static class SessionPullCompletion
    {
        /// <summary>
        /// Idempotent; runs on first <c>SessionPull</c> with non-null <c>ChangedSettings</c> (even when
        /// the server skipped <c>SessionChanged</c> because <c>HasCurrentContent</c> was still false).
        /// </summary>
        public static void AtomicSwap(
            SessionRepository repository,
            ISessionSyncHost host,
            int entityLocalId,
            object syncRoot)
        {
            // A null argument makes the call a no-op, and the host callbacks at the end do not
            // fire.
            if (repository == null || host == null || syncRoot == null)
            {
                return;
            }

            // The entity is read and staging is cleared while the lock is held. A second caller on
            // the same syncRoot then finds StagingSettings null at the check below and returns.
            lock (syncRoot)
            {
                SessionResultEntity entity = repository.GetById(entityLocalId);
                if (entity == null)
                {
                    return;
                }
                if (entity.StagingSettings == null
                    || entity.StagingServerVersion == null)
                {
                    return;
                }

                // Duplicate nested lists on staging before CopySyncablePropertiesFrom (StagingSettings = Settings).
                entity.UpdateCurrentParameters(entity.StagingSettings);

                if (!string.IsNullOrEmpty(entity.StagingSettings.LoadingPreviewImageCloudId))
                {
                    SessionMediaRef resolved = host.ResolveMedia(entity.StagingSettings.LoadingPreviewImageCloudId, MediaType.Image);
                    // A LocalId of zero or less means the media did not resolve, so the previous
                    // preview id is kept.
                    if (resolved.LocalId > 0)
                    {
                        entity.LoadingPreviewImageLocalId = resolved.LocalId;
                    }
                }

                if (entity.StagingSettings.ResultMedias != null)
                {
                    if (entity.ResultMedias == null)
                    {
                        entity.ResultMedias = [];
                    }

                    // Staged item i pairs with ResultMedias[i] by index. New entries are added
                    // only when the local list is shorter. For example, with 3 staged items and 1
                    // local item, entries are added at indexes 1 and 2, while index 0 keeps its
                    // own CloudId and MediaType. Local entries beyond the staged count are left
                    // untouched.
                    for (int i = 0; i < entity.StagingSettings.ResultMedias.Count; i++)
                    {
                        SessionResultMediaInfoDtoModel dtoMedia = entity.StagingSettings.ResultMedias[i];
                        if (entity.ResultMedias.Count <= i)
                        {
                            entity.ResultMedias.Add(new SessionResultMediaInfo()
                            {
                                CloudId = dtoMedia.CloudId,
                                MediaType = dtoMedia.MediaType,
                                AspectRatio = dtoMedia.AspectRatio
                            });
                        }

                        if (!string.IsNullOrEmpty(dtoMedia.CloudId))
                        {
                            SessionMediaRef resolved = host.ResolveMedia(dtoMedia.CloudId, dtoMedia.MediaType);
                            if (resolved.LocalId > 0)
                            {
                                entity.ResultMedias[i].LocalId = resolved.LocalId;
                                // The resolved aspect ratio replaces the staged one only when the
                                // host supplies a value.
                                if (resolved.AspectRatio.HasValue)
                                {
                                    entity.ResultMedias[i].AspectRatio = resolved.AspectRatio.Value;
                                }
                            }
                        }
                    }
                }

                // StagingServerVersion was already checked for null above, so the fallback of 0 is
                // not reached here.
                entity.ActiveServerVersion = entity.StagingServerVersion ?? 0;
                entity.ActiveServerUpdatedAtUtc = entity.StagingServerUpdatedAtUtc!.Value;
                entity.UpdatedTime = entity.ActiveServerUpdatedAtUtc;

                // Once staging is cleared, later calls for this entity return early.
                entity.StagingSettings = null;
                entity.StagingServerVersion = null;
                entity.StagingServerUpdatedAtUtc = null;
                entity.CurrentSyncStatus = SyncStatus.Synced;
                entity.NotReadyToUse = false;

                repository.Update(entity, true);
                repository.MarkAsPulled(entity);
            }

            // These callbacks run only after a completed swap, because every early return inside
            // the lock leaves the method. They run outside the lock, so they do not hold syncRoot.
            host.OnPullCompleted(entityLocalId);
            host.RequestUpdateGalleryList(entityLocalId);
        }

        /// <summary>
        /// Starts AtomicSwap only when every staged media item resolves to a positive local id and
        /// is downloaded. Otherwise it returns without changing anything.
        /// </summary>
        public static void CheckMediasPulled(
            SessionRepository repository,
            ISessionSyncHost host,
            int entityLocalId,
            object syncRoot)
        {
            // syncRoot is not checked here, but AtomicSwap returns early when it is null.
            if (repository == null || host == null)
            {
                return;
            }

            // This read happens outside the lock. AtomicSwap reads the entity again under the
            // lock, so staging may have changed between the two reads.
            SessionResultEntity? entity = repository.GetById(entityLocalId);
            if (entity == null)
            {
                return;
            }

            // With no staging, or no cloud ids, the list is empty and the loop is skipped.
            // AtomicSwap is then called and returns on its own staging check.
            foreach (MediaInfoDtoModel toPull in GetStagingMedias(entity))
            {
                if (string.IsNullOrEmpty(toPull.CloudId))
                {
                    continue;
                }
                SessionMediaRef resolved = host.ResolveMedia(toPull.CloudId, toPull.MediaType);
                // This check is stricter than AtomicSwap's, because here the media must also be
                // downloaded, not just resolved to a local id.
                if (resolved.LocalId <= 0 || !resolved.IsDownloaded)
                {
                    return;
                }
            }

            AtomicSwap(repository, host, entityLocalId, syncRoot);
        }

        /// <summary>
        /// Returns the preview image first, then each result media with a non-empty cloud id, all
        /// with IsToggled set to true. A null entity or null staging gives an empty list.
        /// </summary>
        public static List<MediaInfoDtoModel> GetStagingMedias(SessionResultEntity? entity)
        {
            List<MediaInfoDtoModel> medias = [];
            if (entity?.StagingSettings is null)
            {
                return medias;
            }

            if (!string.IsNullOrEmpty(entity.StagingSettings.LoadingPreviewImageCloudId))
            {
                medias.Add(
                    new MediaInfoDtoModel()
                    {
                        CloudId = entity.StagingSettings.LoadingPreviewImageCloudId,
                        IsToggled = true,
                        MediaType = MediaType.Image
                    });
            }

            if (entity.StagingSettings.ResultMedias is not null)
            {
                // Empty ids are filtered out here, which is why CloudId can be marked non-null
                // below.
                foreach (var media in entity.StagingSettings.ResultMedias.Where(m => !string.IsNullOrEmpty(m.CloudId)))
                {
                    medias.Add(
                        new MediaInfoDtoModel()
                        {
                            CloudId = media.CloudId!,
                            IsToggled = true,
                            MediaType = media.MediaType
                        });
                }
            }

            return medias;
        }
    }
}
