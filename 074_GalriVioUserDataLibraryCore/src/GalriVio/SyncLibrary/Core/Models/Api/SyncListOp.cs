/*
 * Names the two list-sync operations: insert-or-update an entry, or remove it.
 */
namespace GalriVio.SyncLibrary.Core.Models.Api
{
    public enum SyncListOp
    {
        Upsert,
        Remove,
    }
}
