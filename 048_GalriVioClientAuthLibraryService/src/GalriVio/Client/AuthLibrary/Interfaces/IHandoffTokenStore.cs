namespace GalriVio.Client.AuthLibrary.Interfaces
{
    /// <summary>
    /// Holds the install-attribution handoff token until sign-in sends it.
    /// </summary>
    public interface IHandoffTokenStore
    {
        /// <summary>
        /// The stored token, or null when there is none.
        /// </summary>
        Task<string?> GetAsync();

        Task SetAsync(string token);

        Task DeleteAsync();
    }
}
