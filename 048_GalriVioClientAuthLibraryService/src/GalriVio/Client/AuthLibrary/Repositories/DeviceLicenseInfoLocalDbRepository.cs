using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.Models.Entities;
using GalriVio.Client.AuthLibrary.Services;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;

namespace GalriVio.Client.AuthLibrary.Repositories
{
    /// <summary>
    /// Keeps the device's licence record in the local database (system tenant, at most one row)
    /// and the last saved or loaded record in memory.
    /// </summary>
    public class DeviceLicenseInfoLocalDbRepository : BaseRepositorySQLite<DeviceLicenseInfoLocalEntity>, IDeviceLicenseInfoLocalSecureRepository
    {
        private const string CollectionName = "DeviceLicenseInfo";

        private DeviceLicenseInfo? _current;

        public DeviceLicenseInfoLocalDbRepository() : base(CollectionName, null!, true) { }

        /// <summary>
        /// The held record, else the stored one. A stored record whose checksum does not match
        /// its data (signed with <see cref="DeviceLicenseInfoManager.LicenseChecksumKey"/>) is
        /// not returned.
        /// </summary>
        public DeviceLicenseInfo? Get()
        {
            if (_current is not null)
                return _current;

            var stored = GetAll().FirstOrDefault(e => !e.Deleted)?.License;
            if (stored is null || !stored.Validate(DeviceLicenseInfoManager.LicenseChecksumKey))
                return null;

            _current = stored;
            return _current;
        }

        /// <summary>
        /// Holds the record; with <paramref name="remember"/> it also replaces the stored row,
        /// without it any stored row is removed so the record lasts for this run only.
        /// </summary>
        public RepositoryResponse<DeviceLicenseInfo> Save(DeviceLicenseInfo deviceLicense, bool remember)
        {
            ClearRepository();
            _current = deviceLicense;

            if (!remember)
                return new RepositoryResponse<DeviceLicenseInfo>(true) { ResponseObject = deviceLicense };

            var result = Insert(new DeviceLicenseInfoLocalEntity { License = deviceLicense });
            return new RepositoryResponse<DeviceLicenseInfo>(result.Success)
            {
                ResponseObject = deviceLicense,
                Message = result.Message,
            };
        }

        /// <summary>
        /// Drops the held record and every stored row.
        /// </summary>
        public new void ClearRepository()
        {
            _current = null;
            base.ClearRepository();
        }
    }
}
