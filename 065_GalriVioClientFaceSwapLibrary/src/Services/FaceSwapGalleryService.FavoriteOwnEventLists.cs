/*
 * Keeps three gallery lists in step: the UI-bound favorites collection, the local gallery store,
 * and one event's gallery junctions. Favorites are rebuilt from the local repository on the UI
 * dispatcher, reordering the existing view models rather than replacing them. The own-galleries
 * pass checks the server's list of the user's galleries against local entities, stages newer
 * server data and adds placeholders for unknown galleries. It then may request the current event's
 * galleries and settles the default gallery. The event pass removes junctions the cloud dropped,
 * updates or adds the rest, realigns sort order and requests list refreshes when something
 * changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.Client.FaceSwapLibrary.Models.Entities;
using GalriVio.Client.FaceSwapLibrary.Models.ViewModels;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.FaceSwapLibrary.Core.Models.Api;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models;

namespace GalriVio.Client.FaceSwapLibrary.Services
{
    public partial class FaceSwapGalleryService : JunctionBoundServiceBase<FaceSwapGalleryLocalEntity, FaceSwapGalleryEventJunctionLocalEntity>, INotifyPropertyChanged
    {
        /// <summary>
        /// Items are matched by LocalId, moved into the new order, inserted when new, and leftovers
        /// at the tail are removed, so bound view model instances survive. The token is not
        /// consulted.
        /// </summary>
        private async Task ProcessFavoriteGalleryListAsync(UpdateRequest request, CancellationToken token)
        {
            // Newest favorites come first; a null FavoritedTime sorts as DateTime.MinValue, so
            // those go last, and ties fall back to the higher LocalId first (9 before 5).
            var newGalleriesList = _galleryRepository.GetFavorites()
                .Where(x => !x.IsDefault && !x.NotReadyToUse && x.IsOwnedByUser(_auth.UserId))
                .OrderByDescending(x => x.FavoritedTime ?? DateTime.MinValue)
                .ThenByDescending(x => x.LocalId)
                .ToList();

            // Exceptions from the dispatcher call or the rebuild are caught and ignored, so on
            // failure the collection keeps whatever partial order it had reached.
            try
            {
                await _uiDispatcher.InvokeAsync(() =>
                {
                    // The snapshot is taken before any Move or Insert, so lookups for existing
                    // view models don't depend on positions being changed in this loop.
                    var oldFullHistoryCopy = FavoriteGalleries.ToList();
                    // visualPos is the next slot to fill; every slot before it already matches the
                    // new order.
                    var visualPos = 0;

                    foreach (var newItem in newGalleriesList)
                    {
                        // A negative ForceChangeId refreshes every in-place item; otherwise only
                        // the item with that LocalId is refreshed.
                        bool needToUpdateCurrentViewModel = request.ForceChangeId == newItem.LocalId || request.ForceChangeId < 0;

                        // This fast path applies only when the counts are equal and the slot
                        // already holds the right item. After any count change, every item goes
                        // through the lookup path below, even if already in place.
                        if (FavoriteGalleries.Count == newGalleriesList.Count && FavoriteGalleries[visualPos].LocalId == newItem.LocalId)
                        {
                            if (needToUpdateCurrentViewModel)
                            {
                                
                                FavoriteGalleries[visualPos].Favorite = newItem.Favorite;
                                FavoriteGalleries[visualPos].AddedToCurrentEvent = GalleriesOfCurrentEvent.Any(x => x.LocalId == newItem.LocalId);
                                FavoriteGalleries[visualPos].SetVisualPropertiesChanged();
                            }

                            visualPos++;
                            continue;
                        }

                        // Looks in the snapshot rather than the live collection.
                        var oldGallery = oldFullHistoryCopy.FirstOrDefault(x => x.LocalId == newItem.LocalId);

                        if (oldGallery != null)
                        {
                            // IndexOf runs on the live collection, because earlier moves and
                            // inserts have shifted positions since the snapshot.
                            var oldIndex = FavoriteGalleries.IndexOf(oldGallery);
                            if (oldIndex >= 0) FavoriteGalleries.Move(oldIndex, visualPos);

                            // Unlike the fast path, a moved item is refreshed whatever
                            // ForceChangeId is.
                            FavoriteGalleries[visualPos].Favorite = newItem.Favorite;
                            FavoriteGalleries[visualPos].AddedToCurrentEvent = GalleriesOfCurrentEvent.Any(x => x.LocalId == newItem.LocalId);
                            FavoriteGalleries[visualPos].SetVisualPropertiesChanged();

                            visualPos++;
                            continue;
                        }

                        var newVm = new FaceSwapGalleryViewModel(newItem);
                        newVm.AddedToCurrentEvent = GalleriesOfCurrentEvent.Any(x => x.LocalId == newItem.LocalId);

                        // Math.Min keeps the index within 0..Count, the range Insert accepts.
                        FavoriteGalleries.Insert(Math.Min(visualPos, FavoriteGalleries.Count), newVm);
                        visualPos++;
                    }

                    // Slots 0..visualPos-1 now hold exactly the new list, so everything from
                    // visualPos on is stale. Removing from the end avoids shifting indexes; with 5
                    // old items and 3 new ones, indexes 4 and 3 go.
                    for (var i = FavoriteGalleries.Count - 1; i >= visualPos; i--)
                        FavoriteGalleries.RemoveAt(i);

                    OnPropertyChanged(nameof(FavoriteGalleries));
                });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sends every local CloudId with its active server version as ExceptIds. It returns early
        /// while a creating target is loading or when no user id is set.
        /// </summary>
        private async Task ProcessGetOwnGalleriesListAsync(UpdateRequest request, CancellationToken token)
        {
            if (IsLoadingCreatingTarget) return;
            if (string.IsNullOrEmpty(_auth.UserId)) return;

            var exceptCloudIds = _galleryRepository.GetAll()
                .Select(x => new EntityVersionCheckModel
                {
                    CloudId = x.CloudId,
                    VersionNumber = x.ActiveServerVersion
                }).ToList();

            var request2 = new GetOwnFaceSwapGalleriesRequest
            {
                ExceptIds = exceptCloudIds
            };

            var getResponse = await _apiClientService.SendPostRequest<GetOwnFaceSwapGalleriesRequest, GetOwnFaceSwapGalleriesResponse>("faceswap/getowngalleries", request2);
            if (!getResponse.Success) return;

            // A null gallery list counts as empty. The descending bool sort puts default galleries
            // first, so they are stored before the others.
            var sortedGalleries = (getResponse.FaceSwapGalleries ?? new List<FaceSwapGalleryDtoModel>())
                .OrderByDescending(x => x is not null && x.IsDefault)
                .ToList();

            foreach (var model in sortedGalleries)
            {
                // A known CloudId is reconciled here; an unknown one falls through to a new
                // placeholder entity.
                var dbResponse = _galleryRepository.GetByCloudId(model.CloudId);
                if (dbResponse.Success)
                {
                    var entity = dbResponse.ResponseObject;

                    // When either side is deleted, the local delete happens only if the sync
                    // policy allows it now; otherwise the gallery is skipped until a later pass.
                    if (entity.Deleted || model.IsDeleted)
                    {
                        if (_syncPolicy.ShouldReconcileNow())
                            await DeleteGallery(entity, "ProcessGetOwnGalleriesListAsync");

                        continue;
                    }

                    // That server version is already staged, so it is not staged again.
                    if (entity.StagingServerVersion != null && entity.StagingServerVersion == model.VersionNumber) continue;

                    if (entity.ActiveServerVersion != model.VersionNumber)
                    {
                        // Both times are compared in UTC. If the local edit is newer, local
                        // content is kept and only the server version is recorded as active.
                        if (entity.UpdatedTime.ToUniversalTime() > model.UpdatedAtUtc.ToUniversalTime())
                        {
                            entity.ActiveServerVersion = model.VersionNumber;
                            _galleryRepository.Update(entity);
                        }
                        else
                        {
                            // Otherwise the server content is staged and the entity is marked
                            // PullSyncing; ActiveServerVersion is not changed here.
                            entity.UpdateStagingParameters(model, model.VersionNumber, model.UpdatedAtUtc.ToUniversalTime());
                            entity.CurrentSyncStatus = SyncStatus.PullSyncing;
                            _galleryRepository.Update(entity);
                        }
                    }

                    continue;
                }

                // NotReadyToUse keeps the placeholder out of the favorites list, whose query
                // filters on that flag.
                var tmpGallery = new FaceSwapGalleryLocalEntity();
                tmpGallery.UpdateStagingParameters(model, model.VersionNumber, model.UpdatedAtUtc);
                tmpGallery.CloudId = model.CloudId;
                tmpGallery.NotReadyToUse = true;
                _galleryRepository.Upsert(tmpGallery);
            }

            // Runs only when the server returned at least one gallery.
            if (getResponse.FaceSwapGalleries != null && getResponse.FaceSwapGalleries.Count > 0)
            {
                if (_syncPolicy.ShouldReconcileNow())
                    RequestGetCurrentEventGalleries();
            }

            // True when at least one non-null, non-deleted default came back. A null list yields
            // null, and null > 0 is false.
            var foundDefaultCloud = getResponse.FaceSwapGalleries?.Count(g => g is not null && g.IsDefault && !g.IsDeleted) > 0;
            // Set whenever the request succeeded, even if the list was empty.
            _ownGalleriesSyncCompleted = true;
            EnsureDefaultGalleryAfterSync(foundDefaultCloud);
        }

        /// <summary>
        /// Pulls the gallery junctions of the event in request.DbInfo and merges them into the
        /// junction repository. It needs that event's CloudId and a signed-in user. The token is
        /// not consulted.
        /// </summary>
        private async Task ProcessGetEventGalleriesListAsync(GetRequest request, CancellationToken token)
        {
            if (IsLoadingCreatingTarget) return;
            if (request?.DbInfo == null) return;
            if (string.IsNullOrEmpty(request?.DbInfo?.CloudId)) return;
            if (string.IsNullOrEmpty(_auth.UserId)) return;

            var request2 = new GetFaceSwapEventGalleriesRequest
            {
                EventCloudId = request.DbInfo.CloudId
            };

            var getResponse = await _apiClientService.SendPostRequest<GetFaceSwapEventGalleriesRequest, GetFaceSwapEventGalleriesResponse>("faceswap/geteventgalleries", request2);
            if (!getResponse.Success) return;

            bool listChanged = false;
            bool addedFromCloud = false;

            var newJuncOfEvent = getResponse.EventGalleryJuncs;
            // A null junction list aborts with no changes, but an empty list is processed.
            if (newJuncOfEvent == null) return;

            var newGalleryCloudIds = newJuncOfEvent.Select(x => x.GalleryCloudId).ToList();
            var localJuncOfEvent = _junctionRepository.GetListByEventLocalId(request.DbInfo.LocalId);

            // Deletion runs when the cloud returned junctions, or when no local junction is marked
            // as existing in the cloud. An empty cloud reply therefore never removes junctions
            // that were previously synced.
            if (newJuncOfEvent.Count != 0 || !localJuncOfEvent.Any(x => x.IsCloudObjectExist))
            {
                // Candidates existed in the cloud and have a gallery CloudId, but the cloud no
                // longer lists them.
                var deletedFromCloud = localJuncOfEvent.Where(x => x.IsCloudObjectExist && x.IsGalleryCloudIdExist && !newGalleryCloudIds.Contains(x.GalleryCloudId)).ToList();

                foreach (var deletedJunc in deletedFromCloud)
                {
                    var gallExist = _galleryRepository.GetByCloudId(deletedJunc.GalleryCloudId);
                    // The junction is removed only when its gallery is known locally.
                    if (gallExist.Success) DeleteFromCurrentEventByJuncId(deletedJunc.LocalId);
                }
            }

            // Junctions are handled in cloud SortOrder, so new galleries are added in that order.
            foreach (var junc in newJuncOfEvent.OrderBy(x => x.SortOrder).ToList())
            {
                var junctionRes = _junctionRepository.GetByGalleryAndEventCloudId(junc.GalleryCloudId, request.DbInfo.CloudId);

                if (junctionRes.Success)
                {
                    bool changed = false;
                    var juncDb = junctionRes.ResponseObject;

                    // Cloud values win only when the cloud's UpdatedTime is equal or later (UTC);
                    // otherwise the local name and order stay.
                    if (juncDb.UpdatedTime.ToUniversalTime() <= junc.UpdatedTime.ToUniversalTime())
                    {
                        // A null cloud name never clears the local one.
                        if (junc.Name != null && !junc.Name.Equals(juncDb.Name))
                        {
                            juncDb.Name = junc.Name;
                            listChanged = true;
                            changed = true;
                        }

                        if (junc.SortOrder != juncDb.SortOrder)
                        {
                            juncDb.SortOrder = junc.SortOrder;
                            listChanged = true;
                            changed = true;
                        }
                    }

                    if (changed)
                    {
                        _junctionRepository.Update(juncDb);
                        _junctionRepository.MarkAsPulled(juncDb);
                    }
                }
                else
                {
                    // A junction missing locally is added from the cloud, and a successful add
                    // triggers the realignment below.
                    if (await AddGalleryFromCloudAsync(junc, request.DbInfo)) addedFromCloud = true;
                }

                // Waits 100 ms between junctions. No token is passed, so the wait can't be
                // cancelled.
                await Task.Delay(100);
            }

            // Align SortOrders to the definitive cloud order when a gallery is newly
            // added, since locally assigned positions can disagree with the cloud order.
            if (addedFromCloud)
            {
                var cloudSortMap = new Dictionary<string, int>();
                foreach (var junc in newJuncOfEvent)
                {
                    if (!string.IsNullOrEmpty(junc.GalleryCloudId))
                        cloudSortMap.TryAdd(junc.GalleryCloudId, junc.SortOrder);
                }

                var realigned = JunctionCloudOrder.AlignToCloudOrder(
                    _junctionRepository.GetListByEventLocalId(request.DbInfo.LocalId),
                    x => x.GalleryCloudId,
                    x => x.SortOrder,
                    (x, order) => x.SortOrder = order,
                    cloudSortMap);
                // Each junction returned by the alignment is written back, and any returned
                // junction counts as a list change.
                foreach (var junc in realigned)
                    _junctionRepository.Update(junc, true);
                if (realigned.Count > 0) listChanged = true;
            }

            if (listChanged)
            {
                // Both the current gallery list and the popup refresh only when a name, order or
                // alignment changed.
                RequestUpdateCurrentGalleryList();
                RequestUpdateCurrentGalleryPopup();
            }

            // Early returns skip this, so the activity time moves only after a completed pass.
            dtLastActivity = DateTime.UtcNow;
        }
    }
}
