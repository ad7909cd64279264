using GalriVio.Client.UserDataLibrary.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalriVio.Client.UserDataLibrary.Services
{
    /// <summary>
    /// cloud에서 온 순서대로 항목을 재정렬하는 유틸리티.
    /// 1) 로컬 변경(LocalChanged) 상태인 junction이 있으면 건드리지 않음
    /// 2) 로컬 순서 → cloud 순서로 재배치, moved된 것만 DB 반영용 반환
    /// </summary>
    public static class JunctionCloudOrder
    {
        // =====================================================================
        // Junction 정렬
        // =====================================================================

        /// <summary>
        /// 정렬할 junction 리스트를 cloud 순서로 재정렬하고, 변경된 junction 목록 반환.
        /// localJunctions: 로컬 junction들
        /// getChildCloudId: junction에서 자식 엔티티의 cloudId 추출
        /// getSortOrder / setSortOrder: junction의 sortOrder 접근자
        /// cloudOrder: childCloudId → cloud sortOrder 매핑
        /// </summary>
        public static List<T> AlignToCloudOrder<T>(
            IEnumerable<T> localJunctions,
            Func<T, string> getChildCloudId,
            Func<T, int> getSortOrder,
            Action<T, int> setSortOrder,
            IReadOnlyDictionary<string, int> cloudOrder)
            where T : CloudSyncableObject
        {
            // An empty list means nothing moved. It is also returned when there is nothing to
            // align against, or when any junction has a local edit.
            var movedJunctions = new List<T>();
            if (localJunctions == null || cloudOrder == null || cloudOrder.Count == 0)
                return movedJunctions;

            // 1) 로컬 순서대로 정렬
            var locals = localJunctions
                .Where(j => j != null)
                .OrderBy(j => getSortOrder(j))
                .ToList();

            // 1.5) 로컬 변경 있으면 skip
            if (locals.Any(j => j.CurrentSyncStatus == SyncStatus.LocalChanged))
                return movedJunctions;

            // 2) cloudOrder에 있는 것만 추출 — 원래 sortOrder 슬롯을 기억
            var slots = new List<int>();
            // slots and resolved are parallel lists in local order. After the cloud sort, the same
            // slot values are handed back out, so junctions missing from cloudOrder keep their
            // positions. Example: A(0), B(2), C(5) with cloud order C, A, B gives C=0, A=2, B=5.
            var resolved = new List<T>();

            foreach (var j in locals)
            {
                var childId = getChildCloudId(j);
                if (!string.IsNullOrEmpty(childId) && cloudOrder.ContainsKey(childId))
                {
                    slots.Add(getSortOrder(j));
                    resolved.Add(j);
                }
            }

            // 3) cloudOrder 기준으로 정렬
            var cloudSorted = resolved
                .OrderBy(j => cloudOrder[getChildCloudId(j)])
                .ToList();

            // 4) 같은 슬롯에 재배치
            for (var i = 0; i < cloudSorted.Count; i++)
            {
                // Only junctions whose sortOrder actually changed are returned, so callers persist
                // just those.
                if (getSortOrder(cloudSorted[i]) != slots[i])
                {
                    setSortOrder(cloudSorted[i], slots[i]);
                    movedJunctions.Add(cloudSorted[i]);
                }
            }

            return movedJunctions;
        }
    }
}
