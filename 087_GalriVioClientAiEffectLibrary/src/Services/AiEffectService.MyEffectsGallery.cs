/*
 * Builds the signed-in user's own effects gallery from the local repositories and reconciles it in
 * place with the observable MyAiEffects list on the UI dispatcher, moving, inserting, refreshing
 * and trimming items instead of replacing the collection. Request methods record a force id in a
 * shared dictionary and ask a debouncer for an update; the update reads that dictionary to decide
 * which items to refresh fully, then clears it. SetBrowseGalleriesActive switches the five gallery
 * debouncers on or off together.
 */
using System.Collections.Concurrent;
using GalriVio.Client.AiEffectLibrary.Models.Entities;
using GalriVio.Client.AiEffectLibrary.Models.ViewModels;
using GalriVio.Client.AiEffectLibrary.Repositories;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.ComponentModel;

namespace GalriVio.Client.AiEffectLibrary.Services;

public partial class AiEffectService : INotifyPropertyChanged
{
	private async Task ProcessUpdateMyEffectsGalleryAsync(UpdateRequest request, CancellationToken token)
	{
		// With no user id the counts and the list are left exactly as they were.
		if (string.IsNullOrEmpty(_auth.UserId))
		{
			return;
		}

		// When there is no current event, -1 is passed as the event id.
		var eventJunctions = this.AiEffectEventJunctionRepository.GetListByEventLocalId(currentEventInfo?.LocalId ?? -1)
			.OrderBy(x => x.SortOrder)
			.ToList();
		var newEffectsOfCurrentEvent = AiEffectRepository.GetByLocalIds(eventJunctions.Select(x => x.EffectLocalId).ToList())
			.Where(x => !x.IsDefault)
			.ToList();

		var allEffects = AiEffectRepository.GetAll();
		// Listed effects also exclude ones not ready to use; newest update first, ties broken by
		// the higher LocalId.
		var newEffectsList = allEffects
			.Where(x => !x.IsDefault && !x.NotReadyToUse && !x.Deleted && x.IsOwnedByUser(this._auth.UserId))
			.OrderByDescending(x => x.UpdatedTime)
			.ThenByDescending(x => x.LocalId)
			.ToList();

		// Unlike the listed effects, this count includes effects that are not ready yet, so the
		// pending count is those still being prepared: 5 owned with 2 not ready gives total 5,
		// loaded 3, pending 2.
		var myCount = allEffects.Count(x => x != null
			&& !x.IsDefault
			&& !x.Deleted
			&& x.IsOwnedByUser(this._auth.UserId));
		var loadedCount = newEffectsList.Count;
		this.MyEffectTotalCount = myCount;
		this.PendingMyEffectCount = Math.Max(0, myCount - loadedCount);
		this.MyEffectsLoaded = true;
		var didChange = false;

		await _uiDispatcher.InvokeAsync(
			() =>
			{
				// Skip rebuilding when no listed effect is forced and ids, event membership and
				// cover image all match in order. The pending force ids are still cleared so they
				// don't carry over to a later refresh.
				if (request.ForceChangeId >= 0 && !newEffectsList.Any(e => updateAllLocalEffectGalleryForceIds.ContainsKey(e.LocalId)) && MyAiEffects.Count == newEffectsList.Count && MyAiEffects.Select(v => (v.LocalId, v.AddedToCurrentEvent, v.MediaLocalId)).SequenceEqual(newEffectsList.Select(e => (e.LocalId, newEffectsOfCurrentEvent.Any(x => x.LocalId == e.LocalId), e.CoverImageLocalId))))
				{
					updateAllLocalEffectGalleryForceIds.Clear();
					return;
				}
				didChange = true;

				// The snapshot lets items be found by id while MyAiEffects is reordered inside the
				// loop.
				var oldList = MyAiEffects.ToList();
				var index = 0;
				foreach (var newEffectEntityItem in newEffectsList)
				{
					// A negative ForceChangeId forces every item, not only ids queued in the
					// dictionary.
					var shouldForce = updateAllLocalEffectGalleryForceIds.ContainsKey(newEffectEntityItem.LocalId) || request.ForceChangeId < 0;

					// Fast path: when the sizes match and the same id already sits at this index,
					// the item is updated in place and only raises visual changes if forced or if
					// its entity instance changed.
					if (MyAiEffects.Count == newEffectsList.Count && MyAiEffects[index].LocalId == newEffectEntityItem.LocalId)
					{
						var existing = MyAiEffects[index];
						var entityChanged = !ReferenceEquals(existing.AiEffect, newEffectEntityItem);

						if (entityChanged)
						{
							existing.AiEffect = newEffectEntityItem;
						}

						if (shouldForce)
						{
							var addedToEvent = newEffectsOfCurrentEvent.Any(x => x.LocalId == newEffectEntityItem.LocalId);
							if (existing.AddedToCurrentEvent != addedToEvent)
							{
								existing.AddedToCurrentEvent = addedToEvent;
							}
						}

						if (shouldForce || entityChanged)
						{
							existing.SetVisualPropertiesChanged();
						}

						index++;
						continue;
					}

					// Otherwise an existing item is moved into place and fully refreshed, or a new
					// one is inserted. For old [A,B,C] and new [B,A,C], B moves from 1 to 0 giving
					// [B,A,C], then A and C take the fast path.
					var existingOld = oldList.FirstOrDefault(x => x.LocalId == newEffectEntityItem.LocalId);
					if (existingOld != null)
					{
						var oldIndex = MyAiEffects.IndexOf(existingOld);
						if (oldIndex >= 0)
						{
							MyAiEffects.Move(oldIndex, index);
						}
						var existingItem = MyAiEffects[index];
						if (!ReferenceEquals(existingItem.AiEffect, newEffectEntityItem))
						{
							existingItem.AiEffect = newEffectEntityItem;
						}
						existingItem.AddedToCurrentEvent = newEffectsOfCurrentEvent.Any(x => x.LocalId == newEffectEntityItem.LocalId);
						existingItem.SetVisualPropertiesChanged();
						index++;
					}
					else
					{
						var newItem = new AiEffectPopupViewModel(newEffectEntityItem);
						newItem.AddedToCurrentEvent = newEffectsOfCurrentEvent.Any(x => x.LocalId == newEffectEntityItem.LocalId);
						MyAiEffects.Insert(Math.Min(index, MyAiEffects.Count), newItem);
						index++;
					}
				}

				// Everything at or past index belongs to effects no longer listed; removing from
				// the end keeps the lower indexes stable.
				for (var i = MyAiEffects.Count - 1; i >= index; i--)
				{
					MyAiEffects.RemoveAt(i);
				}

				updateAllLocalEffectGalleryForceIds.Clear();
			});

		// Raised only when the list was rebuilt, after the dispatcher work has finished.
		if (didChange)
		{
			OnPropertyChanged(nameof(MyAiEffects));
		}
	}

