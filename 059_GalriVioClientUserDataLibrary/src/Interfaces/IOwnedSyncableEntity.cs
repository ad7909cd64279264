namespace GalriVio.Client.UserDataLibrary.Interfaces;

/// <summary>
/// Sahibi ve paylaşım durumu olan senkronlanabilir entity'ler.
/// </summary>
public interface IOwnedSyncableEntity
{
    /// <summary>
    /// Nullable, so ownership checks must handle a missing owner.
    /// </summary>
    string? OwnerUserId { get; }
    bool IsSharedContent { get; }
}
