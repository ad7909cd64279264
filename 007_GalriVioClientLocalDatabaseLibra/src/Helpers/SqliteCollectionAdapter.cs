using System.Linq.Expressions;
using System.Reflection;
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;
using SQLite;

namespace GalriVio.Client.LocalDatabaseLibrary.Helpers;

/// <summary>
/// SQLite implementation of <see cref="ISqlCollection{T}"/>.
/// </summary>
internal sealed class SqliteCollectionAdapter<T> : ISqlCollection<T> where T : new()
{
    private readonly SQLiteConnection _conn;

    public SqliteCollectionAdapter(SQLiteConnection conn)
    {
        _conn = conn;
    }

    /// <summary>
    /// Returns default when no row matches.
    /// </summary>
    public T? FindOne(Expression<Func<T, bool>> predicate)
    {
        // SQLite-net translates the predicate to a WHERE clause.
        return _conn.Table<T>().Where(predicate).FirstOrDefault();
    }

    public void EnsureIndex<TField>(Expression<Func<T, TField>> field)
    {
        // Resolve the column name from the expression
        MemberInfo? member = GetMemberExpression(field.Body)?.Member;

        if (member is not PropertyInfo prop)
            throw new NotSupportedException("EnsureIndex only supports simple property access. " +
                                            "Example: x => x.CloudId");

        // SQLite-net maps by property name by default; ColumnAttribute can override this.
        string tableName  = _conn.GetMapping(typeof(T)).TableName;
        // Falls back to the property name when no mapped column has this property.
        string columnName = _conn.GetMapping(typeof(T))
                                 .Columns.FirstOrDefault(c => c.PropertyName == prop.Name)
                                 ?.Name ?? prop.Name;
        // For example, table Items and column CloudId give IX_Items_CloudId. IF NOT EXISTS makes
        // repeat calls no-ops.
        string indexName = $"IX_{tableName}_{columnName}";

        _conn.Execute($"CREATE INDEX IF NOT EXISTS {indexName} ON {tableName} ({columnName})");
    }

    // Walk down predicates and selectors that may be wrapped by a Convert node.
    private static MemberExpression? GetMemberExpression(Expression expr)
    {
        if (expr is MemberExpression me)
            return me;

        // A Convert node appears when a value-type member is cast, as in x => (object)x.Id.
        if (expr is UnaryExpression { Operand: MemberExpression unem })
            return unem;

        return null;
    }
}
