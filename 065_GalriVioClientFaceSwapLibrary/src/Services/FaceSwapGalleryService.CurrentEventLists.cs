/*
 * Rebuilds the two observable lists of galleries linked to the current event (CurrentParent) from
 * the junction and gallery repositories, merging fresh data into the existing view models instead
 * of replacing the lists. Both methods read the event's junctions, keep one junction per gallery,
 * load the matching gallery entities, drop those that are deleted, not ready or not owned by the
 * signed-in user, and sort them by junction SortOrder. On the UI dispatcher they walk that order
 * with an insertion cursor, updating, moving or inserting items, then trim whatever lies past the
 * cursor. The main-list method also sets TotalGalleryCount and PendingGalleryCount, gives new
 * items their junction and a database write-back delegate, and stops if _isReordering is set; the
 * popup method refreshes display fields only. Exceptions raised while awaiting the dispatched work
 * are caught and discarded.
 */
using System.ComponentModel;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Interfaces;
using GalriVio.Client.FaceSwapLibrary.Models.Entities;
using GalriVio.Client.FaceSwapLibrary.Models.ViewModels;
using GalriVio.Client.FaceSwapLibrary.Repositories;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GalriVio.Client.FaceSwapLibrary.Services;

public partial class FaceSwapGalleryService : JunctionBoundServiceBase<FaceSwapGalleryLocalEntity, FaceSwapGalleryEventJunctionLocalEntity>, INotifyPropertyChanged
{
    private async Task ProcessUpdateCurrentGalleryListAsync(UpdateRequest request, CancellationToken token)
    {
        // When _isReordering is set, no repository read happens and the list is left as it is; the
        // flag is checked again inside the dispatched loop.
        if (_isReordering) return;
        if (CurrentParent == null) return;

        // 1. Fetch Data
        var junctions = _junctionRepository.GetListByEventLocalId(CurrentParent?.LocalId ?? 0);
        // Keeps one junction per gallery, the one with the lowest SortOrder. For example, gallery
        // 7 with SortOrders 3 and 1 and gallery 9 with SortOrder 2 give (7,1) and (9,2), in that
        // order. Because keys are now unique, the ToDictionary below cannot fail on a duplicate
        // GalleryLocalId.
        var uniqueLatestJunctions = junctions.GroupBy(j => j.GalleryLocalId)
                                     .Select(g => g.OrderBy(x => x.SortOrder).First())
                                     .OrderBy(j => j.SortOrder)
                                     .ToList();

        // Create lookup for sort order
        var sortLookup = uniqueLatestJunctions.ToDictionary(j => j.GalleryLocalId, j => j.SortOrder);

        // Fetch Entities
        var entities = _galleryRepository.GetByLocalIds(uniqueLatestJunctions.Select(x => x.GalleryLocalId).ToList())
            .Where(x => !x.Deleted && !x.NotReadyToUse && x.IsOwnedByUser(_auth.UserId))
            .ToList();

        // Sort by junction order, then by LocalId
        var orderedNewList = entities.OrderBy(g => sortLookup[g.LocalId]).ThenBy(g => g.LocalId).ToList();

        // Sync count properties
        TotalGalleryCount = uniqueLatestJunctions.Count;
        // Pending is the number of linked galleries the filter hid. For example, 5 junctions with
        // 3 entities passing the filter give PendingGalleryCount 2; Math.Max keeps it at zero or
        // above.
        PendingGalleryCount = Math.Max(0, TotalGalleryCount - orderedNewList.Count);

        try
        {
            // Every change to GalleriesOfCurrentEvent happens inside this dispatched delegate,
            // after the repository reads above have finished.
            await _uiDispatcher.InvokeAsync(() =>
            {
                // The snapshot only answers whether a view model for a gallery already exists;
                // positions are always read from the live collection, which changes as items are
                // moved.
                var oldItems = GalleriesOfCurrentEvent.ToList();
                // insertOrder is the index where the next gallery belongs. Every index below it
                // already holds a gallery placed in this pass.
                int insertOrder = 0;

                foreach (var newEntity in orderedNewList)
                {
                    // This return leaves only the delegate, so the list can stay half merged: the
                    // tail is not trimmed and no change notifications are raised.
                    if (_isReordering) return;

                    // The entity came from these junctions, so a matching junction is normally
                    // found; it is attached to the view model and to its write-back delegate.
                    var junc = uniqueLatestJunctions.FirstOrDefault(x => x.GalleryLocalId == newEntity.LocalId);
                    var vm = oldItems.FirstOrDefault(x => x.LocalId == newEntity.LocalId);

                    // Same item already at the same index: update it in place
                    if (vm != null && GalleriesOfCurrentEvent.Count > insertOrder && GalleriesOfCurrentEvent[insertOrder].LocalId == newEntity.LocalId)
                    {
                        // Swaps in the fresh entity and junction instances and copies the display
                        // fields, then SetVisualPropertiesChanged runs once all the values are
                        // assigned.
                        GalleriesOfCurrentEvent[insertOrder].GalleryEntity = newEntity;
                        GalleriesOfCurrentEvent[insertOrder].JuncEntity = junc;
                        GalleriesOfCurrentEvent[insertOrder].Title = newEntity.Name;
                        GalleriesOfCurrentEvent[insertOrder].Favorite = newEntity.Favorite;
                        GalleriesOfCurrentEvent[insertOrder].MediaLocalId = newEntity.CoverImageLocalId;
                        GalleriesOfCurrentEvent[insertOrder].SetVisualPropertiesChanged();
                        insertOrder++;
                        continue;
                    }

                    if (vm != null)
                    {
                        // For example, with [A,B,C] and new order [C,A]: C is found at index 2 and
                        // moved to 0, giving [C,A,B]; A then sits at index 1, which matches the
                        // cursor, so it is updated in place; the trim removes B.
                        int oldIndex = GalleriesOfCurrentEvent.IndexOf(vm);
                        // The bounds check stops Move from throwing. If the check fails, the item
                        // stays where it is but the cursor still advances.
                        if (oldIndex >= 0 && oldIndex < GalleriesOfCurrentEvent.Count && insertOrder >= 0 && insertOrder < GalleriesOfCurrentEvent.Count)
                        {
                            GalleriesOfCurrentEvent.Move(oldIndex, insertOrder);
                            if (insertOrder < GalleriesOfCurrentEvent.Count)
                            {
                                GalleriesOfCurrentEvent[insertOrder].GalleryEntity = newEntity;
                                GalleriesOfCurrentEvent[insertOrder].JuncEntity = junc;
                                GalleriesOfCurrentEvent[insertOrder].Title = newEntity.Name;
                                GalleriesOfCurrentEvent[insertOrder].Favorite = newEntity.Favorite;
                                GalleriesOfCurrentEvent[insertOrder].MediaLocalId = newEntity.CoverImageLocalId;
                                GalleriesOfCurrentEvent[insertOrder].SetVisualPropertiesChanged();
                            }
                        }
                        insertOrder++;
                    }
                    else
                    {
                        // A new view model starts at OrderId equal to the cursor. Its UpdateDb
                        // writes the captured entity and junction instances back on a thread-pool
                        // task with change tracking skipped.
                        var newVm = new FaceSwapGalleryCurrentViewModel(newEntity, junc) { AddedToCurrentEvent = true };
                        newVm.OrderId = insertOrder;
                        newVm.UpdateDb = () => Task.Run(() =>
                        {
                            _galleryRepository.Update(newEntity, skipChangeTracking: true);
                            _junctionRepository.Update(junc, skipChangeTracking: true);
                        });
                        // Math.Min clamps the index to Count, so Insert cannot throw when the
                        // cursor has run past the end of the list.
                        GalleriesOfCurrentEvent.Insert(Math.Min(insertOrder, GalleriesOfCurrentEvent.Count), newVm);
                        insertOrder++;
                    }
                }

                // Items at or beyond the cursor matched nothing in the new order, for example
                // galleries that were unlinked, deleted or filtered out. Removing from the end
                // keeps the remaining indices valid.
                for (int i = GalleriesOfCurrentEvent.Count - 1; i >= insertOrder; i--)
                {
                    GalleriesOfCurrentEvent.RemoveAt(i);
                }

                // The collection's property name is raised in addition to its own change events,
                // and then GalleriesOfCurrentEventChanged fires. Both run only when the merge
                // finishes without hitting the reorder return.
                OnPropertyChanged(nameof(GalleriesOfCurrentEvent));
                GalleriesOfCurrentEventChanged?.Invoke(this, EventArgs.Empty);
            });
        }
        catch { }
    }

