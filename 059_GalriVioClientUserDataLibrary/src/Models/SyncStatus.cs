/*
 * Lists the sync states an entity can be in, from local-only or remote-only through syncing and
 * synced to conflicts and failures.
 */
namespace GalriVio.Client.UserDataLibrary.Models;


public enum SyncStatus
{
    LocalOnly,
    RemoteOnly,
    LocalChanged,
    CloudChanged,
    Syncing,
    Synced,
    LocalDeleted,
    PullSyncing,
    SyncFailed,
    ConflictDetected,
    CloudDeleted,
    ServerVarianceApplied,
    ServerRejectedField,
    InvalidSyncRow,
    IsConflictResolved,
    WaitingParentSync
}
