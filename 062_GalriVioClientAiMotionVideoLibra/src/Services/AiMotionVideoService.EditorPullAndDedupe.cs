/*
 * Pulls the editor-curated AI motion gallery from the server and merges it into the local motion
 * repository, and separately removes local rows that share a cloud id or a default id. The pull
 * sends the cloud ids and active versions of local editor and default rows as an exclude list,
 * then deletes, skips, stages an update on, or inserts a local row for each returned motion.
 * Changed or new rows are flagged NotReadyToUse. Event-motion requests are posted to a coalescer
 * instead of being run directly.
 */
using GalriVio.AiMotionVideoLibrary.Core.Models.Api;
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.Client.AiMotionVideoLibrary.Models.Entities;
using GalriVio.Client.AiMotionVideoLibrary.Repositories;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.UserDataLibrary.Core.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace GalriVio.Client.AiMotionVideoLibrary.Services
{
    public partial class AiMotionVideoService : INotifyPropertyChanged
    {
        #region Methods

        #region Async Methods

        #region Get AiMotions

        // =======================
        // Gallery: Editor
        // =======================
        private async Task ProcessGetEditorAiMotionsGalleryAsync(UpdateRequest r,
            System.Threading.CancellationToken token)
        {
            // Without a signed-in user nothing is fetched, and the ownership check further down
            // depends on this id.
            if (string.IsNullOrEmpty(_auth.UserId)) return;

            // Build exceptIds from local editor rows + local default rows (versioned)
            var ownedLocal = AiMotionVideoRepository.GetDefaultList()
                .Where(x => x != null && !x.Deleted && x.IsCloudObjectExist)
                .ToList();

            // Editor and default rows can overlap, so grouping by CloudId sends each id once,
            // taking the first row's ActiveServerVersion so the server can judge which local
            // copies are current.
            var exceptIds = GetEditorMotions().Concat(ownedLocal)
                .GroupBy(x => x.CloudId)
                .Select(g => g.First())
                .Select(x => new EntityVersionCheckModel
                {
                    CloudId = x.CloudId,
                    VersionNumber = x.ActiveServerVersion
                })
                .ToList();

            var req = new GetEditorAiMotionRequest { ExceptIds = exceptIds, };

            var res = await _apiClientService.SendPostRequest<GetEditorAiMotionRequest, GetOwnAiMotionResponse>(
                "aimotionvideo/geteditormotions", req);

            // On a failed response no local row changes and the gallery refresh requests at the
            // end are not issued.
            if (!res.Success) return;

            // Sorting descending on the IsDefault flag processes default motions before all
            // others.
            var serverDefaultOrdered =
                res.Motions.OrderByDescending(x => x != null && x.IsDefault).ToList();

            foreach (var remote in serverDefaultOrdered)
            {
                var getDefaultL = AiMotionVideoRepository.GetByCloudId(remote.CloudId);
                if (getDefaultL.Success)
                {
                    var entity = getDefaultL.ResponseObject;

                    // A deletion on either side wins over any update.
                    if (entity.Deleted || remote.IsDeleted)
                    {
                        await DeleteAsync(entity);
                        continue;
                    }


                    // A motion the server reports as neither public nor default is removed
                    // locally.
                    if (!remote.IsPublic && !remote.IsDefault)
                    {
                        await DeleteAsync(entity);
                        continue;
                    }

                    // If this server version is already staged locally, staging it again is
                    // skipped.
                    if (entity.StagingServerVersion.HasValue &&
                        entity.StagingServerVersion.Value == remote.VersionNumber)
                    {
                        continue;
                    }

                    // Restages when versions differ, or always for the user's own motions. For
                    // example, active 3 and remote 4 stages the update; active 4 and remote 4 on
                    // another user's motion leaves the row untouched.
                    if (entity.ActiveServerVersion != remote.VersionNumber || entity.IsOwnedByUser(_auth.UserId))
                    {
                        entity.CloudId = remote.CloudId;
                        entity.OwnerUserId = remote.UserId;
                        entity.IsEditor = remote.IsEditor;
                        entity.NotReadyToUse = true;

                        entity.UpdateStagingParameters(remote, remote.VersionNumber, remote.UpdatedAtUtc);
                        AiMotionVideoRepository.Update(entity, true);
                    }
                }
                else
                {
                    // A cloud id with no local row gets a new row carrying the same staged data
                    // and NotReadyToUse flag as an updated row.
                    var entity = new AiMotionVideoLocalEntity();
                    entity.UpdateStagingParameters(remote, remote.VersionNumber, remote.UpdatedAtUtc);
                    entity.CloudId = remote.CloudId;
                    entity.OwnerUserId = remote.UserId;
                    entity.IsEditor = remote.IsEditor;
                    entity.NotReadyToUse = true;
                    AiMotionVideoRepository.Upsert(entity);
                }
            }


            // Both gallery lists are refreshed once, after the whole loop, rather than once per
            // motion.
            RequestUpdateAllLocalAiMotionVideosGalleryList(aiMotionVideoLocalId: -1);
            RequestUpdateDefaultAiMotionsGalleryList();
        }

        #endregion

        #endregion

        // =======================
        // Helpers
        // =======================
        private List<AiMotionVideoLocalEntity> GetEditorMotions()
        {
            // Editor motions are synced, public, non-default rows marked IsEditor.
            return AiMotionVideoRepository.GetAll().Where(x => x.IsCloudObjectExist && !x.IsDefault && x.IsPublic && x.IsEditor).ToList();
        }

        /// <summary>
        /// Forwards to RequestGetEventMotions for the given event.
        /// </summary>
        public void GetEventJuncs(EntityDbInfo entityDbInfo)
        {
            RequestGetEventMotions(entityDbInfo);
        }
        /// <summary>
        /// Among rows with the same non-blank CloudId, keeps the highest ActiveServerVersion; the
        /// stable sort keeps the first such row in GetAll order on a tie, so versions 2, 5, 5 keep
        /// the first 5. Extras are collected before any delete, so the repository is not changed
        /// while the groups are walked.
        /// </summary>
        private void ClearDuplicatedCloudIds()
        {
            var all = AiMotionVideoRepository.GetAll();

            var duplicates = new List<AiMotionVideoLocalEntity>();

            foreach (var grp in all
                         .Where(x => !string.IsNullOrWhiteSpace(x.CloudId))
                         .GroupBy(x => x.CloudId))
            {
                var items = grp.ToList();
                if (items.Count <= 1) continue;

                // Choose ONE to keep
                var keep = items
                    .OrderByDescending(x => x.ActiveServerVersion)
                    .First();

                // Mark rest for deletion
                duplicates.AddRange(items.Where(x => x.LocalId != keep.LocalId));
            }

            // DELETE duplicates
            foreach (var d in duplicates)
                AiMotionVideoRepository.Delete(d);
        }

        /// <summary>
        /// Same cleanup by DefaultId over the default list, preferring a synced row, then the
        /// lowest LocalId: LocalId 7 synced and LocalId 3 unsynced keeps 7.
        /// </summary>
        private void ClearDuplicatedDefaultIds()
        {
            var all = AiMotionVideoRepository.GetDefaultList()
                .Where(x => x != null && !string.IsNullOrWhiteSpace(x.DefaultId))
                .ToList();

            var duplicates = new List<AiMotionVideoLocalEntity>();

            foreach (var grp in all.GroupBy(x => x.DefaultId))
            {
                var items = grp.ToList();
                if (items.Count <= 1)
                    continue;

                // Keep ONE
                var keep = items
                    .OrderByDescending(x => x.IsCloudObjectExist) // prefer synced
                    .ThenBy(x => x.LocalId)
                    .First();

                duplicates.AddRange(items.Where(x => x.LocalId != keep.LocalId));
            }

            // DELETE duplicates
            foreach (var d in duplicates)
                AiMotionVideoRepository.Delete(d);
        }

        #region Requests

        /// <summary>
        /// Posts only when a current event with a non-empty CloudId exists; otherwise it returns
        /// without a request.
        /// </summary>
        public void RequestGetCurrentEventMotions()
        {
            if (currentEventInfo == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(currentEventInfo.CloudId))
            {
                return;
            }
            _getEventMotionsCoalescer.Post(new GetRequest(currentEventInfo));
        }

        public void RequestGetEventMotions(EntityDbInfo eventDb)
        {

            // Unlike RequestGetCurrentEventMotions, the event is posted without any null or
            // CloudId check.
            _getEventMotionsCoalescer.Post(new GetRequest(eventDb));
        }


        #endregion

        #endregion
    }
}
