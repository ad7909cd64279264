namespace GalriVio.Client.AuthLibrary.Interfaces
{
    /// <summary>
    /// The device id this install used before the current one, sent once at sign-in so the
    /// server can move the device's seat over.
    /// </summary>
    public interface IDeviceIdMigration
    {
        /// <summary>
        /// The earlier device id; null when there is nothing to migrate.
        /// </summary>
        string? PreviousDeviceUniqueIdentifier { get; }

        /// <summary>
        /// Forgets the earlier id once the server has taken it.
        /// </summary>
        void Complete();
    }
}
