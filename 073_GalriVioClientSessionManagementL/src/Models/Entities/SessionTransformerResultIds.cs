/*
 * Static helpers that read and edit a session's TransformerResults list by key. They keep each
 * entry's Order equal to its index in the shared list.
 */
using GalriVio.SessionManagementLibrary.Core.Models.Dto;

namespace GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;

public static class SessionTransformerResultIds
{
    public static bool IsValidKey(string key) =>
        !string.IsNullOrWhiteSpace(key) && TransformerResultKeys.Normalize(key) == key;

    public static List<int> LocalIds(SessionResultEntity session, string key) =>
        session.TransformerResults
               .Where(r => r.Key == key && r.LocalId >= 0)
               .Select(r => r.LocalId)
               .ToList();

    public static void Add(SessionResultEntity session, string key, int localId, int? sourceCaptureLocalId)
    {
        var list = session.TransformerResults;
        list.Add(new SessionTransformerResult
        {
            Key = key, LocalId = localId, SourceCaptureLocalId = sourceCaptureLocalId, Order = list.Count
        });
    }

    public static bool SetCloudId(SessionResultEntity session, string key, int localId, string cloudId)
    {
        var entry = session.TransformerResults.FirstOrDefault(r => r.Key == key && r.LocalId == localId);
        // Returns false when no entry matches both key and local id; only the first match is
        // updated.
        if (entry == null) return false;
        // A null cloud id is stored as an empty string.
        entry.CloudId = cloudId ?? string.Empty;
        return true;
    }

    public static void Reset(SessionResultEntity session, string key)
    {
        var list  = session.TransformerResults;
        var count = list.RemoveAll(r => r.Key == key);
        // When nothing was removed, Order is already contiguous, so renumbering is skipped.
        if (count == 0) return;
        // Renumbers every remaining entry so Order is 0 to n-1 again. Removing Order 1 from 0,1,2
        // leaves 0,1.
        for (var i = 0; i < list.Count; i++) list[i].Order = i;
    }
}
