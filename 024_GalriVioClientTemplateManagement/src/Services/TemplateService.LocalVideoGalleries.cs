using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.TemplateManagementLibrary.Models.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using System.Collections.Concurrent;
using System.ComponentModel;

namespace GalriVio.Client.TemplateManagementLibrary.Services
{
	/// <summary>
	/// Service class responsible for managing and providing video and video GIF templates for the client-side application.
	/// This service handles template data retrieval, organization, and real-time updates through property change notifications.
	/// </summary>
	public partial class TemplateService : INotifyPropertyChanged, ITemplateLayerLookup
	{
		/// <summary>
		/// Processes the update request for editor video and GIF templates.
		/// </summary>
		/// <param name="request">The update request containing forced change ID.</param>
		/// <param name="token">Cancellation token for the operation.</param>
		/// <returns>A task representing the asynchronous processing.</returns>
		async Task ProcessUpdateEditorVideoGifTemplatesAsync(UpdateRequest request, CancellationToken token)
		{
			// While logged out nothing is computed or cleared, so queued force ids wait for a
			// later pass.
			if (!_auth.IsLoggedIn)
				return;

			// Taken before the templates are read; an id queued after this stays for the next pass.
			var forceIds = updateEditorVideoGifTemplatesForceIds.Keys.Where(id => updateEditorVideoGifTemplatesForceIds.TryRemove(id, out _)).ToHashSet();

			// 1) Compute entirely off-UI
			EventModeSetting eventMode = _settingsService.GetValue<EventModeSetting>("EventMode");
			// Every mode except LocalOnly allows templates that need the internet.
			IsInternetRequiredTemplatesAllowed = (eventMode != EventModeSetting.Offline);

			// When there is no current event, -1 is passed as the event id.
			var junctions = TemplateEventJunctionRepository
				.GetListByEventLocalId(currentEventInfo?.LocalId ?? -1)
				.OrderBy(x => x.SortOrder)
				.ToList();

			var newEffectsOfCurrentEvent = TemplateRepository
				.GetByLocalIds([.. junctions.Select(x => x.TemplateLocalId)])
				.Where(x => x.TemplateType == TemplateType.GifVideo)
				.ToList();

			var newTemplates = TemplateRepository
				.GetAll().Where(x => x.LocalId > 0 && x.IsEditor && x.EffectiveTemplateType == TemplateType.GifVideo && IsEditorTemplateAllowed(x) && TemplateLayerCatalog.IsTemplateAllowed(x))
				.ToList();

			// Update count properties
			EditorVideoGifTemplateTotalCount = newTemplates.Count;
			// Totals include templates that are not ready, but the list does not: with 10
			// templates of which 3 are not ready, total is 10, pending is 3 and 7 are shown.
			PendingEditorVideoGifTemplateCount = newTemplates.Count(x => x.NotReadyToUse);

			// LocalId breaks ties on UpdatedTime so unchanged data gives the same order each pass
			// and stays on the in-place path.
			var newEffectsList = newTemplates
				.Where(x => !x.NotReadyToUse)
				.OrderByDescending(x => x.UpdatedTime)
				.ThenByDescending(x => x.LocalId)
				.ToList();

			// 2) Single UI update
			await _uiDispatcher.InvokeAsync(
				((Action)(() =>
				{

					// Snapshot taken before any move, insert or removal, so lookups by LocalId see
					// the collection as it was at the start of the pass.
					var oldByLocalId = EditorVideoGifTemplates.ToList();
					int index = 0;

					// 1) First, let's check if the local ID of the ViewModel at the current index
					//    is present in the newEffectsList. If it is, the item is already in the correct position,
					//    so instead of removing and creating a new ViewModel, we simply update its properties with the new values.
					//    This avoids unnecessary UI updates.
					foreach (var newEffectEntityItem in newEffectsList)
					{
						// ForceChangeId below zero refreshes every item, not just the ids queued
						// for a forced refresh; RequestUpdateDefultTemplates posts -1 for this.
						bool justUpdated = forceIds.Contains(newEffectEntityItem.LocalId) || request.ForceChangeId < 0;

						// Counts must match first: with equal counts, index stays below Count, so
						// the indexer cannot go out of range. Any added or removed template makes
						// this false for the whole pass, and every item then takes the
						// move-or-insert path.
						bool sameOrderExact = EditorVideoGifTemplates.Count == newEffectsList.Count &&
						  EditorVideoGifTemplates[index].LocalId == newEffectEntityItem.LocalId;
						if (sameOrderExact)
						{
							// On the in-place path, event membership is refreshed on every pass,
							// while the other fields change only when forced.
							bool added = newEffectsOfCurrentEvent.Any(x => x.LocalId == newEffectEntityItem.LocalId);
							if (EditorVideoGifTemplates[index].AddedToCurrentEvent != added)
							{
								// Update the AddedToCurrentEvent property if it has changed
								EditorVideoGifTemplates[index].AddedToCurrentEvent = added;
								EditorVideoGifTemplates[index].SetVisualPropertiesChanged();
							}

							if (justUpdated)
							{
								EditorVideoGifTemplates[index].Template = newEffectEntityItem;
								EditorVideoGifTemplates[index].Title = newEffectEntityItem.Name;
								EditorVideoGifTemplates[index].Favorite = newEffectEntityItem.Favorite;
								EditorVideoGifTemplates[index].MediaLocalId = newEffectEntityItem.CoverImageLocalId;
								EditorVideoGifTemplates[index].SetVisualPropertiesChanged();
							}
							++index;
							continue;
						}

						// A match here is an existing view model; reusing it keeps its instance
						// and bindings instead of creating a new one.
						var newIndex = oldByLocalId.FirstOrDefault(x => x.LocalId == newEffectEntityItem.LocalId);
						if (newIndex != null)
						{
							// The template already exists in the collection, but its position might need to be adjusted.
							// Find the current index of the template in the collection, considering the already processed items.
							var currentPos = EditorVideoGifTemplates.IndexOf(newIndex);
							// Items before index are already in final order, so the match sits at
							// or after index and Move brings it forward without disturbing them.
							if (currentPos >= 0) EditorVideoGifTemplates.Move(currentPos, index);

							EditorVideoGifTemplates[index].Template = newEffectEntityItem;
							EditorVideoGifTemplates[index].Title = newEffectEntityItem.Name;
							EditorVideoGifTemplates[index].Favorite = newEffectEntityItem.Favorite;
							EditorVideoGifTemplates[index].MediaLocalId = newEffectEntityItem.CoverImageLocalId;
							EditorVideoGifTemplates[index].AddedToCurrentEvent = newEffectsOfCurrentEvent.Any(x => x.LocalId == newEffectEntityItem.LocalId);
							EditorVideoGifTemplates[index].SetVisualPropertiesChanged();

							++index;
						}
						else
						{
							var templateViewModel = new TemplatePopupViewModel(newEffectEntityItem);
							templateViewModel.AddedToCurrentEvent = newEffectsOfCurrentEvent.Any(x => x.LocalId == newEffectEntityItem.LocalId);
							// Math.Min keeps the insert position within 0..Count.
							EditorVideoGifTemplates.Insert(Math.Min(index, EditorVideoGifTemplates.Count), templateViewModel);
							++index;
						}
					}

					// 3) Remove any remaining items in the view-models (those not in result)
					while (EditorVideoGifTemplates.Count > index)
					{
						// After the loop the first index items match newEffectsList exactly, so
						// anything past them is stale; removing from the end avoids shifting
						// earlier items.
						EditorVideoGifTemplates.RemoveAt(EditorVideoGifTemplates.Count - 1);
					}
					// Raised for the collection property itself, for bindings that watch the
					// property rather than the collection's own change events.
					OnPropertyChanged(nameof(EditorVideoGifTemplates));
				}
			)));
		}

