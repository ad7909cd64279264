/*
 * Derives a SQLite repository for locally stored crash log entities, stored under the
 * "AppCrashLogs" collection and built with the current authentication context.
 */
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models.Entities;

namespace GalriVio.Client.UserDataLibrary.Repositories
{
    public class AppCrashLogLocalRepository : BaseRepositorySQLite<AppCrashLogLocalEntity>
    {
        private const string CollectionName = "AppCrashLogs";

        public AppCrashLogLocalRepository(IAuthReadOnly auth) : base(CollectionName, auth, true) { }
    }
}