	public void SetBrowseGalleriesActive(bool active)
	{
		if (active)
		{
			_updateMyEffectsDebouncer.Activate();
			_updatePublicEffectsDebouncer.Activate();
			_updateEditorEffectsDebouncer.Activate();
			_updateFavoriteEffectsDebouncer.Activate();
			_updateDefaultEffectsDebouncer.Activate();
		}
		else
		{
			_updateMyEffectsDebouncer.Deactivate();
			_updatePublicEffectsDebouncer.Deactivate();
			_updateEditorEffectsDebouncer.Deactivate();
			_updateFavoriteEffectsDebouncer.Deactivate();
			_updateDefaultEffectsDebouncer.Deactivate();
		}
	}

	public void RequestUpdateMyEffectsEffectsGalleryList(int effectLocalId = -1)
	{
		// TryAdd keeps one entry per id however often it is requested before the next update.
		updateAllLocalEffectGalleryForceIds.TryAdd(effectLocalId, 0);
		_updateMyEffectsDebouncer.Request(effectLocalId);
	}

	public void RequestUpdatePublicEffectsEffectsGalleryList(int effectLocalId = -1)
	{
		updatePublicEffectGalleryForceIds.TryAdd(effectLocalId, 0);
		_updatePublicEffectsDebouncer.Request(effectLocalId);
	}

	/// <summary>
	/// Returns the event's ready, non-deleted effects ordered by the first junction sort order of
	/// each, with effects lacking a junction placed last, together with the full ordered junction
	/// list.
	/// </summary>
	private (List<AiEffectLocalEntity> effectsCurrentEvent, List<AiEffectEventJunctionLocalEntity> juncCurrentEvent) GetCurrentEvetEffects()
	{
		var juncCurrentEvent = AiEffectEventJunctionRepository.GetListByEventLocalId(currentEventInfo?.LocalId ?? -1)
			.OrderBy(x => x.SortOrder)
			.ToList();
		var effectsLocalIds = juncCurrentEvent.Select(x => x.EffectLocalId).ToList();
		var effectsCurrentEvent = AiEffectRepository.GetByLocalIds(effectsLocalIds)
			.Where(x => x != null && !x.NotReadyToUse && !x.Deleted)
			.ToList();
		var sortJuncListOrderedLookup = juncCurrentEvent
			.GroupBy(j => j.EffectLocalId)
			.ToDictionary(g => g.Key, g => g.First().SortOrder);
		var sortedEffects = effectsCurrentEvent
			.OrderBy(t => sortJuncListOrderedLookup.TryGetValue(t.LocalId, out var sortOrder) ? sortOrder : int.MaxValue)
			.ToList();
		return (sortedEffects, juncCurrentEvent);
	}
}
