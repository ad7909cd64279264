using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Models;

namespace GalriVio.Client.AuthLibrary.Interfaces
{
    /// <summary>
    /// Local store of the signed-in device's licence record.
    /// </summary>
    public interface IDeviceLicenseInfoLocalSecureRepository
    {
        /// <summary>
        /// The stored licence record, or null when there is none.
        /// </summary>
        DeviceLicenseInfo? Get();

        /// <summary>
        /// Stores the record; without <paramref name="remember"/> it is kept for this run only.
        /// </summary>
        RepositoryResponse<DeviceLicenseInfo> Save(DeviceLicenseInfo deviceLicense, bool remember);

        void ClearRepository();
    }
}