		/// <summary>
		/// Requests an update of all local video templates.
		/// </summary>
		/// <param name="juncId">The junction ID.</param>
		public void RequestUpdateAllLocalVideoTemplates(int juncId = -1)
		{
			// TryAdd ignores an id already queued; the debouncer merges bursts of requests into
			// fewer passes.
			updateAllLocalVideoTemplatesForceIds.TryAdd(juncId, 0);

			_allLocalVideoTemplatesDebouncer.Request(juncId);
		}

		/// <summary>
		/// Processes the update request for all local video templates.
		/// </summary>
		/// <param name="request">The update request containing forced change ID.</param>
		/// <param name="token">Cancellation token for the operation.</param>
		/// <returns>A task representing the asynchronous processing.</returns>
		async Task ProcessUpdateAllLocalVideoTemplatesAsync(UpdateRequest request, CancellationToken token)
		{
			if (!_auth.IsLoggedIn)
				return;

			// Taken before the templates are read; an id queued after this stays for the next pass.
			var forceIds = updateAllLocalVideoTemplatesForceIds.Keys.Where(id => updateAllLocalVideoTemplatesForceIds.TryRemove(id, out _)).ToHashSet();

			// 1) Compute entirely off-UI
			EventModeSetting eventMode = _settingsService.GetValue<EventModeSetting>("EventMode");
			IsInternetRequiredTemplatesAllowed = (eventMode != EventModeSetting.Offline);

			var junctions = TemplateEventJunctionRepository
				.GetListByEventLocalId(currentEventInfo?.LocalId ?? -1)
				.OrderBy(x => x.SortOrder)
				.ToList();

			var newEffectsOfCurrentEvent = TemplateRepository
				.GetByLocalIds([.. junctions.Select(x => x.TemplateLocalId)])
				.Where(x => !x.IsDefault && x.TemplateType == TemplateType.VideoPrint)
				.ToList();

			// Not-ready templates are filtered out here, and only templates owned by the current
			// user are listed.
			var newEffectsList = TemplateRepository
				.GetAll().Where(x => x.LocalId > 0 && !x.IsDefault && !x.NotReadyToUse && x.TemplateType == TemplateType.VideoPrint && x.IsOwnedByUser(_auth.UserId) && TemplateLayerCatalog.IsTemplateAllowed(x))
				.OrderByDescending(x => x.UpdatedTime)
				.ThenByDescending(x => x.LocalId)
				.ToList();

			// 2) Single UI update
			await _uiDispatcher.InvokeAsync(
				((Action)(() =>
				{

					var oldByLocalId = AllLocalVideoTemplates.ToList();
					int index = 0;

					// 1) First, let's check if the local ID of the ViewModel at the current index
					//    is present in the newEffectsList. If it is, the item is already in the correct position,
					//    so instead of removing and creating a new ViewModel, we simply update its properties with the new values.
					//    This avoids unnecessary UI updates.
					foreach (var newEffectEntityItem in newEffectsList)
					{
						bool justUpdated = forceIds.Contains(newEffectEntityItem.LocalId) || request.ForceChangeId < 0;

						bool sameOrderExact = AllLocalVideoTemplates.Count == newEffectsList.Count &&
						  AllLocalVideoTemplates[index].LocalId == newEffectEntityItem.LocalId;
						if (sameOrderExact)
						{
							// Unlike the editor list, event membership here is refreshed only when
							// the item is forced.
							if (justUpdated)
							{
								AllLocalVideoTemplates[index].Template = newEffectEntityItem;
								AllLocalVideoTemplates[index].Title = newEffectEntityItem.Name;
								AllLocalVideoTemplates[index].Favorite = newEffectEntityItem.Favorite;
								AllLocalVideoTemplates[index].MediaLocalId = newEffectEntityItem.CoverImageLocalId;
								AllLocalVideoTemplates[index].AddedToCurrentEvent = newEffectsOfCurrentEvent.Any(x => x.LocalId == newEffectEntityItem.LocalId);
								AllLocalVideoTemplates[index].SetVisualPropertiesChanged();
							}
							++index;
							continue;
						}

						var currentViewModel = oldByLocalId.FirstOrDefault(x => x.LocalId == newEffectEntityItem.LocalId);
						if (currentViewModel != null)
						{
							// The template already exists in the collection, but its position might need to be adjusted.
							// Find the current index of the template in the collection, considering the already processed items.
							var currentPos = AllLocalVideoTemplates.IndexOf(currentViewModel);
							if (currentPos >= 0) AllLocalVideoTemplates.Move(currentPos, index);

							AllLocalVideoTemplates[index].Template = newEffectEntityItem;
							AllLocalVideoTemplates[index].Title = newEffectEntityItem.Name;
							AllLocalVideoTemplates[index].Favorite = newEffectEntityItem.Favorite;
							AllLocalVideoTemplates[index].MediaLocalId = newEffectEntityItem.CoverImageLocalId;
							AllLocalVideoTemplates[index].AddedToCurrentEvent = newEffectsOfCurrentEvent.Any(x => x.LocalId == newEffectEntityItem.LocalId);
							AllLocalVideoTemplates[index].SetVisualPropertiesChanged();

							++index;
						}
						else
						{
							var templateViewModel = new TemplatePopupViewModel(newEffectEntityItem);
							templateViewModel.AddedToCurrentEvent = newEffectsOfCurrentEvent.Any(x => x.LocalId == newEffectEntityItem.LocalId);
							AllLocalVideoTemplates.Insert(Math.Min(index, AllLocalVideoTemplates.Count), templateViewModel);
							++index;
						}
					}

					// 3) Remove any remaining items in the view-models (those not in result)
					while (AllLocalVideoTemplates.Count > index)
					{
						AllLocalVideoTemplates.RemoveAt(AllLocalVideoTemplates.Count - 1);
					}

					OnPropertyChanged(nameof(AllLocalVideoTemplates));
				}
				)));
		}

		/// <summary>
		/// Requests an update of all local video GIF templates.
		/// </summary>
		/// <param name="juncId">The junction ID.</param>
		public void RequestUpdateAllLocalVideoGifTemplates(int juncId = -1)
		{
			// Same queue-then-debounce pattern as the local video templates, on its own id set.
			updateAllLocalVideoGifTemplatesForceIds.TryAdd(juncId, 0);

			_allLocalVideoGifTemplatesDebouncer.Request(juncId);
		}

		/// <summary>
		/// Requests an update of default templates.
		/// </summary>
		public void RequestUpdateDefultTemplates()
		{
			_updateDefaultTemplatesCoalescer.Post(new UpdateRequest(-1));
		}
	}
}
