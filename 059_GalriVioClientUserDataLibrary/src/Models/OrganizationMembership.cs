/*
 * Keeps one process-wide, case-insensitive set of the signed-in user's organization ids and a
 * loaded flag. Set and Clear each raise the static Changed event with a null sender. Both swap in
 * a new set instead of changing the old one, so a reader holding OrganizationIds keeps a
 * consistent snapshot.
 */
namespace GalriVio.Client.UserDataLibrary.Models;

/// <summary>
/// Oturum acmis kullanicinin uye oldugu org kimliklerinin kumesi.
/// </summary>
public static class OrganizationMembership
{
    /// <summary>
    /// Volatile so that other threads see each newly swapped-in set.
    /// </summary>
    private static volatile HashSet<string> _organizationIds =
        new(System.StringComparer.OrdinalIgnoreCase);
    private static volatile bool _loaded;

    public static bool IsLoaded => _loaded;
    public static IReadOnlyCollection<string> OrganizationIds => _organizationIds;

    public static event System.EventHandler? Changed;

    public static void Set(IEnumerable<string>? organizationIds)
    {
        // Null input gives an empty set and blank ids are dropped, but loaded still becomes true.
        // Loaded with zero organizations is therefore different from not loaded.
        _organizationIds = new HashSet<string>(
            (organizationIds ?? System.Linq.Enumerable.Empty<string>()).Where(x => !string.IsNullOrWhiteSpace(x)),
            System.StringComparer.OrdinalIgnoreCase);
        _loaded = true;
        System.Diagnostics.Trace.WriteLine($"[ORGGUARD] uyelik guncellendi: {_organizationIds.Count} org");
        Changed?.Invoke(null, System.EventArgs.Empty);
    }

    /// <summary>Onceki kullanicinin org uyeligini temizler; bir sonraki Set cagrisina kadar
    /// <see cref="IsLoaded"/> false kalir.</summary>
    public static void Clear()
    {
        // Resets the set to empty and marks membership as not loaded.
        _organizationIds = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
        _loaded = false;
        Changed?.Invoke(null, System.EventArgs.Empty);
    }

    /// <summary>
    /// Null or blank input returns false. The argument is trimmed and then compared ignoring case.
    /// </summary>
    public static bool IsMember(string? organizationId)
        => !string.IsNullOrWhiteSpace(organizationId)
           && _organizationIds.Contains(organizationId.Trim());
}
