namespace GalriVio.Client.AuthLibrary.Interfaces
{
    /// <summary>
    /// The non-invasive device facts the install-attribution fingerprint sends.
    /// </summary>
    public interface IAcquisitionDeviceInfo
    {
        /// <summary>Lower-case platform name, e.g. "windows" or "ios".</summary>
        string Platform { get; }

        string? OsVersion { get; }

        string? DeviceModel { get; }

        /// <summary>Main display size as "WIDTHxHEIGHT"; null when unknown.</summary>
        string? Screen { get; }
    }
}
