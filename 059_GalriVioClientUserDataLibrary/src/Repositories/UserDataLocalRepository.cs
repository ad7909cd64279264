/*
 * Keeps one local record per user id in the "UserDatas" collection, which is indexed by UserId.
 * The internal methods read a user's record or set its credit count, creating the record when none
 * exists.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Models.Entities;

namespace GalriVio.Client.UserDataLibrary.Repositories;

public class UserDataLocalRepository : BaseRepositorySQLite<UserDataEntity>
{
    private const string CollectionName = "UserDatas";

    public UserDataLocalRepository(IAuthReadOnly auth)
        : base(CollectionName, auth, multiTenantDisabled: false)
    {
    }

    protected override void EnsureIndexes()
    {
        base.EnsureIndexes();
        _collection.EnsureIndex(x => x.UserId);
    }

    /// <summary>
    /// Works as an upsert. With no record, it inserts a new one holding only UserId and the
    /// credits; otherwise it overwrites CreditsCount on the existing record. Both paths report
    /// success with the stored item. An empty userId throws here, whereas Get reports it as a
    /// failed response.
    /// </summary>
    internal RepositoryResponse<UserDataEntity> SetCreditsCount(string userId, float creditsCount)
    {
        if (string.IsNullOrEmpty(userId))
            throw new ArgumentException("userId cannot be null or empty.", nameof(userId));

        var item = GetByUserId(userId);
        if (item == null)
        {
            item = new UserDataEntity
            {
                UserId = userId,
                CreditsCount = creditsCount
            };

            _collection.Insert(item);
            return new RepositoryResponse<UserDataEntity>(true)
            {
                ResponseObject = item
            };
        }

        item.CreditsCount = creditsCount;
        _collection.Update(item);

        return new RepositoryResponse<UserDataEntity>(true)
        {
            ResponseObject = item
        };
    }

    /// <summary>
    /// Never throws for a bad id. An empty id and a missing record each return a failed response
    /// with a different message.
    /// </summary>
    internal RepositoryResponse<UserDataEntity> Get(string userId)
    {
        if (string.IsNullOrEmpty(userId))
            return new RepositoryResponse<UserDataEntity>(false)
            {
                Message = "userId in null."
            };

        var item = GetByUserId(userId);
        if (item == null)
            return new RepositoryResponse<UserDataEntity>(false)
            {
                Message = "Account with this userId not exists."
            };

        return new RepositoryResponse<UserDataEntity>(true)
        {
            ResponseObject = item
        };
    }

    /// <summary>
    /// Any exception from the query is caught and produces null, the same result as no match. If
    /// several records share the id, the first one found is returned.
    /// </summary>
    internal UserDataEntity? GetByUserId(string userId)
    {
        UserDataEntity? item = null;
        try
        {
            item = _collection.Find(x => x.UserId == userId).FirstOrDefault();
        }
        catch { }

        return item;
    }
}
