/*
 * Rebuilds two observable galleries of AI effect view models from the local effect repository: the
 * editor gallery and the public gallery. Each method pauses, reads and filters the repositories,
 * then on the UI dispatcher reconciles its existing collection in place. Matching view models are
 * kept and updated, moved into the new order or inserted, and leftovers are trimmed from the end.
 * Both methods mark each item's membership in the current event from that event's junction rows,
 * honour a per-id force set that they clear afterwards, and finally raise a change notification
 * for the whole collection.
 */
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.Client.AiEffectLibrary.Models.Entities;
using GalriVio.Client.AiEffectLibrary.Models.ViewModels;
using GalriVio.Client.AiEffectLibrary.Repositories;
using GalriVio.Client.ApiClientLibrary.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Models.Entities;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace GalriVio.Client.AiEffectLibrary.Services
{
    public partial class AiEffectService : INotifyPropertyChanged
    {
        private async Task ProcessUpdateEditorEffectsGalleryAsync(UpdateRequest request, CancellationToken token)
        {
            // The 250 ms pause comes before the signed-in check and every repository read, so
            // those reads see the state after the wait.
            await Task.Delay(250);

            // With no signed-in user, the gallery, the counts and the force-id set are all left
            // untouched.
            if (string.IsNullOrEmpty(_auth.UserId))
            {
                return;
            }

            // These are the junction rows of the current event, or of event id -1 when there is
            // none. Only their effect ids are used, to set AddedToCurrentEvent, so the SortOrder
            // ordering has no effect on gallery order.
            var currentAiEffectCatalogs = AiEffectEventJunctionRepository.GetListByEventLocalId(currentEventInfo?.LocalId ?? -1).OrderBy(x => x.SortOrder).ToList();
            // Default effects are dropped here, so a default effect never shows as added to the
            // event.
            var newEffectsOfCurrentEvent = AiEffectRepository.GetByLocalIds(currentAiEffectCatalogs.Select(x => x.EffectLocalId).ToList()).Where(x => x.IsDefault == false).ToList();

            var all = AiEffectRepository.GetAll();
            var notAllowedIds = _notAllowedCatalogCloudIds;

            // The gallery shows ready, editor, public, non-default effects outside the disallowed
            // catalogs, with the highest LocalId first. This order is the target order for
            // EditorAiEffects.
            var newEffectsList = all
            .Where(x => x.IsDefault == false && x.NotReadyToUse == false && x.IsEditor == true && x.IsPublic == true && !IsNotAllowedCatalog(x, notAllowedIds))
            .OrderByDescending(x => x.LocalId)
            .ToList();

            // Pending effects are editor, non-default, undeleted ones still marked NotReadyToUse.
            // They are counted but not shown. For example, 8 shown and 2 pending give
            // PendingEditorEffectCount 2 and EditorEffectTotalCount 10.
            var totalControllableCatalog = all
            .Count(x => x is not null && x.IsDefault == false && x.NotReadyToUse == true && x.IsEditor == true && !x.Deleted);

            PendingEditorEffectCount = totalControllableCatalog;
            EditorEffectTotalCount = newEffectsList.Count + totalControllableCatalog;

            EditorEffectsLoaded = true;

            await _uiDispatcher.InvokeAsync(() =>
            {
                // This snapshot is used to look up existing view models by LocalId. The loop only
                // moves or inserts items and never removes any, so each snapshot item is still in
                // the collection when IndexOf looks for it.
                var effectPopupList = EditorAiEffects.ToList();
                int i = 0;

                foreach (var newEffectEntityItem in newEffectsList)
                {
                    // A negative ForceChangeId forces a visual refresh of every item; otherwise
                    // only ids in the force set are forced.
                    bool forceUpdateVisualObjects = updateEditorEffectGalleryForceIds.ContainsKey(newEffectEntityItem.LocalId) || request.ForceChangeId < 0;

                    // The fast path applies only while the collection has exactly as many items as
                    // the target list and slot i already holds this id. After any insert the
                    // counts differ, so every later item takes the slower path. Equal counts keep
                    // i in range, since i never exceeds the loop position.
                    if (EditorAiEffects.Count == newEffectsList.Count && EditorAiEffects[i].LocalId == newEffectEntityItem.LocalId)
                    {
                        AiEffectPopupViewModel effect = EditorAiEffects[i];
                        // This is a reference comparison, so a fresh entity instance from the
                        // repository counts as a change even when its values are equal.
                        var changed = !ReferenceEquals(effect.AiEffect, newEffectEntityItem);
                        if (changed)
                        {
                            effect.AiEffect = newEffectEntityItem;
                        }

                        var added = newEffectsOfCurrentEvent.Any(x => x.LocalId == newEffectEntityItem.LocalId);

                        if (effect.AddedToCurrentEvent != added)
                        {
                            effect.AddedToCurrentEvent = added;
                            changed = true;
                        }

                        if (forceUpdateVisualObjects || changed)
                        {
                            effect.SetVisualPropertiesChanged();
                        }

                        i++;
                        continue;
                    }

                    // Items already placed occupy slots below i, so a view model found here sits
                    // at or after i, and Move brings it forward into slot i.
                    var eff = effectPopupList.FirstOrDefault(x => x.LocalId == newEffectEntityItem.LocalId);

                    if (eff != null)
                    {
                        var oldIndex = EditorAiEffects.IndexOf(eff);

                        if (oldIndex >= 0)
                        {
                            EditorAiEffects.Move(oldIndex, i);
                        }

                        // On this path the entity, the event flag and the visual refresh are
                        // applied unconditionally.
                        EditorAiEffects[i].AiEffect = newEffectEntityItem;
                        EditorAiEffects[i].AddedToCurrentEvent = newEffectsOfCurrentEvent.Any(x => x.LocalId == newEffectEntityItem.LocalId);

                        EditorAiEffects[i].SetVisualPropertiesChanged();

                        i++;
                    }
                    else
                    {
                        // Example: collection [5,3,2] with target [7,5,2]. 7 is not found, so it
                        // is inserted at 0, giving [7,5,3,2]. 5 is already at slot 1. 2 moves from
                        // slot 3 to slot 2, giving [7,5,2,3], and the trim loop then removes 3.
                        var effect = new AiEffectPopupViewModel(newEffectEntityItem)
                        {
                            AddedToCurrentEvent = newEffectsOfCurrentEvent.Any(x => x.LocalId == newEffectEntityItem.LocalId)
                        };

                        EditorAiEffects.Insert(Math.Min(i, EditorAiEffects.Count), effect);
                        i++;
                    }
                }

                // Every slot from i onward holds an effect that is no longer in the target list.
                // Removing from the end leaves lower indices unchanged while the loop runs.
                for (int x = EditorAiEffects.Count - 1; x >= i; x--)
                {
                    EditorAiEffects.RemoveAt(x);
                }

                // Force ids are cleared only after a reconcile has run, so a call that returned
                // early for a missing user keeps them for the next pass.
                updateEditorEffectGalleryForceIds.Clear();
            });

            // This is raised after the dispatcher callback has completed, outside it.
            OnPropertyChanged(nameof(EditorAiEffects));
        }

        private async Task ProcessUpdatePublicEffectsGalleryAsync(UpdateRequest request, CancellationToken token)
        {
            await Task.Delay(250);

            if (string.IsNullOrEmpty(_auth.UserId))
            {
                return;
            }

            var currentAiEffectCatalogs = AiEffectEventJunctionRepository.GetListByEventLocalId(currentEventInfo?.LocalId ?? -1).OrderBy(x => x.SortOrder).ToList();

            var newEffectsOfCurrentEvent = AiEffectRepository.GetByLocalIds(currentAiEffectCatalogs.Select(x => x.EffectLocalId).ToList()).Where(x => x.IsDefault == false).ToList();

            // The public gallery shows ready, non-default effects not owned by the current user,
            // most recently server-updated first. Unlike the editor gallery, it applies no editor,
            // public or catalog filter and sets no counts.
            var newEffectsList = AiEffectRepository.GetAll()
                .Where(x => x.IsDefault == false && x.NotReadyToUse == false && !x.IsOwnedByUser(this._auth.UserId))
                .OrderByDescending(x => x.ActiveServerUpdatedAtUtc)
                .ToList();

            await _uiDispatcher.InvokeAsync(() =>
            {
                var effectPopupList = PublicAiEffects.ToList();
                int i = 0;

                foreach (var newEffectEntityItem in newEffectsList)
                {
                    bool forceUpdateVisualObjects = updatePublicEffectGalleryForceIds.ContainsKey(newEffectEntityItem.LocalId) || request.ForceChangeId < 0;

                    if (PublicAiEffects.Count == newEffectsList.Count && PublicAiEffects[i].LocalId == newEffectEntityItem.LocalId)
                    {
                        AiEffectPopupViewModel effect = PublicAiEffects[i];
                        var changed = !ReferenceEquals(effect.AiEffect, newEffectEntityItem);

                        if (changed)
                        {
                            effect.AiEffect = newEffectEntityItem;
                        }

                        // On this path, OrderId and AddedToCurrentEvent are refreshed on every
                        // pass.
                        effect.OrderId = i;

                        var added = newEffectsOfCurrentEvent.Any(x => x.LocalId == newEffectEntityItem.LocalId);

                        if (effect.AddedToCurrentEvent != added)
                        {
                            effect.AddedToCurrentEvent = added;
                            changed = true;
                        }

                        if (forceUpdateVisualObjects || changed)
                        {
                            effect.SetVisualPropertiesChanged();
                        }

                        i++;
                        continue;
                    }

                    var eff = effectPopupList.FirstOrDefault(x => x.LocalId == newEffectEntityItem.LocalId);

                    if (eff != null)
                    {
                        var oldIndex = PublicAiEffects.IndexOf(eff);

                        if (oldIndex >= 0)
                        {
                            PublicAiEffects.Move(oldIndex, i);
                        }

                        // Here the entity reference is replaced only when it differs, but the
                        // event flag and the visual refresh are still always applied.
                        var effect = PublicAiEffects[i];

                        if (!ReferenceEquals(effect.AiEffect, newEffectEntityItem))
                        {
                            effect.AiEffect = newEffectEntityItem;
                        }

                        effect.OrderId = i;

                        effect.AddedToCurrentEvent = newEffectsOfCurrentEvent.Any(x => x.LocalId == newEffectEntityItem.LocalId);

                        effect.SetVisualPropertiesChanged();

                        i++;
                    }
                    else
                    {
                        var effect = new AiEffectPopupViewModel(newEffectEntityItem)
                        {
                            AddedToCurrentEvent = newEffectsOfCurrentEvent.Any(x => x.LocalId == newEffectEntityItem.LocalId)
                        };

                        // On every path OrderId is set to the slot index, so after the pass it
                        // matches each item's position.
                        effect.OrderId = i;

                        PublicAiEffects.Insert(Math.Min(i, PublicAiEffects.Count), effect);
                        i++;
                    }
                }

                // Trailing slots from i onward hold effects that dropped out of the list, and they
                // are removed from the end.
                for (int x = PublicAiEffects.Count - 1; x >= i; x--)
                {
                    PublicAiEffects.RemoveAt(x);
                }

                // Cleared on the UI thread together with the reconcile that consumed the forced
                // ids.
                updatePublicEffectGalleryForceIds.Clear();
            });

            OnPropertyChanged(nameof(PublicAiEffects));
        }
    }
}
