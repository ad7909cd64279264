/*
 * Immutable record pairing an optional user id with an optional organization id.
 */
namespace GalriVio.Client.CommonLibrary.Models;

public sealed record TenantContext(
    string? UserId,
    string? OrganizationId)
{
    /// <summary>
    /// Because of record value equality, any (null, null) instance equals this one.
    /// </summary>
    public static TenantContext None { get; } = new(null, null);
}
