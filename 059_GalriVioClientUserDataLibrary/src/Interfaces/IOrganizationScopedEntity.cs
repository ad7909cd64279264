namespace GalriVio.Client.UserDataLibrary.Interfaces;

/// <summary>
/// Bir org'a baglanabilen entity tipleri.
/// </summary>
public interface IOrganizationScopedEntity
{
    /// <summary>
    /// Read-only here and nullable, so callers must handle an entity with no organization.
    /// </summary>
    string? OrganizationId { get; }
}
