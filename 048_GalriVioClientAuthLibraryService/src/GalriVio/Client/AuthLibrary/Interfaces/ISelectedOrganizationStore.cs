namespace GalriVio.Client.AuthLibrary.Interfaces
{
    /// <summary>
    /// Remembers, per user, which organization the user works in.
    /// </summary>
    public interface ISelectedOrganizationStore
    {
        /// <summary>The stored organization id, or null.</summary>
        string? Get(string userId);

        /// <summary>Stores the organization id; a blank id removes it.</summary>
        void Set(string userId, string? organizationId);
    }
}
