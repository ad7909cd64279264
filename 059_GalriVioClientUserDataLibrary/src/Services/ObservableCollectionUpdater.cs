/*
 * Brings an ObservableCollection of view models in line with a new ordered list of entities in one
 * forward pass, inside a single call to the injected UI dispatcher. Items are matched by integer
 * id through the two id delegates. A matched view model is reused, moved if needed and optionally
 * updated. An unmatched entity gets a new view model, and anything left beyond the last placed
 * index is removed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace GalriVio.Client.UserDataLibrary.Services
{
    /// <summary>
    /// 엔티티 리스트 → ObservableCollection<ViewModel> UI 스레드 갱신.
    /// forceUpdateId가 지정되어 있으면 제자리 항목은 해당 ID만 갱신.
    /// </summary>
    public class ObservableCollectionUpdater<TEntity, TViewModel>
        where TEntity : class
        where TViewModel : class
    {
        private readonly Func<Action, Task> _dispatchToUi;
        private readonly Func<TViewModel, int> _getViewModelId;
        private readonly Func<TEntity, int> _getEntityId;

        public ObservableCollectionUpdater(
            Func<Action, Task> dispatchToUi,
            Func<TViewModel, int> getViewModelId,
            Func<TEntity, int> getEntityId)
        {
            _dispatchToUi = dispatchToUi ?? throw new ArgumentNullException(nameof(dispatchToUi));
            _getViewModelId = getViewModelId ?? throw new ArgumentNullException(nameof(getViewModelId));
            _getEntityId = getEntityId ?? throw new ArgumentNullException(nameof(getEntityId));
        }

        public async Task UpdateAsync(
            ObservableCollection<TViewModel> collection,
            IReadOnlyList<TEntity> newEntities,
            Func<TEntity, TViewModel> createViewModel,
            Action<TViewModel, TEntity> updateViewModel = null,
            int forceUpdateId = -1)
        {
            // All enumeration of newEntities and every change to the collection happen inside the
            // one dispatched action.
            await _dispatchToUi(() =>
            {
                int newIndex = 0;
                foreach (var newEntity in newEntities)
                {
                    var newId = _getEntityId(newEntity);
                    // When forceUpdateId is negative, every item counts as forced; otherwise only
                    // the item with that id does. For example, forceUpdateId 7 skips updates for
                    // ids 3 and 5 that are already in place.
                    var isForce = forceUpdateId < 0 || forceUpdateId == newId;

                    // Fast path: the view model already at this position has the matching id.
                    if (collection.Count > newIndex &&
                        _getViewModelId(collection[newIndex]) == newId)
                    {
                        if (isForce && updateViewModel != null)
                            updateViewModel(collection[newIndex], newEntity);
                        newIndex++;
                    }
                    else
                    {
                        // The search starts at newIndex because earlier positions are already
                        // settled. An id that repeats in newEntities therefore gets a fresh view
                        // model for the repeat.
                        int existingIndex = -1;
                        for (var i = newIndex; i < collection.Count; i++)
                        {
                            if (_getViewModelId(collection[i]) == newId)
                            {
                                existingIndex = i;
                                break;
                            }
                        }

                        if (existingIndex >= 0)
                        {
                            // A moved item is updated whenever updateViewModel is given,
                            // regardless of forceUpdateId.
                            if (existingIndex != newIndex)
                                collection.Move(existingIndex, newIndex);
                            if (updateViewModel != null && newIndex < collection.Count)
                                updateViewModel(collection[newIndex], newEntity);
                            newIndex++;
                        }
                        else
                        {
                            // newIndex only advances after an item has been placed at it, so it
                            // never exceeds Count here.
                            collection.Insert(Math.Min(newIndex, collection.Count), createViewModel(newEntity));
                            newIndex++;
                        }
                    }
                }

                // Example: collection [1, 2, 3] with entities [2, 4]. Id 2 moves to index 0 and id
                // 4 is inserted at index 1, giving [2, 4, 1, 3]. This loop then removes 3 and 1.
                for (var i = collection.Count - 1; i >= newIndex; i--)
                    collection.RemoveAt(i);
            });
        }

        public async Task ClearAsync(ObservableCollection<TViewModel> collection)
        {
            // Clearing goes through the same UI dispatcher as updates.
            await _dispatchToUi(() => collection.Clear());
        }
    }
}
