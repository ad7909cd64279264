/*
 * Performs repository-backed operations on junction records, each linking a parent local id to a
 * child local id with a sort order. The junction type's fields are read and written only through
 * delegates given at construction. Every query filters the repository's GetAll result and skips
 * records marked Deleted, so soft-deleted junctions never count for existence, ordering or
 * lookups. Add rejects a duplicate parent-child pair and places the new junction last or first.
 * Delete removes LocalOnly records outright and sends a delete request for any other status.
 * Renumbering writes siblings back with change tracking skipped.
 */
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.UserDataLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalriVio.Client.UserDataLibrary.Services
{
    /// <summary>
    /// The new() constraint lets Add create the junction itself before the caller's configure
    /// action fills in the parent and child links.
    /// </summary>
    public class JunctionHelper<TJunction> where TJunction : CloudSyncableObject, new()
    {
        private readonly CloudSyncableRepository<TJunction> _repository;
        /// <summary>
        /// The helper never touches concrete property names; parent, child and order are reachable
        /// only through these accessors.
        /// </summary>
        private readonly Func<TJunction, int> _getParentLocalId;
        private readonly Func<TJunction, int> _getChildLocalId;
        private readonly Func<TJunction, int> _getSortOrder;
        private readonly Action<TJunction, int> _setSortOrder;

        public CloudSyncableRepository<TJunction> Repository => _repository;

        public JunctionHelper(
            CloudSyncableRepository<TJunction> repository,
            Func<TJunction, int> getParentLocalId,
            Func<TJunction, int> getChildLocalId,
            Func<TJunction, int> getSortOrder,
            Action<TJunction, int> setSortOrder)
        {
            // Every dependency is checked eagerly, so a null argument fails at construction rather
            // than on first use.
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _getParentLocalId = getParentLocalId ?? throw new ArgumentNullException(nameof(getParentLocalId));
            _getChildLocalId = getChildLocalId ?? throw new ArgumentNullException(nameof(getChildLocalId));
            _getSortOrder = getSortOrder ?? throw new ArgumentNullException(nameof(getSortOrder));
            _setSortOrder = setSortOrder ?? throw new ArgumentNullException(nameof(setSortOrder));
        }

        // ====================================================================
        // 조회
        // ====================================================================

        public TJunction FindExisting(int parentLocalId, int childLocalId)
        {
            // Returns the first live junction for the pair. If more than one exists, which one is
            // returned depends on the repository's enumeration order.
            return _repository.GetAll()
                .FirstOrDefault(j => !j.Deleted && _getParentLocalId(j) == parentLocalId && _getChildLocalId(j) == childLocalId);
        }

        // ====================================================================
        // 추가
        // ====================================================================

        public RepositoryResponse<TJunction> Add(
            int parentLocalId,
            int childLocalId,
            Action<TJunction> configureJunction,
            bool insertFirst = false)
        {
            // A live junction for the same pair makes Add fail with a message, before any sibling
            // is shifted or anything is inserted.
            var existing = FindExisting(parentLocalId, childLocalId);
            if (existing != null)
                return new RepositoryResponse<TJunction>(false) { Message = "Junction already exists." };

            int sortOrder;
            if (insertFirst)
            {
                // Siblings are renumbered to 1, 2, 3 and so on to free slot 0; for example, orders
                // 0, 2, 5 become 1, 2, 3. These updates are saved before the insert below runs.
                ShiftExistingForNewFirst(parentLocalId);
                sortOrder = 0;
            }
            else
            {
                // Appending uses the maximum plus one, not the count, so existing gaps stay:
                // orders 0, 2, 5 give 6.
                sortOrder = CalculateNextSortOrder(parentLocalId);
            }

            // Sort order, LocalOnly status and both timestamps are set before configureJunction
            // runs, so the caller's action can overwrite any of them.
            var junction = new TJunction();
            _setSortOrder(junction, sortOrder);
            junction.CurrentSyncStatus = SyncStatus.LocalOnly;
            junction.UpdatedTime = DateTime.UtcNow;
            junction.GeneratedTime = DateTime.UtcNow;

            configureJunction(junction);
            return _repository.Insert(junction);
        }

        // ====================================================================
        // 삭제
        // ====================================================================

        public RepositoryResponse<TJunction> Delete(TJunction junction)
        {
            // A null junction yields an unsuccessful response instead of an exception.
            if (junction == null)
                return new RepositoryResponse<TJunction>(false) { Message = "Junction is null." };

            // A LocalOnly junction is deleted from the repository directly; every other status
            // goes through DeleteRequest instead.
            return junction.CurrentSyncStatus == SyncStatus.LocalOnly
                ? _repository.Delete(junction)
                : _repository.DeleteRequest(junction);
        }

        public RepositoryResponse<TJunction> Delete(int junctionLocalId)
        {
            // After the lookup by id, this overload shares the null handling and the status-based
            // delete of the overload above.
            var junction = _repository.GetById(junctionLocalId);
            if (junction == null)
                return new RepositoryResponse<TJunction>(false) { Message = "Junction not found." };

            return Delete(junction);
        }

        // ====================================================================
        // 순서 관리
        // ====================================================================

        /// <summary>
        /// parent에 속한 junction을 sortOrder 순으로 재정리(gap 제거).
        /// 다음 신규 아이템의 sortOrder 값(= 아이템 수) 반환.
        /// </summary>
        public int ReorderAndGetNextSortOrder(int parentLocalId)
        {
            // Items are sorted by their current order so their relative positions survive the
            // renumbering.
            var items = GetByParentLocalId(parentLocalId)
                .OrderBy(j => _getSortOrder(j))
                .ToList();

            for (int i = 0; i < items.Count; i++)
            {
                // Only items whose order changes are written. For example, orders 0, 3, 7 update
                // the second and third items to 1 and 2, and the method returns 3.
                if (_getSortOrder(items[i]) != i)
                {
                    _setSortOrder(items[i], i);
                    _repository.Update(items[i], skipChangeTracking: true);
                }
            }

            // After renumbering the orders run from 0 to Count - 1, so Count is the next free
            // slot.
            return items.Count;
        }

        /// <summary>
        /// 특정 부모의 junction 목록 조회.
        /// </summary>
        public List<TJunction> GetByParentLocalId(int parentLocalId)
        {
            // Filters the full GetAll result in memory. The result comes back in repository order,
            // not by sort order.
            return _repository.GetAll()
                .Where(j => !j.Deleted && _getParentLocalId(j) == parentLocalId)
                .ToList();
        }

        /// <summary>
        /// 특정 자식이 연결된 junction 목록.
        /// </summary>
        public List<TJunction> GetByChildLocalId(int childLocalId)
        {
            return _repository.GetAll()
                .Where(j => !j.Deleted && _getChildLocalId(j) == childLocalId)
                .ToList();
        }

        /// <summary>
        /// 특정 부모와 자식의 junction 목록.
        /// </summary>
        public List<TJunction> GetByParentAndChildLocalId(int parentLocalId, int childLocalId)
        {
            // Returns a list rather than a single record, so a caller can act on every live
            // junction for the pair.
            return _repository.GetAll()
                .Where(j => !j.Deleted && _getParentLocalId(j) == parentLocalId && _getChildLocalId(j) == childLocalId)
                .ToList();
        }

        // ====================================================================
        // 내부
        // ====================================================================

        private int CalculateNextSortOrder(int parentLocalId)
        {
            var existing = GetByParentLocalId(parentLocalId);
            if (existing.Count == 0)
                return 0;
            // Example: orders 0, 2, 5 give 6.
            return existing.Max(j => _getSortOrder(j)) + 1;
        }

        private void ShiftExistingForNewFirst(int parentLocalId)
        {
            var existing = GetByParentLocalId(parentLocalId)
                .OrderBy(j => _getSortOrder(j))
                .ToList();

            for (int i = 0; i < existing.Count; i++)
            {
                // Numbering starts at 1 because slot 0 is kept for the junction that Add inserts
                // next.
                int expected = i + 1;
                if (_getSortOrder(existing[i]) != expected)
                {
                    _setSortOrder(existing[i], expected);
                    _repository.Update(existing[i], skipChangeTracking: true);
                }
            }
        }
    }
}
