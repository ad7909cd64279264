/*
 * Links entities to a parent through junction records, and tracks which parent is currently
 * selected. Junction creation, deletion and lookup go to a JunctionHelper that is built from
 * accessor delegates the derived class supplies. SetCurrentParent stores the new parent, runs the
 * derived OnCurrentParentChanged hook and then raises CurrentParentChanged. AddToParentAsync and
 * RemoveFromParentAsync ask derived hooks for the entity id and the new junction's field values.
 * They run the derived post-add or post-remove hook only after a successful repository call.
 */
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.UserDataLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using System;
using System.Threading.Tasks;

namespace GalriVio.Client.UserDataLibrary.Services
{
    /// <summary>
    /// Junction 기반 중간 엔티티 서비스의 공통 부모.
    ///
    /// 제공하는 것:
    /// - CurrentParent 상태 관리 (SetCurrentParent + CurrentParentChanged 이벤트)
    /// - Junction CRUD 위임 (JunctionHelper)
    ///
    /// 파생 클래스가 구현하는 것:
    /// - RequestUpdateItemsOfCurrentParent
    /// - Entity → Junction 매핑 규칙 (Func/Action으로 주입)
    /// </summary>
    public abstract class JunctionBoundServiceBase<TEntity, TJunction> : IJunctionBoundService<TEntity, TJunction>
        where TEntity : CloudSyncableObject
        where TJunction : CloudSyncableObject, new()
    {
        /// <summary>
        /// Created once in the constructor and shared with derived classes; every junction add,
        /// delete and query in this base goes through it.
        /// </summary>
        protected readonly JunctionHelper<TJunction> JunctionHelper;

        // ====================================================================
        // CurrentParent 상태
        // ====================================================================

        public EntityDbInfo CurrentParent { get; private set; }

        /// <summary>
        /// Raised by SetCurrentParent after OnCurrentParentChanged has returned, with the new
        /// parent as the argument, which may be null because SetCurrentParent does not check it.
        /// </summary>
        public event EventHandler<EntityDbInfo> CurrentParentChanged;

        /// <summary>
        /// Left entirely to derived classes; nothing in this base calls it.
        /// </summary>
        public abstract void RequestUpdateItemsOfCurrentParent(int forceUpdateLocalId = -1);

        /// <summary>
        /// CurrentParent 설정. 파생 클래스에서 쿼리/캐시 갱신 등을 여기서 처리.
        /// </summary>
        public void SetCurrentParent(EntityDbInfo parentInfo)
        {
            // The old value is captured before it is overwritten so the hook receives both
            // parents. There is no equality check, so setting the same parent again still runs the
            // hook and raises the event.
            var oldParent = CurrentParent;
            CurrentParent = parentInfo;

            // The derived hook runs first, so CurrentParentChanged handlers run after the derived
            // class has already reacted to the change.
            OnCurrentParentChanged(oldParent, parentInfo);
            CurrentParentChanged?.Invoke(this, parentInfo);
        }

        /// <summary>
        /// Called synchronously inside SetCurrentParent, when CurrentParent already holds
        /// newParent.
        /// </summary>
        protected abstract void OnCurrentParentChanged(EntityDbInfo oldParent, EntityDbInfo newParent);

        // ====================================================================
        // 생성자
        // ====================================================================

        protected JunctionBoundServiceBase(
            CloudSyncableRepository<TJunction> junctionRepository,
            Func<TJunction, int> getParentLocalId,
            Func<TJunction, int> getChildLocalId,
            Func<TJunction, int> getSortOrder,
            Action<TJunction, int> setSortOrder)
        {
            // The helper throws ArgumentNullException for a null repository or accessor, so a
            // derived constructor that passes one fails here, at construction.
            this.JunctionHelper = new JunctionHelper<TJunction>(
                junctionRepository,
                getParentLocalId,
                getChildLocalId,
                getSortOrder,
                setSortOrder);
        }

        // ====================================================================
        // 상위 관계 관리 (Junction CRUD)
        // ====================================================================

        public async Task<RepositoryResponse<TJunction>> AddToParentAsync(
            TEntity entity,
            EntityDbInfo parentInfo)
        {
            // 파생 클래스에서 Junction 인스턴스에 넣을 값 채워줌.
            var configureJunction = ConfigureNewJunction(entity, parentInfo);

            // With insertFirst false, the junction gets the parent's highest sort order plus one,
            // or 0 for a parent with no junctions. If a live junction for this parent and entity
            // already exists, the helper returns an unsuccessful response and inserts nothing.
            var response = JunctionHelper.Add(
                parentInfo.LocalId,
                GetEntityLocalId(entity),
                configureJunction,
                insertFirst: false);

            // The post-add hook runs only when the insert succeeded, and it receives the inserted
            // junction taken from the response.
            if (response.Success)
                await OnJunctionAddedAsync(response.ResponseObject, entity, parentInfo);

            return response;
        }

        /// <summary>
        /// Removes every live junction that links the entity to this parent, not only the first
        /// one.
        /// </summary>
        public async Task<RepositoryResponse<TJunction>> RemoveFromParentAsync(
            TEntity entity,
            int parentLocalId)
        {
            var junctions = JunctionHelper.GetByParentAndChildLocalId(parentLocalId, GetEntityLocalId(entity));
            // When no junction matches, an unsuccessful response is returned and no hook runs.
            if (junctions.Count == 0)
                return new RepositoryResponse<TJunction>(false) { Message = "Junction not found." };

            RepositoryResponse<TJunction> lastResult = null;
            foreach (var junction in junctions)
            {
                // Each junction is deleted on its own, and a failed delete does not stop the loop.
                // The remove hook runs only for the junctions whose delete succeeded.
                lastResult = JunctionHelper.Delete(junction);
                if (lastResult.Success)
                    await OnJunctionRemovedAsync(junction, entity, parentLocalId);
            }

            // The returned response reflects only the last junction's delete; outcomes for earlier
            // junctions surface only through the hooks.
            return lastResult;
        }

        // ====================================================================
        // 조회 위임
        // ====================================================================

        public System.Collections.Generic.List<TJunction> GetJunctionsOfParent(int parentLocalId)
            => JunctionHelper.GetByParentLocalId(parentLocalId);

        public System.Collections.Generic.List<TJunction> GetJunctionsOfCurrentParent()
        {
            // With no parent selected, the method returns a new empty list rather than null.
            if (CurrentParent == null)
                return new System.Collections.Generic.List<TJunction>();
            return JunctionHelper.GetByParentLocalId(CurrentParent.LocalId);
        }

        // ====================================================================
        // 파생 클래스 구현 필수 (엔티티 고유 동작)
        // ====================================================================

        protected abstract int GetEntityLocalId(TEntity entity);

        /// <summary>
        /// Junction 인스턴스에 값을 채우는 동작 반환.
        /// </summary>
        protected abstract Action<TJunction> ConfigureNewJunction(TEntity entity, EntityDbInfo parentInfo);

        /// <summary>Junction 추가 성공 후 후처리 (캐시/이벤트)</summary>
        protected abstract Task OnJunctionAddedAsync(TJunction junction, TEntity entity, EntityDbInfo parentInfo);

        /// <summary>Junction 제거 성공 후 후처리 (캐시/이벤트)</summary>
        protected abstract Task OnJunctionRemovedAsync(TJunction junction, TEntity entity, int parentLocalId);
    }
}
