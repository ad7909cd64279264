using GalriVio.Client.AuthLibrary.Models.Entities;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;

namespace GalriVio.Client.AuthLibrary.Repositories
{
    /// <summary>
    /// Local store of the accounts that signed in on this device, one row per account. It lives
    /// in the system tenant: the account is what selects the tenant, so it is read before one is.
    /// </summary>
    public class AccountInfoLocalRepository : BaseRepositorySQLite<AccountInfoLocalEntity>
    {
        private const string CollectionName = "AccountInfo";

        public AccountInfoLocalRepository() : base(CollectionName, null!, true) { }

        /// <summary>
        /// Finds the account by user id, or by email when no id is given. Success with no object
        /// means no row matched.
        /// </summary>
        public RepositoryResponse<AccountInfoLocalEntity> Get(string? userId, string? email)
        {
            var match = Find(userId, email);
            return new RepositoryResponse<AccountInfoLocalEntity>(true) { ResponseObject = match };
        }

        /// <summary>
        /// Inserts the account or updates its row, keyed as <see cref="Get"/> finds it.
        /// </summary>
        public RepositoryResponse<AccountInfoLocalEntity> Save(AccountInfo account, string? profileImageCloudId)
        {
            var existing = Find(account.UserId, account.Email);
            var entity = new AccountInfoLocalEntity(account, profileImageCloudId);
            if (existing is null)
                return Insert(entity);

            entity.LocalId = existing.LocalId;
            entity.GeneratedTime = existing.GeneratedTime;
            return Update(entity);
        }

        private AccountInfoLocalEntity? Find(string? userId, string? email)
        {
            if (!string.IsNullOrEmpty(userId))
                return FindAll(a => a.UserId == userId).FirstOrDefault(a => !a.Deleted);
            if (!string.IsNullOrEmpty(email))
                return FindAll(a => a.Email == email).FirstOrDefault(a => !a.Deleted);
            return null;
        }
    }
}
