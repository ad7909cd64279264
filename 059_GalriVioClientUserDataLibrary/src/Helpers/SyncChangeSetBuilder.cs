/*
 * Builds SyncChangeSet objects for upload. AllKnownFields fills Fields with a DTO's readable
 * public instance property names, minus any excluded names, and sets BaseVersion. WithUpsertAll is
 * an extension for chaining on that result: it adds one upsert entry per distinct non-empty key
 * under a named list. The name cache is static, keyed by type, and shared across threads through
 * the concurrent dictionary.
 */
using System.Reflection;
using GalriVio.SyncLibrary.Core.Models.Api;

namespace GalriVio.Client.UserDataLibrary.Helpers;

public static class SyncChangeSetBuilder
{
    // Tür başına okunabilir özellik adları önbelleğe alınıp her çağrıda paylaşılıyor.
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<System.Type, string[]> _fieldCache = new();

    /// <summary>DTO'nun okunabilir tüm özellikleri (exclude hariç) Fields'ta.</summary>
    public static SyncChangeSet AllKnownFields(object dto, long baseVersion, params string[] exclude)
    {
        // Keyed on the runtime type, so a derived DTO gets its own entry. Indexers are skipped,
        // and the ordinal sort keeps field order stable between calls.
        string[] fieldNames = _fieldCache.GetOrAdd(dto.GetType(), t =>
            t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
             .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
             .Select(p => p.Name)
             .OrderBy(n => n, System.StringComparer.Ordinal)
             .ToArray());

        // Exclusions ignore case, so exclude "id" removes "Id". Both branches build a new list, so
        // callers never change the cached array.
        return new SyncChangeSet
        {
            BaseVersion = baseVersion,
            Fields = exclude.Length == 0
                ? fieldNames.ToList()
                : fieldNames.Where(f => !exclude.Contains(f, System.StringComparer.OrdinalIgnoreCase)).ToList(),
        };
    }

    /// <summary>Öğelerin boş olmayan, tekil anahtarları <c>Lists[listName]</c>'e upsert olarak eklenir.</summary>
    public static SyncChangeSet WithUpsertAll<TItem>(
        this SyncChangeSet changes, string listName, System.Collections.Generic.IEnumerable<TItem> items,
        System.Func<TItem, string?> key)
    {
        // A null sequence returns the change set unchanged.
        if (items == null)
        {
            return changes;
        }
        var refs = new System.Collections.Generic.List<SyncListItemChange>();
        // Null and empty keys are dropped. Duplicates are removed by ordinal comparison, so "A"
        // and "a" both stay.
        foreach (var k in System.Linq.Enumerable.Distinct(
                     System.Linq.Enumerable.Where(System.Linq.Enumerable.Select(items, key),
                                                  k => !string.IsNullOrEmpty(k)),
                     System.StringComparer.Ordinal))
        {
            refs.Add(new SyncListItemChange { Key = k!, Op = SyncListOp.Upsert });
        }
        // With no usable keys, any list already under listName stays as it was; otherwise that
        // entry is replaced, not merged.
        if (refs.Count > 0)
        {
            changes.Lists[listName] = refs;
        }
        return changes;
    }
}
