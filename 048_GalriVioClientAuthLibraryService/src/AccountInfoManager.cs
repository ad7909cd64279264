using GalriVio.Client.AuthLibrary.Models.Entities;
using GalriVio.Client.AuthLibrary.Repositories;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;

namespace GalriVio.Client.AuthLibrary.Services
{
    /// <summary>
    /// Service class for retrieving and managing the information of the currently logged-in account.
    /// <para>
    /// <inheritdoc/>
    /// </para>
    /// </summary>
    public class AccountInfoManager : IAccountInfoManager
    {
        /// <summary>
        /// Holds repository responsible for local <see cref="AccountInfo"/> model operations
        /// </summary>
        private readonly AccountInfoLocalRepository _accountInfoLocalRepository;

        /// <summary>
        /// Holds the manager of the local <see cref="DeviceLicenseInfo"/> model
        /// used to retrieve the userId for the currently logged-in user
        /// </summary>
        private readonly IDeviceLicenseInfoManager _deviceLicenseInfoManager;

        /// <summary>
        /// Holds internal cached value for the currenlty logged-in account info
        /// </summary>
        private AccountInfo? current;

        /// <summary>
        /// Creates new instance of <see cref="AccountInfoManager"/>
        /// <para>
        /// <inheritdoc/>
        /// </para>
        /// </summary>
        /// <param name="accountInfoLocalRepository">Repository responsible for local <see cref="AccountInfo"/> model operations</param>
        /// <param name="deviceLicenseInfoManager">Manager which holds the <see cref="DeviceLicenseInfo"/> model and is used retrieve the userId for the currently logged-in user</param>
        public AccountInfoManager(AccountInfoLocalRepository accountInfoLocalRepository, IDeviceLicenseInfoManager deviceLicenseInfoManager)
        {
            _accountInfoLocalRepository = accountInfoLocalRepository;
            _deviceLicenseInfoManager = deviceLicenseInfoManager;
        }

        /// <summary>
        /// Currently logged-in <see cref="AccountInfo"/> model instance 
        /// </summary>
        public AccountInfo? Current 
        {
            get
            {
                // The account is loaded lazily and cached only after a successful lookup. A
                // missing license user or a failed lookup leaves the cache empty, so the next read
                // tries again.
                if (current is null)
                {
                    LocalUserInfo? localUser = _deviceLicenseInfoManager.Current?.LicenseData?.User;
                    // The lookup needs either an id or an email, not both. With both empty the
                    // repository is never queried.
                    if (string.IsNullOrEmpty(localUser?.Id) && string.IsNullOrEmpty(localUser?.Email))
                        return null;

                    var repoRes = _accountInfoLocalRepository.Get(localUser?.Id, localUser?.Email);
                    if (!repoRes.Success)
                        return null;

                    // If the repository reports success but returns no object, the cache stays
                    // null and the next read queries the repository again.
                    this.current = repoRes.ResponseObject;
                }
                return this.current;
            }
        }

        /// <summary>
        /// Returns the cloud_id of the locally cached profile image for the
        /// current user, no network call. Null when nothing is cached.
        /// </summary>
        public string? ProfileImageCloudId =>
            (Current as AccountInfoLocalEntity)?.ProfileImageCloudId;

        /// <summary>
        /// Stores the provided <see cref="AccountInfo"/> value in the local repository.
        /// <para>
        /// <inheritdoc/>
        /// </para>
        /// </summary>
        /// <param name="account">Newly provided <see cref="AccountInfo"/> model value to be stored</param>
        /// <returns><inheritdoc/></returns>
        public BasicResponse SetValues(AccountInfo account)
        {
            return SetValues(account, profileImageCloudId: null);
        }

        /// <summary>
        /// Stores the provided <see cref="AccountInfo"/> together with the
        /// cloud_id of the profile image (<paramref name="profileImageCloudId"/>).
        /// </summary>
        public BasicResponse SetValues(AccountInfo account, string? profileImageCloudId)
        {
            // Only the fields listed here are copied into the stored object. A field added to
            // AccountInfo is dropped on save unless it is added here too.
            AccountInfo _account = new AccountInfo()
            {
                Email = account.Email,
                UserId= account.UserId,
                Name = account.Name,
                Surname = account.Surname,
                IsTesterUser = account.IsTesterUser,
                AvatarUrl = account.AvatarUrl,
            };

            // The cache is replaced after this call even when the save fails. If the repository
            // returns no entity, the cache holds a plain AccountInfo, so ProfileImageCloudId reads
            // null until Clear forces a reload.
            var repoRes = _accountInfoLocalRepository.Save(_account, profileImageCloudId);

            // Prefer the repo's freshly-persisted entity (which carries the
            // just-saved ProfileImageCloudId), falling back to the input
            // AccountInfo if the repo did not return one.
            current = repoRes.ResponseObject ?? _account;
            return new BasicResponse(repoRes.Success, "") { Message= repoRes.Message };
        }

        public void Clear()
        {
            // This drops only the in-memory cache, and nothing is removed from the repository. The
            // next read of Current reloads it using the license user.
            current = null;
        }
    }
}
