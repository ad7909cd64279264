/*
 * Keeps white-label entities in the base repository's collection, named by CollectionName, and
 * finds the first one whose UserId matches, querying under the connection lock.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.WhiteLabelingLibrary.Models.Entities;

namespace GalriVio.Client.WhiteLabelingLibrary.Repositories;

public class WhiteLabelLocalRepository(
    IAuthReadOnly auth
) : CloudSyncableRepository<WhiteLabelingLocalEntity>(CollectionName, auth)
{
    private const string CollectionName = "WhiteLabeling";

    internal WhiteLabelingLocalEntity? GetByUserId(string userId)
    {
        return WithConnectionLock(() =>
        {
            WhiteLabelingLocalEntity? result = null;
            try
            {
                result = _collection
                    .Find(x => x.UserId == userId)
                    .FirstOrDefault();
            }
            catch {}

            // Null if no entity matches or the query threw, since any exception is swallowed.
            return result;
        });
    }
}
