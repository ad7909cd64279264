namespace GalriVio.Client.UserDataLibrary.Repositories;

public partial class CloudSyncableRepository<T>
{
    /// <summary>
    /// Whether an entity with this owner belongs to the active tenant: no owner, the "system"
    /// owner (any casing) or the current tenant, the same owners IsWriteAllowed lets through.
    /// </summary>
    protected bool IsTenantMatch(string? ownerUserId)
        => string.IsNullOrEmpty(ownerUserId)
           || string.Equals(ownerUserId, "system", StringComparison.OrdinalIgnoreCase)
           || IsCurrentTenant(ownerUserId);
}
