/*
 * Keeps two UI-bound collections in step with the repositories: the gallery of all local AI motion
 * videos and the list for the current event. Each process method reads and orders entities first,
 * then, on the UI dispatcher, walks the new order. Items already in place are kept, items found
 * elsewhere are moved up, missing ones get new view models, and leftovers at the tail are trimmed.
 * The request methods record an id in a force-refresh dictionary before handing work to a
 * debouncer or coalescer, and the process methods read and then clear that dictionary.
 * SetBrowseGalleriesActive switches the three gallery debouncers on or off together.
 */
using GalriVio.Client.AiMotionVideoLibrary.Models.Entities;
using GalriVio.Client.AiMotionVideoLibrary.Models.ViewModels;
using GalriVio.Client.AiMotionVideoLibrary.Repositories;
using GalriVio.Client.ApiClientLibrary;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using System.Collections.Concurrent;
using System.ComponentModel;

namespace GalriVio.Client.AiMotionVideoLibrary.Services
{
    public partial class AiMotionVideoService : INotifyPropertyChanged
    {
        #region AllAiMotionVideoGalleryUpdate

        /// <summary>
        /// Rebuilds AllLocalAiMotionVideos in place, ordered newest UpdatedTime first with ties
        /// broken by higher LocalId, so that existing view model instances survive and only changed
        /// positions raise collection events.
        /// </summary>
        private async Task ProcessUpdateAllLocalAiMotionVideosGalleryAsync(UpdateRequest request, CancellationToken token)
        {
            // With no current event the lookup uses -1. The resulting membership list only feeds
            // the AddedToCurrentEvent flag on each gallery item.
            var juncListOrderedOfCurrentEvent = AiMotionVideoEventJunctionRepository.GetListByEventLocalId(currentEventInfo?.LocalId ?? -1).OrderBy(x => x.SortOrder).ToList();

            // Normal event list
            var newAiMotionVideosOfCurrentEvent = AiMotionVideoRepository.GetByLocalIds(juncListOrderedOfCurrentEvent.Where(x => !x.Deleted).Select(x => x.AiMotionVideoLocalId).ToList()).Where(x => !x.IsDefault && !x.NotReadyToUse).ToList();

            // Normal aiMotionVideo list ordered by update time, then id
            var newAiMotionVideosList = AiMotionVideoRepository.GetAll().Where(x => !x.IsDefault && !x.NotReadyToUse).OrderByDescending(x => x.UpdatedTime).ThenByDescending(x => x.LocalId).ToList();


            // Marshaling collection updates to the UI thread
            try
            {
                await _uiDispatcher.InvokeAsync(() =>
                {
                    // Take a snapshot to find item via its local id
                    var currentSnapshot = AllLocalAiMotionVideos.ToList();

                    // Marks the next position to fill: everything before it already matches the
                    // new order, and everything from it onward is still unreconciled.
                    var currentIndex = 0;

                    // Rebuild or update the collection
                    foreach (var newAiMotionVideoEntityItem in newAiMotionVideosList)
                    {


                        // An id queued through RequestUpdateAllLocalAiMotionVideosGalleryList
                        // refreshes just that item, while a negative ForceChangeId refreshes every
                        // item.
                        bool needRefresh = updateAllLocalAiMotionVideoGalleryForceIds.ContainsKey(newAiMotionVideoEntityItem.LocalId) || request.ForceChangeId < 0;
                        // The fast path applies only while the counts match and this slot already
                        // holds the same video. Counts are equal, so currentIndex is always a
                        // valid index here; after any insert the counts differ and every later
                        // item goes through the lookup below.
                        if (AllLocalAiMotionVideos.Count == newAiMotionVideosList.Count && AllLocalAiMotionVideos[currentIndex].LocalId == newAiMotionVideoEntityItem.LocalId)
                        {
                            if (needRefresh)
                            {
                                AllLocalAiMotionVideos[currentIndex].Title = newAiMotionVideoEntityItem.Name;
                                AllLocalAiMotionVideos[currentIndex].Favorite = newAiMotionVideoEntityItem.Favorite;
                                AllLocalAiMotionVideos[currentIndex].MediaLocalId = newAiMotionVideoEntityItem.CoverMediaLocalId;
                                AllLocalAiMotionVideos[currentIndex].AddedToCurrentEvent = newAiMotionVideosOfCurrentEvent.Any(x => x.LocalId == newAiMotionVideoEntityItem.LocalId);
                                AllLocalAiMotionVideos[currentIndex].SetVisualPropertiesChanged();
                            }
                            currentIndex++;
                            continue;
                        }

                        // The snapshot only locates the existing instance. Its position is then
                        // taken from the live collection, because earlier moves have shifted
                        // indexes. For example, old [A,B,C] and new [B,A,C]: B moves from 1 to 0,
                        // then A and C hit the fast path.
                        var existing = currentSnapshot.FirstOrDefault(x => x.LocalId == newAiMotionVideoEntityItem.LocalId);

                        if(existing != null)
                        {
                            int oldIndex = AllLocalAiMotionVideos.IndexOf(existing);

                            if (oldIndex >= 0)
                            {
                                AllLocalAiMotionVideos.Move(oldIndex, currentIndex);
                            }

                            // A moved item is always refreshed, whatever needRefresh says.
                            AllLocalAiMotionVideos[currentIndex].Title = newAiMotionVideoEntityItem.Name;
                            AllLocalAiMotionVideos[currentIndex].Favorite = newAiMotionVideoEntityItem.Favorite;
                            AllLocalAiMotionVideos[currentIndex].MediaLocalId = newAiMotionVideoEntityItem.CoverMediaLocalId;
                            AllLocalAiMotionVideos[currentIndex].AddedToCurrentEvent = newAiMotionVideosOfCurrentEvent.Any(x => x.LocalId == newAiMotionVideoEntityItem.LocalId);
                            AllLocalAiMotionVideos[currentIndex].SetVisualPropertiesChanged();
                            currentIndex++;
                        }
                        else
                        {
                            var newAiMotionVideoItemViewModel = new AiMotionVideoPopupViewModel(newAiMotionVideoEntityItem)
                            {
                                AddedToCurrentEvent = newAiMotionVideosOfCurrentEvent.Any(x => x.LocalId == newAiMotionVideoEntityItem.LocalId)
                            };

                            // Math.Min keeps the insert position within the collection's bounds.
                            AllLocalAiMotionVideos.Insert(Math.Min(currentIndex,AllLocalAiMotionVideos.Count),newAiMotionVideoItemViewModel);
                            currentIndex++;
                        }
                    }

                    //UI VM COLLECTION REFRESH
                    for (int i = AllLocalAiMotionVideos.Count - 1; i >= currentIndex; i--)
                    {
                        // Whatever lies past currentIndex matched nothing in the new list. It is
                        // removed from the end so the remaining indexes stay valid.
                        AllLocalAiMotionVideos.RemoveAt(i);
                    }

                    // Cleared only after the pass, so every id queued before it ran got its
                    // refresh.
                    updateAllLocalAiMotionVideoGalleryForceIds.Clear();



                    OnPropertyChanged(nameof(AllLocalAiMotionVideos));
                });
            }
            catch
            {
                // Swallow Exception of invalid UI access
            }
        }


