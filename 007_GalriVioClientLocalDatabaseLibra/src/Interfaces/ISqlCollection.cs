/*
 * Per-type table access: create an index on one selected field, or fetch one matching row.
 */
using System.Linq.Expressions;

namespace GalriVio.Client.LocalDatabaseLibrary.Interfaces;

public interface ISqlCollection<T>
{
    void EnsureIndex<TField>(Expression<Func<T, TField>> field);
    T? FindOne(Expression<Func<T, bool>> predicate);
}
