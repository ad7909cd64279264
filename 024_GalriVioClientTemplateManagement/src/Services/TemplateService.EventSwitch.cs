/*
 * Keeps the service's template state in step with the current event and the local repositories.
 * ProcessUpdateAllLocalVideoGifTemplatesAsync reads templates and event junctions first, then
 * reconciles the bound AllLocalVideoGifTemplates collection inside a dispatcher callback. Existing
 * view models are moved and updated there rather than rebuilt. PutOrderToOtherEffectOrder queues
 * reorder requests, and ProcessOrderChangePhotoTemplatesGalleryAsync applies one by renumbering
 * junction SortOrder values. SetCurrentEvent stores the event these methods read through
 * currentEventInfo and starts a background pass that regenerates missing or low-resolution covers.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.TemplateManagementLibrary.Enums;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.TemplateManagementLibrary.Models.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.Client.SettingsLibrary.Enums;

namespace GalriVio.Client.TemplateManagementLibrary.Services
{
	public partial class TemplateService : INotifyPropertyChanged, ITemplateLayerLookup
	{
		/// <summary>
		/// Reconciles with one cursor, beginIndex: each target entity ends up at that index, either
		/// updated where it stands, moved from its old position or inserted, and anything left past
		/// the cursor is removed. Example: live [A,B,C] and target [C,A]. C moves from 2 to 0,
		/// giving [C,A,B]. A is found at 1 and stays there. B is then trimmed, leaving [C,A].
		/// </summary>
		private async Task ProcessUpdateAllLocalVideoGifTemplatesAsync(
		UpdateRequest request,
		CancellationToken token)
		{
			if (!_auth.IsLoggedIn)
				return;

			// Taken before the templates are read; an id queued after this stays for the next pass.
			HashSet<int> forceIds = updateAllLocalVideoGifTemplatesForceIds.Keys.Where(id => updateAllLocalVideoGifTemplatesForceIds.TryRemove(id, out _)).ToHashSet();

			// Templates needing internet are allowed in every mode except Offline; the flag is set
			// again on each pass.
			var eventMode = _settingsService.GetValue<EventModeSetting>("EventMode");
			IsInternetRequiredTemplatesAllowed = eventMode != EventModeSetting.Offline;

			// Keep the junction as the single source of effects of current event.
			List<TemplateEventJunctionLocalEntity> junctionsOfEvent = [.. TemplateEventJunctionRepository.GetListByEventLocalId(currentEventInfo?.LocalId ?? -1).OrderBy(x => x.SortOrder)];

			// Event membership means non-default GifVideo templates reached through the junctions;
			// with no current event, -1 is passed as the event id.
			List<TemplateLocalEntity> newEffectsOfCurrentEvent = [.. TemplateRepository
				.GetByLocalIds([.. junctionsOfEvent.Select(x => x.TemplateLocalId)])
				.Where(x => !x.IsDefault && x.TemplateType == TemplateType.GifVideo)];

			// Target list: GifVideo templates with a positive LocalId that are not default, ready
			// to use, owned by the user and allowed by TemplateLayerCatalog. They are sorted
			// newest UpdatedTime first, with higher LocalId breaking ties.
			List<TemplateLocalEntity> newEffectsList = [.. TemplateRepository.GetAll()
				.Where(x => x.LocalId > 0 && !x.IsDefault && !x.NotReadyToUse
					&& x.TemplateType == TemplateType.GifVideo
					&& x.IsOwnedByUser(_auth.UserId)
					&& TemplateLayerCatalog.IsTemplateAllowed(x))
				.OrderByDescending(x => x.UpdatedTime).ThenByDescending(x => x.LocalId)];

			// Every change to the bound collection happens inside this callback; the repository
			// reads above run before it.
			await _uiDispatcher.InvokeAsync(() =>
			{
				// The snapshot is used only to look up existing view models by LocalId, so the
				// moves and inserts below do not affect those lookups.
				List<TemplatePopupViewModel> copyAllLocalVideoTemplates = AllLocalVideoGifTemplates.ToList();

				int beginIndex = 0;

				foreach (TemplateLocalEntity newEffectEntityItem in newEffectsList)
				{
					// A negative ForceChangeId forces a refresh of every item; otherwise only ids
					// taken from updateAllLocalVideoGifTemplatesForceIds are forced.
					bool forceChange = forceIds.Contains(newEffectEntityItem.LocalId) || request.ForceChangeId < 0;

					// Exact match at this position: only add/remove/force mutations needed.
					if (AllLocalVideoGifTemplates.Count == newEffectsList.Count
						&& AllLocalVideoGifTemplates[beginIndex].LocalId == newEffectEntityItem.LocalId)
					{
						// In this branch AddedToCurrentEvent is written and notified only when it
						// differs, and the other fields are refreshed only when forced.
						bool addedToCurrentEvent = newEffectsOfCurrentEvent.Any(x => x.LocalId == newEffectEntityItem.LocalId);
						if (AllLocalVideoGifTemplates[beginIndex].AddedToCurrentEvent != addedToCurrentEvent)
						{
							AllLocalVideoGifTemplates[beginIndex].AddedToCurrentEvent = addedToCurrentEvent;
							AllLocalVideoGifTemplates[beginIndex].SetVisualPropertiesChanged();
						}
						// A forced refresh replaces Template and copies Name, Favorite and the
						// cover id even when nothing differs.
						if (forceChange)
						{
							AllLocalVideoGifTemplates[beginIndex].Template = newEffectEntityItem;
							AllLocalVideoGifTemplates[beginIndex].Title = newEffectEntityItem.Name;
							AllLocalVideoGifTemplates[beginIndex].Favorite = newEffectEntityItem.Favorite;
							AllLocalVideoGifTemplates[beginIndex].MediaLocalId = newEffectEntityItem.CoverImageLocalId;
							AllLocalVideoGifTemplates[beginIndex].SetVisualPropertiesChanged();
						}
						beginIndex++;
						continue;
					}

					// Reached when the counts differ or the item at the cursor differs. After any
					// length change, every item takes this path or the insert path, so it is
					// always rewritten and notified, whatever forceChange says.
					TemplatePopupViewModel? popupViewModel = copyAllLocalVideoTemplates.FirstOrDefault(x => x.LocalId == newEffectEntityItem.LocalId);

					if (popupViewModel != null) // Existing item: move it into place and update in place.
					{
						// IndexOf runs on the live collection because earlier moves and inserts
						// have shifted positions; moving to the same index leaves the item in
						// place.
						int oldIndex = AllLocalVideoGifTemplates.IndexOf(popupViewModel);
						if (oldIndex >= 0)
							AllLocalVideoGifTemplates.Move(oldIndex, beginIndex);

						AllLocalVideoGifTemplates[beginIndex].Template = newEffectEntityItem;
						AllLocalVideoGifTemplates[beginIndex].Title = newEffectEntityItem.Name;
						AllLocalVideoGifTemplates[beginIndex].Favorite = newEffectEntityItem.Favorite;
						AllLocalVideoGifTemplates[beginIndex].MediaLocalId = newEffectEntityItem.CoverImageLocalId;
						AllLocalVideoGifTemplates[beginIndex].AddedToCurrentEvent = newEffectsOfCurrentEvent.Any(x => x.LocalId == newEffectEntityItem.LocalId);

						AllLocalVideoGifTemplates[beginIndex].SetVisualPropertiesChanged();
						beginIndex++;
						continue;
					}

					// Brand new item: insert at the desired position instead of re-adding everything.
					TemplatePopupViewModel newItem = new(newEffectEntityItem)
					{
						AddedToCurrentEvent = newEffectsOfCurrentEvent.Any(x => x.LocalId == newEffectEntityItem.LocalId)
					};
					// Math.Min caps the position at Count so Insert stays in range.
					AllLocalVideoGifTemplates.Insert(Math.Min(beginIndex, AllLocalVideoGifTemplates.Count), newItem);
					beginIndex++;
				}

				// Drop items that are no longer part of the list.
				while (AllLocalVideoGifTemplates.Count > beginIndex)
					AllLocalVideoGifTemplates.RemoveAt(AllLocalVideoGifTemplates.Count - 1);

				// Raised after the changes, for bindings that watch the property rather than the
				// collection events.
				OnPropertyChanged(nameof(AllLocalVideoGifTemplates));
			});
		}

		/// <summary>
		/// Only posts an OrderChangeRequest built from the type, id and target order to the
		/// coalescer, then returns at once.
		/// </summary>
		public void PutOrderToOtherEffectOrder(TemplateType type, int fromLocalId, int toOrder, bool force)
			=> _templatesOfEventOrderChangeCoalescer.Post(new OrderChangeRequest(fromLocalId, toOrder, type));

		/// <summary>
		/// Moves the junction whose junction LocalId equals FromId to position ToOrder among the
		/// current event's junctions of one template type. It then renumbers that subset and
		/// requests refreshes of all three galleries.
		/// </summary>
		private async Task ProcessOrderChangePhotoTemplatesGalleryAsync(
		OrderChangeRequest request,
		CancellationToken token)
		{
			if (!_auth.IsLoggedIn)
				return;

			if (currentEventInfo == null)
				return;

			var eventMode = _settingsService.GetValue<EventModeSetting>("EventMode");
			IsInternetRequiredTemplatesAllowed = eventMode != EventModeSetting.Offline;

			SortTemplatesOfCurrentEventAndGiveNewSortOrderId();

			List<int> typeIds = [];

			await _uiDispatcher.InvokeAsync(() =>
			{
				// Any type not listed falls back to the photo list.
				var templatesOfCurrentEvents = request.Type switch
				{
					TemplateType.Photo => PhotoCaptureTemplatesOfCurrentEvent,
					TemplateType.VideoPrint => VideoPrintTemplatesOfCurrentEvent,
					TemplateType.GifVideo => VideoCaptureGifTemplatesOfCurrentEvent,
					_ => PhotoCaptureTemplatesOfCurrentEvent
				};

				// The junction ids of that type's UI list are collected on the dispatcher and used
				// below to filter the repository rows.
				typeIds = [.. templatesOfCurrentEvents.Select(x => x.JunctionTemplateEvent).OrderBy(x => x.SortOrder).Select(x => x.LocalId)];
			});


			// If currentEventInfo has become null since the check above, event id 0 is queried.
			ObservableCollection<TemplateEventJunctionLocalEntity> templatesOfEventNew = new(TemplateEventJunctionRepository
					.GetListByEventLocalId(currentEventInfo?.LocalId ?? 0)
					.Where(x => typeIds.Contains(x.LocalId))
					.OrderBy(x => x.SortOrder));

			// oldOrder is a position in this filtered list, not a stored SortOrder; it is -1 when
			// FromId is absent.
			int oldOrder = templatesOfEventNew.Select(x => x.LocalId).ToList().IndexOf(request.FromId);

			// Nothing to move, but the galleries are still refreshed.
			if (oldOrder == request.ToOrder)
			{
				RequestUpdateCurrentPhotoTemplateGallery();
				RequestUpdateCurrentVideoPrintTemplateGallery();
				RequestUpdateCurrentVideoGifTemplateGallery();
				return;
			}
			if (oldOrder < 0 || request.ToOrder < 0)
				return;

			List<TemplateEventJunctionLocalEntity> templatesOfEventChanged = [];

			templatesOfEventNew.Move(oldOrder, request.ToOrder);
			// Example: four rows with SortOrder 0..3 and index 3 moved to 1 gives [a,d,b,c]. d, b
			// and c get 1, 2 and 3 and are written; a keeps 0 and is skipped. Gaps in stored
			// orders are closed the same way.
			for (int i = 0; i < templatesOfEventNew.Count; i++)
			{
				if (templatesOfEventNew[i].SortOrder != i)
				{
					templatesOfEventNew[i].SortOrder = i;
					// The fresh repository copy receives the new order, and that copy is what
					// UpdateMany persists.
					var changed = TemplateEventJunctionRepository.GetById(templatesOfEventNew[i].LocalId);
					if (changed != null) changed.SortOrder = i;
					templatesOfEventChanged.Add(changed);
				}
			}
			TemplateEventJunctionRepository.UpdateMany(templatesOfEventChanged);
			RequestUpdateCurrentPhotoTemplateGallery();
			RequestUpdateCurrentVideoPrintTemplateGallery();
			RequestUpdateCurrentVideoGifTemplateGallery();
		}

		public void SetCurrentEvent(EntityDbInfo eventDBInfo)
		{
			// All three gallery requests and the effects request follow this assignment, so they
			// see the new event.
			currentEventInfo = eventDBInfo;
			RequestUpdateCurrentPhotoTemplateGallery();
			RequestUpdateCurrentVideoPrintTemplateGallery();
			RequestUpdateCurrentVideoGifTemplateGallery();
			RequestGetEventEffects(eventDBInfo);
			// Fire-and-forget: eksik yerel kapaki olan (sentinel -1 vb.) eski sablonlari arkada tazele.
			_ = Task.Run(RefreshStaleThumbnailsAsync);
		}

		/// <summary>
		/// First repairs every ready, non-deleted template whose cover id is zero or negative. It
		/// then upgrades the current event's low-resolution covers and finally requests all three
		/// gallery updates, so the galleries pick up the new covers.
		/// </summary>
		private async Task RefreshStaleThumbnailsAsync()
		{
			await Task.Run(() =>
			{
				var stale = TemplateRepository.FindAll()
					.Where(t => !t.NotReadyToUse && !t.Deleted && t.CoverImageLocalId <= 0)
					.ToList();
				foreach (var s in stale)
				{
					// Each template is reloaded by id before CheckCoverImage, which takes it by
					// ref.
					var tpl = TemplateRepository.GetById(s.LocalId);
					if (tpl != null) CheckCoverImage(ref tpl);
				}
				UpgradeLowResCoversOfCurrentEvent();
				RequestUpdateCurrentPhotoTemplateGallery();
				RequestUpdateCurrentVideoGifTemplateGallery();
				RequestUpdateCurrentVideoPrintTemplateGallery();
			});
		}

		/// <summary>
		/// Regenerates the covers of current-event templates when IsLowResAutoCover reports a cover
		/// below its target size. A template whose layer media are not all local is skipped for a
		/// later pass. Each template is tried on its own, so a failure logs only the exception type
		/// and the loop continues.
		/// </summary>
		private void UpgradeLowResCoversOfCurrentEvent()
		{
			int eventLocalId = currentEventInfo?.LocalId ?? 0;
			if (eventLocalId <= 0) return;
			List<int> tplIds;
			try
			{
				// If reading the junctions throws, the whole pass is abandoned without logging.
				tplIds = TemplateEventJunctionRepository.GetListByEventLocalId(eventLocalId)
					.Where(j => !j.Deleted).Select(j => j.TemplateLocalId).Distinct().ToList();
			}
			catch { return; }
			foreach (int tplId in tplIds)
			{
				try
				{
					var tpl = TemplateRepository.GetById(tplId);
					// Editor templates are excluded along with deleted and unready ones.
					if (tpl == null || tpl.NotReadyToUse || tpl.Deleted || tpl.IsEditor) continue;
					if (!IsLowResAutoCover(tpl, out int coverSrc, out int target)) continue;
					if (!AllLayerMediaLocal(tpl))
					{
						Trace.WriteLine($"[COVER] tpl={tpl.LocalId} kapak dusuk cozunurluklu ({coverSrc}px) ama gorselleri bu cihazda eksik - sonra denenecek");
						continue;
					}
					Trace.WriteLine($"[COVER] tpl={tpl.LocalId} eski kapak {coverSrc}px < {target}px - yeniden ciziliyor");
					CheckCoverImage(ref tpl, forceCreate: true);
				}
				catch (Exception ex)
				{
					Trace.WriteLine($"[COVER] tpl={tplId} kapak yenileme hatasi: {ex.GetType().Name}");
				}
			}
		}

		/// <summary>
		/// Only creates the default templates; currentEventInfo is not set here, so SetCurrentEvent
		/// is a separate call.
		/// </summary>
		public void InitializeNewEvent(EntityDbInfo entityDbInfo, EventTypeSelection eventTypeSelection, SettingsLibrary.Enums.OutputOrientation outputOrientation)
		{
			CreateFreshDefaultTemplatesForEvent(entityDbInfo, eventTypeSelection, outputOrientation);
		}
	}
}