    /// <summary>
    /// This runs the same merge for the popup list. It has no _isReordering check and does not
    /// update the count properties. Popup view models are built from the entity alone, with no
    /// junction and no UpdateDb.
    /// </summary>
    private async Task ProcessUpdateCurrentGalleryPopupListAsync(UpdateRequest request, CancellationToken token)
    {
        // Guard against serialized events arriving after Parent is cleared
        if (CurrentParent == null) return;

        // 1. Fetch All Junctions for this Event from SQL (Fast)
        // This list defines the source of truth for Count and Order.
        var junctions = _junctionRepository.GetListByEventLocalId(CurrentParent?.LocalId ?? 0);

        // 2. Filter to get unique Galleries
        // We group by GalleryLocalId and take the Junction with the lowest SortOrder.
        var uniqueLatestJunctions = junctions.GroupBy(j => j.GalleryLocalId)
                                     .Select(g => g.OrderBy(x => x.SortOrder).First())
                                     .OrderBy(j => j.SortOrder)
                                     .ToList();

        // Create lookup for sort order
        var sortLookup = uniqueLatestJunctions.ToDictionary(j => j.GalleryLocalId, j => j.SortOrder);

        // Fetch Entities from SQL
        var entities = _galleryRepository.GetByLocalIds(uniqueLatestJunctions.Select(x => x.GalleryLocalId).ToList())
            .Where(x => !x.Deleted && !x.NotReadyToUse && x.IsOwnedByUser(_auth.UserId))
            .ToList();

        // Sort by junction order, then by LocalId
        var orderedNewList = entities.OrderBy(g => sortLookup[g.LocalId]).ThenBy(g => g.LocalId).ToList();

        // UI Update (MERGE STRATEGY)
        try
        {
            // The cursor rules match the main list: update in place when the index already
            // matches, move an existing item into position, insert a new one, then trim the tail.
            await _uiDispatcher.InvokeAsync(() =>
            {
                // Create a snapshot of current UI state to find matches
                var oldItems = GalleriesOfCurrentEventPopUp.ToList();

                // Track insertion order explicitly
                int insertOrder = 0;

                // Iterate through the new correct sort order
                foreach (var newEntity in orderedNewList)
                {
                    // Find existing instance in UI (by LocalId)
                    var existingVm = oldItems.FirstOrDefault(x => x.LocalId == newEntity.LocalId);

                    // Same item already at the same index: update it in place
                    if (existingVm != null && GalleriesOfCurrentEventPopUp.Count > insertOrder && GalleriesOfCurrentEventPopUp[insertOrder].LocalId == newEntity.LocalId)
                    {
                        // Only display fields are refreshed here. The popup view model's entity is
                        // not replaced.
                        GalleriesOfCurrentEventPopUp[insertOrder].Title = newEntity.Name;
                        GalleriesOfCurrentEventPopUp[insertOrder].Favorite = newEntity.Favorite;
                        GalleriesOfCurrentEventPopUp[insertOrder].MediaLocalId = newEntity.CoverImageLocalId;
                        GalleriesOfCurrentEventPopUp[insertOrder].SetVisualPropertiesChanged();
                        insertOrder++;
                        continue;
                    }

                    if (existingVm != null)
                    {
                        // It exists! Move it to the correct position using our explicit insertion point
                        int oldIndex = GalleriesOfCurrentEventPopUp.IndexOf(existingVm);
                        // If either index is out of range, the move and the property refresh are
                        // both skipped, but the cursor still advances below.
                        if (oldIndex >= 0 && oldIndex < GalleriesOfCurrentEventPopUp.Count && insertOrder >= 0 && insertOrder < GalleriesOfCurrentEventPopUp.Count)
                        {
                            GalleriesOfCurrentEventPopUp.Move(oldIndex, insertOrder);
                            // Update properties
                            if (insertOrder < GalleriesOfCurrentEventPopUp.Count)
                            {
                                GalleriesOfCurrentEventPopUp[insertOrder].Title = newEntity.Name;
                                GalleriesOfCurrentEventPopUp[insertOrder].Favorite = newEntity.Favorite;
                                GalleriesOfCurrentEventPopUp[insertOrder].MediaLocalId = newEntity.CoverImageLocalId;
                                GalleriesOfCurrentEventPopUp[insertOrder].SetVisualPropertiesChanged();
                            }
                        }
                        insertOrder++;
                    }
                    else
                    {
                        // Does not exist, add it
                        var newVm = new FaceSwapGalleryPopupViewModel(newEntity) { AddedToCurrentEvent = true };
                        // Clamping to Count keeps Insert valid, in the same way as the main list.
                        GalleriesOfCurrentEventPopUp.Insert(Math.Min(insertOrder, GalleriesOfCurrentEventPopUp.Count), newVm);
                        insertOrder++;
                    }
                }

                // Remove the items beyond the merged ones (no longer linked to the event)
                for (int i = GalleriesOfCurrentEventPopUp.Count - 1; i >= insertOrder; i--)
                {
                    // Each index removed here is one the loop did not fill with a gallery from the
                    // current order.
                    GalleriesOfCurrentEventPopUp.RemoveAt(i);
                }

                // Notify UI
                OnPropertyChanged(nameof(GalleriesOfCurrentEventPopUp));

                // Notify listeners that the galleries of the current event changed
                GalleriesOfCurrentEventChanged?.Invoke(this, EventArgs.Empty);
            });
        }
        catch { }
    }
}
