/*
 * Lists the states a managed file can be in, from pending and downloading through failed,
 * corrupted, deleted or ready.
 */
namespace GalriVio.Client.FileManagementLibrary.Enums;

public enum FileStatus
{
    Pending,
    Downloading,
    Downloaded,
    Failed,
    Corrupted,
    Deleted,
    Ready
}
