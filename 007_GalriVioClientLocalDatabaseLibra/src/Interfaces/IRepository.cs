using System.Linq.Expressions;
using GalriVio.Client.LocalDatabaseLibrary.Models;

namespace GalriVio.Client.LocalDatabaseLibrary.Interfaces;

/// <summary>
/// Write methods report their outcome through RepositoryResponse rather than throwing or returning
/// bare values.
/// </summary>
public interface IRepository<T>
{
    List<T> GetAll();
    T? GetById(int id);
    RepositoryResponse<T> Insert(T item);
    RepositoryResponse<T> Update(T item, bool ignoreUpdatedTime = false);

    /// <summary>
    /// Updates a batch of existing entities.
    /// </summary>
    RepositoryResponse<IEnumerable<T>> UpdateMany(IEnumerable<T> items);
    RepositoryResponse<T> Delete(T item);
    /// <summary>
    /// The nullable return lets these queries yield no item.
    /// </summary>
    T? GetOldest();
    T? GetNewest();
    T? GetMostRecentlyChanged();
    void ClearRepository();

    /// <summary>
    /// Inserts the item if it is new, otherwise updates the existing item.
    /// </summary>
    /// <param name="item">The item to upsert</param>
    /// <returns>A RepositoryResponse indicating success or failure</returns>
    RepositoryResponse<T> Upsert(T item);
}
