/*
 * Declares a service that links entities to parent records through junction objects; both types
 * derive from CloudSyncableObject. It tracks a current parent, raises CurrentParentChanged, and
 * adds, removes or lists junctions by parent local id.
 */
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.UserDataLibrary.Models;

namespace GalriVio.Client.UserDataLibrary.Interfaces;

public interface IJunctionBoundService<TEntity, TJunction> where TEntity : CloudSyncableObject where TJunction : CloudSyncableObject
{
    EntityDbInfo? CurrentParent { get; }
    void SetCurrentParent(EntityDbInfo parentInfo);
    event EventHandler<EntityDbInfo> CurrentParentChanged;
    Task<RepositoryResponse<TJunction>> AddToParentAsync(TEntity entity, EntityDbInfo parentInfo);
    Task<RepositoryResponse<TJunction>> RemoveFromParentAsync(TEntity entity, int parentLocalId);
    List<TJunction> GetJunctionsOfParent(int parentLocalId);
    List<TJunction> GetJunctionsOfCurrentParent();
    void RequestUpdateItemsOfCurrentParent(int forceUpdateLocalId = -1);
}
