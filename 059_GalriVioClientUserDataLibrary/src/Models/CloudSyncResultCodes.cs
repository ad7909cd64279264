namespace GalriVio.Client.UserDataLibrary.Models;

/// <summary>
/// Sunucunun <c>SyncResultCode</c> adları.
/// </summary>
public static class CloudSyncResultCodes
{
    /// <summary>
    /// Must match the server's name exactly, because IsDeferred compares it ordinally and
    /// case-sensitively.
    /// </summary>
    public const string ReferencesPending = "ReferencesPending";
}