        /// <summary>
        /// Only the all, default and favorite gallery debouncers are affected; the current-event
        /// coalescer is left running.
        /// </summary>
        public void SetBrowseGalleriesActive(bool active)
        {
            if (active)
            {
                _updateAllLocalAiMotionVideosDebouncer.Activate();
                _updateDefaultAiMotionVideosDebouncer.Activate();
                _updateFavoriteAiMotionVideosDebouncer.Activate();
            }
            else
            {
                _updateAllLocalAiMotionVideosDebouncer.Deactivate();
                _updateDefaultAiMotionVideosDebouncer.Deactivate();
                _updateFavoriteAiMotionVideosDebouncer.Deactivate();
            }
        }

        public void RequestUpdateAllLocalAiMotionVideosGalleryList(int aiMotionVideoLocalId = -1)
        {
            // TryAdd ignores an id that is already pending. The default -1 is recorded like any
            // other id.
            updateAllLocalAiMotionVideoGalleryForceIds.TryAdd(aiMotionVideoLocalId, 0);
            _updateAllLocalAiMotionVideosDebouncer.Request(aiMotionVideoLocalId);
        }

        #endregion

        #region CurrentAiMotionVideoGalleryUpdate

        // Core Filters chain implementation
        private async Task ProcessUpdateCurrentAiMotionVideosGalleryAsync(UpdateRequest request, CancellationToken token)
        {
            // With no event the current-event collection is left as it is, and the force ids are
            // not cleared.
            if(currentEventInfo == null)
            {
                return;
            }

            // Junctions are sorted by SortOrder, so the later FirstOrDefault lookups return the
            // lowest-ordered junction for a video.
            var newJuncListOrderedOfCurrentEvent = AiMotionVideoEventJunctionRepository.GetListByEventLocalId(currentEventInfo?.LocalId ?? -1).OrderBy(x => x.SortOrder).ToList();

            // Normal event list - NO RELATIONS
            var newAiMotionVideosOfCurrentEvent = AiMotionVideoRepository.GetByLocalIds(newJuncListOrderedOfCurrentEvent.Where(x => !x.Deleted).Select(x => x.AiMotionVideoLocalId).ToList())
                                                         .Where(x => !x.Deleted && !x.NotReadyToUse).ToList();


            // Build lookup once
            var sortJuncListOrderedLookup = newJuncListOrderedOfCurrentEvent.Where(j => !j.Deleted).GroupBy(j => j.AiMotionVideoLocalId).ToDictionary(g => g.Key, g => g.First().SortOrder);

            // Reorder using lookup instead of IndexOf
            var orderedNewAiMotionVideoList = newAiMotionVideosOfCurrentEvent
                .OrderBy(t => sortJuncListOrderedLookup.TryGetValue(t.LocalId, out var idx) ? idx : int.MaxValue)
                .ToList();


            // Counts distinct videos with a live junction, including ones filtered out as deleted
            // or not ready.
            TotalActiveMotionCount = newJuncListOrderedOfCurrentEvent.Where(x => !x.Deleted).Select(x => x.AiMotionVideoLocalId).Distinct().Count();
            // Videos not yet shown, e.g. 5 linked and 3 ready gives 2. Math.Max keeps the value
            // from going below zero.
            PendingActiveMotionCount = Math.Max(0, TotalActiveMotionCount - orderedNewAiMotionVideoList.Count);


            // Marshaling collection updates to the UI thread
            try
            {
                await _uiDispatcher.InvokeAsync(() =>
                {

                    // Take a snapshot to find item via its local id
                    var currentSnapshot = AiMotionVideosOfCurrentEvent.ToList();

                    var currentIndex = 0;
                    // Rebuild or update the collection
                    foreach (var newItem in orderedNewAiMotionVideoList)
                    {
                        // Every item here came from this junction list, so a junction is found,
                        // although this lookup does not skip deleted junctions.
                        var junc = newJuncListOrderedOfCurrentEvent.FirstOrDefault(x => x.AiMotionVideoLocalId == newItem.LocalId);

                        // Unlike the all-videos gallery, force ids here are junction ids, not
                        // video ids.
                        bool needRefresh = updateCurrentAiMotionVideoGalleryForceIds.ContainsKey(junc.LocalId) || request.ForceChangeId < 0;

                        // Matching is by the wrapped video's LocalId, so a video keeps its view
                        // model even when a different junction now backs it.
                        if (AiMotionVideosOfCurrentEvent.Count == orderedNewAiMotionVideoList.Count && AiMotionVideosOfCurrentEvent[currentIndex].AiMotionVideo.LocalId == newItem.LocalId)
                        { 


                            // Swaps in the current junction row when the backing junction changed,
                            // so later edits target the right record.
                            if (junc.LocalId != AiMotionVideosOfCurrentEvent[currentIndex].EffectEventJunc.LocalId)
                            {
                                AiMotionVideosOfCurrentEvent[currentIndex].EffectEventJunc = junc;
                            }

                            if (needRefresh)
                            {
                                AiMotionVideosOfCurrentEvent[currentIndex].Favorite = newItem.Favorite;

                                // OrderId mirrors the item's position in the reconciled list.
                                AiMotionVideosOfCurrentEvent[currentIndex].OrderId = currentIndex;
                                AiMotionVideosOfCurrentEvent[currentIndex].SetVisualPropertiesChanged();
                            }
                            currentIndex++;
                            continue;
                        }

                        var existing = currentSnapshot.FirstOrDefault(x => x.AiMotionVideo.LocalId == newItem.LocalId);


                        if (existing != null)
                        {
                            int oldIndex = AiMotionVideosOfCurrentEvent.IndexOf(existing);

                            if (oldIndex >= 0)
                            {
                                AiMotionVideosOfCurrentEvent.Move(oldIndex, currentIndex);
                            }


                            // Same junction swap as the fast path, applied after the move.
                            if (junc.LocalId != AiMotionVideosOfCurrentEvent[currentIndex].EffectEventJunc.LocalId)
                            {
                                AiMotionVideosOfCurrentEvent[currentIndex].EffectEventJunc = junc;
                            }

                            AiMotionVideosOfCurrentEvent[currentIndex].Favorite = newItem.Favorite;

                            AiMotionVideosOfCurrentEvent[currentIndex].OrderId = currentIndex;

                            AiMotionVideosOfCurrentEvent[currentIndex].SetVisualPropertiesChanged();
                            currentIndex++;
                        }
                        else 
                        {
                            // UpdateDb captures this junction and writes it on a thread-pool task
                            // without awaiting, so the UI thread is never blocked by the write.
                            var newAiMotionVideoItemViewModel = new AiMotionVideoCurrentEventViewModel(newItem, junc)
                            {
                                AddedToCurrentEvent = AiMotionVideosOfCurrentEvent.Any(x => x.LocalId == newItem.LocalId),
                                OrderId = currentIndex,
                                UpdateDb = () => {
                                    _ = Task.Run(() =>
                                    {
                                        AiMotionVideoEventJunctionRepository.Update(junc, skipChangeTracking: false);
                                    });
                                }
                            };

                            // Math.Min keeps the insert position within the collection's bounds.
                            AiMotionVideosOfCurrentEvent.Insert(Math.Min(currentIndex,AiMotionVideosOfCurrentEvent.Count), newAiMotionVideoItemViewModel);
                            currentIndex++;
                        }
                    }

                    //UI VM COLLECTION REFRESH
                    for (int i = AiMotionVideosOfCurrentEvent.Count - 1; i >= currentIndex; i--)
                    {
                        // Items past currentIndex are not in the event anymore; removing from the
                        // end keeps indexes valid.
                        AiMotionVideosOfCurrentEvent.RemoveAt(i);
                    }


                    // remove duplicate VMs of currentevent list
                    var seen = new HashSet<int>();

                    // Keeps the first view model per video and drops later ones, e.g. [A,B,A]
                    // becomes [A,B]. The index only advances when nothing was removed.
                    for (int i = 0; i < AiMotionVideosOfCurrentEvent.Count; )
                    {
                        int id = AiMotionVideosOfCurrentEvent[i].AiMotionVideo.LocalId;

                        if (!seen.Add(id)) // false if duplicate
                        {
                            AiMotionVideosOfCurrentEvent.RemoveAt(i);
                            continue;
                        }
                        i++;
                    }

                    // Cleared inside the UI pass, after every queued junction had its chance to
                    // refresh.
                    updateCurrentAiMotionVideoGalleryForceIds.Clear();


                    OnPropertyChanged(nameof(AiMotionVideosOfCurrentEvent));
                });
            }
            catch
            {
                // Swallow Exception of invalid UI access
            }
        }

        /// <summary>
        /// Unlike the all-videos request, this goes to a coalescer with an explicit UpdateRequest
        /// carrying the junction id.
        /// </summary>
        public void RequestUpdateCurrentAiMotionVideoGalleryList(int juncLocalId = -1)
        {
            updateCurrentAiMotionVideoGalleryForceIds.TryAdd(juncLocalId, 0);
            _updateCurrentAiMotionVideosGalleryCoalescer.Post(new UpdateRequest(juncLocalId));
        }

        public void DeleteByAiMotionVideoLocalId(int aiMotionVideoLocalId)
        {
            // Lookup uses _aiAiMotionVideoRepository, and an unknown id returns without any
            // effect.
            var aiMotionVideoSearch = _aiAiMotionVideoRepository.GetById(aiMotionVideoLocalId);
            if (aiMotionVideoSearch == null)
            {
                return;
            }

            // DeleteAsync is started and discarded, so the caller returns before deletion finishes
            // and sees none of its exceptions.
            _ = DeleteAsync(aiMotionVideoSearch);
        }


        #endregion
    }
}
